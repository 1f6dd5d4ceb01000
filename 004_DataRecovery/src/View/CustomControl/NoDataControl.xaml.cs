/*
 * Code-behind for a placeholder control that only loads its XAML.
 */
using System.Windows.Controls;

namespace DataRecovery.View.CustomControl
{
    /// <summary>
    /// 没有数据时显示的提示
    /// </summary>
    public partial class NoDataControl : UserControl
    {
        public NoDataControl()
        {
            InitializeComponent();
        }
    }
}
