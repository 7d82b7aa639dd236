/*
 * Checks local-side services against a fresh database file: automation jobs with their linked
 * tags, the startup handshake and scan settings in local preferences, JSON property files, and
 * per-culture resource strings. The constructor gives every test its own database path. That path,
 * RuntimePreferences and the resource culture are all static, so test parallelization is turned
 * off for the whole assembly.
 */
using Mailroom.Core.LocalModels;
using Mailroom.Core.LocalModels.Automation;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.Runtime;
using Mailroom.Core.Services;
using Mailroom.Core.Services.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mailroom.Core.Tests
{
    public class LocalTests
    {
        public LocalTests()
        {
            // xUnit builds a new instance for each test, so every test here starts on its own
            // empty database file named with a new Guid.
            LocalDatabaseService.DatabasePath = Path.Combine(Path.GetTempPath(), $"mailroom-test-{Guid.NewGuid()}.db");
        }

        [Fact]
        public void AutomationJobIsSavedReadReplacedAndRemoved()
        {
            var service = new AutomationService();
            var job = new AutomationJob
            {
                Id = Guid.NewGuid(),
                Designation = "scans",
                AutomationTypeJob = AutomationJob.FOLDERWATCHAUTOMATIONTYPEJOB,
                Path = "/tmp/in",
                From = new List<mTag> { new mTag { Id = Guid.NewGuid(), Name = "bank" } },
                To = new List<mTag> { new mTag { Id = Guid.NewGuid(), Name = "office" } },
                Tags = new List<mTag> { new mTag { Id = Guid.NewGuid(), Name = "invoice" }, new mTag { Id = Guid.NewGuid(), Name = "2026" } },
            };
            Assert.True(service.SaveJob(job));

            var read = Assert.Single(service.GetJobs());
            Assert.Equal("bank", Assert.Single(read.From).Name);
            Assert.Equal("office", Assert.Single(read.To).Name);
            // The tags are sorted by name before comparing because the order they are read back in
            // is not part of the check.
            Assert.Equal(new[] { "2026", "invoice" }, read.Tags.Select(t => t.Name).OrderBy(n => n));

            job.Designation = "letters";
            job.Tags = new List<mTag>();
            // Saving a job with the same Id replaces it instead of adding a second one, and an
            // empty Tags list drops the tags saved before.
            Assert.True(service.SaveJob(job));
            read = Assert.Single(service.GetJobs());
            Assert.Equal("letters", read.Designation);
            Assert.Empty(read.Tags);

            service.RemoveJob(job.Id);
            Assert.Empty(service.GetJobs());
            // Removing the job also deletes its AutomationJobTag link rows, not only the job row.
            Assert.Empty(LocalDatabaseService.FindAll<AutomationJobTag>());
        }

        [Fact]
        public async System.Threading.Tasks.Task HandshakeCreatesTheTerminalOnceAndScanSettingsAreKept()
        {
            LocalDatabaseService.CreateTable<LocalPreferences>(false);
            // A preferences row with a username but no terminal already exists, so the handshake
            // must fill this row instead of adding a second one, as the Single check below
            // requires.
            LocalDatabaseService.Add(new LocalPreferences { Id = Guid.NewGuid(), Username = "left by the login window" });
            // The error callback throws so that any reported error fails the test. Running the
            // handshake twice checks that the terminal Id from the first run is kept.
            await new SynchronizationService().InitialHandshakeAsync(e => throw new Exception(e), w => { });
            var terminal = LocalDatabaseService.FindFirst<LocalPreferences>().TerminalId;
            await new SynchronizationService().InitialHandshakeAsync(e => throw new Exception(e), w => { });

            Assert.NotEqual(Guid.Empty, terminal);
            Assert.Equal(terminal, Assert.Single(LocalDatabaseService.FindAll<LocalPreferences>()).TerminalId);
            Assert.Equal(terminal, RuntimePreferences.TerminalId);

            var preferences = new PreferencesService();
            preferences.SetLocalScanSettings("scanner 1", 300, 2);
            string target = null; short dpi = 0, color = 0;
            // The callback receives five values, but only target, resolution and color are
            // checked.
            preferences.GetLocalScanSettings((t, d, c, program, files) => { target = t; dpi = d; color = c; });
            Assert.Equal(("scanner 1", (short)300, (short)2), (target, dpi, color));
        }

        [Fact]
        public void ApplicationPropertiesAreSavedAndReadBackAsJson()
        {
            var folder = Path.Combine(Path.GetTempPath(), $"mailroom-props-{Guid.NewGuid()}");
            var files = new FileService();
            // Reading from a folder that does not exist yet gives null, not an error.
            Assert.Null(files.Read<System.Collections.IDictionary>(folder, "AppProperties.json"));

            files.Save(folder, "AppProperties.json", new Dictionary<string, string> { ["Theme"] = "DarkBlue", ["Language"] = "Portuguese" });
            var read = files.Read<System.Collections.IDictionary>(folder, "AppProperties.json");
            Assert.Equal("DarkBlue", read["Theme"]);

            files.Delete(folder, "AppProperties.json");
            Assert.Null(files.Read<System.Collections.IDictionary>(folder, "AppProperties.json"));
        }

        [Fact]
        public void ResourcesGiveATextForAKeyInEachLanguage()
        {
            try
            {
                Mailroom.Language.Resources.Culture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
                Assert.Equal("Log in", Mailroom.Language.Resources.btn_LogIn);
                Mailroom.Language.Resources.Culture = System.Globalization.CultureInfo.GetCultureInfo("pt-PT");
                Assert.Equal("Entrar", Mailroom.Language.Resources.btn_LogIn);
            }
            finally
            {
                // Culture is static, so it is set back to null whatever the outcome, leaving later
                // code on the default culture.
                Mailroom.Language.Resources.Culture = null;
            }
        }
    }
}
