/*
 * Passes a path straight to AppleMobileDeviceAPI.GetXmlFileData and returns the bytes it gives
 * back.
 */
namespace SqliteDAO.Utility
{
    public static class DeviceTool
    {
        public static byte[] GetXmalFileData(string path)
        {
            return AppleMobileDeviceAPI.GetXmlFileData(path);
        }
    }
}
