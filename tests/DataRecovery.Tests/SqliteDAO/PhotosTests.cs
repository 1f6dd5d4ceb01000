/*
 * Builds a backup folder holding a Photos.sqlite database of four assets, plus backup copies of
 * two asset files and one thumbnail. It then runs PhotoDataDAL over that folder and checks the
 * photo list it produces. InitNormalDataBase must succeed before QueryDataBaseData fills
 * PhotoItemList.
 */
using System;
using System.Linq;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsBag.BackupTools;
using Xunit;

namespace DataRecovery.Tests.SqliteDAO
{
    /// <summary>
    /// The shared collection makes xUnit run this class one test at a time with the other backup
    /// reader tests, not in parallel.
    /// </summary>
    [Collection(BackupReaders.Name)]
    public class PhotosTests
    {
        [Fact]
        public void PhotosAreReadWithTheirFilesAndThumbnails()
        {
            var backup = new BackupFolder();
            // Row 4 is the only asset with ZSAVEDASSETTYPE 1 instead of 3, so it is the one the
            // reader drops. Row 3 has ZTRASHEDSTATE 1 and gets no file below.
            backup.AddDatabase("CameraRollDomain", "Media/PhotoData/Photos.sqlite", @"
create table ZGENERICASSET(Z_PK integer primary key, ZHEIGHT integer, ZWIDTH integer, ZKIND integer, ZSAVEDASSETTYPE integer, ZDATECREATED timestamp,
  ZMODIFICATIONDATE timestamp, ZTRASHEDSTATE integer, ZDIRECTORY varchar, ZFILENAME varchar, ZUUID varchar);
create table ZADDITIONALASSETATTRIBUTES(Z_PK integer primary key, ZASSET integer, ZORIGINALFILESIZE integer);
insert into ZGENERICASSET values(1, 3024, 4032, 0, 3, 500000000, 500000100, 0, 'DCIM/100APPLE', 'IMG_0001.JPG', 'AB12-CD34'),
  (2, 1080, 1920, 1, 3, 500000200, 500000200, 0, 'DCIM/100APPLE', 'IMG_0002.MOV', 'EF56'),
  (3, 10, 10, 0, 3, 500000300, 500000300, 1, 'DCIM/100APPLE', 'IMG_0003.JPG', '77'),
  (4, 10, 10, 0, 1, 500000400, 500000400, 0, 'DCIM/100APPLE', 'IMG_0004.JPG', '88');
insert into ZADDITIONALASSETATTRIBUTES values(1, 1, 2500000), (2, 2, 9000000);");
            string photo = backup.AddFile("CameraRollDomain", "Media/DCIM/100APPLE/IMG_0001.JPG", new byte[] { 0xFF, 0xD8 });
            string thumbnail = backup.AddFile("CameraRollDomain", "Media/PhotoData/Thumbnails/V2/DCIM/100APPLE/IMG_0001.JPG/5005.JPG", new byte[] { 0xFF });
            string video = backup.AddFile("CameraRollDomain", "Media/DCIM/100APPLE/IMG_0002.MOV", new byte[] { 0 });
            // Runs after the files are added and before PhotoDataDAL is built, so any manifest
            // data held by that instance is cleared before this backup is read.
            ManifestManager.CreateInstence().CleanData();

            var photos = new PhotoDataDAL(new Version(9, 3), backup.Path, false);
            Assert.True(photos.InitNormalDataBase(backup.Path));
            Assert.True(photos.QueryDataBaseData());

            // only the saved types of the camera roll, photo stream and library are read
            Assert.Equal(new[] { "IMG_0001.JPG", "IMG_0002.MOV", "IMG_0003.JPG" }, photos.PhotoItemList.Select(p => p.Name));
            PhotoModel first = photos.PhotoItemList[0];
            Assert.Equal(("/DCIM/100APPLE/IMG_0001.JPG", photo, thumbnail), (first.Path, first.BackupPath, first.BackupThumbnailPath));
            // ZWIDTH 4032 and ZHEIGHT 3024 map straight across. The size 2500000 comes from the
            // ZADDITIONALASSETATTRIBUTES row whose ZASSET is 1, and the UUID loses its dash.
            Assert.Equal((4032, 3024, 2500000L, PhotoType.CameroRoll, "AB12CD34"), (first.Width, first.Height, first.FileSize, first.Type, first.PhotoUUID));
            Assert.Equal(500000000d, first.CreatTime);
            // ZKIND 1 marks row 2 as a video.
            Assert.Equal((true, video), (photos.PhotoItemList[1].IsVideo, photos.PhotoItemList[1].BackupPath));
            // a photo in the trash counts as deleted; one whose file isn't in the backup has no file
            Assert.Equal(new[] { false, false, true }, photos.PhotoItemList.Select(p => p.IsDeletedPhoto));
            Assert.Empty(photos.PhotoItemList[2].BackupPath);
        }
    }
}
