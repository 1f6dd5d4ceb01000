using System.Windows.Controls.Primitives;

namespace DataRecovery.Controls
{
    /// <summary>
    /// A two-state button that switches between the photo views (tile and grid).
    /// </summary>
    public class SwitchButton : ToggleButton
    {
    }
}
