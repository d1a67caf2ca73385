// Stand-in for the Unity engine: UnityEngine.Networking's UnityWebRequest and its handlers, doing real HTTP requests through System.Net.Http.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Unity also defines InProgress as 0 and DataProcessingError. Here a request that has not
        /// finished reports result 0, which has no name in this enum.
        /// </summary>
        public enum Result
        {
            Success = 1,
            ConnectionError,
            ProtocolError
        }

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };
        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly CancellationTokenSource cancel = new CancellationTokenSource();

        public string url;
        public string method;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public Result result { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler = null, UploadHandler uploadHandler = null)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer());
        }

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, "DELETE");
        }

        public static UnityWebRequest Post(string uri, string postData)
        {
            byte[] payload = string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData));
            return new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(payload) { contentType = "application/x-www-form-urlencoded" });
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            byte[] payload = formData.data;
            var request = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), payload.Length == 0 ? null : new UploadHandlerRaw(payload));
            foreach (var header in formData.headers)
                request.SetRequestHeader(header.Key, header.Value);
            return request;
        }

        public void SetRequestHeader(string name, string value)
        {
            requestHeaders[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Each call starts a new send on a thread-pool task. Unity throws
            // InvalidOperationException when a request is sent a second time, and this stub makes
            // no such check.
            return new UnityWebRequestAsyncOperation(this, Task.Run(Send));
        }

        async Task Send()
        {
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler?.data != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.data);
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
                }
                foreach (var header in requestHeaders)
                {
                    if (message.Headers.TryAddWithoutValidation(header.Key, header.Value) || message.Content == null)
                        continue;
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using var response = await client.SendAsync(message, cancel.Token);
                byte[] body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                responseCode = (long)response.StatusCode;
                if (downloadHandler != null)
                    downloadHandler.data = body;
                if (response.IsSuccessStatusCode)
                {
                    result = Result.Success;
                    return;
                }
                error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                result = Result.ProtocolError;
            }
            catch (Exception e)
            {
                error = e.InnerException is SocketException { SocketErrorCode: SocketError.HostNotFound } ? "Cannot resolve destination host" : "Cannot connect to destination host";
                result = Result.ConnectionError;
            }
        }

        public void Dispose()
        {
            cancel.Cancel();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly Task task;

        public UnityWebRequest webRequest { get; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request, Task task)
        {
            webRequest = request;
            this.task = task;
        }

        public override bool isDone => task.IsCompleted;
    }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D loaded;

        public Texture2D texture
        {
            get
            {
                if (loaded == null && data != null)
                {
                    loaded = new Texture2D(2, 2);
                    loaded.LoadImage(data);
                }
                return loaded;
            }
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerTexture());
        }
    }
}
