namespace DataRecovery.Utilities.Generate
{
    /// <summary>
    /// A message attachment as the HTML page shows it: its preview image and its source file, each
    /// with the path it was copied from, the copy's path and the path relative to the page.
    /// </summary>
    public class MessageAtts
    {
        public string PerviewImgPath { get; set; }
        public string PerviewlocalPath { get; set; }
        public string PerviewRelativePath { get; set; }
        public string SourceImgPath { get; set; }
        public string SourcelocalPath { get; set; }
        public string SourceRelativePath { get; set; }
    }
}
