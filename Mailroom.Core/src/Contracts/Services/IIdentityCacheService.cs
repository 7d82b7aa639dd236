/*
 * Contract for storing and reading back an MSAL token cache as raw bytes.
 */
namespace Mailroom.Core.Contracts.Services
{
    public interface IIdentityCacheService
    {
        void SaveMsalToken(byte[] token);
        byte[] ReadMsalToken();
    }
}
