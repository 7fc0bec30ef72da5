using Dapper.Contrib.Extensions;

namespace Telvevan.Core.Data
{
    /// <summary>A subject enrolled in a study (table fsconnect_subject).</summary>
    [Table("fsconnect_subject")]
    public class Subject
    {
        [Key]
        public int ID { get; set; }
        public int StudyID { get; set; }
    }

    /// <summary>A message received from the HIS, which an appointment can be linked to (table fsconnect_channelmessage).</summary>
    [Table("fsconnect_channelmessage")]
    public class ChannelMessage
    {
        [Key]
        public int ID { get; set; }
    }
}
