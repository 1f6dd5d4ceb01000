/*
 * Serves a five-entry firmware catalogue from a FirmwareServer on a free loopback port. The
 * model's list must hold only matching product types whose product_state is 60 and win_state is
 * "60", newest version first. The download counter must increase by one per submission and return
 * the new count. After the server stops, the list is empty and the submission returns -1.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using IPSWConfigModule;
using IPSWConfigModule.Model;
using IpswServer;
using Xunit;

namespace DataRecovery.Tests.IPSWConfigModule
{
    // the firmware server's address is one setting for the whole run: its tests run one at a time
    [Collection("Firmware server")]
    public class IpswConfigTests
    {
        /// <summary>
        /// Builds one catalogue entry in the server's JSON layout, with down_url
        /// "files/fw{id}.ipsw" and byte_size "1234.0", which yields Size 1234.
        /// </summary>
        private static string Entry(int id, string productType, string version, int productState, string winState, int downCount)
        {
            return "{\"id\":" + id + ",\"model\":\"\",\"product_type\":\"" + productType + "\",\"product_describe\":\"\",\"product_model\":\"N51AP\","
                + "\"version\":\"" + version + "\",\"product_name\":\"iPhone 5s\",\"down_url\":\"files/fw" + id + ".ipsw\",\"types\":0,"
                + "\"down_count\":" + downCount + ",\"sizes\":\"\",\"sort\":\"1\",\"product_state\":" + productState + ",\"is_setup\":0,"
                + "\"byte_size\":\"1234.0\",\"ios_version\":\"" + version + "\",\"md5\":\"abc\",\"win_state\":\"" + winState + "\"}";
        }

        [Fact]
        public void TheServersFirmwareForTheModelComesNewestFirstAndItsDownloadCountBack()
        {
            string folder = TestEnvironment.NewFolder();
            string dataFile = Path.Combine(folder, "firmware.json");
            File.WriteAllText(dataFile, "[" + string.Join(",",
                Entry(1, "iPhone6,1", "7.0.6", 60, "60", 7),
                Entry(2, "iPhone6,1", "7.1.2", 60, "60", 0),
                Entry(3, "iPhone6,1", "7.1", 60, "0", 0),
                Entry(4, "iPhone6,1", "7.1.1", 0, "60", 0),
                Entry(5, "iPhone5,2", "7.1.2", 60, "60", 0)) + "]");
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            FirmwareServer server = new FirmwareServer(dataFile);
            Environment.SetEnvironmentVariable("DATARECOVERY_IPSW_URL", server.Start(port));

            var list = IPSWConfig.GetIPSWConfigList("iPhone6,1", "iPhone 5s");
            // Entry 3 (win_state "0"), entry 4 (product_state 0) and entry 5 (another model) drop
            // out, leaving 7.1.2 ahead of 7.0.6.
            Assert.Equal(new[] { "7.1.2", "7.0.6" }, list.Select(m => m.FirmwareVersion));
            IPSWConfigModel newest = list[0];
            Assert.Equal(2, newest.FirmwareID);
            Assert.Equal("iPhone 5s", newest.FirmwareModel);
            Assert.Equal(1234, newest.Size);
            // The download address is the server's base address, then "/api/", then down_url.
            Assert.Equal("http://127.0.0.1:" + port + "/api/files/fw2.ipsw", newest.DownloadURL);
            IPSWClient client = new IPSWClient();
            // Entry 1 starts with down_count 7, so two submissions return 8 and then 9.
            Assert.Equal(8, client.SubmitIPSWDowncount("1"));
            Assert.Equal(9, client.SubmitIPSWDowncount("1"));
            // An empty product type returns no entries.
            Assert.Empty(IPSWConfig.GetIPSWConfigList("", "iPhone 5s"));

            server.Stop();
            Assert.Empty(IPSWConfig.GetIPSWConfigList("iPhone6,1", "iPhone 5s"));
            Assert.Equal(-1, client.SubmitIPSWDowncount("1"));
        }
    }
}
