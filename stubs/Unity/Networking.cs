// Stand-in for the Unity engine's web requests (UnityWebRequest, UnityWebRequestTexture,
// download handlers, WWW, WWWForm), for local runs and tests. Requests are real: HTTP through
// System.Net.Http and file:// URLs read from disk, off the main thread; they count as done on the
// main thread, in the frame after the answer arrived.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] received;
    }

    /// <summary>Receives an image; texture is a Texture2D read from the bytes, or null when they are no PNG or JPEG.</summary>
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D loaded;

        public Texture2D texture
        {
            get
            {
                if (loaded == null && received != null)
                {
                    Texture2D candidate = new Texture2D(2, 2);
                    if (candidate.LoadImage(received)) loaded = candidate;
                }
                return loaded;
            }
        }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        internal static readonly HttpClient http = new HttpClient();

        private UnityWebRequestAsyncOperation operation;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }

        /// <summary>Starts the request; await the result or yield it from a coroutine.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; create a new one.");
            operation = new UnityWebRequestAsyncOperation();
            Task.Run(Transfer);
            return operation;
        }

        /// <summary>Lets go of the received bytes; a texture already read from them stays.</summary>
        public void Dispose()
        {
            if (downloadHandler != null) downloadHandler.received = null;
        }

        private async Task Transfer()
        {
            try
            {
                (long code, byte[] content) = await Fetch(url, method, null, null);
                if (code >= 400) isHttpError = true;
                if (downloadHandler != null) downloadHandler.received = content;
            }
            catch (Exception)
            {
                isNetworkError = true;
            }
            operation.Finish();
        }

        internal static string ReasonPhrase(long code)
        {
            return new HttpResponseMessage((System.Net.HttpStatusCode)code).ReasonPhrase;
        }

        // One request, off the main thread: a file:// URL is read from disk (code 200), anything
        // else goes over HTTP.
        internal static async Task<(long, byte[])> Fetch(string url, string method, byte[] body, string content_type)
        {
            Uri uri = new Uri(url);
            if (uri.IsFile)
                return (200, await File.ReadAllBytesAsync(uri.LocalPath));

            using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method ?? "GET"), uri))
            {
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body);
                    if (content_type != null)
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", content_type);
                }
                using (HttpResponseMessage response = await http.SendAsync(request))
                    return ((long)response.StatusCode, await response.Content.ReadAsByteArrayAsync());
            }
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
        }
    }
}

namespace UnityEngine
{
    /// <summary>Form fields sent url-encoded, as a browser form would.</summary>
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }

        public byte[] data
        {
            get
            {
                string encoded = string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
                return Encoding.UTF8.GetBytes(encoded);
            }
        }
    }

    /// <summary>The older web request: starts at construction (GET, or POST with a form); yield it to wait.</summary>
    public class WWW : CustomYieldInstruction
    {
        private readonly AsyncOperation operation = new AsyncOperation();
        private byte[] received;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            byte[] body = form?.data;
            string content_type = form == null ? null : "application/x-www-form-urlencoded";
            Task.Run(() => Transfer(form == null ? "GET" : "POST", body, content_type));
        }

        private async Task Transfer(string method, byte[] body, string content_type)
        {
            try
            {
                (long code, byte[] content) = await UnityWebRequest.Fetch(url, method, body, content_type);
                received = content;
                if (code >= 400) error = code + " " + UnityWebRequest.ReasonPhrase(code);
            }
            catch (Exception)
            {
                error = "Cannot connect to destination host";
            }
            operation.Finish();
        }

        public string url { get; private set; }
        public override bool keepWaiting { get { return !operation.isDone; } }
        /// <summary>Null unless the request failed.</summary>
        public string error { get; private set; }
        public string text { get { return received == null ? "" : Encoding.UTF8.GetString(received); } }
    }
}
