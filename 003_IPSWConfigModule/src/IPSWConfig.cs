/*
 * Builds the firmware list for one device. It fetches replies through IPSWClient and keeps only
 * entries whose win_state is "60". Each kept entry is stamped with the caller's productMode as its
 * model and wrapped in IPSWConfigModel. Any exception, from the request or from a model
 * constructor, is logged, and the entries gathered before it are still sorted and returned.
 */
using IPSWConfigModule.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolsBag.Serializa;
using ToolsBag.SysLog;

namespace IPSWConfigModule
{
    /// <summary>
    ///  Get IPSW config
    /// </summary>
    public static class IPSWConfig
    {
        /// <summary>
        /// Get all IPSW list by product type & product model
        /// </summary>
        public static List<IPSWConfigModel> GetIPSWConfigList(string productType, string productMode)
        {
            List<IPSWConfigModel> ipswConfigList = new List<IPSWConfigModel>();

            try
            {
                IPSWClient client = new IPSWClient();
                List<Model.IPSWRespData> ipswLists = client.GetIPSWFromServer(productType);
                //Parse the data
                if (ipswLists.Count > 0)
                {
                    foreach (IPSWRespData item in ipswLists)
                    {
                        if (item.data != null)
                        {
                            foreach (Model.Data model in item.data)
                            {
                                if (model.win_state == "60")
                                {
                                    // Overwrites the server's model value before wrapping, so
                                    // FirmwareModel carries the caller's productMode.
                                    model.model = productMode;
                                    IPSWConfigModel ipswConfigModel = new IPSWConfigModel(model);
                                    ipswConfigList.Add(ipswConfigModel);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteError("Get ipsw config error: " + ex.ToString());
            }

            // Newest first by numeric version prefix; versions that don't parse count as 0.0.0 and
            // end up last.
            return ipswConfigList.OrderByDescending(p => p.GetFrimwareVersion()).ToList();
        }
    }
}
