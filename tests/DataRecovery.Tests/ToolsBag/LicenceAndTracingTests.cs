using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ToolsBag.GoogleTracing;
using ToolsBag.Plist;
using ToolsBag.RegisterInfo;
using Xunit;

namespace DataRecovery.Tests.ToolsBag
{
    public class LicenceAndTracingTests
    {
        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void NewMachineIsUnregisteredOnTrialAndRefusesStoredKeys()
        {
            SoftwareInfo info = SoftwareInfo.getInstence();
            string regPlist = SoftwareInfo.GetRegPlistFilePath();
            Assert.StartsWith(TestEnvironment.Root, regPlist);

            Assert.False(info.IsRegister);
            Assert.Equal("1380●●●●●●●", SoftwareInfo.SetNoRegisterValueMethod("13800138000"));
            Assert.Equal("●●●", SoftwareInfo.SetNoRegisterValueHideMethod("abc"));

            // no start time of the program is known: the stricter quota of 10 a day applies
            WaitFor(() => SoftwareInfo.TodayImportExportCount == 10);
            Assert.True(SoftwareInfo.IsStartupLitmit);
            Assert.Equal(10, SoftwareInfo.TodayImportExportCount);
            Assert.Equal(1, SoftwareInfo.TodayConvertCount);
            var config = (Dictionary<string, object>)PListReadWrite.readPlist(regPlist);
            Assert.Equal("PhoneRescue", config["ProductName"]);
            Assert.Equal(10L, config["TransTab"]);
            Assert.IsType<DateTime>(config["LastTime"]);

            config["S_N_1"] = "ABCDE-12345";
            config["S_N_2"] = "FGHIJ-67890";
            PListReadWrite.writeBinary(config, regPlist);
            SoftwareInfo.CheckConfigRegPlist();
            Assert.False(info.IsRegister);

            config["Activate"] = "0";
            config["RegisterKey"] = "c3RvcmVkIGtleQ==";
            PListReadWrite.writeBinary(config, regPlist);
            SoftwareInfo.CheckConfigRegPlist();
            Assert.False(info.IsRegister);
            Assert.Equal("1380●", SoftwareInfo.SetNoRegisterValueMethod("13800"));
        }

        [Fact]
        public void TracedEventsAreSentToTheTrackerOnceMoreThanTenAreQueued()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Environment.SetEnvironmentVariable("DATARECOVERY_TRACKER_URL", "http://127.0.0.1:" + port + "/collect?");
            ConcurrentQueue<string> requests = new ConcurrentQueue<string>();
            Thread server = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        using (NetworkStream stream = client.GetStream())
                        {
                            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                            requests.Enqueue(reader.ReadLine());
                            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                            byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true };
            server.Start();

            TracingUserAction tracing = TracingUserAction.getInstence();
            for (int i = 0; i < 10; i++)
            {
                tracing.CreateActionToAnayticsLibrary(CategoryEnum.UserAction, EventAction.Click, "Scan" + i);
            }
            Thread.Sleep(500);
            Assert.Empty(requests);

            tracing.CreateActionToAnayticsLibrary(CategoryEnum.BackupFailure, "Backup Verification", "Has Wrong Record");
            WaitFor(() => requests.Count == 11);
            listener.Stop();

            string[] sent = requests.ToArray();
            Assert.Equal(11, sent.Length);
            Assert.StartsWith("GET /collect?v=1&t=event&cid=", sent[0]);
            Assert.Contains("&ec=UserAction&ea=Click&el=Scan0", sent[0]);
            Assert.Contains("&ec=BackupFailure&ea=Backup%20Verification&el=Has%20Wrong%20Record", sent[10]);
        }
    }
}
