/*
 * Turns one Data entry into flat firmware properties and supplies a Version for ordering. The
 * constructor copies most fields directly and derives Size and IsBetaFirmware. GetFrimwareVersion
 * reads the kept Data, not FirmwareVersion, so changing that property does not change sort order.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace IPSWConfigModule.Model
{
    /// <summary>
    /// IPSW model
    /// </summary>
    public class IPSWConfigModel
    {
        public Data _firmwareData;
        public int FirmwareID { get; set; }
        public string DownloadURL { get; set; }
        public string MD5 { get; set; }
        public string FirmwareVersion { get; set; }
        public long Size { get; set; }
        public bool IsAvaliable { get; set; }

        public string FirmwareName { get; set; }
        public string FirmwareSize { get; set; }
        public string FirmwareModel { get; set; }
        public string ProductType { get; set; }
        public bool IsBetaFirmware { get; set; }
        public int Type { get; set; }

        public IPSWConfigModel(Data firmwareData)
        {
            this.Type = firmwareData.types;
            this._firmwareData = firmwareData;
            this.FirmwareName = firmwareData.product_name;
            this.FirmwareModel = firmwareData.model;
            this.ProductType = firmwareData.product_type;
            this.FirmwareVersion = firmwareData.version;
            this.DownloadURL = firmwareData.down_url;
            if (!string.IsNullOrEmpty(firmwareData.byte_size))
            {
                // Drops any fraction, e.g. "1234.56" becomes "1234", and writes it back into the
                // shared Data; a non-numeric value makes long.Parse throw.
                firmwareData.byte_size = firmwareData.byte_size.Split('.')[0];
                this.Size = long.Parse(firmwareData.byte_size);
            }
            this.FirmwareID = firmwareData.id;
            // Beta when types is nonzero or the version contains "gm" in any case; a null version
            // throws here.
            this.IsBetaFirmware = firmwareData.types != 0 || firmwareData.version.ToLower().Contains("gm");
            this.MD5 = firmwareData.md5;
        }

        /// <summary>
        /// Parses the leading numeric part of the firmware version.
        /// </summary>
        /// <returns>The fimrware version.</returns>
        public Version GetFrimwareVersion()
        {
            // Matches a leading run such as "12.4.1" in "12.4.1 beta"; a lone "12" fails
            // Version.TryParse and gives 0.0.0.
            Regex reg = new Regex(@"^[0-9]{1,3}[.]{0,2}[0-9]{0,3}[.]{0,2}[0-9]{0,3}");
            Version result = new Version(0, 0, 0);
            if (!Version.TryParse(reg.Match(_firmwareData.version).Value, out result))
            {
                result = new Version(0, 0, 0);
            }
            return result;
        }
    }
}
