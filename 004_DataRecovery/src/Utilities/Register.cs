/*
 * Reads the Windows registry. A Register keeps one subkey path and one root. Each query opens that
 * subkey afresh, uses it and disposes it. On other systems the open step gives null, so each query
 * reports absence instead of throwing.
 */
using System;
using Microsoft.Win32;

namespace DataRecovery.Utilities
{
    /// <summary>
    /// 注册表的根
    /// </summary>
    public enum RegDomain
    {
        ClassesRoot,
        CurrentUser,
        LocalMachine,
        Users,
        CurrentConfig
    }

    /// <summary>
    /// 读注册表：一个子键及其下的值；没有注册表（不是Windows）时子键不存在
    /// </summary>
    public class Register
    {
        private string _subKey;
        private RegDomain _domain;

        public Register(string subKey, RegDomain domain)
        {
            _subKey = subKey;
            _domain = domain;
        }

        /// <summary>
        /// Maps the root to the matching Registry hive, with LocalMachine and any unlisted value
        /// going to the default branch. OpenSubKey(string) opens read-only and gives null when the
        /// subkey is missing.
        /// </summary>
        private RegistryKey OpenSubKey()
        {
            // The Registry class works only on Windows, so this check keeps the later calls from
            // being reached elsewhere.
            if (!OperatingSystem.IsWindows())
            {
                return null;
            }
            switch (_domain)
            {
                case RegDomain.ClassesRoot:
                    return Registry.ClassesRoot.OpenSubKey(_subKey);
                case RegDomain.CurrentUser:
                    return Registry.CurrentUser.OpenSubKey(_subKey);
                case RegDomain.Users:
                    return Registry.Users.OpenSubKey(_subKey);
                case RegDomain.CurrentConfig:
                    return Registry.CurrentConfig.OpenSubKey(_subKey);
                default:
                    return Registry.LocalMachine.OpenSubKey(_subKey);
            }
        }

        public bool IsSubKeyExist()
        {
            // A using block accepts null and simply skips disposal, so a missing key needs no
            // extra branch.
            using (RegistryKey key = OpenSubKey())
            {
                return key != null;
            }
        }

        public bool IsRegeditKeyExist(string name)
        {
            using (RegistryKey key = OpenSubKey())
            {
                // The short-circuit keeps GetValue from being called on a missing key. A value
                // reads as absent only when GetValue returns null.
                return key != null && key.GetValue(name) != null;
            }
        }

        public object ReadRegeditKey(string name)
        {
            using (RegistryKey key = OpenSubKey())
            {
                // Returns the stored object unchanged, for example a string, an int or a byte
                // array, or null when the subkey or the value is missing.
                return key == null ? null : key.GetValue(name);
            }
        }
    }
}
