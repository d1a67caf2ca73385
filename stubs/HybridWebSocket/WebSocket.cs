// Stand-in for HybridWebSocket: a real client over System.Net.WebSockets.ClientWebSocket; events are raised on a background thread, as on desktop.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace HybridWebSocket
{
    public enum WebSocketState { Connecting, Open, Closing, Closed }

    /// <summary>
    /// Only two close codes are named here, unlike HybridWebSocket, whose enum also names the other
    /// standard codes such as 1001 and 1011; Run casts whatever status the peer sends, so those
    /// codes arrive as unnamed values, and a close frame with no status arrives as 1005.
    /// </summary>
    public enum WebSocketCloseCode { Normal = 1000, Abnormal = 1006 }

    public delegate void WebSocketOpenEventHandler();
    public delegate void WebSocketMessageEventHandler(byte[] data);
    public delegate void WebSocketErrorEventHandler(string errorMsg);
    public delegate void WebSocketCloseEventHandler(WebSocketCloseCode closeCode);

    public class WebSocket
    {
        readonly Uri uri;
        readonly ClientWebSocket socket = new ClientWebSocket();
        readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);

        public event WebSocketOpenEventHandler OnOpen;
        public event WebSocketMessageEventHandler OnMessage;
        public event WebSocketErrorEventHandler OnError;
        public event WebSocketCloseEventHandler OnClose;

        public WebSocket(string url)
        {
            uri = new Uri(url);
        }

        public void Connect()
        {
            Task.Run(Run);
        }

        async Task Run()
        {
            WebSocketCloseCode code = WebSocketCloseCode.Abnormal;
            try
            {
                await socket.ConnectAsync(uri, CancellationToken.None).ConfigureAwait(false);
                OnOpen?.Invoke();
                byte[] buffer = new byte[8192];
                MemoryStream message = new MemoryStream();
                while (true)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        code = (WebSocketCloseCode)(int)(result.CloseStatus ?? WebSocketCloseStatus.Empty);
                        if (socket.State == System.Net.WebSockets.WebSocketState.CloseReceived)
                        {
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
                        }
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        byte[] data = message.ToArray();
                        message.SetLength(0);
                        OnMessage?.Invoke(data);
                    }
                }
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
            }
            OnClose?.Invoke(code);
        }

        public WebSocketState GetState()
        {
            switch (socket.State)
            {
                case System.Net.WebSockets.WebSocketState.Open:
                    return WebSocketState.Open;
                case System.Net.WebSockets.WebSocketState.CloseSent:
                case System.Net.WebSockets.WebSocketState.CloseReceived:
                    return WebSocketState.Closing;
                case System.Net.WebSockets.WebSocketState.Closed:
                case System.Net.WebSockets.WebSocketState.Aborted:
                    return WebSocketState.Closed;
                default:
                    return WebSocketState.Connecting;
            }
        }

        public void Send(byte[] data)
        {
            if (GetState() != WebSocketState.Open)
            {
                throw new InvalidOperationException("WebSocket is not open");
            }
            sending.Wait();
            try
            {
                socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, CancellationToken.None).GetAwaiter().GetResult();
            }
            finally
            {
                sending.Release();
            }
        }

        public void Close(WebSocketCloseCode code)
        {
            try
            {
                if (GetState() == WebSocketState.Open)
                {
                    sending.Wait();
                    try
                    {
                        socket.CloseOutputAsync((WebSocketCloseStatus)code, "", CancellationToken.None).Wait(TimeSpan.FromSeconds(5));
                    }
                    finally
                    {
                        sending.Release();
                    }
                }
                else if (GetState() == WebSocketState.Connecting)
                {
                    socket.Abort();
                }
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
            }
        }
    }

    public static class WebSocketFactory
    {
        public static WebSocket CreateInstance(string url)
        {
            return new WebSocket(url);
        }
    }
}
