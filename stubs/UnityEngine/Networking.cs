// Stand-in for UnityEngine.Networking.UnityWebRequest: there is no internet here, so a request goes to an
// in-process handler registered for its URL (the cloud function stand-ins) and any other URL ends as a
// network error. The answer comes on the main loop, after the call.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public class UploadHandler { public byte[] data { get; protected set; } }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }
    public class DownloadHandler { public string text { get; internal set; } }
    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest
    {
        /// <summary>Handlers by URL: each takes the request body and answers a status code and a body.</summary>
        internal static Dictionary<string, Func<string, (long, string)>> handlers;

        public string url { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isNetworkError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; }

        public void SetRequestHeader(string name, string value) { }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation();
            Engine.Post(() =>
            {
                try
                {
                if (handlers != null && handlers.TryGetValue(url, out Func<string, (long, string)> handler))
                {
                    string body = uploadHandler?.data == null ? "" : Encoding.UTF8.GetString(uploadHandler.data);
                    (long code, string text) = handler(body);
                    responseCode = code;
                    if (downloadHandler != null) downloadHandler.text = text;
                }
                else
                {
                    isNetworkError = true;
                    error = "Cannot resolve destination host";
                }
                }
                finally { operation.isDone = true; }
            });
            return operation;
        }
    }
}
