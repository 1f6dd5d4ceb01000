/*
 * Top-level server reply: one page of Data entries plus paging fields.
 */
using System.Collections.Generic;
using System.Linq;

namespace IPSWConfigModule.Model
{
    public class IPSWRespData
    {
        public int current_page { get; set; }
        /// <summary>
        /// IPSWConfig reads only this list and skips the reply when it is null.
        /// </summary>
        public List<Data> data { get; set; }
        public string first_page_url { get; set; }
        public int from { get; set; }
        public int last_page { get; set; }
        public string last_page_url { get; set; }
        public string next_page_url { get; set; }
        public string path { get; set; }
        public int per_page { get; set; }
        public string prev_page_url { get; set; }
        public int to { get; set; }
        public int total { get; set; }
    }
}
