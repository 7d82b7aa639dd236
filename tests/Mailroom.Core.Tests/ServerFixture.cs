using Mailroom.Core.Models.Data.Area;
using Mailroom.Core.Models.Runtime;
using Mailroom.Core.Models.System;
using Mailroom.Core.Services;
using Mailroom.Core.Services.Data;
using Microsoft.AspNetCore.Builder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Mailroom.Core.Tests
{
    /// <summary>
    /// Starts the stand-in server in-process on a free port and points the client at it, with one
    /// area created through its own route.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public WebApplication App { get; }
        public mArea Area { get; }

        /// <summary>
        /// An address nothing listens on, and a server that answers every route with 404.
        /// </summary>
        public const string NoServer = "http://127.0.0.1:9";
        public static string NotFoundServer { get; private set; }
        private readonly WebApplication notFoundApp = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0" });

        public ServerFixture()
        {
            App = MailroomServer.Server.Build(new[] { "--urls", "http://127.0.0.1:0" });
            App.StartAsync().Wait();
            RuntimePreferences.BaseUri = App.Urls.First();
            LocalDatabaseService.DatabasePath = Path.Combine(Path.GetTempPath(), $"mailroom-test-{Guid.NewGuid()}.db");
            notFoundApp.StartAsync().Wait();
            NotFoundServer = notFoundApp.Urls.First();
            Area = Call<mArea>((ok, msg) => new AreaService().Save(new mArea { Designation = "Main office" }, ok, msg)).Result;
        }

        /// <summary>
        /// Awaits a callback-style call: its success value, or a failure when it reports an error
        /// message or nothing arrives in time.
        /// </summary>
        public static async Task<T> Call<T>(Action<Action<T>, Action<List<ApiErrorMessage>>> call)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            call(value => done.TrySetResult(value), messages =>
            {
                if (messages != null && messages.Any(m => m.errorSeverity != ApiResultErrorSeverity.Success))
                    done.TrySetException(new Exception(string.Join("; ", messages.Select(m => m.errorMessage))));
            });
            return await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// Call, with the client pointed at another address for this call only.
        /// </summary>
        public static async Task<T> CallAt<T>(string baseUri, Action<Action<T>, Action<List<ApiErrorMessage>>> call)
        {
            var saved = RuntimePreferences.BaseUri;
            RuntimePreferences.BaseUri = baseUri;
            try
            {
                return await Call(call);
            }
            finally
            {
                RuntimePreferences.BaseUri = saved;
            }
        }

        public void Dispose()
        {
            notFoundApp.StopAsync().Wait();
            App.StopAsync().Wait();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
