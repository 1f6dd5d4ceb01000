/*
 * Builds sms.db with a one-to-one SMS chat and a group iMessage chat in a backup folder. It checks
 * that SMSDataDAL reads each chat's messages and their attachments as files in the backup. Through
 * MatchContactName, it also checks names and pictures taken from the address book. The second test
 * sets up the same data behind a Manifest.db and reads it with a 10.3 reader. Both tests clear the
 * shared manifest before building the reader.
 */
using System;
using System.IO;
using System.Linq;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsBag.BackupTools;
using ToolsBag.Tool;
using Xunit;

namespace DataRecovery.Tests.SqliteDAO
{
    [Collection(BackupReaders.Name)]
    public class MessagesTests
    {
        /// <summary>
        /// Chat 1 joins message 2 before message 1, yet message 1 is expected first, so the join
        /// order does not set the message order. Message 2 is sent by me, its text is the single
        /// character 65532, and it has attachment 1. Message 3, in chat9 from handle 2, stores its
        /// date as 610000000000000000 and is expected as 610000000 seconds. Other test files reuse
        /// SmsDb.
        /// </summary>
        internal const string SmsDb = @"
create table chat(ROWID integer primary key, guid text, style integer, chat_identifier text, service_name text, room_name text, account_login text);
create table handle(ROWID integer primary key, id text);
create table chat_handle_join(chat_id integer, handle_id integer);
create table message(ROWID integer primary key, text text, handle_id integer, service text, subject text, date integer, date_read integer,
  is_delivered integer, is_finished integer, cache_has_attachments integer, is_read integer, is_sent integer, is_from_me integer);
create table chat_message_join(chat_id integer, message_id integer);
create table attachment(ROWID integer primary key, guid text, created_date integer, start_date integer, filename text, uti text,
  mime_type text, transfer_state integer, is_outgoing integer);
create table message_attachment_join(message_id integer, attachment_id integer);
insert into chat values(1, 'SMS;-;+15550001', 45, '+15550001', 'SMS', null, 'E:me'), (2, 'iMessage;+;chat9', 43, 'chat9', 'iMessage', 'chat9', 'E:me');
insert into handle values(1, '+15550001'), (2, '+15550002');
insert into chat_handle_join values(1, 1), (2, 1), (2, 2);
insert into message values(1, 'See you at 8', 1, 'SMS', null, 600000000, 600000100, 1, 1, 0, 1, 0, 0),
  (2, char(65532), 0, 'SMS', null, 600000200, 0, 1, 1, 1, 0, 1, 1),
  (3, 'Hi all', 2, 'iMessage', null, 610000000000000000, 0, 1, 1, 0, 1, 0, 0);
insert into chat_message_join values(1, 2), (1, 1), (2, 3);
insert into attachment values(1, 'AT-1', 600000200, 600000200, '~/Library/SMS/Attachments/ab/12/AT-1/IMG_0001.JPG', 'public.jpeg', 'image/jpeg', 5, 1);
insert into message_attachment_join values(2, 1);";

        /// <summary>
        /// Only the full-text search content table is created; docid 7 carries Ann Lee's number and
        /// docid 8 carries Bob Ray's.
        /// </summary>
        private const string AddressBook = @"
create table ABPersonFullTextSearch_content(docid integer, c0First text, c1Last text, c2Middle text, c15Phone text, c16Email text);
insert into ABPersonFullTextSearch_content values(7, 'Ann', 'Lee', '', '+15550001', ''), (8, 'Bob', 'Ray', '', '+15550002', '');";

        [Fact]
        public void ChatsAreReadWithTheirMessagesAttachmentsAndContactNames()
        {
            var backup = new BackupFolder();
            backup.AddDatabase("HomeDomain", "Library/SMS/sms.db", SmsDb);
            backup.AddDatabase("HomeDomain", "Library/AddressBook/AddressBook.sqlitedb", AddressBook);
            // The thumbnail's record_id 7 matches Ann's docid, and the one-to-one chat is expected
            // to carry this picture.
            backup.AddDatabase("HomeDomain", "Library/AddressBook/AddressBookImages.sqlitedb",
                "create table ABThumbnailImage(record_id integer, format integer, data blob); insert into ABThumbnailImage values(7, 0, x'FFD8FF')");
            // The attachment row's filename begins with ~/Library/SMS/Attachments. The file sits
            // at that path without "~/" in MediaDomain, and AttachFilePath must equal the path
            // AddFile returns.
            string picture = backup.AddFile("MediaDomain", "Library/SMS/Attachments/ab/12/AT-1/IMG_0001.JPG", new byte[] { 1, 2, 3 });
            ManifestManager.CreateInstence().CleanData();

            var sms = new SMSDataDAL(new Version(9, 0), backup.Path);
            Assert.True(sms.InitNormalDataBase(backup.Path));
            Assert.True(sms.QueryDataBaseData());
            // MatchContactName runs after the query and fills the ContactName and ImageBytes
            // asserted below.
            sms.MatchContactName();

            Assert.Equal(2, sms.SMSItemList.Count);
            SMSChatModel ann = sms.SMSItemList.Single(c => c.ChatIdentifier == "+15550001");
            Assert.Equal("Ann Lee", ann.ContactName);
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, ann.ImageBytes);
            Assert.Equal(new[] { "See you at 8", "\uFFFC" }, ann.MsgModelList.Select(m => m.MsgText));
            // Dates are compared as text in this format, built with Tools.ConvertHightToTime from
            // the stored seconds.
            Assert.Equal(Tools.ConvertHightToTime(600000000).ToString("yyyy-MM-dd HH:mm:ss"), ann.MsgModelList[0].MsgDateText);
            Assert.Equal(0, ann.MsgModelList[0].IsFromMe);
            MessageModel sent = ann.MsgModelList[1];
            Assert.Equal(1, sent.IsFromMe);
            Assert.True(sent.IsTextMedia);
            AttachDetailModel file = sent.AttachmentList.Single().AttachDetailList.Single();
            Assert.Equal("IMG_0001.JPG", file.FileName);
            Assert.Equal(picture, file.AttachFilePath);
            Assert.Equal(AttachmentType.Image, file.AttachmentMenu);

            // a group chat is named after all its members, and each message after its sender
            SMSChatModel group = sms.SMSItemList.Single(c => c.ChatIdentifier == "chat9");
            // A one-to-one chat name keeps the space between first and last name. Group names and
            // the sender name drop it, and group names join members with commas.
            Assert.Equal("AnnLee,BobRay", group.ContactName);
            MessageModel hi = group.MsgModelList.Single();
            Assert.Equal("BobRay", hi.PhoneNumber);
            Assert.Equal(Tools.ConvertHightToTime(610000000).ToString("yyyy-MM-dd HH:mm:ss"), hi.MsgDateText);
        }

        [Fact]
        public void AnIos10BackupIsFoundThroughManifestDb()
        {
            var backup = new BackupFolder(manifestDb: true);
            backup.AddDatabase("HomeDomain", "Library/SMS/sms.db", SmsDb);
            string picture = backup.AddFile("MediaDomain", "Library/SMS/Attachments/ab/12/AT-1/IMG_0001.JPG", new byte[] { 1, 2, 3 });
            ManifestManager.CreateInstence().CleanData();

            // A 10.3 reader on this folder finds sms.db and the attachment through Manifest.db.
            var sms = new SMSDataDAL(new Version(10, 3), backup.Path);
            Assert.True(sms.InitNormalDataBase(backup.Path));
            Assert.True(sms.QueryDataBaseData());

            MessageModel sent = sms.SMSItemList.Single(c => c.ChatIdentifier == "+15550001").MsgModelList[1];
            AttachDetailModel file = sent.AttachmentList.Single().AttachDetailList.Single();
            Assert.Equal(picture, file.AttachFilePath);
            // the file's properties come from its archive in Manifest.db
            ManifestDataModel entry = ManifestManager.CreateInstence().MbFileModelList.Single(m => m.FileBackUpPath == picture);
            // FileLength 3 is the three bytes written by AddFile.
            Assert.Equal((3L, 0x81A4), (entry.MbFileRecord.FileLength, (int)entry.MbFileRecord.Mode));
        }
    }
}
