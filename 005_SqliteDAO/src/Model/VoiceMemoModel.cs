/*
 * Data holder for one voice memo built on DataBaseModel: record key, stored path and a separate
 * real path, name, date and duration.
 */
namespace SqliteDAO.Model {
	public class VoiceMemoModel : DataBaseModel {
		/// <summary>
		/// Starts at 0, unlike PhotoModel's key, which starts at -1.
		/// </summary>
		private int _zpk = 0;
		private string _path = "";
        /// <summary>
        /// Nothing here derives RealPath from Path, so both must be set.
        /// </summary>
        private string _realPath = "";
		private string _name = "";
		private double _date = 0;
		private double _duration = 0;
		public int ZPK {
			get { return _zpk; }
			set { _zpk = value; }
		}


		public string Path {
			get { return _path; }
			set { _path = value; }
		}

        public string RealPath {
            get { return _realPath; }
            set { _realPath = value; }
        }


		public string Name {
			get { return _name; }
			set { _name = value; }
		}


		public double Date {
			get { return _date; }
			set { _date = value; }
		}


		public double Duration {
			get { return _duration; }
			set { _duration = value; }
		}



    }
}
