/*
 * Builds the list of languages offered for selection and tracks which one is chosen. The
 * constructor reads the saved culture and resolves the language folder, then a background thread
 * scans each subfolder for a flag image and a XAML resource file, adding one entry per usable
 * folder through the UI dispatcher. If nothing is found, an English entry with built-in resource
 * paths is added instead. The entry whose name matches the saved culture is then marked selected,
 * falling back to English, and UpdateSoftWareLang later pushes the selected entry to
 * LanguageResManager and reports whether the culture changed.
 */
using DataRecovery.Properties;
using DataRecovery.Utilities;
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ToolsBag.SysLog;
using ToolsBag;

namespace DataRecovery.ViewModel.Windows
{
   public class LanguageViewModel:ViewModelBase
    {      
        /// <summary>
        /// Saved culture name used to pick the initially selected entry; the setter raises no
        /// change notification, so bindings do not see later assignments.
        /// </summary>
        private string _currCultrue="";  
        public string CurrCultrue 
        { 
            get
            {
                return this._currCultrue;
            }

            set
            {
                this._currCultrue = value;
            } 
        }
        private ObservableCollection<LanguageDetailViewModel> _nationList = new ObservableCollection<LanguageDetailViewModel>();
        /// <summary>
        /// The scanning thread clears and adds entries only through Application.Current.Dispatcher,
        /// so the collection itself changes on the UI thread.
        /// </summary>
        public ObservableCollection<LanguageDetailViewModel> NationList { get { return _nationList; } set { _nationList = value; OnPropertyChanged("NationList"); } }
        
        public LanguageViewModel()
        {
            this.CurrCultrue = Settings.Default.Culture;
             string path = "";
            // An explicit LocalLangPath takes precedence; otherwise the Language folder under the
            // startup path is used. If the startup path is empty, path stays empty and the scan
            // finds nothing, so only the built-in English entry can be added.
            if (string.IsNullOrEmpty(LanguageResManager.LocalLangPath))
            {
                string temp = ToolsBag.Tool.Tools.GetStartupPath();
                if (!string.IsNullOrEmpty(temp))
                {
                    path = Path.Combine(temp, "Language");
                }
            }
             else
                path = LanguageResManager.LocalLangPath;
            // Returns at once because the scan runs on its own thread, so NationList may still be
            // empty when the constructor finishes.
            this.GetLanguageInfos(path);
        }

        private void GetLanguageInfos(string DirectoryPath)
        {
            Thread newThread = new Thread(new ThreadStart(() =>
            {
                if (Application.Current != null)
                {
                    // Invoke blocks until the clear has run on the UI thread, so the clear
                    // completes before any entry from the scan is added.
                    Application.Current.Dispatcher.Invoke(new Action(() => { this.NationList.Clear(); }));

                }
                if (!string.IsNullOrEmpty(DirectoryPath) && Directory.Exists(DirectoryPath))
                {
                    List<string> filterLangPriority = new List<string>();
                    filterLangPriority.Add("en-us");
                    filterLangPriority.Add("fr-fr");
                    filterLangPriority.Add("ja-jp");
                    filterLangPriority.Add("de-de");
                    string[] countrys = Directory.GetDirectories(DirectoryPath);
                    if (countrys != null && countrys.Count() > 0)
                    {
                        foreach (string country in countrys)
                        {
                            // Only files directly inside the language subfolder are checked; if
                            // several .png or .xaml files exist, the last one listed wins.
                            string[] contentPath = Directory.GetFiles(country);
                            if (contentPath != null && contentPath.Count() > 0)
                            {
                                string pngPath = "";
                                string xamlPath = "";
                                string languageName = "";
                                foreach (string file in contentPath)
                                {
                                    if (file.EndsWith(".png"))
                                    {
                                        pngPath = file;
                                    }
                                    else if (file.EndsWith(".xaml"))
                                    {
                                        FileInfo info = new FileInfo(file);
                                        string fileName = info.Name;
                                        if (!string.IsNullOrEmpty(fileName))
                                        {
                                            // The language name is the text before the first dot,
                                            // e.g. fr-FR.xaml or fr-FR.lang.xaml both give fr-FR.
                                            // A file name starting with a dot yields an empty
                                            // first part, so that file is skipped and not taken as
                                            // the resource path.
                                            string[] names = fileName.Split('.');
                                            if (names != null && names.Count() > 0)
                                            {
                                                languageName = names[0];
                                            }
                                            if (string.IsNullOrEmpty(languageName))
                                            {
                                                continue;
                                            }
                                        }
                                        xamlPath = file;
                                    }
                                }

                                // A folder is listed only when it holds both an image and a XAML
                                // file, and nothing is added when there is no running Application.
                                if (!string.IsNullOrEmpty(pngPath) && !string.IsNullOrEmpty(xamlPath) && Application.Current != null)
                                {
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        LanguageDetailViewModel nation = new LanguageDetailViewModel(languageName, pngPath, xamlPath);
                                        DirectoryInfo nationInfo = new DirectoryInfo(country);
                                        // The subfolder's own name, not the XAML file name,
                                        // becomes CountryName.
                                        nation.CountryName = nationInfo.Name;
                                        this.NationList.Add(nation);
                                    }));
                                }
                            }
                        }
                    }
                }
                // Fallback entry uses application-relative resource paths rather than files from
                // the language folder.
                if (NationList.Count == 0 && Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        //默认写成英文...
                        string languageName = "en-US";
                        string imagePath = "/Resources/Image/LanguageSet/language_english.png";
                        string resourcePath = "/Resources/Langs/Resource.xaml";
                        this.NationList.Add(new LanguageDetailViewModel(languageName, imagePath, resourcePath));
                    }));
                }
                // Selection runs on this worker thread, after every folder has been processed and
                // any fallback entry has been added.
                SetCurrentLanguage();

            }));
            newThread.Name = "GetLanguageInfosThread";
            newThread.Start();
        }

        private void SetCurrentLanguage()
        {
            if (this.NationList != null && this.NationList.Count > 0)
            {
                // An empty saved culture is treated as en-US.
                if (string.IsNullOrEmpty(this.CurrCultrue))
                    this.CurrCultrue = "en-US";
                // Matching ignores case, e.g. a saved culture of EN-us selects the entry named
                // en-US.
                IEnumerable<LanguageDetailViewModel> result = this.NationList.Where(n => n.LanguageName.ToLower() == this.CurrCultrue.ToLower());
                if (result != null && result.Count() > 0)
                {
                    LanguageDetailViewModel detail = result.First();
                    if (detail != null)
                    {
                        // Only the first entry already marked selected is cleared before the new
                        // one is set, which keeps a single selection as long as at most one was
                        // selected beforehand.
                        var fd = this.NationList.Where(n => n.IsSelected == true);
                        if (fd != null && fd.Count() > 0)
                        {
                            fd.First().IsSelected = false;
                        }
                        detail.IsSelected = true;
                        LogMessager.WriteInfo("Switch language:" + detail.LanguageName);
                    }
                }
                else
                {
                    // The saved culture has no folder, so English is tried; if that is missing
                    // too, the selection stays as it was.
                    this.SetDefaultLang("en-us");
                }
            }
        }

        /// <summary>
        /// 如果没有获得本地语言，则设置为默认语言
        /// </summary>
        private void SetDefaultLang(string langName)
        {
            // Same case-insensitive match as SetCurrentLanguage; when no entry matches langName,
            // the current selection is left untouched.
            var defaultLang = this.NationList.Where(n => n.LanguageName.ToLower() == langName.ToLower());
            if (defaultLang != null && defaultLang.Count() > 0)
            {
                var detail = defaultLang.First();
                if (detail != null)
                {
                    var fd = this.NationList.Where(n => n.IsSelected == true);
                    if (fd != null && fd.Count() > 0)
                    {
                        fd.First().IsSelected = false;
                    }
                }
                detail.IsSelected = true;
            }
        }

        /// <summary>
        /// 返回值标识当前软件语言是否改变
        /// </summary>
        public bool UpdateSoftWareLang()
        {
            // Stays false when the list is empty, nothing is selected, the selected name is empty,
            // or it already equals the current culture.
            bool bFlag = false;
            if (this.NationList != null && this.NationList.Count > 0)
            {
                var selectNation = this.NationList.Where(n => n.IsSelected == true);
                if (selectNation != null && selectNation.Count() > 0)
                {
                    LanguageDetailViewModel detail = selectNation.First();
                    if (detail != null && !string.IsNullOrEmpty(detail.LanguageName))
                    {
                        // Unlike the selection matching, this comparison is case-sensitive, so a
                        // selected en-us against a current en-US counts as a change and returns
                        // true.
                        string strCurrCulture = LanguageResManager.GetCultureValues();
                        if (detail.LanguageName != strCurrCulture)
                        {
                            // The entry's XAML path is handed to LanguageResManager before
                            // SetCurrCulture is called with the entry's name.
                            LanguageResManager.ResourcePath = detail.ResourcePath;
                            LanguageResManager.SetCurrCulture(detail.LanguageName);
                           bFlag = true;
                        }
                    }
                }

            }
            return bFlag;
        }



    }
}
