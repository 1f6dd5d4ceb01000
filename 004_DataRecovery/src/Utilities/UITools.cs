using System.Windows;
using System.Windows.Media;

namespace DataRecovery.Utilities
{
    /// <summary>
    /// Finds elements inside a control's visual tree.
    /// </summary>
    public static class UITools
    {
        /// <summary>
        /// The first descendant of the given type, depth first; null when there is none.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? FindVisualChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
