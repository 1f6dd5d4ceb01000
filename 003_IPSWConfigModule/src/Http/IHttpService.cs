/*
 * Contract for string GET and POST requests with custom headers.
 */
namespace IPSWConfigModule.Http
{
    public interface IHttpService
    {
        void AddHeader(string key, string value);
        string POST(string url, string data);
        string GET(string url);
    }
}
