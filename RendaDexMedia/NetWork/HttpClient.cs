using System.IO;
using System.Net;
using System.Text;
using RendaDex.Media.Constant;

namespace RendaDex.Media.NetWork
{
    /// <summary>
    /// Plain HTTP requests to the queue, meeting and face services.
    /// </summary>
    public class HttpClient
    {
        /// <summary>
        /// GETs <paramref name="url"/> and returns the response text, read in <paramref name="encoding"/>
        /// (UTF-8 when null); null (logged) when the request fails. <paramref name="Timeout"/> is in milliseconds.
        /// </summary>
        public string Get(string url, int Timeout, Encoding encoding = null)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Timeout = Timeout;
                request.ReadWriteTimeout = Timeout;
                using (WebResponse response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), encoding ?? Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                NTrace.LogAppError(NTrace.DefaultTag, "GET {0}: {1}", url, ex.Message);
                return null;
            }
        }
    }
}
