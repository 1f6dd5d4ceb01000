/*
 * Treats a folder named by DATARECOVERY_DEVICE_FOLDER as the connected phone. Each test writes
 * Lockdown.plist and a Media folder into a new folder, points the variable at it and starts
 * DeviceListener. It then waits for the events and checks device info, file listing and copying,
 * app documents, restart, read failures and the DFU-to-ramdisk restore. Listener events are
 * collected into static queues that are never cleared, so every check filters by serial number or
 * skips entries from earlier tests. RamdiskTests shares the collection because both classes set
 * the same process-wide variables.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DeviceConnector;
using DeviceConnector.Applications;
using DeviceConnector.RestoreIPSW;
using ToolsBag.Plist;
using Xunit;

namespace DataRecovery.Tests.DeviceConnector
{
    /// <summary>
    /// The phone is a folder (DATARECOVERY_DEVICE_FOLDER) that DeviceListener finds; the tests of
    /// this class run one after another, each with its own phone.
    /// </summary>
    [Collection("Phone stand-in")]
    public class DeviceTests
    {
        /// <summary>
        /// These queues are shared by all tests and only ever grow. They are concurrent because the
        /// handlers may enqueue from threads other than the test's.
        /// </summary>
        private static readonly ConcurrentQueue<iDevice> connected = new ConcurrentQueue<iDevice>();
        private static readonly ConcurrentQueue<iDevice> disconnected = new ConcurrentQueue<iDevice>();
        private static readonly ConcurrentQueue<string> failed = new ConcurrentQueue<string>();
        private static readonly ConcurrentQueue<string> modes = new ConcurrentQueue<string>();
        /// <summary>
        /// Set by the recovery-mode handler and later passed as the device handle to the restore
        /// call in the DFU test.
        /// </summary>
        private static IntPtr recoveryDevice;

        /// <summary>
        /// Subscribing once in the static constructor gives one handler per event however many
        /// tests run. Subscribing per test would record each event several times.
        /// </summary>
        static DeviceTests()
        {
            DeviceListener.Connected += (sender, e) => connected.Enqueue((iDevice)sender);
            DeviceListener.Disconnected += (sender, e) => disconnected.Enqueue((iDevice)sender);
            DeviceListener.ConnectFailedEvent += msgID => failed.Enqueue(msgID);
            DeviceListener.RecoveryModeEnter += (sender, e) => recoveryDevice = (IntPtr)sender;
            DeviceListener.DfuConnect += (sender, e) => modes.Enqueue("DfuConnect");
            DeviceListener.DfuDisconnect += (sender, e) => modes.Enqueue("DfuDisconnect");
            DeviceListener.RamdiskConnect += (sender, e) => modes.Enqueue("RamdiskConnect");
        }

        /// <summary>
        /// Polls every 50 ms for up to 20 seconds and returns quietly on timeout, leaving the
        /// assertion that follows to fail.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>Makes a phone folder with these lockdown values (or this text) and plugs it in.</summary>
        private static string PlugInPhone(string serial, Dictionary<string, object> values, string lockdownText = null)
        {
            string folder = TestEnvironment.NewFolder();
            // The serial and a fixed unique device id are written into the caller's dictionary, so
            // the passed-in dictionary is modified.
            values["SerialNumber"] = serial;
            values["UniqueDeviceID"] = "00008030abcdef0123456789abcdef0123456789";
            PListReadWrite.writeBinary(values, Path.Combine(folder, "Lockdown.plist"));
            // When text is given it overwrites the plist just written, which is how the failure
            // test gets an unreadable Lockdown.plist.
            if (lockdownText != null)
            {
                File.WriteAllText(Path.Combine(folder, "Lockdown.plist"), lockdownText);
            }
            Directory.CreateDirectory(Path.Combine(folder, "Media"));
            Environment.SetEnvironmentVariable("DATARECOVERY_DEVICE_FOLDER", folder);
            // The variable must be set before ListenForEvents is called, and the listener is
            // started again for every phone.
            DeviceListener.ListenForEvents(Configure.getInstence());
            return folder;
        }

        /// <summary>
        /// Waits until at least count connections with this serial have been seen and returns the
        /// newest one, so a reconnect is found by asking for 2.
        /// </summary>
        private static iDevice Connected(string serial, int count = 1)
        {
            WaitFor(() => connected.Count(d => d.SerialNumber == serial) >= count);
            return connected.Last(d => d.SerialNumber == serial);
        }

        [Fact]
        public void APluggedInPhoneIsAnnouncedWithWhatItsLockdownValuesSay()
        {
            PlugInPhone("F2LN1", new Dictionary<string, object>
            {
                { "DeviceName", "Anna's iPhone" }, { "DeviceClass", "iPhone" }, { "ProductType", "iPhone6,1" },
                { "ProductVersion", "7.1.2" }, { "TotalDiskCapacity", 16000000000L }, { "TotalDataAvailable", 5123456789L },
                { "BarreyCharging", true }, { "WillEncrypt", true }
            });

            iDevice device = Connected("F2LN1");
            Assert.Equal(ConnetTypeEnum.Normal, device.ConnectType);
            iDeviceInfo info = device.DeviceInfo;
            Assert.Equal("Anna's iPhone", info.DeviceName);
            Assert.Equal(DeviceTypeEnum.iPhone, info.DeviceType);
            Assert.Equal(DeviceFamily.iPhone_5S, info.Family);
            Assert.Equal("7.1.2", info.Version);
            Assert.Equal(16000000000L, info.TotalDiskCapacity);
            Assert.Equal(5123456789L, info.TotalDataAvailable);
            Assert.True(info.BarreyCharging);
            // CurrentCapacity is expected to be 100 even though the plist sets no battery level.
            Assert.Equal(100, info.CurrentCapacity);
            // The expected firewire id is the first sixteen characters of the unique device id,
            // upper-cased.
            Assert.Equal("00008030ABCDEF01", info.FirewireId);
            // WillEncrypt set to true makes the backup encryption check report true.
            Assert.True(device.GetDeviceBackUpEncryption());
        }

        [Fact]
        public void ThePhonesFilesAreListedAndCopiedAndAnAppsDocumentsReachedThroughItsConnection()
        {
            string phone = PlugInPhone("F2LN2", new Dictionary<string, object> { { "ProductVersion", "7.0.4" } });
            // Bytes 0 to 2 are FF D8 FF, the JPEG start marker, so the header check has something
            // to find. Every other byte equals its own index.
            byte[] photo = Enumerable.Range(0, 100).Select(i => (byte)(i == 0 ? 0xFF : i == 1 ? 0xD8 : i == 2 ? 0xFF : i)).ToArray();
            TestEnvironment.AddFile(phone, "Media/DCIM/100APPLE/IMG_0001.JPG", photo);
            TestEnvironment.AddFile(phone, "Media/Books/Books.plist", new byte[] { 1, 2, 3 });
            PListReadWrite.writeBinary(new Dictionary<string, object> { { "CFBundleDisplayName", "Notes X" }, { "CFBundleIconFiles", new List<object> { "Icon", "Icon@2x.png" } } },
                Path.Combine(Directory.CreateDirectory(Path.Combine(phone, "Applications/com.x.notes/Notes.app")).FullName, "Info.plist"));
            TestEnvironment.AddFile(phone, "Applications/com.x.notes/Documents/todo.txt", new byte[] { 7, 7 });
            TestEnvironment.AddFile(phone, "Applications/com.x.notes/Notes.app/Icon@2x.png", new byte[] { 0x89, 0x50 });
            iDevice device = Connected("F2LN2");

            // Device paths are relative to the phone's Media folder, so /DCIM/100APPLE maps to
            // Media/DCIM/100APPLE.
            List<iDeviceFileInfo> photos = device.GetItemsInDirectory("/DCIM/100APPLE/", DirectoryItems.FilesOnly);
            iDeviceFileInfo item = Assert.Single(photos);
            Assert.Equal("IMG_0001.JPG", item.Name);
            Assert.Equal("/DCIM/100APPLE/IMG_0001.JPG", item.Path);
            Assert.Equal(FileType.File, item.Type);
            Assert.Equal(100, item.Size);
            // LastEdited counts seconds from the reference date subtracted here. It must be within
            // ten minutes of now, because the file was just written.
            Assert.True(Math.Abs(item.LastEdited - (DateTime.UtcNow - new DateTime(2001, 1, 1)).TotalSeconds) < 600);
            // Backslashes are accepted as path separators.
            Assert.True(device.ItemExists("\\DCIM\\100APPLE\\IMG_0001.JPG"));
            Assert.StartsWith("FFD8FF", device.GetFileHeaderHex(item.Path));
            string copy = Path.Combine(TestEnvironment.NewFolder(), "IMG_0001.JPG");
            device.CopyFileFromDevice(item.Path, copy);
            Assert.Equal(photo, File.ReadAllBytes(copy));

            List<ApplicationEntry> apps = new ApplicationManager(device).ParseAppList();
            ApplicationEntry app = Assert.Single(new VerifyAppInfo(device).StartVerifyApp(apps));
            Assert.Equal("com.x.notes", app.AppKey);
            Assert.Equal("Notes X", app.AppName);
            Assert.Equal(new byte[] { 0x89, 0x50 }, app.AppIcon);
            // Before AppConnection the root is the Media folder, so the app's documents are not
            // reachable. While connected, "/" is the app's folder, and FilesOnly still lists its
            // two folders with type Directory. Closing the connection restores the Media root.
            Assert.False(device.ItemExists("/Documents/todo.txt"));
            Assert.True(device.AppConnection(app.AppKey));
            Assert.Equal(new[] { "Documents", "Notes.app" }, device.GetItemsInDirectory("/", DirectoryItems.FilesOnly).Select(f => f.Name));
            Assert.Equal(FileType.Directory, device.GetItemsInDirectory("/", DirectoryItems.FilesOnly)[0].Type);
            Assert.True(device.ItemExists("/Documents/todo.txt"));
            device.CloseAppConnection();
            Assert.False(device.ItemExists("/Documents/todo.txt"));
            Assert.True(device.ItemExists("/Books/Books.plist"));
            // An app that is not installed cannot be connected.
            Assert.False(device.AppConnection("com.not.installed"));
        }

        [Fact]
        public void RegularFilesLeaveOutFoldersAndAFolderSizeCountsWhatItsSubfoldersHold()
        {
            string phone = PlugInPhone("F2LN3", new Dictionary<string, object> { { "ProductVersion", "7.0.4" } });
            TestEnvironment.AddFile(phone, "Media/iTunes_Control/Ringtones/a.m4r", new byte[10]);
            TestEnvironment.AddFile(phone, "Media/iTunes_Control/Ringtones/Old/b.m4r", new byte[20]);
            TestEnvironment.AddFile(phone, "Media/iTunes_Control/Ringtones/Old/Older/c.m4r", new byte[30]);
            iDevice device = Connected("F2LN3");

            // All lists folders and files by name, so "Old" comes before "a.m4r". RegularFiles
            // drops the folder, and a missing path gives an empty list.
            Assert.Equal(new[] { "Old", "a.m4r" }, device.GetItemsInDirectory("/iTunes_Control/Ringtones", DirectoryItems.All).Select(f => f.Name));
            Assert.Equal(new[] { "a.m4r" }, device.GetItemsInDirectory("/iTunes_Control/Ringtones", DirectoryItems.RegularFiles).Select(f => f.Name));
            Assert.Empty(device.GetItemsInDirectory("/iTunes_Control/Missing", DirectoryItems.All));
            // GetFolderSize adds to the value passed in and counts nested subfolders: 5 + 10 + 20
            // + 30 = 65.
            long length = 5;
            device.GetFolderSize("/iTunes_Control/Ringtones", ref length);
            Assert.Equal(65, length);
        }

        [Fact]
        public void ARestartedPhoneIsAnnouncedGoneAndBackAndAClosedOneIsNotAnnouncedAgain()
        {
            PlugInPhone("F2LN4", new Dictionary<string, object> { { "ProductVersion", "7.0.4" } });
            iDevice device = Connected("F2LN4");

            // The restart must run init, restart, then close. It must lead to a Disconnected event
            // for this device and a second Connected event with a new iDevice for the same serial.
            Assert.True(device.InitRestartDeviceSpringBoard());
            device.RestartUserDevice();
            device.CloseRestartDeviceconnect();
            WaitFor(() => disconnected.Contains(device));
            Assert.Contains(device, disconnected);
            iDevice back = Connected("F2LN4", 2);
            Assert.NotSame(device, back);

            // After CloseConnection the test waits 1.5 seconds and checks that no third Connected
            // event arrives for this serial.
            DeviceListener.CloseConnection(back);
            Thread.Sleep(1500);
            Assert.Equal(2, connected.Count(d => d.SerialNumber == "F2LN4"));
        }

        [Fact]
        public void APhoneWhoseLockdownValuesCantBeReadIsReportedAsFailedOnce()
        {
            // The failure queue is shared, so only its growth during this test is counted.
            int before = failed.Count;
            PlugInPhone("F2LN5", new Dictionary<string, object>(), "not a plist");

            WaitFor(() => failed.Count > before);
            // The extra wait checks that the failure is reported exactly once and that the phone
            // is never announced as connected.
            Thread.Sleep(1500);
            Assert.Equal(before + 1, failed.Count);
            Assert.DoesNotContain(connected, d => d.SerialNumber == "F2LN5");
        }

        [Fact]
        public unsafe void APhoneInDfuModeIsAnnouncedAndTheRestoreBootsItsRamdiskFromTheFirmwareFiles()
        {
            // A file named DFU in the phone folder makes the listener report the phone in DFU mode
            // rather than as a normal connection.
            string phone = TestEnvironment.NewFolder();
            TestEnvironment.AddFile(phone, "DFU", new byte[0]);
            string firmware = TestEnvironment.NewFolder();
            Dictionary<string, object> manifest = new Dictionary<string, object>();
            // Each of the five boot components gets an Info/Path entry pointing at a 10-byte file.
            // The entries sit under BuildIdentities, first identity, Manifest.
            foreach (string component in new[] { "iBSS", "iBEC", "DeviceTree", "RestoreRamDisk", "RestoreKernelCache" })
            {
                manifest[component] = new Dictionary<string, object> { { "Info", new Dictionary<string, object> { { "Path", "Firmware/" + component } } } };
                TestEnvironment.AddFile(firmware, "Firmware/" + component, new byte[10]);
            }
            PListReadWrite.writeBinary(new Dictionary<string, object> { { "BuildIdentities", new List<object> { new Dictionary<string, object> { { "Manifest", manifest } } } } },
                Path.Combine(firmware, "BuildManifest.plist"));
            // A new empty ramdisk folder is set up before listening starts. While the phone is in
            // DFU mode, creating an SFTP client throws IOException.
            Environment.SetEnvironmentVariable("DATARECOVERY_RAMDISK_FOLDER", TestEnvironment.NewFolder());
            Environment.SetEnvironmentVariable("DATARECOVERY_DEVICE_FOLDER", phone);
            int before = modes.Count;
            DeviceListener.ListenForEvents(Configure.getInstence());
            WaitFor(() => modes.Skip(before).Contains("DfuConnect"));
            Assert.Throws<IOException>(() => new SFTPClient());

            // The firmware folder path is pinned as a char pointer for the restore call. The call
            // also receives the device handle captured by the recovery-mode handler.
            fixed (char* bundle = firmware)
            {
                RestoreIPSWBase.AMRestorePerformRecoveryModeRestore(recoveryDevice, bundle);
            }
            WaitFor(() => modes.Skip(before).Contains("RamdiskConnect"));
            // Only this test's events are compared, and they must be DFU connect, DFU disconnect
            // and ramdisk connect, in that order. After that an SFTP client connects and finds the
            // root.
            Assert.Equal(new[] { "DfuConnect", "DfuDisconnect", "RamdiskConnect" }, modes.Skip(before));
            Assert.True(new SFTPClient().Exsit("/"));
        }
    }
}
