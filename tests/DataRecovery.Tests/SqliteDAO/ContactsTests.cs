/*
 * Builds an address book and its images database in a backup folder. It checks that ContactDataDAL
 * joins each person with the phone, email and address values stored against its ROWID, and with
 * its thumbnail.
 */
using System;
using System.Linq;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;

namespace DataRecovery.Tests.SqliteDAO
{
    [Collection(BackupReaders.Name)]
    public class ContactsTests
    {
        /// <summary>
        /// Person 1 has three multi-values: property 3 is a phone, 4 an email and 5 an address. The
        /// address value is empty, and its parts sit in ABMultiValueEntry under parent_id 12. A
        /// label of 1 or 2 picks the first or second ABMultiValueLabel row, and an entry key of 1
        /// to 3 picks Street, City or ZIP. Person 2 has only nulls. MediatorTests reuses this
        /// script.
        /// </summary>
        internal const string AddressBookDb = @"
create table ABPerson(ROWID integer primary key, First text, Middle text, Last text, DisplayName text, Nickname text, Organization text,
  Department text, JobTitle text, Note text, Birthday text);
create table ABMultiValue(UID integer primary key, record_id integer, property integer, identifier integer, label integer, value text);
create table ABMultiValueLabel(value text);
create table ABMultiValueEntryKey(value text);
create table ABMultiValueEntry(parent_id integer, key integer, value text);
insert into ABPerson values(1, 'Ann', null, 'Lee', null, null, 'Acme', null, null, null, null), (2, null, null, null, null, null, null, null, null, null, null);
insert into ABMultiValue values(10, 1, 3, 0, 1, '+15550001'), (11, 1, 4, 0, 2, 'ann@example.org'), (12, 1, 5, 0, 2, '');
insert into ABMultiValueLabel values('_$!<Mobile>!$_'), ('_$!<Home>!$_');
insert into ABMultiValueEntryKey values('Street'), ('City'), ('ZIP');
insert into ABMultiValueEntry values(12, 1, '1 Main St'), (12, 2, 'Springfield'), (12, 3, '12345');";

        [Fact]
        public void ContactsAreReadWithTheirPhoneEmailAddressAndImage()
        {
            var backup = new BackupFolder();
            backup.AddDatabase("HomeDomain", "Library/AddressBook/AddressBook.sqlitedb", AddressBookDb);
            // Only ABThumbnailImage has a row, for record 1, so the image asserted below comes
            // from the thumbnail table.
            backup.AddDatabase("HomeDomain", "Library/AddressBook/AddressBookImages.sqlitedb", @"
create table ABFullSizeImage(record_id integer, data blob);
create table ABThumbnailImage(record_id integer, format integer, data blob);
insert into ABThumbnailImage values(1, 0, x'FFD8FF');");

            var contacts = new ContactDataDAL(new Version(9, 0));
            Assert.True(contacts.InitNormalDataBase(backup.Path));
            Assert.True(contacts.QueryDataBaseData());

            // a contact with neither a name nor values is left out
            ContactModel ann = contacts.ContactItemList.Single();
            Assert.Equal("Ann", ann.FirstName);
            Assert.Equal("Lee", ann.LastName);
            Assert.Equal("Acme", ann.Company);
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, ann.Image);
            ContactDetailModel phone = ann.ContactDetailList.Single(d => d.ContentType == ContactContentType.Phone);
            // The stored label "_$!<Mobile>!$_" is expected as "mobile": its wrapper is stripped
            // and it is lower-cased.
            Assert.Equal(("+15550001", "mobile"), (phone.Value, phone.Label));
            ContactDetailModel email = ann.ContactDetailList.Single(d => d.ContentType == ContactContentType.Email);
            Assert.Equal(("ann@example.org", "home"), (email.Value, email.Label));
            ContactDetailModel address = ann.ContactDetailList.Single(d => d.ContentType == ContactContentType.Address);
            Assert.Equal(("1 Main St", "Springfield", "12345"), (address.Street, address.City, address.PotalCode));
        }
    }
}
