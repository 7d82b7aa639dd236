/*
 * Holds old, new and confirmation passwords; nothing here checks that the two new values match.
 */
namespace Mailroom.Core.Models.Data.User
{
    public class mChangePassword
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
        public string NewPasswordConfirmation { get; set; }

        public mChangePassword()
        {
        }
    }
}
