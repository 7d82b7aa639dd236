/*
 * Role codes 0 to 2, assigned explicitly so their numeric values stay fixed.
 */
namespace Mailroom.Core.Models.Data.User
{
    public enum mUserRoles
    {
        Administrator = 0,
        MailHandler = 1,
        User = 2
    }
}
