/*
 * Wraps the native MediaInfo library behind one shared instance that holds one native handle.
 * OpenMediaFile creates the handle on first use and reopens it for each new file. GetImageProperty
 * then reads values from whichever file was opened last. Each native call picks its entry point by
 * platform: wide-string functions on Windows and the UTF-8 "A" functions elsewhere. Native
 * failures are logged and reported as false or "".
 */
namespace ToolsBag.Tool
{
    using System;
    using System.Runtime.InteropServices;
    using ToolsBag.MediaInfo;
    using ToolsBag.SysLog;

    /// <summary>
    /// 通过MediaInfo库读取媒体文件的属性：先OpenMediaFile，再GetImageProperty读当前文件的属性
    /// （Windows上是MediaInfo.dll，Linux上是libmediainfo.so.0）
    /// </summary>
    public class MediaDllTool
    {
        /// <summary>
        /// This logical library name resolves by normal probing on Windows and through the resolver
        /// from the static constructor elsewhere.
        /// </summary>
        private const string libraryName = "MediaInfo";

        [DllImport(libraryName, EntryPoint = "MediaInfo_New")]
        private static extern IntPtr MediaInfo_New();

        [DllImport(libraryName, EntryPoint = "MediaInfo_Open")]
        private static extern IntPtr MediaInfo_Open(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string fileName);

        [DllImport(libraryName, EntryPoint = "MediaInfo_Close")]
        private static extern void MediaInfo_Close(IntPtr handle);

        [DllImport(libraryName, EntryPoint = "MediaInfo_Get")]
        private static extern IntPtr MediaInfo_Get(IntPtr handle, IntPtr streamKind, IntPtr streamNumber, [MarshalAs(UnmanagedType.LPWStr)] string parameter, IntPtr kindOfInfo, IntPtr kindOfSearch);

        [DllImport(libraryName, EntryPoint = "MediaInfoA_New")]
        private static extern IntPtr MediaInfoA_New();

        [DllImport(libraryName, EntryPoint = "MediaInfoA_Open")]
        private static extern IntPtr MediaInfoA_Open(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string fileName);

        [DllImport(libraryName, EntryPoint = "MediaInfoA_Close")]
        private static extern void MediaInfoA_Close(IntPtr handle);

        [DllImport(libraryName, EntryPoint = "MediaInfoA_Get")]
        private static extern IntPtr MediaInfoA_Get(IntPtr handle, IntPtr streamKind, IntPtr streamNumber, [MarshalAs(UnmanagedType.LPUTF8Str)] string parameter, IntPtr kindOfInfo, IntPtr kindOfSearch);

        /// <summary>
        /// Computed once; it decides both the entry point and the string marshaling for every
        /// native call.
        /// </summary>
        private static readonly bool isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        private static MediaDllTool _instence;

        /// <summary>
        /// Stays zero until the first OpenMediaFile, and GetImageProperty returns "" while it is
        /// zero.
        /// </summary>
        private IntPtr handle = IntPtr.Zero;

        /// <summary>
        /// A static constructor runs before any member is used, so the resolver is in place before
        /// the first native call. Returning IntPtr.Zero lets the runtime fall back to its default
        /// search. A missing libmediainfo.so.0 makes Load throw inside the caller's try block.
        /// </summary>
        static MediaDllTool()
        {
            NativeLibrary.SetDllImportResolver(typeof(MediaDllTool).Assembly, (name, assembly, path) =>
            {
                if (name == libraryName && !isWindows)
                {
                    return NativeLibrary.Load("libmediainfo.so.0");
                }
                return IntPtr.Zero;
            });
        }

        public static MediaDllTool CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new MediaDllTool();
            }
            return _instence;
        }

        /// <summary>
        /// 打开媒体文件，之后的属性都从这个文件读；库不可用或文件打不开时返回false
        /// </summary>
        public bool OpenMediaFile(string filePath)
        {
            try
            {
                // One handle is reused across files. A later call closes the previous file on it
                // instead of creating another handle.
                if (handle == IntPtr.Zero)
                {
                    handle = isWindows ? MediaInfo_New() : MediaInfoA_New();
                }
                else if (isWindows)
                {
                    MediaInfo_Close(handle);
                }
                else
                {
                    MediaInfoA_Close(handle);
                }
                IntPtr result = isWindows ? MediaInfo_Open(handle, filePath) : MediaInfoA_Open(handle, filePath);
                // A zero result means the file could not be opened. The handle stays allocated
                // either way.
                return result != IntPtr.Zero;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("MediaInfo open exception:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 当前文件第一个该类流的属性值，如Format、Title、Width、Duration；没有时返回""
        /// </summary>
        public string GetImageProperty(StreamKind kind, string parameter)
        {
            if (handle == IntPtr.Zero)
            {
                return "";
            }
            try
            {
                IntPtr value = isWindows
                    ? MediaInfo_Get(handle, (IntPtr)kind, IntPtr.Zero, parameter, (IntPtr)1, IntPtr.Zero)
                    : MediaInfoA_Get(handle, (IntPtr)kind, IntPtr.Zero, parameter, (IntPtr)1, IntPtr.Zero);
                // The returned pointer belongs to the library, so it is copied into a managed
                // string at once. The decoder matches the entry point used, and a null pointer
                // gives "".
                return (isWindows ? Marshal.PtrToStringUni(value) : Marshal.PtrToStringUTF8(value)) ?? "";
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("MediaInfo get exception:" + ex.Message);
                return "";
            }
        }
    }
}
