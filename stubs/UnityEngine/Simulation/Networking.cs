// Stand-in for the Unity engine (UnityEngine.Networking.UnityWebRequest): there is no network here, a request completes at once with a connection error.
using System;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public string url { get; set; }
        public bool isDone { get; private set; }
        public Result result { get; private set; }
        public string error { get; private set; }

        public UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Everything is set before returning. In Unity, isDone and result change only in a
            // later frame.
            isDone = true;
            result = Result.ConnectionError;
            error = "Cannot connect to destination host";
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }
}
