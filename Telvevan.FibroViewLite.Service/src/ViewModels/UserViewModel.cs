/*
 * User record for transfer, combining account, display name, two password fields, role code and
 * name, an ExtendID string, and creation and update times held as strings.
 */
namespace Telvevan.FibroViewLite.ViewModels
{
    public class UserViewModel
    {
        public int ID { get; set; }
        public string Account { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public string Password2 { get; set; }
        public string RoleCode { get; set; }
        public string RoleName { get; set; }
        public string ExtendID { get; set; }
        public string CreateTime { get; set; }
        public string UpdateTime { get; set; }
    }
}
