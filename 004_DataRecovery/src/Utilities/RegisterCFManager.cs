/*
 * Stores registration-related records as key/value pairs in a binary plist in the register folder.
 * The enum member's name is the key. GetInstence hands out one shared instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ToolsBag.Plist;
using ToolsBag.Tool;

namespace DataRecovery.Utilities
{
    /// <summary>
    /// 注册相关的记录项
    /// </summary>
    public enum RegisterInfoEnum
    {
        /// <summary>
        /// 优惠弹窗已显示（不再提示）的日期
        /// </summary>
        IsShadowEnable
    }

    /// <summary>
    /// 注册相关记录：保存在注册目录的RegisterCF.plist
    /// </summary>
    public class RegisterCFManager
    {
        private static RegisterCFManager _instence;

        public static RegisterCFManager GetInstence()
        {
            if (_instence == null)
            {
                _instence = new RegisterCFManager();
            }
            return _instence;
        }

        private string GetPath()
        {
            return Path.Combine(Tools.GetRegisterFolderPath(), "RegisterCF.plist");
        }

        /// <summary>
        /// Read-modify-write: loads the whole plist, or starts an empty dictionary when the read
        /// does not give one. It then sets or replaces this key's entry and writes everything back,
        /// so other keys survive. Nothing is cached, and every call rereads the file.
        /// </summary>
        public void Set(RegisterInfoEnum key, object value)
        {
            Dictionary<string, object> values = PListReadWrite.readPlist(GetPath()) as Dictionary<string, object> ?? new Dictionary<string, object>();
            // The key is the enum name as text, for example "IsShadowEnable".
            values[key.ToString()] = value;
            PListReadWrite.writeBinary(values, GetPath());
        }
    }
}
