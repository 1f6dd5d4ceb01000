/*
 * Tags a property with the database column name it maps to, held in MatchName.
 */
using System;
using System.ComponentModel;

namespace DataRecovery.DataCenter.SqliteRecovery
{
    public class PropertyMappingAttribute : Attribute
    {
        [Description("Match Database Column Name")]
        [DefaultValue("")]
        public string MatchName { set; get; }
    }
}
