// Stand-in for the Unity engine's web requests: WWWForm and UnityWebRequest.Post make a real
// HTTP POST through the framework's HttpClient. The setting WEB_ORIGIN_MAP="FROM=TO" sends
// requests for the origin FROM to TO instead (for a local replacement of a server).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public override bool isDone => task.IsCompleted;
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        string url;
        WWWForm form;
        long responseCode;
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Post(string uri, WWWForm form) => new UnityWebRequest { url = Map(uri), form = form };

        static string Map(string uri)
        {
            var map = Environment.GetEnvironmentVariable("WEB_ORIGIN_MAP")?.Split(new[] { '=' }, 2);
            return map != null && map.Length == 2 && uri.StartsWith(map[0]) ? map[1] + uri.Substring(map[0].Length) : uri;
        }

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation { task = Send() };

        async Task Send()
        {
            try
            {
                var response = await client.PostAsync(url, new FormUrlEncodedContent(form.fields)).ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                downloadHandler.text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (isHttpError) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.GetBaseException().Message;
            }
        }

        /// <summary>
        /// Does nothing in this stub, while Unity's Dispose releases the request and its handlers.
        /// </summary>
        public void Dispose() { }
    }
}
