// Stand-in for the Unity engine: UnityEngine.Networking.UnityWebRequest (plain: no network; a request fails with "Cannot resolve destination host").
using System;
using System.Collections.Generic;

// A sent request finishes at the end of the next frame with a connection error.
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
        UnityWebRequestAsyncOperation operation;
        int sentFrame;
        bool disposed;

        UnityWebRequest() { }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest { downloadHandler = new DownloadHandler() };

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

        void Finish(string message)
        {
            inFlight.Remove(this);
            result = Result.ConnectionError; error = message; responseCode = 0;
            operation.Complete();
        }

        internal static void Reset() => inFlight.Clear();
        // Called at the end of each frame.
        internal static void FinishPending()
        {
            foreach (UnityWebRequest r in inFlight.ToArray())
                if (Time.frameCount > r.sentFrame) r.Finish("Cannot resolve destination host");
        }
    }
}
