/*
 * Checks that CallHistoryDataDAL reads the call list from two database layouts. A 9.0 reader reads
 * CallHistory.storedata, and a 6.1 reader reads the call table of call_history.db in
 * WirelessDomain. Each case builds its own backup folder and runs InitNormalDataBase before
 * QueryDataBaseData.
 */
using System;
using System.Linq;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;

namespace DataRecovery.Tests.SqliteDAO
{
    [Collection(BackupReaders.Name)]
    public class CallHistoryTests
    {
        /// <summary>
        /// Row 1 is an answered call not originated here (ZCALLTYPE 1), and row 2 is an originated
        /// call of type 8. Row 3 has a null ZADDRESS. Addresses are stored as blobs through cast.
        /// MediatorTests reuses this script.
        /// </summary>
        internal const string CallHistoryStoredata = @"
create table ZCALLRECORD(Z_PK integer primary key, Z_ENT integer, Z_OPT integer, ZANSWERED integer, ZCALLTYPE integer, ZFACE_TIME_DATA integer,
  ZNUMBER_AVAILABILITY integer, ZORIGINATED integer, ZREAD integer, ZDATE real, ZDURATION real, ZADDRESS blob, ZISO_COUNTRY_CODE text, ZUNIQUE_ID text);
insert into ZCALLRECORD values(1, 2, 1, 1, 1, null, 0, 0, 1, 600000000, 65, cast('+15550001' as blob), 'us', 'U-1'),
  (2, 2, 1, 0, 8, null, 0, 1, 1, 600000100, 0, cast('ann@example.org' as blob), 'us', 'U-2'),
  (3, 2, 1, 0, 1, null, 0, 0, 1, 600000200, 0, null, 'us', 'U-3');";

        [Fact]
        public void CallsAreReadFromCallHistoryStoredataAndFromCallHistoryDb()
        {
            var backup = new BackupFolder();
            backup.AddDatabase("HomeDomain", "Library/CallHistoryDB/CallHistory.storedata", CallHistoryStoredata);
            var calls = new CallHistoryDataDAL(new Version(9, 0));
            Assert.True(calls.InitNormalDataBase(backup.Path));
            Assert.True(calls.QueryDataBaseData());

            // a record without an address is left out
            Assert.Equal(new[] { "+15550001", "ann@example.org" }, calls.CallHistoryList.Select(c => c.Address));
            Assert.Equal(new[] { CallingFlags.IncomingCall, CallingFlags.OutgoingFaceTime }, calls.CallHistoryList.Select(c => c.CallingType));
            // Date stays the stored real, and the ZDURATION of 65 comes back as 65.
            Assert.Equal((600000000d, 65), (calls.CallHistoryList[0].Date, calls.CallHistoryList[0].Duration));

            // a call without a date is read with a date of 0, and the calls after it are still read
            var undated = new BackupFolder();
            // The string "600000000, 65" occurs only in row 1, so only that row's date becomes
            // null.
            undated.AddDatabase("HomeDomain", "Library/CallHistoryDB/CallHistory.storedata", CallHistoryStoredata.Replace("600000000, 65", "null, 65"));
            var undatedCalls = new CallHistoryDataDAL(new Version(9, 0));
            Assert.True(undatedCalls.InitNormalDataBase(undated.Path));
            Assert.True(undatedCalls.QueryDataBaseData());
            Assert.Equal(new[] { 0d, 600000100d }, undatedCalls.CallHistoryList.Select(c => c.Date));

            var oldBackup = new BackupFolder();
            oldBackup.AddDatabase("WirelessDomain", "Library/CallHistory/call_history.db", @"
create table call(ROWID integer primary key, address text, date integer, duration integer, flags integer, id integer, country_code text,
  read integer, face_time_data blob);
insert into call values(1, '+15550002', 1300000000, 0, 4, -1, '310', 1, null), (2, '+15550003', 1300000100, 42, 5, -1, '310', 1, null);");
            // With version 6.1 the same reader takes its calls from call_history.db, and flags 4
            // and 5 are expected as MissedCall and OutgoingCall.
            var oldCalls = new CallHistoryDataDAL(new Version(6, 1));
            Assert.True(oldCalls.InitNormalDataBase(oldBackup.Path));
            Assert.True(oldCalls.QueryDataBaseData());

            Assert.Equal(new[] { "+15550002", "+15550003" }, oldCalls.CallHistoryList.Select(c => c.Address));
            Assert.Equal(new[] { CallingFlags.MissedCall, CallingFlags.OutgoingCall }, oldCalls.CallHistoryList.Select(c => c.CallingType));
            // Row 2's integer duration of 42 passes through unchanged.
            Assert.Equal(42, oldCalls.CallHistoryList[1].Duration);
        }
    }
}
