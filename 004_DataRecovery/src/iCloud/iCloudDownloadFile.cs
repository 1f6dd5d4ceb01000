/*
 * Copies one iCloud Drive file, from an HTTP URL or a local file URI, into item.FilePath in 64 KB
 * chunks, resuming after whatever bytes the target already holds. DownloadToPC and
 * DownloadFolderToPC both run the shared static Transfer. They differ only in the progress
 * callback they pass: the first reports running totals per file, the second reports each chunk's
 * byte count to a folder's id. Transfer polls item.IsPause and item.IsStop on the item between
 * chunks, so setting either while a copy runs pauses or stops it.
 */
using System;
using System.IO;
using System.Net.Http;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ContentViewModel;
using ToolsBag.SysLog;

namespace DataRecovery.iCloud
{
    /// <summary>
    /// 把iCloud Drive文件的下载地址下载到item.FilePath。暂停（item.IsPause）时停在当前位置并返回true，
    /// 继续时从已下载的长度接着下载；停止（item.IsStop）或出错返回false
    /// </summary>
    public class iCloudDownloadFile
    {
        public delegate void ProgressTransferHadle(long totalSize, long tranferSize, int downloadId);
        public delegate void ProgressHadle(string str, int downloadId);
        public delegate void ProgressFloderTransferHadle(long transferedByte, int downloadId);
        public delegate void ProgressErrorTransferHadle(long totalSize, long tranferSize, string title);
        public delegate void ProgressErrorHadle(string str, string title);

        public event ProgressTransferHadle ProgressTransferEvent;
        public event ProgressHadle ProgressEvent;
        public event ProgressFloderTransferHadle ProgressFloderTransferEvent;
        public event ProgressErrorTransferHadle ProgressErrorTransferEvent;
        public event ProgressErrorHadle ProgressErrorEvent;

        /// <summary>
        /// One HttpClient is shared by every instance and call, so all HTTP downloads reuse it.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// 下载一个文件，进度按item.DownloadId和item.Title报告，完成时报告完成文字
        /// </summary>
        public bool DownloadToPC(FolderItemViewModel item, string url)
        {
            // The callback raises the id-keyed and the title-keyed progress events with the same
            // running total; the chunk length is not used here.
            bool result = Transfer(item, url, (chunk, done, total) =>
            {
                if (ProgressTransferEvent != null)
                {
                    ProgressTransferEvent(total, done, item.DownloadId);
                }
                if (ProgressErrorTransferEvent != null)
                {
                    ProgressErrorTransferEvent(total, done, item.Title);
                }
            });
            // Transfer also returns true when a pause ended the loop, so the completion text is
            // sent only when the copy actually finished.
            if (result && !item.IsPause)
            {
                string message = LanguageResManager.GetResourceValue("iCloud_down_text_title_3");
                if (ProgressEvent != null)
                {
                    ProgressEvent(message, item.DownloadId);
                }
                if (ProgressErrorEvent != null)
                {
                    ProgressErrorEvent(message, item.Title);
                }
            }
            return result;
        }

        /// <summary>
        /// 下载文件夹中的一个文件，每块的字节数报告给downloadId的文件夹
        /// </summary>
        public bool DownloadFolderToPC(FolderItemViewModel item, string url, int downloadId)
        {
            // Only each chunk's length is passed on, not the running or total size, and it is
            // keyed by the folder's downloadId rather than the item's own id.
            return Transfer(item, url, (chunk, done, total) =>
            {
                if (ProgressFloderTransferEvent != null)
                {
                    ProgressFloderTransferEvent(chunk, downloadId);
                }
            });
        }

        /// <summary>
        /// 按块复制url的内容到item.FilePath，每块之后调用progress(块长, 已下载, 总长)
        /// </summary>
        internal static bool Transfer(FolderItemViewModel item, string url, Action<long, long, long> progress)
        {
            try
            {
                Uri uri = new Uri(url);
                string folder = Path.GetDirectoryName(item.FilePath);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                // Bytes already on disk from an earlier, paused run are the resume point. A
                // missing or empty file starts at 0 and opens with Create; a non-empty one opens
                // with Append.
                long done = File.Exists(item.FilePath) ? new FileInfo(item.FilePath).Length : 0;
                using (Stream source = uri.IsFile ? File.OpenRead(uri.LocalPath) : httpClient.GetStreamAsync(uri).Result)
                using (FileStream target = new FileStream(item.FilePath, done > 0 ? FileMode.Append : FileMode.Create))
                {
                    // For a local file URI the size comes from the stream itself; for HTTP it is
                    // taken from item.ItemSize.
                    long total = uri.IsFile ? source.Length : item.ItemSize;
                    // A partial file larger than the expected size cannot be resumed. For example,
                    // 120 bytes on disk against a total of 100 truncates the file and restarts the
                    // copy from byte 0.
                    if (done > total)
                    {
                        target.SetLength(0);
                        done = 0;
                    }
                    // The source is advanced past the bytes the target already has, so appended
                    // data continues exactly where it stopped.
                    SkipBytes(source, done);
                    byte[] buffer = new byte[64 * 1024];
                    int read;
                    // Pause is checked before each read. The loop ends, the partial file stays,
                    // and the method returns true, so a later call resumes from its length.
                    while (!item.IsPause && (read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Stop is checked after a read, so that chunk is dropped and false is
                        // returned; the partial file is left on disk.
                        if (item.IsStop)
                        {
                            return false;
                        }
                        target.Write(buffer, 0, read);
                        done += read;
                        progress(read, done, total);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including URI parsing, directory creation or the HTTP request, is
                // logged and reported as false.
                LogMessager.WriteInfo("Download iCloud Drive file failed: " + ex.Message);
                return false;
            }
        }

        private static void SkipBytes(Stream source, long count)
        {
            // Seekable sources jump to the absolute offset; others, such as an HTTP response
            // stream, are read and discarded.
            if (source.CanSeek)
            {
                source.Seek(count, SeekOrigin.Begin);
                return;
            }
            byte[] buffer = new byte[64 * 1024];
            while (count > 0)
            {
                // Each request is capped at the buffer size, so the cast to int cannot overflow.
                // Skipping 100000 bytes asks for 65536 and then at most 34464.
                int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, count));
                // A stream that ends before count bytes simply stops skipping, without error.
                if (read <= 0)
                {
                    break;
                }
                count -= read;
            }
        }
    }
}
