using System.Windows;
using System.Windows.Controls;

namespace DataRecovery.Controls
{
    /// <summary>
    /// 以图片显示的按钮（返回、关闭）；没有图片时显示其内容
    /// </summary>
    public class ImageButton : Button
    {
    }
}
