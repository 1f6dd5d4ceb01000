/*
 * Checks the licence state of a fresh machine. The registration plist lives under the test root,
 * the trial quota is written to it, and keys put into it by hand do not register the program.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using ToolsBag.Plist;
using ToolsBag.RegisterInfo;
using Xunit;

namespace DataRecovery.Tests.ToolsBag
{
    public class LicenceAndTracingTests
    {
        /// <summary>
        /// Polls every 50 ms for up to 20 seconds and returns quietly on timeout, leaving the
        /// failure to the asserts that follow.
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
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
            // Masking keeps the first four characters and turns each remaining one into a dot, so
            // 11 characters give four plus seven. The hide variant masks all three characters of
            // abc.
            Assert.Equal("1380●●●●●●●", SoftwareInfo.SetNoRegisterValueMethod("13800138000"));
            Assert.Equal("●●●", SoftwareInfo.SetNoRegisterValueHideMethod("abc"));

            // no start time of the program is known: the stricter quota of 10 a day applies
            WaitFor(() => SoftwareInfo.TodayImportExportCount == 10);
            Assert.True(SoftwareInfo.IsStartupLitmit);
            Assert.Equal(10, SoftwareInfo.TodayImportExportCount);
            Assert.Equal(1, SoftwareInfo.TodayConvertCount);
            var config = (Dictionary<string, object>)PListReadWrite.readPlist(regPlist);
            Assert.Equal(AppNameEnum.PhoneRescue.ToString(), config["ProductName"]);
            // The plist stores the quota of 10 as TransTab, and it reads back as a long.
            Assert.Equal(10L, config["TransTab"]);
            Assert.IsType<DateTime>(config["LastTime"]);

            // CheckConfigRegPlist rereads the file after each edit. Neither the serial key fields
            // nor an Activate flag with a RegisterKey turn IsRegister on.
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
    }
}
