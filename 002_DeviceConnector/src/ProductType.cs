using System.Collections.Generic;
using ToolsBag.Plist;

namespace DeviceConnector
{
    /// <summary>
    /// Finds a device's product type by its board id and chip id
    /// </summary>
    public class ProductType
    {
        /// <summary>
        /// The config plist is an array of dictionaries, each with ProductType, BoardID and
        /// ChipID. Returns the product type of the entry that matches both ids, or "".
        /// </summary>
        public string GetProductTpye(long boardId, long chipId, string configPlistPath)
        {
            List<object> products = PListReadWrite.readPlist(configPlistPath) as List<object>;
            if (products != null)
            {
                foreach (object item in products)
                {
                    Dictionary<string, object> product = item as Dictionary<string, object>;
                    if (product != null && product.ContainsKey("ProductType")
                        && Equals(product.GetValueOrDefault("BoardID"), boardId)
                        && Equals(product.GetValueOrDefault("ChipID"), chipId))
                    {
                        return product["ProductType"].ToString();
                    }
                }
            }
            return "";
        }
    }
}
