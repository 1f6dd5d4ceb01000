/*
 * Edits the export settings: one output format per data category, the export folder, and whether
 * to open that folder. The constructor reads the stored setting dictionary and turns each
 * category's current GenerateEnum back into one of its format strings. It also reads the folder
 * and flag, and after that the bound properties change only this object. Save writes the formats,
 * folder and flag into that same dictionary and stores it, so keys it doesn't know are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DataRecovery.Utilities;

namespace DataRecovery.ViewModel.Windows
{
    /// <summary>
    /// The export setting SettingWindow edits: read from CommonTool's setting plist, stored back
    /// by Save, where ExportTool, GenerateMultiple and ExportProgressViewModel read it.
    /// </summary>
    public class SettingViewModel : ViewModelBase
    {
        /// <summary>
        /// One category and the formats its exports offer.
        /// </summary>
        public class FormatItem : ViewModelBase
        {
            private string _format;
            public ScanDataType Type { get; set; }
            public string Name { get; set; }
            public List<string> Formats { get; set; }
            /// <summary>
            /// The only member here that notifies; the others are set once when the item is built.
            /// </summary>
            public string Format
            {
                get { return _format; }
                set
                {
                    _format = value;
                    OnPropertyChanged("Format");
                }
            }
        }

        /// <summary>
        /// The formats offered per category; the first of each list is the fallback. Every key
        /// needs an entry in _names, or the constructor throws.
        /// </summary>
        private static readonly Dictionary<ScanDataType, string[]> _formats = new Dictionary<ScanDataType, string[]>
        {
            { ScanDataType.Contact, new[] { ".csv", ".vcf" } },
            { ScanDataType.Message, new[] { ".html", ".text" } },
            { ScanDataType.CallHistory, new[] { ".html", ".text" } },
            { ScanDataType.Calendar, new[] { ".csv", ".text" } },
            { ScanDataType.Reminder, new[] { ".csv", ".text" } },
            { ScanDataType.Note, new[] { ".csv", ".html", ".text" } },
            { ScanDataType.SafariBookmark, new[] { ".csv", ".html" } },
            { ScanDataType.SafariHistory, new[] { ".csv", ".html" } },
        };

        /// <summary>
        /// Resource keys of the category names shown beside each format list.
        /// </summary>
        private static readonly Dictionary<ScanDataType, string> _names = new Dictionary<ScanDataType, string>
        {
            { ScanDataType.Contact, "text_ScanTypeButton_id_1" },
            { ScanDataType.Message, "text_ScanTypeButton_id_3" },
            { ScanDataType.CallHistory, "text_ScanTypeButton_id_2" },
            { ScanDataType.Calendar, "text_ScanTypeButton_id_5" },
            { ScanDataType.Reminder, "text_ScanTypeButton_id_6" },
            { ScanDataType.Note, "text_ScanTypeButton_id_7" },
            { ScanDataType.SafariBookmark, "text_ScanTypeButton_id_8" },
            { ScanDataType.SafariHistory, "text_ScanTypeButton_id_9" },
        };

        /// <summary>
        /// Never null after the constructor: a failed read gives an empty dictionary.
        /// </summary>
        private Dictionary<string, object> _setting;
        private string _exportPath;
        private bool _isOpenExportFolder;

        public SettingViewModel()
        {
            _setting = CommonTool.ReadExportSettingConfig(CommonTool.GetExportSettingConfig()) ?? new Dictionary<string, object>();
            FormatItems = new List<FormatItem>();
            foreach (KeyValuePair<ScanDataType, string[]> item in _formats)
            {
                string empty = "";
                // Only the returned value is used; the string passed by ref is a throwaway.
                GenerateEnum current = CommonTool.GetExportSetting(item.Key, ref empty);
                // E.g. Message stored as Txt: '.html' maps to Html and '.text' to Txt, so '.text'
                // is picked. A value matching neither, such as Csv, falls back to '.html'.
                string format = item.Value.FirstOrDefault(f => ToEnum(f) == current) ?? item.Value[0];
                FormatItems.Add(new FormatItem { Type = item.Key, Name = LanguageResManager.GetResourceValue(_names[item.Key]), Formats = item.Value.ToList(), Format = format });
            }
            _exportPath = CommonTool.GetExportPath();
            // True only for a stored bool true; a missing key or another type, such as the string
            // 'true', gives false.
            _isOpenExportFolder = _setting.ContainsKey("isOpenExportFolder") && _setting["isOpenExportFolder"] is bool && (bool)_setting["isOpenExportFolder"];
        }

        public List<FormatItem> FormatItems { get; private set; }

        public string ExportLocationText
        {
            get { return LanguageResManager.GetResourceValue("text_SettingWindow_id_1"); }
        }

        public string OpenFolderText
        {
            get { return LanguageResManager.GetResourceValue("text_SettingWindow_id_2"); }
        }

        public string ExportPath
        {
            get { return _exportPath; }
            set
            {
                _exportPath = value;
                OnPropertyChanged("ExportPath");
            }
        }

        public bool IsOpenExportFolder
        {
            get { return _isOpenExportFolder; }
            set
            {
                _isOpenExportFolder = value;
                OnPropertyChanged("IsOpenExportFolder");
            }
        }

        public ICommand BrowseCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                    dialog.SelectedPath = ExportPath;
                    // Cancel leaves ExportPath as it was.
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        ExportPath = dialog.SelectedPath;
                    }
                });
            }
        }

        /// <summary>
        /// Stores each format, the export folder and the open-folder choice, keeping the setting's
        /// other entries.
        /// </summary>
        public void Save()
        {
            foreach (FormatItem item in FormatItems)
            {
                // Keyed by the category's enum name and stored as the extension string, e.g.
                // 'Contact' → '.vcf'.
                _setting[item.Type.ToString()] = item.Format;
            }
            // A null path is stored as an empty string.
            _setting["Export Location"] = ExportPath ?? "";
            _setting["isOpenExportFolder"] = IsOpenExportFolder;
            // Nothing reaches storage before this call.
            CommonTool.WriteExportSettingConfig(_setting);
        }

        /// <summary>
        /// Maps a format string to its GenerateEnum; '.text' and any unknown string give Txt.
        /// </summary>
        private static GenerateEnum ToEnum(string format)
        {
            switch (format)
            {
                case ".csv": return GenerateEnum.Csv;
                case ".html": return GenerateEnum.Html;
                case ".vcf": return GenerateEnum.Vcf;
                default: return GenerateEnum.Txt;
            }
        }
    }
}
