/*
 * Keeps one shared Settings instance, loaded from Settings.json in the app-data folder the first
 * time Default is read. Save writes the whole instance back as JSON.
 */
using System;
using System.IO;
using System.Text.Json;
using ToolsBag.Tool;

namespace DataRecovery.Properties
{
    /// <summary>
    /// 用户设置（界面语言），保存在程序数据目录的Settings.json
    /// </summary>
    public class Settings
    {
        private static Settings _default;

        public static Settings Default
        {
            get
            {
                if (_default == null)
                {
                    _default = Load();
                }
                return _default;
            }
        }

        public string Culture { get; set; } = "";

        private static string GetPath()
        {
            return Path.Combine(Tools.GetAPPDATAPath(), "Settings.json");
        }

        private static Settings Load()
        {
            // Any read or parse error falls back to defaults without reporting, so Culture is "".
            try
            {
                if (File.Exists(GetPath()))
                {
                    // Deserialize returns null for JSON holding only null, hence the fallback.
                    return JsonSerializer.Deserialize<Settings>(File.ReadAllText(GetPath())) ?? new Settings();
                }
            }
            catch (Exception)
            {
            }
            return new Settings();
        }

        public void Save()
        {
            // Save overwrites the whole file with every public property, Culture included.
            File.WriteAllText(GetPath(), JsonSerializer.Serialize(this));
        }
    }
}
