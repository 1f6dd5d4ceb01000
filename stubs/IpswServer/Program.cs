// Starts the firmware list server stand-in: IpswServer [data file] [port]
using System;
using System.IO;
using System.Threading;

namespace IpswServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string dataFile = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "firmware.json");
            int port = args.Length > 1 ? int.Parse(args[1]) : 8090;
            string address = new FirmwareServer(dataFile).Start(port);
            Console.WriteLine("Firmware server: DATARECOVERY_IPSW_URL=" + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
