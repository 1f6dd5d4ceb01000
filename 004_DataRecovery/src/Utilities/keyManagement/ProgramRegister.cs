/*
 * Registers the program. RegisterProgram checks a licence code with ActivateKey, saves it split
 * into two halves in the registration plist, then has SoftwareInfo check that file. IsRegister
 * reads and writes SoftwareInfo's flag directly. CreateInstence hands out one shared instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ToolsBag.Plist;
using ToolsBag.RegisterInfo;
using ToolsBag.SysLog;

namespace DataRecovery.Utilities.keyManagement
{
    /// <summary>
    /// 程序注册：注册状态来自SoftwareInfo；注册码由ActivateKey验证，通过后存进ConfigReg.plist（S_N_1、S_N_2）
    /// </summary>
    public class ProgramRegister
    {
        private static ProgramRegister _instence;

        public static ProgramRegister CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new ProgramRegister();
            }
            return _instence;
        }

        public bool IsRegister
        {
            get { return SoftwareInfo.getInstence().IsRegister; }
            set { SoftwareInfo.getInstence().IsRegister = value; }
        }

        /// <summary>
        /// 0：注册成功；-1：注册码无效；-2：注册码有效但保存失败
        /// </summary>
        public int RegisterProgram(string licence)
        {
            // Surrounding spaces are dropped and null becomes empty, so both checking and saving
            // use the same string.
            string key = (licence ?? "").Trim();
            KeyState state = null;
            try
            {
                ActivateKey activateKey = new ActivateKey();
                // Tries the 'R','E' pair first, and tries 'R','B' only when that gives no valid
                // state. Either one passing is enough.
                state = activateKey.VerifyKey('R', 'E', key);
                if (state == null || !state.Valid)
                {
                    state = activateKey.VerifyKey('R', 'B', key);
                }
            }
            catch (Exception ex)
            {
                // State is assigned only when a VerifyKey call returns. An exception here
                // therefore leaves it null or invalid, and the method returns -1.
                LogMessager.WriteInfo("VerifyKey Is Exception:" + ex.Message);
            }
            if (state == null || !state.Valid)
            {
                return -1;
            }
            try
            {
                string path = SoftwareInfo.GetRegPlistFilePath();
                // Other entries in the plist are kept. A missing or unreadable file starts from an
                // empty dictionary.
                Dictionary<string, object> config = PListReadWrite.readPlist(path) as Dictionary<string, object> ?? new Dictionary<string, object>();
                // Splits at half the length, so the second half takes the extra character when the
                // length is odd. A 25-character code gives 12 and 13.
                int half = key.Length / 2;
                config["S_N_1"] = key.Substring(0, half);
                config["S_N_2"] = key.Substring(half);
                PListReadWrite.writeBinary(config, path);
                // Asks SoftwareInfo to check the file just written. The result is read back
                // through IsRegister below.
                SoftwareInfo.CheckConfigRegPlist();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Save register key exception:" + ex.Message);
                return -2;
            }
            // -2 also covers the case where the save succeeded but IsRegister still reads false
            // afterwards.
            return IsRegister ? 0 : -2;
        }
    }
}
