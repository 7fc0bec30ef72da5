/*
 * Logged-in user details with role code and name, and creation and update times held as strings
 * rather than dates.
 */
namespace Telvevan.FibroViewLite.ViewModels
{
    public class LoginUserViewModel
    {
        public int ID { get; set; }
        public string Account { get; set; }
        public string Name { get; set; }
        public string RoleCode { get; set; }
        public string RoleName { get; set; }
        public string CreateTime { get; set; }
        public string UpdateTime { get; set; }
    }
}
