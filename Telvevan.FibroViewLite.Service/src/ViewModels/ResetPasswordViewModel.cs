/*
 * Password change request with the account, its old password, and the new password entered twice.
 */
namespace Telvevan.FibroViewLite.ViewModels
{
    public class ResetPasswordViewModel
    {
        public string Account { get; set; }

        public string OldPassword { get; set; }

        public string Password { get; set; }

        public string PasswordConfirm { get; set; }
    }
}
