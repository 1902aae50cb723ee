// Stand-in for the Unity engine: web requests (UnityWebRequest, WWW, WWWForm) over real HTTP.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    /// <summary>
    /// Unity's web requests imitated over real HTTP through one shared HttpClient. Each WWW or
    /// request object is finished from a continuation once the response or failure arrives.
    /// </summary>
    public class WWWForm
    {
        internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        volatile bool done;

        public string text { get; private set; } = "";
        public string error { get; private set; }
        public override bool keepWaiting { get { return !done; } }

        public WWW(string url)
        {
            UnityWebRequest.Fetch(url, null).ContinueWith(t =>
            {
                text = t.Result.text;
                error = t.Result.error;
                done = true;
            });
        }

        public void Dispose()
        {
        }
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
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        string url;
        WWWForm form;

        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Post(string url, WWWForm form)
        {
            return new UnityWebRequest { url = url, form = form };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
            Fetch(url, form).ContinueWith(t =>
            {
                downloadHandler.text = t.Result.text;
                error = t.Result.error;
                isNetworkError = t.Result.network;
                isHttpError = error != null && !t.Result.network;
                op.isDone = true;
            });
            return op;
        }

        /// <summary>
        /// Does nothing, unlike Unity, where Dispose releases the request's resources.
        /// </summary>
        public void Dispose()
        {
        }

        // GET (form null) or form-urlencoded POST; UNITY_WEB_BASE replaces scheme and host.
        internal static async Task<(string text, string error, bool network)> Fetch(string url, WWWForm form)
        {
            string webBase = Environment.GetEnvironmentVariable("UNITY_WEB_BASE");
            try
            {
                if (!string.IsNullOrEmpty(webBase))
                    url = webBase.TrimEnd('/') + new Uri(url).PathAndQuery;
                using (HttpResponseMessage r = form == null ? await client.GetAsync(url) : await client.PostAsync(url, new FormUrlEncodedContent(form.fields)))
                {
                    if ((int)r.StatusCode >= 400)
                        return ("", "HTTP/1.1 " + (int)r.StatusCode + " " + r.ReasonPhrase, false);
                    return (await r.Content.ReadAsStringAsync(), null, false);
                }
            }
            catch (Exception)
            {
                return ("", "Cannot connect to destination host", true);
            }
        }
    }
}
