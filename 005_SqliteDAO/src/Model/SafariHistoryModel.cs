/*
 * Data holder for one browsing-history row built on DataBaseModel: title, domain, redirect source
 * and destination, visit counts and last visit time. Only DomainExpansion, RedirectDistinationUrl,
 * VisitCount and DailiyVisitCount carry a PropertyMapping column name.
 */
namespace SqliteDAO.Model {
    public class SafariHistoryModel : DataBaseModel {
        private int _rowId = -1;
        /// <summary>
        /// Title and RedirectDistinationUrl start as "--" rather than empty, so an unset value
        /// reads as that placeholder; RedirectSourceUrl starts empty.
        /// </summary>
        private string _title = "--";
        private string _domainExpansion = "";
        /// <summary>
        /// Both redirect ids start at -1, as RowId does.
        /// </summary>
        private int _redirectSourceId = -1;
        private int _redirectDestinationId = -1;
        private string _redirectDistinationUrl = "--";
        private string _redirectSourceUrl = "";
        /// <summary>
        /// VisitCount starts at 1 before any value is assigned.
        /// </summary>
        private int _visitCount = 1;
        /// <summary>
        /// Raw bytes mapped from daily_visit_counts; null until set.
        /// </summary>
        private byte[] dailiyVisitCount;
        /// <summary>
        /// A double that reads 0 until set.
        /// </summary>
        private double _lastVisitDate;

        public int RowId {
            get { return _rowId; }
            set { _rowId = value; }
        }


        public string Title {
            get { return _title; }
            set { _title = value; }
        }


        [PropertyMapping(MatchName = "domain_expansion")]
        public string DomainExpansion {
            get { return _domainExpansion; }
            set { _domainExpansion = value; }
        }


        public int RedirectSourceId {
            get { return _redirectSourceId; }
            set { _redirectSourceId = value; }
        }


        public int RedirectDestinationId {
            get { return _redirectDestinationId; }
            set { _redirectDestinationId = value; }
        }


        [PropertyMapping(MatchName = "url")]
        public string RedirectDistinationUrl {
            get { return _redirectDistinationUrl; }
            set { _redirectDistinationUrl = value; }
        }


        public string RedirectSourceUrl {
            get { return _redirectSourceUrl; }
            set { _redirectSourceUrl = value; }
        }


        [PropertyMapping(MatchName = "visit_count")]
        public int VisitCount {
            get { return _visitCount; }
            set { _visitCount = value; }
        }


        [PropertyMapping(MatchName = "daily_visit_counts")]
        public byte[] DailiyVisitCount {
            get { return dailiyVisitCount; }
            set { dailiyVisitCount = value; }
        }


        public double LastVisitDate {
            get { return _lastVisitDate; }
            set { _lastVisitDate = value; }
        }
    }
}
