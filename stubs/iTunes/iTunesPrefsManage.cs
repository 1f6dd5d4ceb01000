// Stand-in for the change the program makes to iTunes' preferences when a phone connects, so
// that iTunes does not answer the connection (sync, backup) while this program reads the phone.
// iTunes, a host program, is not here: the call is logged and nothing else is changed.
using DeviceConnector;
using ToolsBag.SysLog;

namespace DataRecovery.Utilities
{
    public class iTunesPrefsManage
    {
        private static iTunesPrefsManage _instence;

        public static iTunesPrefsManage CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new iTunesPrefsManage();
            }
            return _instence;
        }

        public void iTunesNoResponseConnection(iDevice device)
        {
            LogMessager.WriteInfo("iTunes no response connection:" + device.SerialNumber);
        }
    }
}
