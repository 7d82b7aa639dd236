/*
 * Drives the client services end to end against the in-process server that ServerFixture starts.
 * Each callback-style call is wrapped in Call, which turns the success callback into an awaited
 * result and any non-success message into an Exception, with a ten-second limit. CallAt points the
 * client at NoServer or NotFoundServer for one call so the failure paths can be checked. All tests
 * share one server, one area and one local database, so each test creates its own rows and checks
 * them by Id or by names it alone uses. A few tests change static RuntimePreferences and restore
 * them in finally blocks.
 */
using Mailroom.Core.LocalModels;
using Mailroom.Core.Models.Data.Area;
using Mailroom.Core.Models.Data.Attach;
using Mailroom.Core.Models.Data.Contact;
using Mailroom.Core.Models.Data.Department;
using Mailroom.Core.Models.Data.EntityArchiveStructure;
using Mailroom.Core.Models.Data.Journal;
using Mailroom.Core.Models.Data.Mail;
using Mailroom.Core.Models.Data.MailType;
using Mailroom.Core.Models.Data.Organization;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.Data.User;
using Mailroom.Core.Models.Runtime;
using Mailroom.Core.Models.System;
using Mailroom.Core.Services;
using Mailroom.Core.Services.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Writer;
using Xunit;
using static Mailroom.Core.Tests.ServerFixture;

namespace Mailroom.Core.Tests
{
    /// <summary>
    /// Joining the "server" collection shares one ServerFixture with every test class in it, and
    /// tests in one collection do not run at the same time.
    /// </summary>
    [Collection("server")]
    public class ServiceTests
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own MailService. Both
        /// searches in AnOlderOverlappingSearchIsDropped go through this same instance.
        /// </summary>
        private readonly MailService mailService = new MailService();

        private Task<mMail> NewMail(string subject, params string[] tags)
        {
            // Tags are given by name only, with no Id, and the saved mail returned by the server
            // is what the caller gets back.
            var mail = new mMail { Subject = subject, Date = DateTime.Today, Tags = tags.Select(t => new mTag { Name = t }).ToList() };
            return Call<mMail>((ok, msg) => mailService.Save(mail, ok, msg));
        }

        private async Task<mAttach> NewAttach(mMail mail, byte[] bytes, string name)
        {
            // The MIME type comes from the extension: a name ending in ".pdf" gets
            // application/pdf, and every other name gets text/plain. Size is the full length even
            // though no bytes have been sent yet.
            var attach = new mAttach { FileName = name, MimeType = name.EndsWith(".pdf") ? "application/pdf" : "text/plain", Size = bytes.Length, Mail = mail };
            return await Call<mAttach>((ok, msg) => mailService.AddAttach(attach, ok, msg));
        }

        private static Task<bool> Upload(Guid id, byte[] bytes, Action<int> progress = null)
        {
            // The upload is queued. The entry's completion callback becomes ok(true), and its
            // error messages go to msg, so a failed upload surfaces as an Exception from Call.
            return Call<bool>((ok, msg) => FileUploaderService.AddFileToUpload(new FileUploadEntry(id, bytes, progress, () => ok(true), msg)));
        }

        [Fact]
        public async Task DataServiceSavesUpdatesListsFindsAndDeletes()
        {
            var service = new JournalService();
            var journal = await Call<mJournal>((ok, msg) => service.Save(new mJournal { Designation = "Purchases" }, ok, msg));
            Assert.NotEqual(Guid.Empty, journal.Id);
            // Saving a journal also creates a tag named after its Designation.
            Assert.Equal("Purchases", journal.Tag.Name);

            journal.Designation = "Purchases 2026";
            await Call<mJournal>((ok, msg) => service.Update(journal, ok, msg));
            // GetAll already has the (success, messages) shape that Call expects, so it is passed
            // as a method group.
            Assert.Contains((await Call<List<mJournal>>(service.GetAll)), j => j.Id == journal.Id && j.Designation == "Purchases 2026");
            Assert.Equal("Purchases 2026", service.GetOneById(journal.Id).Designation);

            Assert.True(await Call<bool>((ok, msg) => service.Delete(journal, ok, msg)));
            // GetOneById answers synchronously and gives null once the row has been deleted.
            Assert.Null(service.GetOneById(journal.Id));

            var second = await Call<mJournal>((ok, msg) => service.Save(new mJournal { Designation = "Sales" }, ok, msg));

            // Set to work from the local cache, GetAll reads its rows instead of the server.
            var cached = new LocalTag { Id = Guid.NewGuid(), Name = "only cached" };
            LocalDatabaseService.InsertOrReplace(cached, true);
            RuntimePreferences.ServerSide = false;
            try
            {
                Assert.Contains(await Call<List<mTag>>(new TagService().GetAll), t => t.Id == cached.Id);
            }
            finally
            {
                // ServerSide is static, so it is switched back in finally. Otherwise every later
                // test in the collection would read the cache instead of the server.
                RuntimePreferences.ServerSide = true;
            }
            // This is the Delete overload that takes an Id, where the earlier one took the entity.
            Assert.True(await Call<bool>((ok, msg) => service.Delete(second.Id, ok, msg)));
            Assert.DoesNotContain(await Call<List<mJournal>>(service.GetAll), j => j.Id == second.Id);
        }

        [Fact]
        public async Task UpdatingAnUnknownRowReachesMessages()
        {
            var failed = false;
            // This Update overload also takes a failure callback. For an unknown Id the test
            // expects both that callback to run and the single message "Not found" to reach msg.
            // Call joins the messages with "; ", so one message becomes the Exception text
            // unchanged.
            var error = await Assert.ThrowsAsync<Exception>(() => Call<mJournal>((ok, msg) => new JournalService().Update(new mJournal { Id = Guid.NewGuid() }, ok, () => failed = true, msg)));
            Assert.Equal("Not found", error.Message);
            Assert.True(failed);

            failed = false;
            // With nothing listening, Update must still call the failure callback and report an
            // error message.
            await Assert.ThrowsAsync<Exception>(() => CallAt<mJournal>(NoServer, (ok, msg) => new JournalService().Update(new mJournal(), ok, () => failed = true, msg)));
            Assert.True(failed);
            // Both Delete overloads report an error through msg when the server cannot be reached.
            await Assert.ThrowsAsync<Exception>(() => CallAt<bool>(NoServer, (ok, msg) => new JournalService().Delete(Guid.NewGuid(), ok, msg)));
            await Assert.ThrowsAsync<Exception>(() => CallAt<bool>(NoServer, (ok, msg) => new JournalService().Delete(new mJournal(), ok, msg)));
        }

        [Fact]
        public async Task TagsAreSetOnAMailAndReadBack()
        {
            var mail = await NewMail("Tagged");
            // Insert actions name tags that may not exist yet, each in its own collection (From
            // and Tags). The returned actions are expected to carry the tag Ids the server
            // assigned.
            var actions = await Call<List<mTagsActions>>((ok, msg) => mailService.SetTags(mail.Id, new List<mTagsActions>
            {
                new mTagsActions { tagname = "Bank", action = TagAction.Ins, mailtagcollectiontype = mMailTagCollectionType.From },
                new mTagsActions { tagname = "urgent", action = TagAction.Ins, mailtagcollectiontype = mMailTagCollectionType.Tags },
            }, ok, msg));
            Assert.All(actions, a => Assert.NotEqual(Guid.Empty, a.tagid));
            // GetEntityTags returns tags from all collections of the mail, and the test expects
            // them in the order Bank, urgent.
            Assert.Equal(new[] { "Bank", "urgent" }, (await Call<List<mTag>>((ok, msg) => mailService.GetEntityTags(mail.Id, ok, msg))).Select(t => t.Name));

            // The delete action works by tag Id. actions[1] is "urgent", removed from the Tags
            // collection only.
            await Call<List<mTagsActions>>((ok, msg) => mailService.SetTags(mail.Id, new List<mTagsActions>
            {
                new mTagsActions { tagid = actions[1].tagid, action = TagAction.Del, mailtagcollectiontype = mMailTagCollectionType.Tags },
            }, ok, msg));
            var read = mailService.GetOneById(mail.Id);
            Assert.Equal("Bank", Assert.Single(read.From).Name);
            Assert.Empty(read.Tags);

            // The edited mail is saved again without its lists, as the detail page sends it.
            await Call<mMail>((ok, msg) => mailService.Save(new mMail { Id = mail.Id, Subject = "Tagged again", Date = DateTime.Today }, ok, msg));
            // Saving a mail with null lists must leave its existing From tag in place.
            Assert.Equal("Bank", Assert.Single(mailService.GetOneById(mail.Id).From).Name);
        }

        [Fact]
        public async Task SearchFiltersSortsAndPages()
        {
            var type = await Call<mMailType>((ok, msg) => new MailTypeService().Save(new mMailType { Designation = "Invoice" }, ok, msg));
            foreach (var subject in new[] { "search b", "search c", "search a" })
            {
                var mail = new mMail { Subject = subject, Date = DateTime.Today, MailType = type };
                await Call<mMail>((ok, msg) => mailService.Save(mail, ok, msg));
            }
            // This fourth mail matches the text "search" but has no type, so the type filter must
            // leave it out.
            await NewMail("search d, no type");

            // Worked case: three mails match both text and type. Sorted by subject descending they
            // are c, b, a. With Amount 2 there are 2 pages, and Page 1 is the second page, as the
            // expected actualpage 1 shows, holding only "search a".
            var query = new mSearchQuery { Query = "search", MailTypeId = type.Id, Sort = MailSort.Subject, Order = MailOrder.Descending, Page = 1, Amount = 2 };
            var finishedAfterResults = new TaskCompletionSource<bool>();
            mMailPaginatedPayload page = null;
            // GetMails takes result, message and finished callbacks. The finished callback records
            // whether a result arrived before it ran, so the test also checks that order.
            mailService.GetMails(query, p => page = p, msg => { }, () => finishedAfterResults.SetResult(page != null));
            Assert.True(await finishedAfterResults.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal((3, 2, 1), (page.numberofmails, (int)page.numberofpages, (int)page.actualpage));
            Assert.Equal("search a", Assert.Single(page.mails).Subject);
            // Each returned mail lists where the query matched, and here a Subject hit is
            // expected.
            Assert.Contains(page.mails[0].SearchHits, h => h.Type == SearchHitType.Subject);
        }

        [Fact]
        public async Task AnOlderOverlappingSearchIsDropped()
        {
            await NewMail("overlap one");
            var olderAnswered = false;
            // The older search is started without awaiting and then overtaken by a newer one on
            // the same service.
            mailService.GetMails(new mSearchQuery { Query = "overlap", Amount = 10 }, _ => olderAnswered = true, _ => { }, () => { });
            var newer = await Call<mMailPaginatedPayload>((ok, msg) => mailService.GetMails(new mSearchQuery { Query = "overlap one", Amount = 10 }, ok, msg, () => { }));
            // The pause gives the older search time to answer if it were going to, so the False
            // check below means something.
            await Task.Delay(300);
            Assert.Equal(1, newer.numberofmails);
            Assert.False(olderAnswered);
        }

        [Fact]
        public async Task UploadResumesAfterAPartialUploadAndDownloadsTheSameBytes()
        {
            // Fifty thousand copies of a ten-character string give 500,000 bytes.
            var bytes = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("0123456789", 50000)));
            var attach = await NewAttach(await NewMail("With file"), bytes, "big.txt");
            var attachService = new AttachService();
            // Only the first half, 250,000 bytes, is posted directly, leaving a partial upload on
            // the server.
            await Call<bool>((ok, msg) => attachService.PostAttach(attach.Id, new MemoryStream(bytes, 0, bytes.Length / 2), null, ok, msg));

            var progress = new List<int>();
            Assert.True(await Upload(attach.Id, bytes, p => { lock (progress) progress.Add(p); }));
            // Every progress report must be 50 or more, showing that the queued upload resumed
            // from the half already stored instead of starting over.
            lock (progress) Assert.True(progress.Count > 0 && progress.Min() >= 50);

            var stream = await Call<Stream>((ok, msg) => attachService.GetAttach(attach.Id, p => { }, ok, msg));
            // The downloaded stream must hold exactly the original bytes, so the two halves were
            // joined in order.
            Assert.Equal(bytes, ((MemoryStream)stream).ToArray());
            // An unreachable server and one that answers 404 must both reach msg as errors.
            await Assert.ThrowsAsync<Exception>(() => CallAt<Stream>(NoServer, (ok, msg) => attachService.GetAttach(attach.Id, p => { }, ok, msg)));
            await Assert.ThrowsAsync<Exception>(() => CallAt<Stream>(NotFoundServer, (ok, msg) => attachService.GetAttach(attach.Id, p => { }, ok, msg)));
            // The test expects the attachment's Status to read 1 after the full upload.
            Assert.Equal(1, (await Call<List<mAttach>>((ok, msg) => mailService.GetAttachesByMail(attach.MailId, ok, msg))).Single().Status);
        }

        [Fact]
        public async Task AnUploadThatFailsIsReportedAndTheNextQueuedOneGoesOn()
        {
            var bytes = Encoding.UTF8.GetBytes("after the failure");
            var attach = await NewAttach(await NewMail("Queued"), bytes, "queued.txt");
            var baseUri = RuntimePreferences.BaseUri;
            var failed = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            try
            {
                // This is the same address as NoServer, so the first queued upload fails.
                RuntimePreferences.BaseUri = "http://127.0.0.1:9";
                // The failure callback points the client back at the real server before reporting,
                // so the entry queued behind it can go through.
                FileUploaderService.AddFileToUpload(new FileUploadEntry(attach.Id, bytes, null, () => failed.TrySetResult("done"), messages =>
                {
                    RuntimePreferences.BaseUri = baseUri;
                    failed.TrySetResult("failed");
                }));
                // The second entry is queued right behind the failing one with the same attachment
                // and bytes. The test expects the queue to go on to it after the failure.
                var next = Upload(attach.Id, bytes);
                Assert.Equal("failed", await failed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
                Assert.True(await next);
            }
            finally
            {
                // BaseUri is restored again here in case the failure callback never ran.
                RuntimePreferences.BaseUri = baseUri;
            }
        }

        [Fact]
        public async Task OcrOfAPdfSuggestsTheExistingTagsFoundInItsText()
        {
            // This mail only creates the tag "Zephyr Holdings" so that it already exists when the
            // scan is read.
            await NewMail("Tag source", "Zephyr Holdings");
            var builder = new PdfDocumentBuilder();
            // The PDF text has the tag name in capitals inside a longer line, so the suggestion
            // must match regardless of case and position.
            builder.AddPage(PageSize.A4).AddText("Letter from ZEPHYR HOLDINGS, kept", 12, new PdfPoint(40, 700), builder.AddStandard14Font(Standard14Font.Helvetica));
            var bytes = builder.Build();
            var attach = await NewAttach(await NewMail("Scanned"), bytes, "scan.pdf");
            await Upload(attach.Id, bytes);

            string text = null;
            // The callback passes the OCR text and the suggested tags together. The text is kept
            // for checking, and the tags complete the call.
            var tags = await Call<List<mTag>>((ok, msg) => new AttachService().GetOcrDataAndSuggestedTags(attach.Id, (ocr, t) => { text = ocr; ok(t); }, msg));
            Assert.Equal("Letter from ZEPHYR HOLDINGS, kept", text);
            // Only the existing tag found in the text is suggested.
            Assert.Equal("Zephyr Holdings", Assert.Single(tags).Name);
        }

        [Fact]
        public async Task AvatarIsPostedReadAndDeleted()
        {
            var service = new AvatarService();
            var entity = Guid.NewGuid();
            // PostAvatar and DeleteAvatar report success with no value, so each is wrapped as
            // ok(true).
            await Call<bool>((ok, msg) => service.PostAvatar(entity, new MemoryStream(new byte[] { 1, 2, 3 }), () => ok(true), msg));
            var read = await Call<Stream>((ok, msg) => service.GetAvatar(entity, ok, msg));
            var copy = new MemoryStream();
            read.CopyTo(copy);
            Assert.Equal(new byte[] { 1, 2, 3 }, copy.ToArray());

            await Call<bool>((ok, msg) => service.DeleteAvatar(entity, () => ok(true), msg));
            // After deletion GetAvatar gives a null stream instead of an error.
            Assert.Null(await Call<Stream>((ok, msg) => service.GetAvatar(entity, ok, msg)));

            await Assert.ThrowsAsync<Exception>(() => CallAt<bool>(NoServer, (ok, msg) => service.PostAvatar(entity, new MemoryStream(new byte[] { 1 }), () => ok(true), msg)));
            // PostUserAvatar takes no entity Id but must still report an unreachable server.
            await Assert.ThrowsAsync<Exception>(() => CallAt<bool>(NoServer, (ok, msg) => service.PostUserAvatar(new MemoryStream(new byte[] { 1 }), () => ok(true), msg)));
        }

        [Fact]
        public async Task DepartmentUsersAreAssociatedListedAndDisassociated()
        {
            var departments = new DepartmentService();
            var department = await Call<mDepartment>((ok, msg) => departments.Save(new mDepartment { Designation = "Accounts" }, ok, msg));
            var user = await Call<mUser>((ok, msg) => new UserService().Save(new mUser { UserName = "ana", Email = "ana@example.org" }, ok, msg));

            await Call<mUser>((ok, msg) => departments.Associate(department.Id, user.Id, ok, msg));
            // After association the department lists exactly this one user.
            Assert.Equal("ana", Assert.Single(await Call<List<mUser>>((ok, msg) => departments.GetUsersByDepartment(department.Id, ok, msg))).UserName);

            // Disassociating must leave the department with no users.
            await Call<mUser>((ok, msg) => departments.DisassociateUser(department.Id, user.Id, ok, msg));
            Assert.Empty(await Call<List<mUser>>((ok, msg) => departments.GetUsersByDepartment(department.Id, ok, msg)));
        }

        [Fact]
        public async Task OrganizationContactsAreAddedAndListed()
        {
            var organizations = new OrganizationService();
            var organization = await Call<mOrganization>((ok, msg) => organizations.Save(new mOrganization { Designation = "Acme" }, ok, msg));
            // The contact is built from the organization, which ties it to that organization for
            // the listing below.
            await Call<mContact>((ok, msg) => organizations.AddContact(new mContact(organization) { Designation = "Rui", Data = "rui@acme.example" }, ok, msg));
            Assert.Equal("Rui", Assert.Single(await Call<List<mContact>>((ok, msg) => organizations.GetContactsByOrganization(organization.Id, ok, msg))).Designation);
        }

        [Fact]
        public async Task MailFiledInADepartmentsArchiveFolderIsFoundByItAndByTheDepartment()
        {
            var departments = new DepartmentService();
            var department = await Call<mDepartment>((ok, msg) => departments.Save(new mDepartment { Designation = "Archive dept" }, ok, msg));
            // The folder's parent is the department's tag and its EntityId is the department,
            // which makes it show up under that department.
            var folder = await Call<mEntityArchiveStructure>((ok, msg) => new EntityArchiveStructureService().Save(
                new mEntityArchiveStructure { ParentId = department.Tag.Id, EntityId = department.Id, Tag = new mTag { Name = "2026 contracts" } }, ok, msg));
            Assert.Equal(folder.Id, Assert.Single(departments.GetOneById(department.Id).EntityArchiveStructure).Id);
            var mail = await NewMail("Contract");

            // Filing the mail in the folder must make it findable both by ArchiveId and by
            // DepartmentId.
            Assert.True(await Call<bool>((ok, msg) => new EntityArchiveStructureService().SetMailToArchivePath(mail.Id, folder.Id, ok, msg)));
            var byFolder = await Call<mMailPaginatedPayload>((ok, msg) => mailService.GetMails(new mSearchQuery { ArchiveId = folder.Id, Amount = 10 }, ok, msg, () => { }));
            var byDepartment = await Call<mMailPaginatedPayload>((ok, msg) => mailService.GetMails(new mSearchQuery { DepartmentId = department.Id, Amount = 10 }, ok, msg, () => { }));
            Assert.Equal(mail.Id, Assert.Single(byFolder.mails).Id);
            Assert.Equal(mail.Id, Assert.Single(byDepartment.mails).Id);

            await Call<bool>((ok, msg) => new EntityArchiveStructureService().Delete(folder.Id, ok, msg));
            // Deleting the folder removes it from the department's archive structure.
            Assert.Empty(departments.GetOneById(department.Id).EntityArchiveStructure);
        }

        [Fact]
        public async Task MailAccountAndVatNumberAreSavedOnTheAreaAndChecked()
        {
            var areas = new AreaService();
            var password = ServerEncryptionService.Encrypt("pw");
            await Call<mArea>((ok, msg) => areas.Update(new mArea { EmailServer = "imap.example.org", EmailPort = 993, EmailUserName = "inbox", EmailPassword = password }, ok, msg));
            // The second update has no mail account fields and an encrypted empty password. The
            // check below expects it to add the VAT number while keeping the server and password
            // from the first update.
            await Call<mArea>((ok, msg) => areas.Update(new mArea { VatNumber = "PT500000000", EmailPassword = ServerEncryptionService.Encrypt("") }, ok, msg));

            // Single holds because the fixture created exactly one area.
            var area = (await Call<List<mArea>>(areas.GetAll)).Single();
            Assert.Equal(("imap.example.org", "PT500000000", password), (area.EmailServer, area.VatNumber, area.EmailPassword));
            Assert.True(await Call<bool>((ok, msg) => areas.MailConnectionCheck(ok)));
            Assert.False(await Call<bool>((ok, msg) => areas.MailFolderCheck("inbox", "x", "imap.example.org", 993, "", ok)));
        }

        [Fact]
        public async Task ExistsAreaGivesTheIdOfAKnownAreaOnly()
        {
            var service = new AreaService();
            var url = Mailroom.Core.Models.Runtime.RuntimePreferences.BaseUri;
            // The fixture created "Main office", so this lookup matches the name regardless of
            // case.
            Assert.NotEqual(Guid.Empty, await Call<Guid>((ok, msg) => service.ExistsArea(url, "main office", ok)));
            Assert.Equal(Guid.Empty, await Call<Guid>((ok, msg) => service.ExistsArea(url, "elsewhere", ok)));
            // A server that answers 404 gives Guid.Empty instead of an error.
            Assert.Equal(Guid.Empty, await Call<Guid>((ok, msg) => service.ExistsArea(NotFoundServer, "main office", ok)));
        }

        [Fact]
        public async Task SyncHandsOutChangesUntilTheyAreAcknowledged()
        {
            var service = new JournalService();
            var terminal = Guid.NewGuid();
            var journal = await Call<mJournal>((ok, msg) => service.Save(new mJournal { Designation = "Synced" }, ok, msg));
            // This Delete overload's callback is turned into ok(journal) so that Call has a value
            // to return.
            await Call<mJournal>((ok, msg) => service.Delete(journal.Id, _ => ok(journal), msg));

            // The error callback calls msg(null), which Call ignores. A sync error therefore shows
            // up only as the ten-second timeout. A new terminal is expected to receive the
            // journal's Ins and Del changes in that order.
            var changes = (await Call<ApiResult<List<mJournal>>>((ok, msg) => service.SyncNewEntries<mJournal>(terminal, ok, e => msg(null)))).Data;
            Assert.Equal(new[] { "Ins", "Del" }, changes.Where(c => c.Id == journal.Id).Select(c => c.Action));

            // SyncOk takes no callback, so the loop below polls up to 50 times at 100 ms, about
            // five seconds, until no changes are handed out.
            service.SyncOk(changes.Select(c => c.syncId).ToList());
            for (int i = 0; i < 50 && changes.Count > 0; i++)
            {
                await Task.Delay(100);
                changes = (await Call<ApiResult<List<mJournal>>>((ok, msg) => service.SyncNewEntries<mJournal>(terminal, ok, e => msg(null)))).Data;
            }
            Assert.Empty(changes);
        }

        [Fact]
        public async Task TagServiceTellsUseAndFindsAlikeTagsByList()
        {
            var mail = await NewMail("Tag use");
            await Call<List<mTagsActions>>((ok, msg) => mailService.SetTags(mail.Id, new List<mTagsActions>
            {
                new mTagsActions { tagname = "Harbour authority", action = TagAction.Ins, mailtagcollectiontype = mMailTagCollectionType.To },
            }, ok, msg));
            await Call<mJournal>((ok, msg) => new JournalService().Save(new mJournal { Designation = "Harbour journal" }, ok, msg));
            var tags = new TagService();

            // The tag used on a mail counts as in use, and the name matches regardless of case.
            // The journal's tag, used by no mail, does not count.
            Assert.True(await Call<bool>((ok, msg) => tags.IsTagInUse("harbour authority", ok)));
            Assert.False(await Call<bool>((ok, msg) => tags.IsTagInUse("Harbour journal", ok)));
            // IsTagInUse returns a task that is waited on inside the lambda, so the
            // HttpRequestException from the 404 server passes through Call unchanged.
            await Assert.ThrowsAsync<HttpRequestException>(() => CallAt<bool>(NotFoundServer, (ok, msg) => tags.IsTagInUse("harbour authority", ok).GetAwaiter().GetResult()));
            // Limited to the To collection, only the tag used there matches "harbour".
            var alike = await Call<List<mTag>>((ok, msg) => tags.GetTagsAlikeAsync("harbour", mMailTagCollectionType.To, ok, msg));
            Assert.Equal("Harbour authority", Assert.Single(alike).Name);
            // Without a collection filter, both "harbour" tags are found.
            Assert.Equal(2, (await Call<List<mTag>>((ok, msg) => tags.GetTagsAlikeAsync("harbour", ok, msg))).Count);
        }
    }
}
