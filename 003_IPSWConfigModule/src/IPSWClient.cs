/*
 * Talks to the firmware server. GetIPSWFromServer posts a form-encoded product type and turns the
 * reply into at most one IPSWRespData; its request errors reach the caller. SubmitIPSWDowncount
 * sends a GET for a firmware id and returns the reply as an int. Both build URLs from host, which
 * re-reads the environment variable on every access.
 */
using IPSWConfigModule.Http;
using IPSWConfigModule.Model;
using ToolsBag.Serializa;
using ToolsBag.SysLog;
using System;
using System.Collections.Generic;
using System.Net;

namespace IPSWConfigModule
{
    public class IPSWClient
    {
        /// <summary>
        /// The firmware server, or the one that DATARECOVERY_IPSW_URL names (up to and including
        /// "api/").
        /// </summary>
        private static string host
        {
            get { return Environment.GetEnvironmentVariable("DATARECOVERY_IPSW_URL") ?? "https://firmware.example/api/"; }
        }

        public List<IPSWRespData> GetIPSWFromServer(string productType)
        {
            List<IPSWRespData> ipswData = new List<IPSWRespData>();
            // A null or empty product type returns an empty list and sends no request.
            if (string.IsNullOrEmpty(productType))
            {
                return ipswData;
            }
            string url = string.Format("{0}iosdevices", host) + "?productstate=60";
            List<string> productTypes = new List<string>();
            productTypes.Add(productType);
            // The single product type is passed to SerializerHelper wrapped in a one-item list,
            // not as a bare string.
            string productValue = SerializerHelper.SerializerObject(productTypes);
            string postData = "producttype=" + productValue;
            IHttpService httpService = new HttpService();
            httpService.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            string result = httpService.POST(url, postData);
            IPSWRespData data = SerializerHelper.DeserializeObject<IPSWRespData>(result);
            if (data != null)
            {
                ipswData.Add(data);
            }

            return ipswData;
        }

        public int SubmitIPSWDowncount(string id)
        {
            // Stays -1 when the request, int.Parse of the reply, or anything else throws; such
            // errors are logged and not rethrown.
            int result = -1;

            try
            {
                string url = string.Format("{0}iosdevices/downcount/{1}", host, id);
                string data = new HttpService().GET(url);
                result = int.Parse(data);
            }
            catch (WebException ex)
            {
                LogMessager.WriteError("Submit IPSW donwload web exception:" + ex.Message);
            }
            catch (Exception ex)
            {
                LogMessager.WriteError("Submit IPSW donwload failed:" + ex.Message);
            }

            return result;
        }
    }
}
