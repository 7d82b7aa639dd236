/*
 * Lists the outcomes a login attempt can report, from success to cancellation, network and tenant
 * failures.
 */
namespace Mailroom.Core.Helpers
{
    public enum LoginResultType
    {
        Success,
        Unauthorized,
        InvalidLicense,
        CancelledByUser,
        NoNetworkAvailable,
        UnknownError,
        Fail,
        TenantNotFound
    }
}
