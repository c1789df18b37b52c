// Stand-in for UnityEngine.Networking.UnityWebRequest: http(s) URLs are read with HttpClient,
// file:// URLs and plain paths from disk; the request completes before SendWebRequest returns.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError }

        /// <summary>When set, http(s) URLs are read from the file webFolder/HOST/PATH instead of the network.</summary>
        public static string webFolder;

        private static readonly HttpClient client = new HttpClient();

        public string url;
        public int timeout;
        public Result result = Result.InProgress;
        public string error;
        public DownloadHandler downloadHandler = new DownloadHandler();

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri };
        }

        public AsyncOperation SendWebRequest()
        {
            try
            {
                if (!url.StartsWith("http"))
                {
                    downloadHandler.data = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7).Split('?')[0] : url);
                }
                else if (webFolder != null)
                {
                    Uri uri = new Uri(url);
                    downloadHandler.data = File.ReadAllBytes(webFolder + "/" + uri.Host + uri.AbsolutePath);
                }
                else
                {
                    using (CancellationTokenSource cancel = new CancellationTokenSource(timeout > 0 ? timeout * 1000 : Timeout.Infinite))
                    {
                        // A non-success HTTP status throws here and ends as ConnectionError,
                        // unlike Unity, which reports it as ProtocolError.
                        HttpResponseMessage response = client.GetAsync(url, cancel.Token).Result.EnsureSuccessStatusCode();
                        downloadHandler.data = response.Content.ReadAsByteArrayAsync().Result;
                    }
                }
                result = Result.Success;
            }
            catch (Exception e)
            {
                error = e.Message;
                result = Result.ConnectionError;
            }
            return new AsyncOperation();
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity, where it releases the request's native
        /// resources.
        /// </summary>
        public void Dispose() { }
    }
}
