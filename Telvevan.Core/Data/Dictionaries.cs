using System.Collections.Generic;
using Dapper.Contrib.Extensions;

namespace Telvevan.Core.Data
{
    /// <summary>A FibroScan device known to the service.</summary>
    [Table("fsconnect_device")]
    public class Device
    {
        [ExplicitKey]
        public string SerialNumber { get; set; }
        public string Model { get; set; }
        public string DisplayName { get; set; }
        public bool? Active { get; set; }
    }

    /// <summary>A named list of values the desktop picks from (comments, departments, users ...).</summary>
    [Table("fsconnect_dictionary")]
    public class Dictionary
    {
        [Key]
        public int ID { get; set; }
        public string Name { get; set; }

        [Write(false)]
        public List<DictionaryItem> Items { get; set; }
    }

    [Table("fsconnect_dictionaryitem")]
    public class DictionaryItem
    {
        [Key]
        public int ID { get; set; }
        public int DictionaryID { get; set; }
        public string DisplayValue { get; set; }
        public string ExternalID { get; set; }
    }
}
