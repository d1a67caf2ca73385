using UnityEngine;
using WebSocketSharp;
using WebSocketSharp.Server;

/// <summary>
/// Small websocket server with a "/sync" service for the multiplayer demo.
/// 
/// note: WebGL  build does not allow listening ports or open sockets for obvious reasons (but editor and windows does by default) [this script is just to demo syncing only]
/// </summary>
public class WebSocketServerScript : MonoBehaviour
{
    public ushort Port = 5656;
    WebSocketServer ws;
    private void Start()
    {
        // WebSocketServer runs on its own threads, so Start only launches it; OnDestroy stops it.
        ws = new WebSocketServer((int)Port);
        ws.AddWebSocketService<SyncObjects>("/sync");
        ws.Start();
        UnityEngine.Debug.Log("wss started: "+ ws.IsListening.ToString());
    }

    private void OnDestroy()
    {
        ws?.Stop();
    }

    /// <summary>
    /// websocket-sharp creates a behavior per session, so the count is shared by all sessions.
    /// </summary>
    public class SyncObjects : WebSocketBehavior
    {
        static int currentPlayerCount = 0;
        bool numbered = false;
        protected override void OnMessage(MessageEventArgs e)
        {
            if(e.Data == "requestPlayerNum")
            {
                // Returns the current value, then increments it.
                numbered = true;
                Send("responsePlayerNum=" + currentPlayerCount++);
            }
            else
            {
                string back = (e.Data == "dummy thicc") ? "nice!" : "Msg recieved!";

                Send(back);
            }

        }
        protected override void OnClose(CloseEventArgs e)
        {
            base.OnClose(e);
            // Only a session that took a number gives one back.
            if (numbered)
            {
                currentPlayerCount--;
            }
        }
    }
}
