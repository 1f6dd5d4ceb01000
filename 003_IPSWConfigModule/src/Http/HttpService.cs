/*
 * Thin IHttpService over WebClient: headers added to an instance go out with every later GET or
 * POST made on it.
 */
using System.Net;

namespace IPSWConfigModule.Http
{
    public class HttpService : WebClient,IHttpService
    {
        public void AddHeader(string key, string value)
        {
            this.Headers.Add(key, value);
        }

        public string GET(string url)
        {
            return this.DownloadString(url);
        }

        public string POST(string url, string data)
        {
            return UploadString(url, data);
        }
    }
}
