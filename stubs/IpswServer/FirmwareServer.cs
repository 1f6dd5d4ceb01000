// Stand-in for the firmware list server that IPSWClient asks (DATARECOVERY_IPSW_URL points it
// here) and for the firmware files it names. The list is a data file: a JSON array of firmware
// entries with the fields of IPSWConfigModule.Model.Data; a down_url that is not absolute names a
// file under files/ beside the data file. It answers, under any base path:
//   POST <base>iosdevices?productstate=N, form producttype=<JSON array of product types>: one page
//        of the entries of those product types whose product_state is N;
//   GET  <base>iosdevices/downcount/<id>: counts one more download of the entry, answers the count;
//   GET  <base>files/<name>: the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

namespace IpswServer
{
    public class FirmwareServer
    {
        private readonly string _folder;
        private readonly JsonArray _firmware;
        private readonly HttpListener _listener = new HttpListener();

        public FirmwareServer(string dataFile)
        {
            _folder = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            _firmware = JsonNode.Parse(File.ReadAllText(dataFile)).AsArray();
        }

        /// <summary>
        /// Starts serving on 127.0.0.1; returns the base address IPSWClient takes.
        /// </summary>
        public string Start(int port)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Thread thread = new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = _listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Serve(context);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return "http://127.0.0.1:" + port + "/api/";
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            int files = path.IndexOf("/files/", StringComparison.Ordinal);
            int count = path.IndexOf("/iosdevices/downcount/", StringComparison.Ordinal);
            try
            {
                if (request.HttpMethod == "POST" && path.EndsWith("/iosdevices"))
                {
                    string form = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                    List<string> types = JsonSerializer.Deserialize<List<string>>(HttpUtility.ParseQueryString(form)["producttype"]);
                    Reply(context, 200, "application/json", Encoding.UTF8.GetBytes(List(request.Url, types, request.QueryString["productstate"])));
                }
                else if (count >= 0)
                {
                    JsonNode entry = Find(path.Substring(count + "/iosdevices/downcount/".Length));
                    if (entry == null)
                    {
                        Reply(context, 404, "text/plain", new byte[0]);
                        return;
                    }
                    int downloads;
                    lock (_firmware)
                    {
                        downloads = (int)entry["down_count"] + 1;
                        entry["down_count"] = downloads;
                    }
                    Reply(context, 200, "text/plain", Encoding.UTF8.GetBytes(downloads.ToString()));
                }
                else if (files >= 0 && File.Exists(Path.Combine(_folder, "files", Path.GetFileName(path))))
                {
                    Reply(context, 200, "application/octet-stream", File.ReadAllBytes(Path.Combine(_folder, "files", Path.GetFileName(path))));
                }
                else
                {
                    Reply(context, 404, "text/plain", new byte[0]);
                }
            }
            catch (Exception ex)
            {
                Reply(context, 400, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
            }
        }

        private JsonNode Find(string id)
        {
            return _firmware.FirstOrDefault(e => e["id"].ToString() == id);
        }

        private string List(Uri url, List<string> types, string productState)
        {
            JsonArray data = new JsonArray();
            lock (_firmware)
            {
                foreach (JsonNode entry in _firmware)
                {
                    if (types.Contains(entry["product_type"].ToString())
                        && (productState == null || entry["product_state"].ToString() == productState))
                    {
                        JsonNode copy = entry.DeepClone();
                        copy["down_url"] = new Uri(url, entry["down_url"].ToString()).ToString();
                        data.Add(copy);
                    }
                }
            }
            string page = url.GetLeftPart(UriPartial.Path);
            JsonObject reply = new JsonObject();
            reply["current_page"] = 1;
            reply["data"] = data;
            reply["first_page_url"] = page + "?page=1";
            reply["from"] = data.Count > 0 ? 1 : 0;
            reply["last_page"] = 1;
            reply["last_page_url"] = page + "?page=1";
            reply["next_page_url"] = null;
            reply["path"] = page;
            reply["per_page"] = data.Count;
            reply["prev_page_url"] = null;
            reply["to"] = data.Count;
            reply["total"] = data.Count;
            return reply.ToJsonString();
        }

        private static void Reply(HttpListenerContext context, int status, string type, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
