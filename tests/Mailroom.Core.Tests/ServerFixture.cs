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

        public ServerFixture()
        {
            App = MailroomServer.Server.Build(new[] { "--urls", "http://127.0.0.1:0" });
            App.StartAsync().Wait();
            RuntimePreferences.BaseUri = App.Urls.First();
            LocalDatabaseService.DatabasePath = Path.Combine(Path.GetTempPath(), $"mailroom-test-{Guid.NewGuid()}.db");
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
                if (messages != null && messages.Any(m => m.errorSeverity != ApiResultErrorSeverity.Succes))
                    done.TrySetException(new Exception(string.Join("; ", messages.Select(m => m.errorMessage))));
            });
            return await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }

        public void Dispose()
        {
            App.StopAsync().Wait();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
