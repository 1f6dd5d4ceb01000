/*
 * Builds a small calendar database in a temporary backup folder and reads it with two readers that
 * split its items by entity_type: rows of type 2 go to CalendarDataDAL and rows of type 3 go to
 * ReminderDataDAL. Each reader needs InitNormalDataBase on the folder to succeed before
 * QueryDataBaseData fills its list.
 */
using System;
using System.Linq;
using SqliteDAO.DeviceData;
using Xunit;

namespace DataRecovery.Tests.SqliteDAO
{
    [Collection(BackupReaders.Name)]
    public class CalendarTests
    {
        /// <summary>
        /// Items 1 and 2 are events (entity_type 2) in calendar 1, and items 3 and 4 are reminders
        /// (entity_type 3) in the task calendar. The Dentist event reaches location 1 through
        /// location_id. Each reminder reaches its location only through Alarm: alarm 1 belongs to
        /// item 3, and Location 2 points at alarm 1. MediatorTests reuses this script.
        /// </summary>
        internal const string CalendarDb = @"
create table Store(ROWID integer primary key, name text);
create table Calendar(ROWID integer primary key, title text, flags integer, store_id integer);
create table CalendarItem(ROWID integer primary key, summary text, description text, creation_date real, start_date real, end_date real,
  completion_date real, all_day integer, url text, entity_type integer, location_id integer, calendar_id integer);
create table Alarm(ROWID integer primary key, calendaritem_owner_id integer);
create table Location(ROWID integer primary key, title text, alarm_owner_id integer);
insert into Store values(1, 'Default');
insert into Calendar values(1, 'Home', 0, 1), (2, 'DEFAULT_TASK_CALENDAR_NAME', 0, 1);
insert into CalendarItem values(1, 'Dentist', 'check-up', 500000000, 600000000, 600003600, null, 0, null, 2, 1, 1),
  (2, '', null, null, 600010000, 600013600, null, 0, null, 2, null, 1),
  (3, 'Buy milk', null, 590000000, 600100000, null, null, 0, null, 3, null, 2),
  (4, 'Call Ann', null, 590000100, null, null, 600200000, 0, null, 3, null, 2);
insert into Alarm values(1, 3), (2, 4);
insert into Location values(1, 'Main St clinic', null), (2, 'Grocer', 1), (3, 'Office', 2);";

        [Fact]
        public void EventsAndRemindersAreReadWithTheirLocations()
        {
            var backup = new BackupFolder();
            backup.AddDatabase("HomeDomain", "Library/Calendar/Calendar.sqlitedb", CalendarDb);

            var calendar = new CalendarDataDAL(new Version(9, 0));
            Assert.True(calendar.InitNormalDataBase(backup.Path));
            Assert.True(calendar.QueryDataBaseData());
            // an event without a summary and the reminders are left out
            var dentist = calendar.CalendarItemList.Single();
            Assert.Equal(("Dentist", "check-up", "Main St clinic"), (dentist.Summary, dentist.Description, dentist.Location));
            // The times come back as the stored reals, with no conversion to dates.
            Assert.Equal((600000000d, 600003600d), (dentist.StartTime, dentist.EndTime));

            var reminders = new ReminderDataDAL(new Version(9, 0));
            Assert.True(reminders.InitNormalDataBase(backup.Path));
            Assert.True(reminders.QueryDataBaseData());
            // each reminder takes the location of its own alarm
            Assert.Equal(new[] { ("Buy milk", "Grocer"), ("Call Ann", "Office") }, reminders.ReminderItemList.Select(r => (r.Summary, r.Location)));
            // Item 4 has no start date, and its creation and completion reals are kept as stored.
            Assert.Equal((590000100d, 600200000d), (reminders.ReminderItemList[1].CreationDate, reminders.ReminderItemList[1].CompletionTime));
            Assert.All(reminders.ReminderItemList, r => Assert.True(r.IsReminder));
        }
    }
}
