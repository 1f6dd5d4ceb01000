// Stand-in for LoadIpsw.exe, the firmware download helper that DownloadIpswViewModel starts and
// speaks to over the named pipe "DownLoadFile". Each exchange is one connection: the client
// writes one message (a 4-byte little-endian length, then UTF-8 text) and, except for "quit",
// reads one answer:
//   "ready"                                    -> "ready"
//   <plist><FilePath>..</FilePath><URI>..</URI></plist>
//                                              -> "Downloding", and the download of URI to
//                                                 FilePath starts
//   "progress"                                 -> "Progress:<percent>" while downloading, then
//                                                 "Completed:success", "Completed:NetworkError",
//                                                 "Completed:BadRequest", "Completed:LackSpace"
//                                                 or "Completed:Failed"
//   "quit"                                     -> no answer; the helper ends.
using System;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace LoadIpsw
{
    public static class Program
    {
        private static double _percent;

        private static string _result;

        public static void Main(string[] args)
        {
            using (NamedPipeServerStream pipe = new NamedPipeServerStream("DownLoadFile", PipeDirection.InOut, 1))
            {
                while (true)
                {
                    pipe.WaitForConnection();
                    try
                    {
                        string message = Read(pipe);
                        if (message == "quit")
                        {
                            return;
                        }
                        Write(pipe, Answer(message));
                    }
                    catch (IOException)
                    {
                    }
                    pipe.Disconnect();
                }
            }
        }

        private static string Answer(string message)
        {
            if (message == "ready")
            {
                return "ready";
            }
            if (message == "progress")
            {
                string result = _result;
                return result != null ? "Completed:" + result : "Progress:" + Math.Floor(_percent);
            }
            try
            {
                XElement plist = XElement.Parse(message);
                string path = (string)plist.Element("FilePath");
                string uri = (string)plist.Element("URI");
                _percent = 0;
                _result = null;
                new Thread(() => _result = Download(uri, path)).Start();
                return "Downloding";
            }
            catch (Exception)
            {
                return "Completed:BadRequest";
            }
        }

        private static string Download(string uri, string path)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage response = client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).Result)
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return (int)response.StatusCode >= 400 && (int)response.StatusCode < 500 ? "BadRequest" : "NetworkError";
                    }
                    long total = response.Content.Headers.ContentLength ?? 0;
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                    using (Stream source = response.Content.ReadAsStreamAsync().Result)
                    using (FileStream target = File.Create(path))
                    {
                        byte[] buffer = new byte[81920];
                        long done = 0;
                        int read;
                        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            target.Write(buffer, 0, read);
                            done += read;
                            if (total > 0)
                            {
                                _percent = done * 100.0 / total;
                            }
                        }
                    }
                    _percent = 100;
                    return "success";
                }
            }
            catch (AggregateException ex) when (ex.InnerException is HttpRequestException)
            {
                return "NetworkError";
            }
            catch (HttpRequestException)
            {
                return "NetworkError";
            }
            catch (IOException ex) when ((ex.HResult & 0xFFFF) == 112 || (ex.HResult & 0xFFFF) == 28)
            {
                return "LackSpace";
            }
            catch (Exception)
            {
                return "Failed";
            }
        }

        private static string Read(Stream pipe)
        {
            byte[] length = ReadExactly(pipe, 4);
            return Encoding.UTF8.GetString(ReadExactly(pipe, BitConverter.ToInt32(length, 0)));
        }

        private static byte[] ReadExactly(Stream pipe, int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = pipe.Read(buffer, offset, count - offset);
                if (read <= 0)
                {
                    throw new IOException("The pipe closed before the message ended.");
                }
                offset += read;
            }
            return buffer;
        }

        private static void Write(Stream pipe, string message)
        {
            byte[] data = Encoding.UTF8.GetBytes(message);
            pipe.Write(BitConverter.GetBytes(data.Length), 0, 4);
            pipe.Write(data, 0, data.Length);
            pipe.Flush();
        }
    }
}
