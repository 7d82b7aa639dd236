/*
 * Checks that IdentityService maps sign-in outcomes, answers password recovery only for a stored
 * e-mail and clears the token on logout, against the server shared by the "server" test
 * collection. Callback-style service calls are awaited through the fixture's Call helper. Sign-in
 * input travels through static RuntimePreferences, so these tests share that state.
 */
using Mailroom.Core.Helpers;
using Mailroom.Core.Models.Data.User;
using Mailroom.Core.Models.Runtime;
using Mailroom.Core.Services;
using Mailroom.Core.Services.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;
using static Mailroom.Core.Tests.ServerFixture;

namespace Mailroom.Core.Tests
{
    [Collection("server")]
    public class IdentityTests
    {
        private readonly ServerFixture server;

        public IdentityTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// LoginAsync takes no arguments, so the user, the area and the encrypted password are
        /// written to the static preferences before each attempt.
        /// </summary>
        private static Task<LoginResultType> Login(string user, Guid area, string password = "secret")
        {
            RuntimePreferences.UserName = user;
            RuntimePreferences.Password = ServerEncryptionService.Encrypt(password);
            RuntimePreferences.AreaId = area;
            return new IdentityService().LoginAsync();
        }

        [Fact]
        public async Task SignInIsRefusedByTheLicenceServerAndMapped()
        {
            // Storing this user first separates an unknown user (Unauthorized) from a known one
            // that the licence server refuses (InvalidLicense).
            await Call<mUser>((ok, msg) => new UserService().Save(new mUser { UserName = "marta", Email = "marta@example.org" }, ok, msg));

            Assert.Equal(LoginResultType.Unauthorized, await Login("nobody", server.Area.Id));
            Assert.Equal(LoginResultType.InvalidLicense, await Login("marta", server.Area.Id));
            Assert.Equal(LoginResultType.TenantNotFound, await Login("marta", Guid.NewGuid()));

            var baseUri = RuntimePreferences.BaseUri;
            try
            {
                // Nothing is expected to listen on port 9, so the request fails and maps to
                // UnknownError; the finally restores the base address so later tests in the
                // collection still reach the fixture server.
                RuntimePreferences.BaseUri = "http://127.0.0.1:9";
                Assert.Equal(LoginResultType.UnknownError, await Login("marta", server.Area.Id));
            }
            finally
            {
                RuntimePreferences.BaseUri = baseUri;
            }
        }

        [Fact]
        public async Task RecoverPasswordAnswersAKnownEmailOnly()
        {
            await Call<mUser>((ok, msg) => new UserService().Save(new mUser { UserName = "joao", Email = "joao@example.org" }, ok, msg));
            var identity = new IdentityService();

            Assert.True(await Call<bool>((ok, msg) => identity.RecoverPassword("joao@example.org", () => ok(true), msg)));
            // The test expects an unknown e-mail to come back through the message callback and to
            // surface from Call as an Exception with this text.
            var error = await Assert.ThrowsAsync<Exception>(() => Call<bool>((ok, msg) => identity.RecoverPassword("who@example.org", () => ok(true), msg)));
            Assert.Equal("No user has this e-mail", error.Message);
        }

        [Fact]
        public async Task LogoutForgetsTheTokenAndRaisesLoggedOut()
        {
            var identity = new IdentityService();
            var raised = false;
            identity.LoggedOut += (s, e) => raised = true;
            // A token set beforehand proves that LogoutAsync clears it, and the last assert checks
            // that a client built afterwards sends no Authorization header.
            WebApiProvider.AccessToken = "earlier";

            await identity.LogoutAsync();

            Assert.True(raised);
            Assert.Null(WebApiProvider.AccessToken);
            Assert.Null(new TagService().GetClient().DefaultRequestHeaders.Authorization);
        }
    }
}
