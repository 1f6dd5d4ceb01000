/*
 * Attribute naming the database column or columns that a property maps to.
 */
using System;
using System.ComponentModel;

namespace SqliteDAO.Model {
    public class PropertyMappingAttribute : Attribute {
        [Description("Match Database Column Name")]
        [DefaultValue("")]
        public string MatchName { get; set; }
    }
}
