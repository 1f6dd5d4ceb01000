/*
 * Runs the firmware download end to end. A zipped firmware file and a JSON catalogue entry
 * carrying its MD5 are written to a new server folder, and a FirmwareServer is started on a free
 * loopback port. The downloader program runs on a helper thread that answers on the "DownLoadFile"
 * pipe. The test looks up the model's firmware info, sends a download request over the pipe and
 * polls until it completes, then checks the hash and unzips the result. It repeats the request for
 * a missing file and finally sends "quit" so the helper thread ends.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using DataRecovery.Ipsw;
using DataRecovery.Utilities;
using IpswServer;
using Xunit;

namespace DataRecovery.Tests.DataRecovery
{
    /// <summary>
    /// The firmware of the phone's model from the firmware server stand-in, downloaded through the
    /// pipe "DownLoadFile" by the LoadIpsw stand-in, checked and unzipped.
    /// </summary>
    [Collection("Firmware server")]
    public class FirmwareTests
    {
        /// <summary>
        /// Each message gets its own connect, write, read and close, so the answer returned is the
        /// single read that follows this message.
        /// </summary>
        private static string Exchange(IInterProcessConnection pipe, string message)
        {
            pipe.Connect();
            pipe.Write(message);
            string answer = pipe.Read();
            pipe.Close();
            return answer;
        }

        /// <summary>
        /// Polls up to 200 times, 50 ms apart, which is about ten seconds, and returns the first
        /// answer that starts with "Completed:". Every other answer must start with "Progress:". On
        /// timeout it returns an empty string, which makes the caller's equality assertion fail.
        /// </summary>
        private static string WaitForCompletion(IInterProcessConnection pipe)
        {
            for (int i = 0; i < 200; i++)
            {
                string answer = Exchange(pipe, "progress");
                if (answer.StartsWith("Completed:"))
                {
                    return answer;
                }
                Assert.StartsWith("Progress:", answer);
                Thread.Sleep(50);
            }
            return "";
        }

        [Fact]
        public void TheModelsFirmwareIsDownloadedThroughThePipeCheckedAndUnzipped()
        {
            string server = TestEnvironment.NewFolder();
            string zip = Path.Combine(Directory.CreateDirectory(Path.Combine(server, "files")).FullName, "iPhone6,1_7.1.2_Restore.ipsw");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry("BuildManifest.plist").Open()))
            {
                writer.Write("<plist/>");
            }
            string md5;
            using (MD5 hash = MD5.Create())
            {
                // The hash is rendered as lower-case hex with the dashes removed, so "A1-B2"
                // becomes "a1b2". The catalogue receives it upper-cased, which is why the later
                // comparison lowers both sides.
                md5 = BitConverter.ToString(hash.ComputeHash(File.ReadAllBytes(zip))).Replace("-", "").ToLower();
            }
            File.WriteAllText(Path.Combine(server, "firmware.json"), "[{\"id\":1,\"model\":\"\",\"product_type\":\"iPhone6,1\",\"product_describe\":\"\","
                + "\"product_model\":\"N51AP\",\"version\":\"7.1.2\",\"product_name\":\"iPhone 5s\",\"down_url\":\"files/iPhone6,1_7.1.2_Restore.ipsw\","
                + "\"types\":0,\"down_count\":0,\"sizes\":\"\",\"sort\":\"1\",\"product_state\":60,\"is_setup\":0,\"byte_size\":\"\","
                + "\"ios_version\":\"7.1.2\",\"md5\":\"" + md5.ToUpper() + "\",\"win_state\":\"60\"}]");
            // Binding to port 0 lets the system pick a free port, which is read and then released
            // so the server can take it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            FirmwareServer firmwareServer = new FirmwareServer(Path.Combine(server, "firmware.json"));
            // The server's base address is put into DATARECOVERY_IPSW_URL before the lookup and
            // the helper start, so any code that reads that variable reaches this server.
            Environment.SetEnvironmentVariable("DATARECOVERY_IPSW_URL", firmwareServer.Start(port));
            // The helper program runs on its own thread with this argument as given, and it keeps
            // answering the pipe until "quit" is sent.
            Thread helper = new Thread(() => LoadIpsw.Program.Main(new[] { "calriVioDownload" }));
            helper.Start();

            IpswInfo info = IpswInfoHelper.GetIpswInfo("iPhone6,1");
            Assert.True(info.CanEnterRamdisk);
            Assert.Equal("iPhone6,1_7.1.2_Restore", info.IpswFolderName);
            IInterProcessConnection pipe = new ClientPipeConnection("DownLoadFile", ".");
            // The "ready" exchange is the handshake that must succeed before any download request
            // is sent.
            Assert.Equal("ready", Exchange(pipe, "ready"));
            // The request is a small plist naming the local target path and the firmware URL taken
            // from the looked-up info.
            string request = "<?xml version=\"1.0\" encoding=\"utf-8\"?><plist><FilePath>" + info.DownloadLoacalPath + "</FilePath><URI>" + info.Url + "</URI></plist>";
            Assert.Equal("Downloding", Exchange(pipe, request));
            Assert.Equal("Completed:success", WaitForCompletion(pipe));
            Assert.Equal(info.Md5.ToLower(), CommonTool.GetMd5(info.DownloadLoacalPath).ToLower());
            string folder = Path.GetDirectoryName(info.DownloadLoacalPath);
            // Unzipping into the download's own folder must produce a folder named after
            // IpswFolderName, and that path must equal FileDirectory.
            Assert.True(CommonTool.UnMakeZipFolder(info.DownloadLoacalPath, info.IpswFolderName, folder, null));
            Assert.Equal(info.FileDirectory, Path.Combine(folder, info.IpswFolderName));
            Assert.True(File.Exists(Path.Combine(info.FileDirectory, "BuildManifest.plist")));

            // Pointing the URI at a file the server lacks is still accepted as "Downloding", but
            // the download must then end with "Completed:BadRequest".
            request = request.Replace("Restore.ipsw</URI>", "Missing.ipsw</URI>");
            Assert.Equal("Downloding", Exchange(pipe, request));
            Assert.Equal("Completed:BadRequest", WaitForCompletion(pipe));

            // "quit" is sent without reading an answer. Join then waits up to five seconds for the
            // helper thread to end, and only after that is the server stopped.
            pipe.Connect();
            pipe.Write("quit");
            pipe.Close();
            Assert.True(helper.Join(5000));
            firmwareServer.Stop();
        }
    }
}
