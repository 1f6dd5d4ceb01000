/*
 * Builds Bookmarks.db and History.db in their two backup domains and checks what BookmarkDataDAL
 * and SafariHistoryDataDAL read from them. Each reader needs InitNormalDataBase before
 * QueryDataBaseData.
 */
using System;
using System.Linq;
using SqliteDAO.DeviceData;
using Xunit;

namespace DataRecovery.Tests.SqliteDAO
{
    [Collection(BackupReaders.Name)]
    public class SafariTests
    {
        /// <summary>
        /// Rows 1 and 2 are folders with no url, and row 5 repeats row 3's url under the same
        /// parent, so only rows 3 and 4 become bookmarks.
        /// </summary>
        internal const string BookmarksDb = @"
create table bookmarks(id integer primary key, parent integer, type integer, title text, url text, order_index integer);
insert into bookmarks values(1, null, 1, 'Root', null, 0), (2, 1, 1, 'News', null, 0),
  (3, 2, 0, 'Daily', 'https://news.example/', 0), (4, 1, 0, 'Mail', 'https://mail.example/', 1), (5, 2, 0, 'Daily again', 'https://news.example/', 1);";

        /// <summary>
        /// Item 2 has two visits, the later at 600100000. Visit 2 names 1 as its redirect_source,
        /// which leads to the http address.
        /// </summary>
        internal const string HistoryDb = @"
create table history_items(id integer primary key, url text, domain_expansion text, visit_count integer, daily_visit_counts blob);
create table history_visits(id integer primary key, history_item integer, visit_time real, title text, redirect_source integer, redirect_destination integer);
insert into history_items values(1, 'http://shop.example/', 'shop', 3, x'03'), (2, 'https://shop.example/', 'shop', 3, x'03');
insert into history_visits values(1, 1, 600000000, null, null, 2), (2, 2, 600000001, 'Shop', 1, null), (3, 2, 600100000, 'Shop', null, null);";

        [Fact]
        public void BookmarksAndHistoryAreRead()
        {
            var backup = new BackupFolder();
            backup.AddDatabase("HomeDomain", "Library/Safari/Bookmarks.db", BookmarksDb);
            backup.AddDatabase("AppDomain-com.apple.mobilesafari", "Library/Safari/History.db", HistoryDb);

            var bookmarks = new BookmarkDataDAL(new Version(9, 0));
            Assert.True(bookmarks.InitNormalDataBase(backup.Path));
            Assert.True(bookmarks.QueryDataBaseData());
            // folders without an address and a second bookmark of the same address are left out
            Assert.Equal(new[] { ("Daily", "https://news.example/", 2), ("Mail", "https://mail.example/", 1) },
                bookmarks.BookmarkList.Select(b => (b.Title, b.Url, b.Parent)));
            // RowId is the bookmarks id, 3 for Daily, and Position is order_index, 1 for Mail.
            Assert.Equal((3, false, 1), (bookmarks.BookmarkList[0].RowId, bookmarks.BookmarkList[0].IsFolder, bookmarks.BookmarkList[1].Position));

            var history = new SafariHistoryDataDAL(new Version(9, 0));
            Assert.True(history.InitNormalDataBase(backup.Path));
            Assert.True(history.QueryDataBaseData());
            // a redirect names its source; two visits of one page count once, at the last visit
            Assert.Equal(new[] { "http://shop.example/", "https://shop.example/" }, history.SafariHistoryList.Select(h => h.RedirectDistinationUrl));
            var page = history.SafariHistoryList[1];
            // VisitCount is the stored visit_count of 3, not the two visit rows. LastVisitDate is
            // the raw visit_time of the later visit.
            Assert.Equal(("Shop", "http://shop.example/", 600100000d, 3), (page.Title, page.RedirectSourceUrl, page.LastVisitDate, page.VisitCount));
        }
    }
}
