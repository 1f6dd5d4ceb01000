/*
 * Declares one method that returns the bounding Rect of the child at an item index.
 */
using System.Windows;
using System.Windows.Controls;

namespace DataRecovery.SelectionHelper
{
    public interface IChildInfo
    {
        Rect GetChildRect(int itemIndex);
    }
}
