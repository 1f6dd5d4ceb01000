/*
 * One firmware entry from the server reply, filled by deserialization in IPSWClient and read by
 * IPSWConfigModel.
 */
namespace IPSWConfigModule.Model
{
    public class Data
    {
        public int id { get; set; }
        public string model { get; set; }
        public string product_type { get; set; }
        public string product_describe { get; set; }
        public string product_model { get; set; }
        public string version { get; set; }
        public string product_name { get; set; }
        public string down_url { get; set; }
        public int types { get; set; }
        public int down_count { get; set; }
        public string sizes { get; set; }
        public string sort { get; set; }
        public int product_state { get; set; }
        public int is_setup { get; set; }
        /// <summary>
        /// A string here; IPSWConfigModel cuts it at the first dot and parses the rest into Size.
        /// </summary>
        public string byte_size { get; set; }
        public string ios_version { get; set; }
        public string md5 { get; set; }
        /// <summary>
        /// IPSWConfig keeps only entries where this is the string "60".
        /// </summary>
        public string win_state { get; set; }
    }
}
