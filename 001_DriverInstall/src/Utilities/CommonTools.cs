/*
 * Builds the paths of the installer's cache folders, each a named subfolder of DriverInstall in
 * the system temp folder, and empties a folder's contents. The path getters only combine strings
 * and create nothing on disk.
 */
using System;
using System.IO;

namespace DriverInstall.Utilities
{
    /// <summary>
    /// 公共方法：安装过程中的缓存目录（都在系统临时目录的DriverInstall下）及其清理
    /// </summary>
    public class CommonTools
    {
        private static string GetCachePath(string name)
        {
            // For "XML" this gives the temp folder plus DriverInstall\XML.
            return Path.Combine(Path.GetTempPath(), "DriverInstall", name);
        }

        public static string GetAdPictrueCachePath()
        {
            return GetCachePath("AdPicture");
        }

        public static string GetDecompressCachePath()
        {
            return GetCachePath("Decompress");
        }

        public static string GetiMobieXMLCachePath()
        {
            return GetCachePath("XML");
        }

        public static string GetLibResourceCachePath()
        {
            return GetCachePath("LibResource");
        }

        public static string GetDownloadFileCachePath()
        {
            return GetCachePath("DownloadFile");
        }

        /// <summary>
        /// 删除目录下的文件，isDeleteSubDirectory为true时连同子目录；目录本身保留
        /// </summary>
        public static void ClearDirectoryContent(string path, bool isDeleteSubDirectory)
        {
            // A missing folder is no error; the call then does nothing.
            if (!Directory.Exists(path))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(path))
            {
                // A file in use makes File.Delete throw, which stops the clearing part way.
                File.Delete(file);
            }
            if (isDeleteSubDirectory)
            {
                foreach (string directory in Directory.GetDirectories(path))
                {
                    // Recursive, so each subfolder goes with everything inside it.
                    Directory.Delete(directory, true);
                }
            }
        }
    }
}
