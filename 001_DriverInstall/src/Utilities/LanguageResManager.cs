/*
 * Looks up a string resource by key, giving "" when it is missing or not a string.
 */
using System.Windows;

namespace DriverInstall.Utilities
{
    /// <summary>
    /// 语言资源（Resources/Language.xaml）
    /// </summary>
    public class LanguageResManager
    {
        public static string GetResourceValue(string key)
        {
            return (Application.Current.TryFindResource(key) as string) ?? "";
        }
    }
}
