/*
 * Fills an IpswInfo for a product type from the first firmware entry in the config list. The
 * download URL is taken from that entry, and the zip name, folder name and local paths under the
 * app-data IPSW folder are derived from it. Only the first entry is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DeviceConnector.RestoreIPSW;
using IPSWConfigModule;
using IPSWConfigModule.Model;

namespace DataRecovery.Ipsw
{
    /// <summary>
    /// 按设备的产品型号从固件服务器取最新的固件，填成IpswInfo
    /// </summary>
    public static class IpswInfoHelper
    {
        /// <summary>
        /// 没有可用的固件时，只有DeviceType有值（CanEnterRamdisk为false）
        /// </summary>
        public static IpswInfo GetIpswInfo(string productType)
        {
            IpswInfo info = new IpswInfo();
            info.DeviceType = productType;
            if (string.IsNullOrEmpty(productType))
            {
                return info;
            }
            // The product type and its match mode select the list; any entries after the first are
            // ignored.
            List<IPSWConfigModel> list = IPSWConfig.GetIPSWConfigList(productType, RestoreIPSWBase.MatchProduceMode(productType));
            if (list.Count == 0 || string.IsNullOrEmpty(list[0].DownloadURL))
            {
                return info;
            }
            IPSWConfigModel firmware = list[0];
            string folder = Path.Combine(ToolsBag.Tool.Tools.GetAPPDATAPath(), "IPSW");
            info.Url = firmware.DownloadURL;
            info.Md5 = firmware.MD5;
            // The name comes from the URL's path, so any query string is left out, and it is
            // unescaped. For example, a path ending /fw/Fw%20X.ipsw gives ZipName "Fw X.ipsw",
            // IpswFolderName "Fw X", a download path of IPSW\Fw X.ipsw and a FileDirectory of
            // IPSW\Fw X.
            info.ZipName = Path.GetFileName(Uri.UnescapeDataString(new Uri(firmware.DownloadURL).AbsolutePath));
            info.IpswFolderName = Path.GetFileNameWithoutExtension(info.ZipName);
            info.DownloadLoacalPath = Path.Combine(folder, info.ZipName);
            info.FileDirectory = Path.Combine(folder, info.IpswFolderName);
            return info;
        }
    }
}
