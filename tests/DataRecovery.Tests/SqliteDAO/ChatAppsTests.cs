/*
 * Builds backups holding a WhatsApp and a Line chat database plus their attachment files, then
 * runs the app readers on them. The tests check how chats get their names, members, pictures and
 * attachments, and how messages are ordered. Each test clears ManifestManager's shared data after
 * building its backup, so the reader loads this backup's manifest. The [Collection] attribute
 * keeps these tests from running alongside the other readers that share that manifest.
 */
using System;
using System.IO;
using System.Linq;
using SqliteDAO.DeviceData;
using ToolsBag.BackupTools;
using Xunit;

namespace DataRecovery.Tests.SqliteDAO
{
    [Collection(BackupReaders.Name)]
    public class ChatAppsTests
    {
        private const string WhatsApp = "AppDomainGroup-group.net.whatsapp.WhatsApp.shared";
        /// <summary>
        /// Line's app group domain and the per-user store folder under it; the database and the
        /// attachments both live below these.
        /// </summary>
        internal const string Line = "AppDomainGroup-group.com.linecorp.line";
        internal const string LineStore = "Library/Application Support/PrivateStore/P_u1/";

        /// <summary>
        /// Chat 1 links through ZMID 'g1' to the group "Family". Chat 2 has user 1 (Ann) as its
        /// only member through Z_1MEMBERS. Chat 2's messages are inserted with 103 before 102,
        /// though 102 has the earlier timestamp.
        /// </summary>
        internal const string LineDb = @"
create table ZCHAT(Z_PK integer primary key, ZTYPE integer, ZUNREAD integer, ZLASTUPDATED timestamp, ZLASTMESSAGE varchar, ZMID varchar);
create table ZGROUP(Z_PK integer primary key, ZID varchar, ZNAME varchar, ZPICTURESTATUS varchar);
create table Z_1MEMBERS(Z_1CHATS integer, Z_12MEMBERS integer);
create table ZUSER(Z_PK integer primary key, ZUSERTYPE integer, ZNAME varchar, ZPICTUREURL varchar);
create table ZMESSAGE(Z_PK integer primary key, ZCONTENTTYPE integer, ZREADCOUNT integer, ZSENDSTATUS integer, ZCHAT integer, ZSENDER integer,
  ZTIMESTAMP timestamp, ZID varchar, ZMESSAGETYPE varchar, ZTEXT varchar, ZCONTENTMETADATA blob);
insert into ZCHAT values(1, 2, 0, 1500000200000, 'Hi all', 'g1'), (2, 0, 1, 1500000100000, 'Photo', 'u2');
insert into ZGROUP values(1, 'g1', 'Family', '0');
insert into Z_1MEMBERS values(2, 1);
insert into ZUSER values(1, 0, 'Ann', '/ann.jpg');
insert into ZMESSAGE values(1, 0, 1, 1, 1, null, 1500000200000, '101', null, 'Hi all', null),
  (3, 1, 0, 1, 2, 1, 1500000100000, '103', null, null, null), (2, 0, 0, 1, 2, 1, 1500000000000, '102', null, 'Look', null);";

        [Fact]
        public void WhatsAppChatsAreReadWithTheirMembersAttachmentsAndPictures()
        {
            var backup = new BackupFolder(manifestDb: true);
            // Chat 1 is a one-to-one chat with Ann. Chat 2 is a group with group info 1. Chat 3
            // and its only message have no dates. Messages are inserted out of date order, and
            // message 2, sent by the user, has no text and points to media item 1.
            backup.AddDatabase(WhatsApp, "ChatStorage.sqlite", @"
create table ZWACHATSESSION(Z_PK integer primary key, ZSESSIONTYPE integer, ZUNREADCOUNT integer, ZLASTMESSAGE integer, ZGROUPINFO integer,
  ZLASTMESSAGEDATE timestamp, ZCONTACTJID varchar, ZPARTNERNAME varchar);
create table ZWAGROUPMEMBER(Z_PK integer primary key, ZISADMIN integer, ZCHATSESSION integer, ZCONTACTNAME varchar, ZMEMBERJID varchar);
create table ZWAGROUPINFO(Z_PK integer primary key, ZCHATSESSION integer, ZCREATIONDATE timestamp, ZCREATORJID varchar, ZPICTUREID varchar, ZPICTUREPATH varchar);
create table ZWAMESSAGE(Z_PK integer primary key, ZMESSAGESTATUS integer, ZMESSAGETYPE integer, ZCHATSESSION integer, ZISFROMME integer,
  ZMEDIAITEM integer, ZMESSAGEDATE timestamp, ZFROMJID varchar, ZTOJID varchar, ZPUSHNAME varchar, ZSTANZAID varchar, ZTEXT varchar);
create table ZWAMEDIAITEM(Z_PK integer primary key, ZFILESIZE integer, ZMESSAGE integer, ZMEDIALOCALPATH varchar, ZMEDIAURL varchar, ZTITLE varchar,
  ZVCARDNAME varchar, ZVCARDSTRING varchar, ZXMPPTHUMBPATH varchar);
insert into ZWACHATSESSION values(1, 0, 0, 2, null, 500000100, '15550001@s.whatsapp.net', 'Ann'), (2, 1, 1, 3, 1, 500000200, '15550009-1400000000@g.us', 'Team'),
  (3, 0, 0, 4, null, null, '15550003@s.whatsapp.net', 'Cy');
insert into ZWAGROUPMEMBER values(1, 1, 2, 'Ann', '15550001@s.whatsapp.net'), (2, 0, 2, 'Bob', '15550002@s.whatsapp.net');
insert into ZWAGROUPINFO values(1, 2, 400000000, '15550001@s.whatsapp.net', 'P1', 'Media/Profile/15550009-1400000000-777.thumb');
insert into ZWAMESSAGE values(2, 1, 1, 1, 1, 1, 500000100, null, '15550001@s.whatsapp.net', null, 'S2', null),
  (1, 1, 0, 1, 0, null, 500000000, '15550001@s.whatsapp.net', null, 'Ann', 'S1', 'Hello'),
  (3, 1, 0, 2, 0, null, 500000200, '15550002@s.whatsapp.net', null, 'Bob', 'S3', 'Hi team'),
  (4, 1, 0, 3, 0, null, null, '15550003@s.whatsapp.net', null, 'Cy', 'S4', 'Undated');
insert into ZWAMEDIAITEM values(1, 2, 2, 'Media/15550001@s.whatsapp.net/a/b/IMG-1.jpg', null, null, null, null, 'Media/15550001@s.whatsapp.net/a/b/IMG-1.thumb'),
  (2, 1, 3, 'Media/15550009-1400000000@g.us/c/d/AUD-1.opus', null, null, null, null, null);");
            // Media paths in the database start at "Media/", but the files are stored under
            // "Message/Media/"; the reader is expected to find them there.
            backup.AddFile(WhatsApp, "Message/Media/15550001@s.whatsapp.net/a/b/IMG-1.jpg", new byte[] { 1, 2 });
            backup.AddFile(WhatsApp, "Message/Media/15550001@s.whatsapp.net/a/b/IMG-1.thumb", new byte[] { 3 });
            backup.AddFile(WhatsApp, "Message/Media/15550009-1400000000@g.us/c/d/AUD-1.opus", new byte[] { 6 });
            // No table names this file; the assertion on Ann's chat image shows the reader finds
            // her picture by her number.
            backup.AddFile(WhatsApp, "Media/Profile/15550001-1450000000.thumb", new byte[] { 4 });
            backup.AddFile(WhatsApp, "Media/Profile/15550009-1400000000-777.thumb", new byte[] { 5 });
            ManifestManager.CreateInstence().CleanData();

            var whatsApp = new WhatsAppDataDAL(new Version(11, 0), backup.Path);
            // The database is opened first; QueryDataBaseData then reads the chats from it.
            Assert.True(whatsApp.InitNormalDataBase(backup.Path));
            Assert.True(whatsApp.QueryDataBaseData());

            var ann = whatsApp.WAChatItemList[0];
            Assert.Equal(("Ann", "Ann(+15550001)"), (ann.ContactNames, ann.ContactJid));
            Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(ann.ChatImage));
            // Message 1 ("Hello") comes before message 2 even though it was inserted after, so
            // messages are ordered by date. The text-less message reads as an empty string.
            Assert.Equal(new[] { "Hello", "" }, ann.MsgModelList.Select(m => m.MsgText));
            var picture = ann.MsgModelList[1].MsgAttachList.Single();
            // The title is the last part of the media path; the size 2 matches both ZFILESIZE and
            // the file's length.
            Assert.Equal(("IMG-1.jpg", 2), (picture.AttachTitle, picture.AttachFileSize));
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(picture.RealAttachLocalPath));
            // RealAttachLocalPath is the media file and RealPath the thumbnail from
            // ZXMPPTHUMBPATH.
            Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(picture.RealPath));

            // a group lists its members, the admin as such, and takes its picture from the group's information
            var team = whatsApp.WAChatItemList[1];
            // The admin member is listed as "admin" instead of by name, and each member is given
            // with a "+" and the number part of their JID.
            Assert.Equal(("Team", "admin(+15550001), Bob(+15550002)"), (team.ContactNames, team.ContactJid));
            Assert.Equal(new[] { "Ann", "Bob" }, team.GroupmemberlList.Select(m => m.ContactName));
            // The group's picture comes from ZPICTUREPATH in its group info row.
            Assert.Equal(new byte[] { 5 }, File.ReadAllBytes(team.ChatImage));
            Assert.Equal("Hi team", team.MsgModelList.Single().MsgText);
            // a recording without a thumbnail, and a chat and message without dates
            Assert.Equal(new byte[] { 6 }, File.ReadAllBytes(team.MsgModelList.Single().MsgAttachList.Single().RealAttachLocalPath));
            var undated = whatsApp.WAChatItemList[2].MsgModelList.Single();
            // A missing date reads as 0 and does not fail the read.
            Assert.Equal(("Undated", 0m), (undated.MsgText, undated.MsgDate));
        }

        [Fact]
        public void LineChatsAreReadWithTheirMembersAndAttachments()
        {
            var backup = new BackupFolder(manifestDb: true);
            backup.AddDatabase(Line, LineStore + "Messages/Line.sqlite", LineDb);
            string thumbnail = backup.AddFile(Line, LineStore + "Message Attachments/u2/103.thumb", new byte[] { 4 });
            string photo = backup.AddFile(Line, LineStore + "Message Attachments/u2/103", new byte[] { 1, 2, 3 });
            ManifestManager.CreateInstence().CleanData();

            var line = new LineDataDAL(new Version(12, 0), backup.Path);
            Assert.True(line.InitNormalDataBase(backup.Path));
            Assert.True(line.QueryDataBaseData());

            // a group is named after its group, a one-to-one chat after its member
            Assert.Equal(new[] { "Family", "Ann" }, line.LineChatItemList.Select(c => c.ZNAME));
            var ann = line.LineChatItemList[1];
            Assert.Equal(("/ann.jpg", 1), (ann.ZPictureUrl, ann.ZUnRead));
            // Message 102 comes before 103 because of its earlier timestamp, not its insert order.
            Assert.Equal(new[] { "102", "103" }, ann.MsgModelList.Select(m => m.ZID));
            var attachment = ann.MsgModelList[1].MsgAttachment;
            // The attachment is found under the chat's ZMID folder by message ID, the thumbnail
            // carries a ".thumb" suffix, and the size 3 is the file's length.
            Assert.Equal((photo, thumbnail, 3L), (attachment.AttachLocalPath, attachment.AttachThumbPath, attachment.AttachFileSize));
        }
    }
}
