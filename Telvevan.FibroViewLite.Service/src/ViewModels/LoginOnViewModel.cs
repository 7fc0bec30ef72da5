/*
 * Login request; IgnoreRoleCheck can be changed only through SetRoleCheckOrNot, not by assigning
 * the property from outside.
 */
namespace Telvevan.FibroViewLite.ViewModels
{
    public class LoginOnViewModel
    {
        public string Account { get; set; }
        public string Password { get; set; }
        public bool IgnoreRoleCheck { get; private set; }

        public void SetRoleCheckOrNot(bool ignoreRoleCheck)
        {
            this.IgnoreRoleCheck = ignoreRoleCheck;
        }
    }
}
