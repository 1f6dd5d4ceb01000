using System.Windows.Controls;

namespace DriverInstall.Controls
{
    /// <summary>
    /// 标题栏上的图片按钮（关闭、最小化）
    /// </summary>
    public class ImageButton : Button
    {
    }
}
