/*
 * Contract for fetching the signed-in user's profile and photo from Microsoft Graph, given an
 * access token.
 */
using Mailroom.Core.Models.Data.User;
using System.Threading.Tasks;

namespace Mailroom.Core.Contracts.Services
{
    public interface IMicrosoftGraphService
    {
        Task<mUser> GetUserInfoAsync(string accessToken);

        Task<string> GetUserPhoto(string accessToken);
    }
}
