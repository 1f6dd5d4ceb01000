/*
 * Loads a native library from the path given to the constructor, looks up its exported functions
 * by name and wraps each one as a managed delegate of whichever type the caller passes. The nested
 * delegate types give the Cdecl signatures to pass to Invoke. All three methods share one library
 * handle, so the order is LoadDllLibrary, then Invoke for each function needed, and FreeDllLibrary
 * last. Once the library is freed, Invoke returns null until it is loaded again.
 */
using System;
using System.Runtime.InteropServices;

namespace DataRecovery.DataCenter.SqliteRecovery
{
    /// <summary>
    /// Loads the native reader of deleted SQLite records by path and hands out its functions as
    /// the delegate types below.
    /// </summary>
    public class DllInvoke
    {
        /// <summary>
        /// Each delegate type must match its export's parameters and calling convention exactly.
        /// Marshal.GetDelegateForFunctionPointer does not check the signature, so a mismatch goes
        /// unnoticed until the call runs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int ParseSqliteFile(string path, string logPath);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CloseTable(string tableName);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int SearchDataFromFreeBlock(string tableName, int arg1, int arg2);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool OpenTable(string tableName);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int GetTableRowCount(string tableName);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void GetBytesLength(string tableName, int rowIndex, int columnId, ref IntPtr value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void GetBytes(string tableName, int rowIndex, int columnId, ref IntPtr value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void GetDouble(string tableName, int rowIndex, int columnId, ref IntPtr value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void GetInt32(string tableName, int rowIndex, int columnId, ref IntPtr value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void GetInt64(string tableName, int rowIndex, int columnId, ref IntPtr value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void GetBoolen(string tableName, int rowIndex, int columnId, ref IntPtr value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FreeSqliteAllObject(bool freeAll);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SetValidRule(int columnId, string rule, string separator);

        private string _dllPath;
        /// <summary>
        /// IntPtr.Zero means no library is loaded. Invoke and FreeDllLibrary both rely on this.
        /// </summary>
        private IntPtr _handle = IntPtr.Zero;

        public DllInvoke(string dllPath)
        {
            _dllPath = dllPath;
        }

        public bool LoadDllLibrary()
        {
            // An empty or null path returns false without trying to load. On failure TryLoad
            // leaves the handle at IntPtr.Zero.
            return !string.IsNullOrEmpty(_dllPath) && NativeLibrary.TryLoad(_dllPath, out _handle);
        }

        /// <summary>
        /// Null when the library isn't loaded or has no such function.
        /// </summary>
        public Delegate Invoke(string functionName, Type delegateType)
        {
            IntPtr address;
            if (_handle == IntPtr.Zero || !NativeLibrary.TryGetExport(_handle, functionName, out address))
            {
                return null;
            }
            // The delegate calls straight into the loaded library, so it must not be used after
            // FreeDllLibrary unloads it.
            return Marshal.GetDelegateForFunctionPointer(address, delegateType);
        }

        public void FreeDllLibrary()
        {
            if (_handle != IntPtr.Zero)
            {
                NativeLibrary.Free(_handle);
                // Resetting the handle makes a second FreeDllLibrary call do nothing and makes
                // Invoke return null afterwards.
                _handle = IntPtr.Zero;
            }
        }
    }
}
