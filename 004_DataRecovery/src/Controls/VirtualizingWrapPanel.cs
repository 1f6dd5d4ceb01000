using System.Windows.Controls;

namespace DataRecovery.Controls
{
    /// <summary>
    /// The items panel of the photo list: lays the thumbnails out in wrapping rows.
    /// </summary>
    public class VirtualizingWrapPanel : WrapPanel
    {
    }
}
