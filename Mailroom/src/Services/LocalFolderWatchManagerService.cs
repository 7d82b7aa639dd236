using Mailroom.Core.Models.System;
using Mailroom.Core.Services.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mailroom.Services
{
    /// <summary>
    /// Keeps one running folder watcher per automation job.
    /// </summary>
    public static class LocalFolderWatchManagerService
    {
        private static readonly Dictionary<Guid, LocalFolderWatchService> running = new Dictionary<Guid, LocalFolderWatchService>();

        /// <summary>
        /// Starts the watcher, replacing one already running for the same job.
        /// </summary>
        public static void Start(LocalFolderWatchService watcher)
        {
            Stop(watcher.JobId);
            watcher.Start();
            running[watcher.JobId] = watcher;
        }

        public static void Stop(Guid jobId)
        {
            if (running.TryGetValue(jobId, out var watcher))
            {
                watcher.Stop();
                running.Remove(jobId);
            }
        }

        public static void StopAll()
        {
            foreach (var jobId in running.Keys.ToList())
            {
                Stop(jobId);
            }
        }

        /// <summary>
        /// Starts a watcher for every saved job; a job whose folder can't be watched is reported.
        /// </summary>
        public static void StartSavedJobs(Action<List<ApiErrorMessage>> messages)
        {
            foreach (var job in new AutomationService().GetJobs())
            {
                try
                {
                    Start(new LocalFolderWatchService(job, messages));
                }
                catch (Exception)
                {
                    messages(new List<ApiErrorMessage>() { new ApiErrorMessage() { errorCode = 1, errorSeverity = ApiResultErrorSeverity.Error, errorMessage = $"{Language.Resources.msg_AutomateJobPathUnreachable} [ {job.Path} ]" } });
                }
            }
        }
    }
}
