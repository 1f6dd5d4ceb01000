/*
 * Serves localized UI strings from XAML resource dictionaries, one per culture, read from a disk
 * file or from resources embedded in the program. String lookups parse a culture's XAML once into
 * a cached key-to-text map. They fall back to en-US, then to "". GetCultureSetting reads the
 * culture from the user settings without changing the UI. SetCurrCulture and SetCultureSetting
 * save it and call ApplyCulture. ApplyCulture loads the same XAML as a WPF ResourceDictionary and
 * swaps it into the application's merged dictionaries so DynamicResource bindings update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using DataRecovery.Properties;
using ToolsBag.SysLog;

namespace DataRecovery.Utilities
{
    /// <summary>
    /// 界面语言资源：每种语言一个字符串资源字典（Resources/Langs/Resource.xaml为英文，
    /// 其他为"语言名.Resource.xaml"），当前语言存在用户设置里
    /// </summary>
    public class LanguageResManager
    {
        private const string defaultCulture = "en-US";

        /// <summary>
        /// The XAML namespace that x:Key attributes belong to; GetStrings matches entries by it.
        /// </summary>
        private const string xamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// Cache keyed by culture name with the default case-sensitive comparer, guarded by a lock.
        /// A culture is cached even when empty, so a later change of ResourcePath does not affect
        /// cultures already read.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> loadedCultures = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// The dictionary ApplyToApplication last merged in, kept so the next apply can remove it
        /// instead of stacking another.
        /// </summary>
        private static ResourceDictionary _appliedDictionary;

        /// <summary>
        /// 当前语言，如"ja-JP"；为空时是英文
        /// </summary>
        public static string Culture { get; set; } = "";

        /// <summary>
        /// 语言文件所在的目录（Language\国家\语言名.Resource.xaml），为空时用程序自带的资源
        /// </summary>
        public static string LocalLangPath { get; set; } = "";

        /// <summary>
        /// 当前语言的资源文件；不是磁盘上的文件时用程序自带的资源
        /// </summary>
        public static string ResourcePath { get; set; } = "";

        public static string GetCurrentCultureName()
        {
            // An empty Culture means en-US.
            return string.IsNullOrEmpty(Culture) ? defaultCulture : Culture;
        }

        public static string GetCultureValues()
        {
            return GetCurrentCultureName();
        }

        /// <summary>
        /// 从设置读出当前语言
        /// </summary>
        public static void GetCultureSetting()
        {
            // Only reads the value; ApplyCulture must be called for the UI to change.
            Culture = Settings.Default.Culture ?? "";
        }

        /// <summary>
        /// 保存当前语言并让界面换成该语言
        /// </summary>
        public static void SetCultureSetting()
        {
            Settings.Default.Culture = Culture;
            // Saves before applying, so if Save throws the UI stays in the old language.
            Settings.Default.Save();
            ApplyCulture();
        }

        public static void SetCurrCulture(string cultureName)
        {
            Culture = cultureName;
            SetCultureSetting();
        }

        public static string GetResourceValue(string key)
        {
            string value;
            // Example: a key missing for ja-JP returns its en-US text, and a key missing in both
            // returns "". For en-US the same cached map is simply checked twice.
            if (GetStrings(GetCurrentCultureName()).TryGetValue(key, out value) || GetStrings(defaultCulture).TryGetValue(key, out value))
            {
                return value;
            }
            return "";
        }

        public static bool GetResourceBoolValue(string key)
        {
            bool value;
            // "true" in any letter case gives true; anything else, including "", gives false.
            return bool.TryParse(GetResourceValue(key), out value) && value;
        }

        /// <summary>
        /// 资源里key对应的图片（值为图片地址）；没有时返回null
        /// </summary>
        public static ImageSource GetBitmapSourceValue(string key)
        {
            string path = GetResourceValue(key);
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            // A string that is not a valid URI throws here; it is not caught.
            return new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// 把当前语言的资源字典放进界面的资源里（界面的DynamicResource随之更新）；只在WPF程序里运行
        /// </summary>
        public static void ApplyCulture()
        {
            // Checking loaded assembly names lets programs without WPF call this without touching
            // WPF types.
            if (AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework"))
            {
                ApplyToApplication();
            }
        }

        /// <summary>
        /// NoInlining keeps the WPF types inside this method, so the JIT resolves them only when it
        /// is actually called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ApplyToApplication()
        {
            if (Application.Current == null)
            {
                return;
            }
            // Without a resource nothing changes, and the previously applied dictionary stays in
            // place.
            using (Stream stream = OpenResource(GetCurrentCultureName()))
            {
                if (stream == null)
                {
                    return;
                }
                // This is a full XAML parse, separate from the XML read in GetStrings; errors here
                // are not caught.
                ResourceDictionary dictionary = (ResourceDictionary)XamlReader.Load(stream);
                if (_appliedDictionary != null)
                {
                    // The old dictionary is removed before the new one is added, so only one
                    // language is merged at a time and its keys win lookups.
                    Application.Current.Resources.MergedDictionaries.Remove(_appliedDictionary);
                }
                Application.Current.Resources.MergedDictionaries.Add(dictionary);
                _appliedDictionary = dictionary;
            }
        }

        private static Stream OpenResource(string cultureName)
        {
            // The disk file is used only when its name starts with the culture plus a dot,
            // compared without case. So a ResourcePath of …\ja-JP.Resource.xaml serves ja-JP,
            // while en-US still comes from the embedded resource.
            if (!string.IsNullOrEmpty(ResourcePath) && File.Exists(ResourcePath) && Path.GetFileName(ResourcePath).StartsWith(cultureName + ".", StringComparison.OrdinalIgnoreCase))
            {
                return File.OpenRead(ResourcePath);
            }
            // For example, "fr-FR" maps to "Langs.fr-FR.Resource.xaml". GetManifestResourceStream
            // returns null when no such resource exists, which the callers check.
            string name = cultureName.Equals(defaultCulture, StringComparison.OrdinalIgnoreCase) ? "Langs.Resource.xaml" : "Langs." + cultureName + ".Resource.xaml";
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
        }

        private static Dictionary<string, string> GetStrings(string cultureName)
        {
            lock (loadedCultures)
            {
                Dictionary<string, string> strings;
                if (loadedCultures.TryGetValue(cultureName, out strings))
                {
                    return strings;
                }
                strings = new Dictionary<string, string>();
                try
                {
                    using (Stream stream = OpenResource(cultureName))
                    {
                        if (stream != null)
                        {
                            XName keyName = XName.Get("Key", xamlNamespace);
                            // Only direct children of the root that carry x:Key are read, with the
                            // element's text as the value. A repeated key keeps its last value.
                            foreach (XElement element in XDocument.Load(stream).Root.Elements())
                            {
                                XAttribute key = element.Attribute(keyName);
                                if (key != null)
                                {
                                    strings[key.Value] = element.Value;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Read language resource exception:" + cultureName + " " + ex.Message);
                }
                // Caching a failed or empty read means a broken file is logged once and not
                // retried.
                loadedCultures[cultureName] = strings;
                return strings;
            }
        }
    }
}
