// Stand-in for the Unity engine: UnityEngine.Networking.UnityWebRequest, and a small working replacement of the web
// servers the game asks (the update server): with a web folder set (KOSANADAM_WEB), a GET of https://HOST/PATH answers
// 200 with the bytes of FOLDER/HOST/PATH, or 404 when there is no such file. Without one there is no network, and a
// request fails with "Cannot resolve destination host". It holds no content of its own.
using System;
using System.Collections.Generic;
using System.IO;

// A sent request finishes at the end of the next frame.
namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] data = new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(data);
        public void Dispose() { }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        static readonly List<UnityWebRequest> inFlight = new List<UnityWebRequest>();
        internal static string webFolder;
        UnityWebRequestAsyncOperation operation;
        int sentFrame;
        bool disposed;
        string url;

        UnityWebRequest() { }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri, downloadHandler = new DownloadHandler() };

        public int timeout { get; set; }
        public int redirectLimit { get; set; } = 32;
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public ulong downloadedBytes => (ulong)(downloadHandler?.data.Length ?? 0);
        public DownloadHandler downloadHandler { get; set; }
        public string error { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (disposed) throw new ArgumentNullException("self", "The UnityWebRequest has been disposed.");
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            sentFrame = Time.frameCount;
            inFlight.Add(this);
            return operation;
        }

        public void Abort() { if (operation != null && !operation.isDone) Finish("Request aborted"); }
        public void Dispose() { Abort(); disposed = true; downloadHandler?.Dispose(); }

        void Finish(string message, long code = 0, byte[] body = null)
        {
            inFlight.Remove(this);
            result = message == null ? Result.Success : code == 0 ? Result.ConnectionError : Result.ProtocolError;
            error = message; responseCode = code;
            if (body != null && downloadHandler != null) downloadHandler.data = body;
            operation.Complete();
        }

        // Answers from the web folder: the file FOLDER/HOST/PATH for https://HOST/PATH.
        void Answer()
        {
            if (webFolder == null || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || uri.Scheme != Uri.UriSchemeHttps) { Finish("Cannot resolve destination host"); return; }
            string file = Path.Combine(webFolder, uri.Host, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
            if (File.Exists(file)) Finish(null, 200, File.ReadAllBytes(file));
            else Finish("HTTP/1.1 404 Not Found", 404);
        }

        internal static void Reset() => inFlight.Clear();
        // Called at the end of each frame.
        internal static void FinishPending()
        {
            foreach (UnityWebRequest r in inFlight.ToArray())
                if (Time.frameCount > r.sentFrame) r.Answer();
        }
    }
}
