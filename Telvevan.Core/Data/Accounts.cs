using System;
using Dapper.Contrib.Extensions;

namespace Telvevan.Core.Data
{
    /// <summary>A role users log in with (table fsconnect_role); built-in codes: administrator, service, operator.</summary>
    [Table("fsconnect_role")]
    public class Role
    {
        [Key]
        public int ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    /// <summary>A user account (table fsconnect_user); Password holds a PasswordHash hash.</summary>
    [Table("fsconnect_user")]
    public class User
    {
        [Key]
        public int ID { get; set; }
        public string Account { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public string RoleCode { get; set; }
        public string ExtendID { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
