/*
 * Copies Books.plist and Purchases.plist from a connected device into a local temp folder and
 * turns their Books arrays into BookDataModal entries. The constructor does the copy at once,
 * through an SFTP client or an iDevice handle chosen by the issftp flag. ReadPlistData must then
 * be called to fill BooksDataList. For each book it rebuilds the device path under the matching
 * root and asks the same handle for the folder size, which CommonTool turns into a display string.
 */
using ToolsBag.Plist;
using System;
using System.Collections.Generic;
using System.IO;
using DeviceConnector;
using ToolsBag.SysLog;

namespace DataRecovery.DataCenter.Books
{
    public class BooksManager
    {
        public List<BookDataModal> BooksDataList
        {
            get { return _booksDataList; }
            set { _booksDataList = value; }
        }

        /// <summary>
        /// _handle is an SFTPClient when _issftp is true and an iDevice otherwise. Every use casts
        /// it according to that flag, so a mismatched pair throws InvalidCastException.
        /// </summary>
        private object _handle;
        private bool _issftp;
        private List<BookDataModal> _booksDataList = new List<BookDataModal>();
        private string _tmpFolder;
        /// <summary>
        /// The local copies under _tmpFolder are set by CopyFileRemoteToLocal, and ReadPlistData
        /// reads each one only if it exists on disk.
        /// </summary>
        private string _booksPlistPath;
        private string _purchasesPlistPath;

        public BooksManager(object handle, bool issftp, string tmpFolder)
        {
            _handle = handle;
            _issftp = issftp;
            _tmpFolder = tmpFolder;

            LogMessager.WriteInfo("----------------Query Books Datas---------------");
            // The copy runs inside the constructor, so creating a BooksManager already accesses
            // the device.
            CopyFileRemoteToLocal();            
        }

        /// <summary>
        /// 把手机数据拷贝到本地
        /// </summary>
        private void CopyFileRemoteToLocal()
        {
            string remoteBooksPath=null;
            string remotePurchasesPath=null;

            _booksPlistPath = Path.Combine(_tmpFolder, "Books.plist");
            _purchasesPlistPath = Path.Combine(_tmpFolder, "Purchases.plist");

            //判断本地文件是否已存在，已存在删除
            if (File.Exists(_booksPlistPath))
            {
                // When the delete succeeds, a copy left from an earlier run cannot be read if the
                // device no longer has the file. A failed delete is only logged, and the method
                // carries on.
                try
                {
                    File.Delete(_booksPlistPath);
                }
                catch
                {
                    LogMessager.WriteInfo("Delete Books File Error");
                }
            }
            if (File.Exists(_purchasesPlistPath))
            {
                try
                {
                    File.Delete(_purchasesPlistPath);
                }
                catch
                {
                    LogMessager.WriteInfo("Delete Books Purchases File Error");
                }
            }

            // The SFTP branch uses full paths under /mnt2/mobile/Media, while the iDevice branch
            // uses the shorter /Books prefix. ReadPlistData repeats the same choice when it builds
            // book paths.
            if (_issftp)
            {
                SFTPClient sftp = (SFTPClient)_handle;

                //获取远程文件路径
                remoteBooksPath = "/mnt2/mobile/Media/Books/Books.plist";
                remotePurchasesPath = "/mnt2/mobile/Media/Books/Purchases/Purchases.plist";

                // Each file is copied only if it exists on the device, so either local copy may be
                // missing afterwards.
                if (sftp.Exsit(remoteBooksPath))
                {
                    sftp.DownloadFile(remoteBooksPath, _booksPlistPath);
                }
                if (sftp.Exsit(remotePurchasesPath))
                {
                    sftp.DownloadFile(remotePurchasesPath, _purchasesPlistPath);
                }
            }
            else
            {
                iDevice tempDevice = (iDevice)_handle;

                //获取远程文件路径
                remoteBooksPath = "/Books/Books.plist";
                remotePurchasesPath = "/Books/Purchases/Purchases.plist";

                if (tempDevice.ItemExists(remoteBooksPath))
                {
                    tempDevice.CopyFileFromDevice(remoteBooksPath, _booksPlistPath);
                }
                if (tempDevice.ItemExists(remotePurchasesPath))
                {
                    tempDevice.CopyFileFromDevice(remotePurchasesPath, _purchasesPlistPath);
                }
            }
        }

        /// <summary>
        /// 读取books &&　purchases plist 中的数据
        /// </summary>
        public void ReadPlistData()
        {
            // Clears earlier results, so a second call does not duplicate entries.
            if (BooksDataList.Count > 0)
            {
                BooksDataList.Clear();
            }
            if(!String.IsNullOrEmpty(_booksPlistPath) && File.Exists(_booksPlistPath))
            {
                var val = PListReadWrite.readPlist(_booksPlistPath);
                // The casts assume the plist root is a dictionary and that Books is a list of
                // dictionaries; any other shape throws InvalidCastException.
                Dictionary<String, Object> dict = (Dictionary<String, Object>)val;

                if(dict!=null && dict.Keys.Count>0 && dict.ContainsKey("Books"))
                {
                    List<object> dictlist = (List<object>)dict["Books"];
                    foreach(object obj in dictlist)
                    {
                        BookDataModal tmpbookmodel = new BookDataModal();
                        Dictionary<String,Object> dict2=(Dictionary<String,Object>)obj;

                        if(dict2.ContainsKey("Artist"))
                        {
                            String tmp = dict2["Artist"]!=null ? dict2["Artist"].ToString() : "";
                            tmpbookmodel.BooksArtist = tmp;
                        }

                        if(dict2.ContainsKey("Name"))
                        {
                            String tmp = dict2["Name"]!=null ? dict2["Name"].ToString() : "";
                            tmpbookmodel.BooksName = tmp;
                        }

                        // Joins Path under the root for the connection and turns the backslashes
                        // from Path.Combine into slashes. For example, "abc.epub" over SFTP
                        // becomes /mnt2/mobile/Media/Books/abc.epub.
                        if(dict2.ContainsKey("Path"))
                        {
                            String tmp = dict2["Path"]!=null ? dict2["Path"].ToString() : "";
                            if (_issftp)
                            {
                                tmpbookmodel.BooksPath = Path.Combine("/mnt2/mobile/Media/Books", tmp).Replace("\\","/");
                            }
                            else
                            {
                                tmpbookmodel.BooksPath = Path.Combine("/Books", tmp).Replace("\\","/");
                            }
                        }

                        // Runs for every entry, including one without a Path key, whose BooksPath
                        // is then null.
                        tmpbookmodel.BooksSize = GetEpubFolderSize(tmpbookmodel.BooksPath);
                        tmpbookmodel.BooksSizeString = DataRecovery.Utilities.CommonTool.GetFileSizeString(tmpbookmodel.BooksSize,2);

                        BooksDataList.Add(tmpbookmodel);
                    }
                }
            }
            // Purchased books go into the same list, after the Books.plist entries, with paths
            // under the Purchases subfolder.
            if(!String.IsNullOrEmpty(_purchasesPlistPath) && File.Exists(_purchasesPlistPath))
            {
                var val = PListReadWrite.readPlist(_purchasesPlistPath);
                Dictionary<String, Object> dict = (Dictionary<String, Object>)val;

                if (dict != null && dict.Keys.Count > 0 && dict.ContainsKey("Books"))
                {
                    List<object> dictlist = (List<object>)dict["Books"];
                    foreach (object obj in dictlist)
                    {
                        BookDataModal tmpbookmodel = new BookDataModal();
                        Dictionary<String, Object> dict2 = (Dictionary<String, Object>)obj;

                        if (dict2.ContainsKey("Artist"))
                        {
                            String tmp = dict2["Artist"] != null ? dict2["Artist"].ToString() : "";
                            tmpbookmodel.BooksArtist = tmp;
                        }

                        if (dict2.ContainsKey("Name"))
                        {
                            String tmp = dict2["Name"] != null ? dict2["Name"].ToString() : "";
                            tmpbookmodel.BooksName = tmp;
                        }

                        if (dict2.ContainsKey("Path"))
                        {
                            String tmp = dict2["Path"] != null ? dict2["Path"].ToString() : "";
                            if (_issftp)
                            {
                                tmpbookmodel.BooksPath = Path.Combine("/mnt2/mobile/Media/Books/Purchases", tmp).Replace("\\","/");
                            }
                            else
                            {
                                tmpbookmodel.BooksPath = Path.Combine("/Books/Purchases", tmp).Replace("\\","/");
                            }
                        }

                        tmpbookmodel.BooksSize = GetEpubFolderSize(tmpbookmodel.BooksPath);
                        tmpbookmodel.BooksSizeString = DataRecovery.Utilities.CommonTool.GetFileSizeString(tmpbookmodel.BooksSize, 2);

                        BooksDataList.Add(tmpbookmodel);
                    }
                }
            }
            LogMessager.WriteInfo("----------------Query Books Datas End---------------");
        }

        /// <summary>
        /// Asks whichever device handle is in use for the folder size through a ref value. The
        /// result is 0 if the call leaves length unchanged.
        /// </summary>
        private long GetEpubFolderSize(String bookpath)
        {
            long length = 0;
            if (_issftp)
            {
                SFTPClient sftp = (SFTPClient)_handle;
                sftp.GetFolderSize(bookpath, ref length);
            }
            else
            {
                iDevice _device = (iDevice)_handle;
                _device.GetFolderSize(bookpath, ref length);
            }            
            return length;
        }
    }

    /// <summary>
    /// Holds one book entry: BooksSize is the raw length from GetFolderSize and BooksSizeString is
    /// its formatted form.
    /// </summary>
    public class BookDataModal
    {
        private String _booksArtist;
        public String BooksArtist
        {
            get { return _booksArtist; }
            set { _booksArtist = value; }
        }

        private String _booksName;
        public String BooksName
        {
            get { return _booksName; }
            set { _booksName = value; }
        }

        private string _booksPath;
        public string BooksPath
        {
            get { return _booksPath; }
            set { _booksPath = value; }
        }

        private String _booksSizeString;
        public String BooksSizeString
        {
            get { return _booksSizeString; }
            set { _booksSizeString = value; }
        }

        private long _booksSize;
        public long BooksSize
        {
            get { return _booksSize; }
            set { _booksSize = value; }
        }
    }
}
