/*
 * Form data for registering a user and naming an area; ConfirmPassword is not compared with
 * Password here.
 */
namespace Mailroom.Core.Models.Data.Remote
{
    public class mRegisterUserWithAreaBindingModel
    {
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string AreaDesignation { get; set; }
    }
}
