/*
 * Names the kinds an application's files are sorted into.
 */
namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    /// <summary>
    /// 应用文件的种类
    /// </summary>
    public enum AppFileType
    {
        Photo,
        Vedio,
        Audio,
        Document,
        Other
    }
}
