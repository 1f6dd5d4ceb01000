/*
 * Declares a plain carrier of five auto-properties for one cached file's domain, name, size,
 * relative path and save path, plus an internal class ManifestFileRecord with no members.
 */
namespace SqliteDAO.Model
{
    public class iCloudCacheModel
    {
        public string Domain
        {
            get;
            set;
        }

        public string FileName
        {
            get;
            set;
        }

        public long FileSize
        {
            get;
            set;
        }

        public string RelativePath
        {
            get;
            set;
        }

        public string SavePath
        {
            get;
            set;
        }
    
    }


    class ManifestFileRecord
    {

       
    }


}
