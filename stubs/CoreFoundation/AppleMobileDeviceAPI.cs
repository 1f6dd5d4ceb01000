// Stand-in for Apple's CoreFoundation.dll as 005_SqliteDAO calls it through AppleMobileDeviceAPI:
// the plist conversions between XML and binary (CFDataCreate, CFDataGetLength, CFDataGetBytePtr,
// CFPropertyListCreate*, GetXmlFileData), done over plist-cil. CoreFoundation.dll is not to be had
// here. Its CF objects are handed out as handles (IntPtr), as the callers read them; the callers
// never release them, so only the most recent handles are kept alive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Claunia.PropertyList;

namespace SqliteDAO
{
    public static class AppleMobileDeviceAPI
    {
        /// <summary>
        /// kCFPropertyListXMLFormat_v1_0 and kCFPropertyListBinaryFormat_v1_0
        /// </summary>
        private const int XmlFormat = 100;
        private const int BinaryFormat = 200;

        private const int KeptHandles = 1024;

        private static readonly Queue<GCHandle> handles = new Queue<GCHandle>();

        /// <summary>
        /// A CFData is a pinned byte array, a property list a plist-cil object.
        /// </summary>
        private static IntPtr NewHandle(object value)
        {
            if (value == null)
            {
                return IntPtr.Zero;
            }
            GCHandle handle = GCHandle.Alloc(value, value is byte[] ? GCHandleType.Pinned : GCHandleType.Normal);
            lock (handles)
            {
                handles.Enqueue(handle);
                if (handles.Count > KeptHandles)
                {
                    handles.Dequeue().Free();
                }
            }
            return GCHandle.ToIntPtr(handle);
        }

        private static T Target<T>(IntPtr handle) where T : class
        {
            return handle == IntPtr.Zero ? null : GCHandle.FromIntPtr(handle).Target as T;
        }

        private static NSObject Parse(byte[] data)
        {
            try
            {
                return data == null || data.Length == 0 ? null : PropertyListParser.Parse(data);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static IntPtr CFDataCreate(IntPtr allocator, byte[] bytes, uint length)
        {
            byte[] data = new byte[length];
            Array.Copy(bytes, data, length);
            return NewHandle(data);
        }

        public static int CFDataGetLength(IntPtr data)
        {
            byte[] bytes = Target<byte[]>(data);
            return bytes == null ? 0 : bytes.Length;
        }

        public static IntPtr CFDataGetBytePtr(IntPtr data)
        {
            return Target<byte[]>(data) == null ? IntPtr.Zero : GCHandle.FromIntPtr(data).AddrOfPinnedObject();
        }

        /// <summary>
        /// Reads a property list of any format (XML or binary) from a CFData.
        /// </summary>
        public static IntPtr CFPropertyListCreateFromXMLData(IntPtr allocator, IntPtr xmlData, int mutabilityOption, char[] errorString)
        {
            return NewHandle(Parse(Target<byte[]>(xmlData)));
        }

        public static IntPtr CFPropertyListCreateWithData(IntPtr allocator, IntPtr data, int options, IntPtr format, char[] error)
        {
            return NewHandle(Parse(Target<byte[]>(data)));
        }

        /// <summary>
        /// Writes a property list as a CFData in the given format: 100 XML, 200 binary.
        /// </summary>
        public static IntPtr CFPropertyListCreateData(IntPtr allocator, IntPtr propertyList, int format, int options, char[] error)
        {
            NSObject plist = Target<NSObject>(propertyList);
            if (plist == null)
            {
                return IntPtr.Zero;
            }
            if (format == BinaryFormat)
            {
                return NewHandle(BinaryPropertyListWriter.WriteToArray(plist));
            }
            if (format == XmlFormat)
            {
                return NewHandle(Encoding.UTF8.GetBytes(plist.ToXmlPropertyList()));
            }
            return IntPtr.Zero;
        }

        public static IntPtr CFPropertyListCreateXMLData(IntPtr allocator, IntPtr propertyList)
        {
            return CFPropertyListCreateData(allocator, propertyList, XmlFormat, 0, null);
        }

        /// <summary>
        /// The property list file at path (XML or binary) as XML data; null when it can't be read.
        /// </summary>
        public static byte[] GetXmlFileData(string path)
        {
            NSObject plist = File.Exists(path) ? Parse(File.ReadAllBytes(path)) : null;
            return plist == null ? null : Encoding.UTF8.GetBytes(plist.ToXmlPropertyList());
        }
    }
}
