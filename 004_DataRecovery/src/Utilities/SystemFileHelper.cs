/*
 * Maps a file extension or a folder flag to an image resource key, and loads the matching icon
 * while keeping loaded icons in a static cache. GetFileType picks the key by checking the
 * lowercased extension against fixed pattern lists in a set order, and returns a small or large
 * variant. GetSystemFileIcon asks it for the large key, then either returns the cached ImageSource
 * for that key or loads one through GetIcon. GetIcon falls back to the small default icon when the
 * resource lookup gives null. GetIconDes gives a text label only for default keys, and ClearCache
 * empties the shared cache so later calls load icons again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace DataRecovery.Utilities
{
    /// <summary>
    /// Class <c>SystemFileHelper</c>
    /// </summary>
    public class SystemFileHelper
    {
        #region Class Parameters
        /// <summary>
        /// Each list is one string of semicolon-separated wildcard patterns. GetFileType never
        /// splits it; it tests it with a case-sensitive substring search, which is why the
        /// extension is lowercased first.
        /// </summary>
        private static string musicfile = "*.mp3;*.m4a;*.m4b;*.m4r;*.wav;*.wma;*.rm;*.mdi;*.m4p;*.amr;*.ape;*.aac;*.ogg;*.ac3;*.mka;*.flac;";

        /// <summary>
        /// ".rm" is also in musicfile, which GetFileType tests earlier, so ".rm" resolves to the
        /// Music key, not Video.
        /// </summary>
        private static string videofile = "*.mp4;*.m4v;*.mov;*.rm;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;*.webm;*.vob;*.swf;*.mpg;*.ogv;*.3gp;";

        private static string photofile = "*.png;*.jpg;*.gif;*.jpeg;*.gif;*.bmp;*.tiff;";

        private static string packagefile = "*.zip;*.rar;*.7z;*.cab;*.ios;*.arj;";

        private static string iosAppfile = "*.ipa;*.pxl;";

        private static string wordFile = "*.doc;*.docx;*.word";

        private static string androidAppfile = "*.apk;";

        private static string exeExcutefile = "*.exe;";

        private static string iosBookfile = "*.epub;";

        private static string pdffile = "*.pdf;";

        private static string txtfile = "*.txt;";

        private static string pptfile = "*.ppt;";

        private static string xlsxfile = "*.xlsx;";

        private static string dmgfile = "*.dmg;";

        private static string aifile = "*.ai;";

        private static string contactfile = "*.contact;";

        /// <summary>
        /// m4a and wav also appear in musicfile. GetFileType tests these two lists before
        /// musicfile, so ".m4a" yields the M4a key and ".wav" the Wav key, while ".mp3" falls
        /// through to the Music key.
        /// </summary>
        private static string m4afile = "*.m4a;";

        private static string wavfile = "*.wav;";

        private static string psfile = "*.ps;";
        #endregion


        #region Dictionary<string, ImageSource> CacheFileIcons
        /// <summary>
        /// Static, so every caller shares one cache, keyed by resource key rather than by
        /// extension: ".mp3" and ".flac" both map to FileIcon_Music_Max_Img and share one
        /// ImageSource.
        /// </summary>
        private static Dictionary<string, ImageSource> _cacheFileIcons = new Dictionary<string, ImageSource>();

        public static Dictionary<string, ImageSource> CacheFileIcons
        {
            get { return _cacheFileIcons;}
            // Assigning a new dictionary drops every icon loaded so far; assigning null makes
            // later GetSystemFileIcon and ClearCache calls throw.
            set { _cacheFileIcons = value; }
        }

        #endregion

        #region GetFileType 
        /// <summary>
        /// Method GetFileType 
        /// </summary>
        /// <param name="extension">extension : The extension.</param>
        public static string GetFileType(string extension, bool isFolder = false, bool isSmall = false)
        {
            // The folder check comes before any extension handling, so the extension is ignored
            // when isFolder is true.
            if (isFolder)
            {
                if (isSmall)
                {
                    return "FileIcon_Folder_Img";
                }
                else
                {
                    return "FileIcon_Folder_Max_Img";
                }
            }

            // Null becomes an empty string so the check below handles both. Contains("") is true
            // for every string, so without that check an empty extension would match aifile first.
            extension = (extension ?? "").ToLower();

            if (String.IsNullOrEmpty(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_Def_Img";
                }
                else
                {
                    return "FileIcon_Def_Max_Img";
                }
            }

            // The checks run in this order and the first list containing the extension wins;
            // isSmall only chooses between the _Img and _Max_Img form of the same key.
            if (aifile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_AI_Img";
                }
                else
                {
                    return "FileIcon_AI_Max_Img";
                }
            }
            if (androidAppfile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_Android_Img";
                }
                else
                {
                    return "FileIcon_Android_Max_Img";
                }
            }
            if (iosBookfile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_Bookfiles_Img";
                }
                else
                {
                    return "FileIcon_Bookfiles_Max_Img";
                }
            }
            if (packagefile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_Compress_Img";
                }
                else
                {
                    return "FileIcon_Compress_Max_Img";
                }
            }
            if (contactfile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_Contactfile_Img";
                }
                else
                {
                    return "FileIcon_Contactfile_Max_Img";
                }
            }
            if (dmgfile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_Dmg_Img";
                }
                else
                {
                    return "FileIcon_Dmg_Max_Img";
                }
            }
            if (xlsxfile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_Excel_Img";
                }
                else
                {
                    return "FileIcon_Excel_Max_Img";
                }
            }
            if (exeExcutefile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_exe32_Img";
                }
                else
                {
                    return "FileIcon_exe32_Max_Img";
                }
            }
            if (photofile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_Image_Img";
                }
                else
                {
                    return "FileIcon_Image_Max_Img";
                }
            }
            if (iosAppfile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_Iosfiles_Img";
                }
                else
                {
                    return "FileIcon_Iosfiles_Max_Img";
                }
            }
            if (m4afile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_M4a_Img";
                }
                else
                {
                    return "FileIcon_M4a_Max_Img";
                }
            }
            if (wavfile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_Wav_Img";
                }
                else
                {
                    return "FileIcon_Wav_Max_Img";
                }
            }
            if (musicfile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_Music_Img";
                }
                else
                {
                    return "FileIcon_Music_Max_Img";
                }
            }
            if (pdffile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_Pdf_Img";
                }
                else
                {
                    return "FileIcon_Pdf_Max_Img";
                }
            }
            if (pptfile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_Ppt_Img";
                }
                else
                {
                    return "FileIcon_Ppt_Max_Img";
                }
            }
            if (psfile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_Ps_Img";
                }
                else
                {
                    return "FileIcon_Ps_Max_Img";
                }
            }
            if (txtfile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_Txtfiles_Img";
                }
                else
                {
                    return "FileIcon_Txtfiles_Max_Img";
                }
            }
            if (videofile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_Video_Img";
                }
                else
                {
                    return "FileIcon_Video_Max_Img";
                }
            }
            if (wordFile.Contains(extension))
            {
                if (isSmall)
                {
                    return "FileIcon_Word_Img";
                }
                else
                {
                    return "FileIcon_Word_Max_Img";
                }
            }

            // An extension found in no list, such as "xyz", gets the default key, which GetIconDes
            // later treats as unrecognised.
            if (isSmall)
            {
                return "FileIcon_Def_Img";
            }
            else
            {
                return "FileIcon_Def_Max_Img";
            }

        }
        #endregion


        #region GetIcon
        /// <summary>
        /// Method GetIcon 
        /// </summary>
        /// <param name="resString">resString : The icon resource key.</param>
        /// <param name="extension">extension : The extension.</param>
        public static ImageSource GetIcon(string resString, string extension = "")
        {
            // LanguageResManager resolves the key to a bitmap; a null result means it found
            // nothing under that key.
            ImageSource imagesSrc = LanguageResManager.GetBitmapSourceValue(resString);

            if (imagesSrc == null)
            {
                // The fallback is always the small default key, even when a Max key was requested.
                imagesSrc = LanguageResManager.GetBitmapSourceValue("FileIcon_Def_Img");
            }

            return imagesSrc;
        }

        /// <summary>
        /// Returns the extension as a label only when the key is one of the two default keys, that
        /// is, when GetFileType recognised no type. A known type or an empty extension gives "".
        /// resString must not be null, since Equals is called on it.
        /// </summary>
        public static string GetIconDes(string resString, string extension)
        {
            if (resString.Equals("FileIcon_Def_Img") || resString.Equals("FileIcon_Def_Max_Img"))
            {
                if (!String.IsNullOrEmpty(extension))
                {
                    return extension;
                }
            }

            return "";
        }
        #endregion


        #region GetSystemFileIcon
        /// <summary>
        /// Always asks GetFileType for the large (isSmall false) key, so the cache only ever holds
        /// Max keys plus whatever GetIcon falls back to.
        /// </summary>
        public static ImageSource GetSystemFileIcon(string extension, bool isFolder = false)
        {
            if (isFolder)
            {
                // GetFileType already picks the folder key from isFolder alone; this value is only
                // what gets passed on to GetIcon.
                extension = "folder";
            }

            string dicKey = GetFileType(extension, isFolder, false);

            if (!CacheFileIcons.ContainsKey(dicKey))
            {
                ImageSource image = GetIcon(dicKey, extension);
                // If both lookups in GetIcon return null, null is stored here and every later call
                // for this key returns null without retrying until ClearCache runs.
                CacheFileIcons.Add(dicKey, image);

                return CacheFileIcons[dicKey] ;

            }
            else
            {
                return CacheFileIcons[dicKey];
            }
        }

        /// <summary>
        /// After clearing, the next request for each key goes through GetIcon and the resource
        /// lookup again.
        /// </summary>
        public static void ClearCache()
        {
            CacheFileIcons.Clear();
        }

        #endregion

    }
}
