/*
 * Declares the application-name and folder-type enums and two plain data holders. Tools uses the
 * FolderType member name as a registry value name. The AppNameEnum member name becomes the
 * application's data and temp folder names.
 */
namespace ToolsBag.RegisterInfo
{
    /// <summary>
    /// 产品名称
    /// </summary>
    public enum AppNameEnum
    {
        PhoneRescue
    }

    /// <summary>
    /// iTunes安装信息里的目录类型（注册表值名）
    /// </summary>
    public enum FolderType
    {
        ProgramFolder
    }

    /// <summary>
    /// 程序信息
    /// </summary>
    public class ProgramInfo
    {
        public AppNameEnum AppName { get; set; }
    }

    /// <summary>
    /// 注册码验证结果：是否有效，是否限定版本（Versiolimitation为0时限定），限定的版本号
    /// </summary>
    public class KeyState
    {
        public bool Valid { get; set; }
        public int Versiolimitation { get; set; }
        public int Version1 { get; set; }
        public int Version2 { get; set; }
        public int Version3 { get; set; }
    }
}
