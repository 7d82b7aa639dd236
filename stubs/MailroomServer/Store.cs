// Stand-in for the Mailroom API server's data (see Server.cs): every row, file and change in
// memory. OCR reads the text of a text file or of a PDF (with PdfPig); images stay without text,
// a plain stand-in. Barcodes are read from the fiscal QR text ("A:...*B:...") in that OCR text,
// and the mailbox, a host we don't have, never holds anything new.
using Mailroom.Core.Models.Data.Area;
using Mailroom.Core.Models.Data.Attach;
using Mailroom.Core.Models.Data.BarCode;
using Mailroom.Core.Models.Data.Department;
using Mailroom.Core.Models.Data.EntityArchiveStructure;
using Mailroom.Core.Models.Data.Interfaces;
using Mailroom.Core.Models.Data.Mail;
using Mailroom.Core.Models.Data.Organization;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.Data.User;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace MailroomServer
{
    public class Store
    {
        private class Change
        {
            public string Controller;
            public IBaseEntity Row;
            public string Action;
        }

        private readonly Dictionary<string, Dictionary<Guid, IBaseEntity>> tables = new Dictionary<string, Dictionary<Guid, IBaseEntity>>();
        private readonly Dictionary<Guid, byte[]> files = new Dictionary<Guid, byte[]>();
        private readonly Dictionary<string, string> passwords = new Dictionary<string, string>();
        private readonly Dictionary<Guid, DateTime> updatedOn = new Dictionary<Guid, DateTime>();
        private readonly List<Change> changes = new List<Change>();
        private readonly Dictionary<(Guid terminal, int change), Guid> handedOut = new Dictionary<(Guid, int), Guid>();
        private readonly HashSet<Guid> acknowledged = new HashSet<Guid>();

        public Dictionary<string, byte[]> Pictures { get; } = new Dictionary<string, byte[]>();

        public IEnumerable<IBaseEntity> Rows(string controller)
        {
            return Table(controller).Values;
        }

        public IEnumerable<mMail> Mails => Rows("Mail").Cast<mMail>();

        public IBaseEntity Find(string controller, Guid id)
        {
            return Table(controller).TryGetValue(id, out var row) ? row : null;
        }

        private Dictionary<Guid, IBaseEntity> Table(string controller)
        {
            if (!tables.TryGetValue(controller, out var table)) tables[controller] = table = new Dictionary<Guid, IBaseEntity>();
            return table;
        }

        /// <summary>
        /// Inserts or replaces a row: a new Id when it has none, the area, its tags by name, and
        /// for a new mail its insertion date and the next sequence of the year.
        /// </summary>
        public IBaseEntity Save(string controller, IBaseEntity row)
        {
            var old = Find(controller, row.Id);
            if (row.Id == Guid.Empty) row.Id = Guid.NewGuid();
            if (row.AreaId == Guid.Empty) row.AreaId = Rows("Area").FirstOrDefault()?.Id ?? Guid.Empty;
            if (row is IBaseEntityWithTag withTag) withTag.Tag = EnsureTag(withTag.Tag, withTag.Designation);
            if (row is mEntityArchiveStructure folder)
            {
                folder.Tag = EnsureTag(folder.Tag, null);
                folder.TagId = folder.Tag?.Id ?? Guid.Empty;
                // A folder saved on its own joins the folders of its department or organization.
                var owner = Find("Department", folder.EntityId) ?? Find("Organization", folder.EntityId);
                if (owner?.GetType().GetProperty("EntityArchiveStructure").GetValue(owner) is List<mEntityArchiveStructure> ownerFolders)
                {
                    ownerFolders.RemoveAll(f => f.Id == folder.Id);
                    ownerFolders.Add(folder);
                }
            }
            foreach (var list in TagLists(row))
            {
                for (int i = 0; i < list.Count; i++) list[i] = EnsureTag(list[i], null);
            }
            if (row is mMail mail)
            {
                if (old is mMail stored)
                {
                    mail.InsertedOn = stored.InsertedOn;
                    mail.Sequence = stored.Sequence;
                    // Senders, recipients, tags and the archive folder of a stored mail change
                    // through SetTags and the archive routes, not through its save.
                    mail.From = stored.From;
                    mail.To = stored.To;
                    mail.Tags = stored.Tags;
                    mail.EntityArchiveStructureId = stored.EntityArchiveStructureId;
                }
                else
                {
                    mail.InsertedOn = DateTime.Now;
                    mail.Sequence = Mails.Where(m => m.InsertedOn.Year == mail.InsertedOn.Year).Select(m => m.Sequence).DefaultIfEmpty(0).Max() + 1;
                }
                mail.SearchHits = new List<mSearchHit>();
                updatedOn[mail.Id] = DateTime.Now;
            }
            if (row.GetType().GetProperty("EntityArchiveStructure")?.GetValue(row) is List<mEntityArchiveStructure> folders)
            {
                foreach (var gone in Rows("EntityArchiveStructure").Cast<mEntityArchiveStructure>().Where(f => f.EntityId == row.Id && !folders.Any(k => k.Id == f.Id)).ToList())
                {
                    Delete("EntityArchiveStructure", gone.Id);
                }
                foreach (var kept in folders)
                {
                    kept.EntityId = row.Id;
                    Save("EntityArchiveStructure", kept);
                }
            }
            Table(controller)[row.Id] = row;
            Record(controller, row, "Ins");
            return row;
        }

        /// <summary>
        /// An area update without an Id changes the given fields of the area; an empty password
        /// keeps the stored one.
        /// </summary>
        public mArea ChangeArea(mArea changes)
        {
            if (!(Rows("Area").FirstOrDefault() is mArea area)) return null;
            area.EmailServer = changes.EmailServer ?? area.EmailServer;
            area.EmailPort = changes.EmailPort != 0 ? changes.EmailPort : area.EmailPort;
            area.EmailUserName = changes.EmailUserName ?? area.EmailUserName;
            area.EmailPassword = string.IsNullOrEmpty(changes.EmailPassword) ? area.EmailPassword : changes.EmailPassword;
            area.EmailFolder = changes.EmailFolder ?? area.EmailFolder;
            area.VatNumber = changes.VatNumber ?? area.VatNumber;
            return area;
        }

        public IBaseEntity Delete(string controller, Guid id)
        {
            var row = Find(controller, id);
            if (row == null) return null;
            Table(controller).Remove(id);
            foreach (var owner in Rows("Department").Concat(Rows("Organization")))
            {
                (owner.GetType().GetProperty("EntityArchiveStructure").GetValue(owner) as List<mEntityArchiveStructure>)?.RemoveAll(f => f.Id == id);
            }
            Record(controller, row, "Del");
            return row;
        }

        private void Record(string controller, IBaseEntity row, string action)
        {
            row.syncId = Guid.NewGuid();
            changes.Add(new Change { Controller = controller, Row = Copy(row, row.GetType()), Action = action });
        }

        private static IBaseEntity Copy(IBaseEntity row, Type type)
        {
            return (IBaseEntity)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(row), type);
        }

        /// <summary>
        /// The changes of a controller that the terminal has not acknowledged, in order, each
        /// with its Action and a syncId for SyncOk.
        /// </summary>
        public List<IBaseEntity> Sync(string controller, Guid terminal, Type type)
        {
            var result = new List<IBaseEntity>();
            for (int i = 0; i < changes.Count; i++)
            {
                if (changes[i].Controller != controller) continue;
                if (!handedOut.TryGetValue((terminal, i), out var syncId)) handedOut[(terminal, i)] = syncId = Guid.NewGuid();
                if (acknowledged.Contains(syncId)) continue;
                var row = Copy(changes[i].Row, type);
                row.Action = changes[i].Action;
                row.syncId = syncId;
                result.Add(row);
            }
            return result;
        }

        public void SyncOk(IEnumerable<Guid> syncIds)
        {
            acknowledged.UnionWith(syncIds);
        }

        private mTag EnsureTag(mTag tag, string fallbackName)
        {
            if (tag != null && Find("Tag", tag.Id) is mTag known) return known;
            var name = string.IsNullOrWhiteSpace(tag?.Name) ? fallbackName : tag.Name;
            if (string.IsNullOrWhiteSpace(name)) return tag;
            var existing = Rows("Tag").Cast<mTag>().FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
            if (existing != null) return existing;
            return (mTag)Save("Tag", new mTag { Id = tag?.Id ?? Guid.Empty, Name = name, TagTypeCode = tag?.TagTypeCode ?? (short)mTagType.FreeForm });
        }

        /// <summary>
        /// The tag lists of a row: a mail's From, To and Tags, another row's Tags.
        /// </summary>
        public static IEnumerable<List<mTag>> TagLists(IBaseEntity row)
        {
            foreach (var name in new[] { "From", "To", "Tags" })
            {
                if (row.GetType().GetProperty(name)?.GetValue(row) is List<mTag> list) yield return list;
            }
        }

        public List<mTagsActions> SetTags(string controller, IBaseEntity row, List<mTagsActions> actions)
        {
            foreach (var action in actions)
            {
                action.result = new Mailroom.Core.Models.System.ApiErrorMessage { errorCode = 0, errorSeverity = Mailroom.Core.Models.System.ApiResultErrorSeverity.Success, errorMessage = "OK" };
                if (action.mailtagcollectiontype == mMailTagCollectionType.ArchiveEntity && action.action == TagAction.Mark)
                {
                    var entity = (IBaseEntityWithTag)(Find("Department", action.tagid) ?? Find("Organization", action.tagid));
                    if (entity == null || !(row is mMail archived)) { Fail(action, "Department or organization not found"); continue; }
                    if (!archived.Tags.Any(t => t.Id == entity.Tag.Id)) archived.Tags.Add(entity.Tag);
                    continue;
                }
                var list = row.GetType().GetProperty(action.mailtagcollectiontype.ToString())?.GetValue(row) as List<mTag>;
                if (list == null) { Fail(action, "This entity has no such tag list"); continue; }
                if (action.action == TagAction.Ins)
                {
                    var tag = EnsureTag(new mTag { Id = action.tagid, Name = action.tagname }, null);
                    if (tag == null || tag.Id == Guid.Empty) { Fail(action, "Tag not found"); continue; }
                    if (!list.Any(t => t.Id == tag.Id)) list.Add(tag);
                    action.tagid = tag.Id;
                    action.tagname = tag.Name;
                }
                else if (action.action == TagAction.Del)
                {
                    if (list.RemoveAll(t => t.Id == action.tagid || string.Equals(t.Name, action.tagname, StringComparison.OrdinalIgnoreCase)) == 0) Fail(action, "Tag not on this entity");
                }
                else Fail(action, "Unknown action");
            }
            Save(controller, row);
            return actions;
        }

        private static void Fail(mTagsActions action, string message)
        {
            action.result = new Mailroom.Core.Models.System.ApiErrorMessage { errorCode = 1, errorSeverity = Mailroom.Core.Models.System.ApiResultErrorSeverity.Error, errorMessage = message };
        }

        public List<mAttach> AttachesOf(Guid mailId)
        {
            return Rows("Attach").Cast<mAttach>().Where(a => a.MailId == mailId).ToList();
        }

        public byte[] FileOf(Guid attachId)
        {
            return files.TryGetValue(attachId, out var bytes) ? bytes : new byte[0];
        }

        /// <summary>
        /// Appends an upload after the bytes already held; the attachment is done (Status 1) once
        /// all its bytes are held.
        /// </summary>
        public void AppendFile(mAttach attach, byte[] bytes)
        {
            files[attach.Id] = FileOf(attach.Id).Concat(bytes).ToArray();
            if (files[attach.Id].Length >= attach.Size) attach.Status = 1;
        }

        /// <summary>
        /// The text of a text file, or of a PDF as PdfPig reads it (nothing while its upload is
        /// incomplete); images and other files have none.
        /// </summary>
        public string Ocr(mAttach attach)
        {
            var isText = (attach.MimeType ?? "").StartsWith("text/") || (attach.FileName ?? "").EndsWith(".txt", StringComparison.OrdinalIgnoreCase);
            if (isText) return Encoding.UTF8.GetString(FileOf(attach.Id));
            if (attach.MimeType != "application/pdf" && !(attach.FileName ?? "").EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)) return "";
            try
            {
                using (var pdf = PdfDocument.Open(FileOf(attach.Id)))
                    return string.Join("\n", pdf.GetPages().Select(page => ContentOrderTextExtractor.GetText(page)));
            }
            catch (Exception)
            {
                return "";
            }
        }

        public IEnumerable<mTag> TagsIn(IEnumerable<string> texts)
        {
            var text = string.Join("\n", texts ?? new List<string>());
            return Rows("Tag").Cast<mTag>().Where(t => !string.IsNullOrEmpty(t.Name) && text.Contains(t.Name, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// Tags whose names hold the target; with a collection type, only those used in that
        /// list of some mail.
        /// </summary>
        public List<mTag> TagsAlike(string target, mMailTagCollectionType? type)
        {
            var tags = Rows("Tag").Cast<mTag>().Where(t => (t.Name ?? "").Contains(target, StringComparison.OrdinalIgnoreCase));
            if (type.HasValue)
            {
                var used = Mails.SelectMany(m => type == mMailTagCollectionType.From ? m.From : type == mMailTagCollectionType.To ? m.To : m.Tags).Select(t => t.Id).ToHashSet();
                tags = tags.Where(t => used.Contains(t.Id));
            }
            return tags.ToList();
        }

        /// <summary>
        /// The attachment with the barcodes read from its text: each line holding fiscal QR
        /// fields "A:...*B:...*...".
        /// </summary>
        public mAttach WithBarcodes(mAttach attach)
        {
            attach.Barcode = new List<mBarcode>();
            foreach (var line in Ocr(attach).Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("A:") && l.Contains('*')))
            {
                var barcode = new mBarcode { Id = Guid.NewGuid(), AreaId = attach.AreaId, stringRead = line };
                foreach (var field in line.Split('*'))
                {
                    var parts = field.Split(':', 2);
                    var property = parts.Length == 2 ? typeof(mBarcode).GetProperty(parts[0]) : null;
                    if (property == null || parts[0].Length > 2) continue;
                    try { property.SetValue(barcode, Convert.ChangeType(parts[1], property.PropertyType, CultureInfo.InvariantCulture)); }
                    catch (FormatException) { }
                }
                attach.Barcode.Add(barcode);
            }
            return attach;
        }

        public bool SetPassword(string user, string password)
        {
            passwords[user] = password ?? Guid.NewGuid().ToString("N").Substring(0, 10);
            return true;
        }

        /// <summary>
        /// The area's mailbox is a host we don't have: reachable when the account is complete.
        /// </summary>
        public static bool MailboxReachable(mArea area, bool withFolder)
        {
            return area != null && !string.IsNullOrEmpty(area.EmailServer) && area.EmailPort > 0 && !string.IsNullOrEmpty(area.EmailUserName)
                && !string.IsNullOrEmpty(area.EmailPassword) && (!withFolder || !string.IsNullOrEmpty(area.EmailFolder));
        }

        /// <summary>
        /// Imports new mail from the area's mailbox: nothing new ever arrives in the stand-in.
        /// </summary>
        public bool FetchMailbox()
        {
            return false;
        }

        public mUser Associate(Guid departmentId, Guid userId, bool associate)
        {
            var department = Find("Department", departmentId) as mDepartment;
            if (department == null || !(Find("User", userId) is mUser user)) return null;
            user.Departments.RemoveAll(d => d.Id == departmentId);
            if (associate) user.Departments.Add(new mDepartment { Id = department.Id, Designation = department.Designation, Tag = department.Tag, AreaId = department.AreaId });
            return (mUser)Save("User", user);
        }

        /// <summary>
        /// Where the text occurs in a mail: subject, body, reference, contact data, its tags and
        /// its attachments' names and text.
        /// </summary>
        public List<mSearchHit> Hits(mMail mail, string text)
        {
            var hits = new List<mSearchHit>();
            if (string.IsNullOrWhiteSpace(text)) return hits;
            void Check(SearchHitType type, string field, Guid? attachId = null)
            {
                var at = (field ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase);
                if (at >= 0) hits.Add(new mSearchHit { Type = type, AttachId = attachId, Snippet = field.Substring(Math.Max(0, at - 30), Math.Min(field.Length - Math.Max(0, at - 30), text.Length + 60)) });
            }
            Check(SearchHitType.Subject, mail.Subject);
            Check(SearchHitType.Body, mail.Body);
            Check(SearchHitType.Reference, mail.Reference);
            Check(SearchHitType.ContactData, mail.ContactData);
            mail.From.ForEach(t => Check(SearchHitType.From, t.Name));
            mail.To.ForEach(t => Check(SearchHitType.To, t.Name));
            mail.Tags.ForEach(t => Check(SearchHitType.Tag, t.Name));
            foreach (var attach in AttachesOf(mail.Id))
            {
                Check(SearchHitType.Attach, attach.FileName, attach.Id);
                Check(SearchHitType.Attach, Ocr(attach), attach.Id);
            }
            return hits;
        }

        /// <summary>
        /// Runs a search: every filter the query sets applies, then the sort, the order and the
        /// page (Amount -1 is everything, Page -1 the last page).
        /// </summary>
        public mMailPaginatedPayload Search(mSearchQuery q)
        {
            var found = new List<mMail>();
            foreach (var mail in Mails)
            {
                var hits = Hits(mail, q.Query);
                if (!string.IsNullOrWhiteSpace(q.Query) && hits.Count == 0) continue;
                if (!Matches(mail, q)) continue;
                var copy = (mMail)Copy(mail, typeof(mMail));
                copy.SearchHits = hits;
                found.Add(copy);
            }

            Func<mMail, object> key = q.Sort switch
            {
                MailSort.ReferenceDate => m => m.Date,
                MailSort.UpdateDate => m => updatedOn[m.Id],
                MailSort.Reference => m => m.Reference ?? "",
                MailSort.Subject => m => m.Subject ?? "",
                _ => m => m.InsertedOn,
            };
            found = (q.Order == MailOrder.Descending ? found.OrderByDescending(key) : found.OrderBy(key)).ToList();

            int amount = q.Amount <= 0 ? Math.Max(found.Count, 1) : q.Amount;
            int pages = Math.Max(1, (found.Count + amount - 1) / amount);
            int page = q.Page < 0 || q.Page >= pages ? pages - 1 : q.Page;
            return new mMailPaginatedPayload(found.Skip(page * amount).Take(amount).ToList(), (short)pages, (short)page, found.Count);
        }

        private bool Matches(mMail mail, mSearchQuery q)
        {
            bool Has(List<mTag> list, IEnumerable<string> names) => names == null || names.All(n => list.Any(t => string.Equals(t.Name, n, StringComparison.OrdinalIgnoreCase)));
            bool Filed(Guid entityId)
            {
                var entity = (IBaseEntityWithTag)(Find("Department", entityId) ?? Find("Organization", entityId));
                var folder = mail.EntityArchiveStructureId.HasValue ? Find("EntityArchiveStructure", mail.EntityArchiveStructureId.Value) as mEntityArchiveStructure : null;
                return (entity?.Tag != null && mail.Tags.Any(t => t.Id == entity.Tag.Id)) || folder?.EntityId == entityId;
            }
            bool Between(DateTime value, DateTime from, DateTime to) => (from == DateTime.MinValue || value.Date >= from.Date) && (to == DateTime.MinValue || value.Date <= to.Date);

            return (!q.TagId.HasValue || q.TagId == Guid.Empty || TagLists(mail).Any(l => l.Any(t => t.Id == q.TagId)))
                && (q.MailTypeId == Guid.Empty || mail.MailType?.Id == q.MailTypeId)
                && (q.JournalId == Guid.Empty || mail.MailType?.Journal?.Id == q.JournalId)
                && (q.DepartmentId == Guid.Empty || Filed(q.DepartmentId))
                && (q.OrganizationId == Guid.Empty || Filed(q.OrganizationId))
                && (q.ArchiveId == Guid.Empty || mail.EntityArchiveStructureId == q.ArchiveId)
                && (string.IsNullOrEmpty(q.Year) || mail.InsertedOn.Year.ToString() == q.Year.Trim())
                && (string.IsNullOrEmpty(q.Month) || !int.TryParse(new string(q.Month.TakeWhile(char.IsDigit).ToArray()), out var month) || mail.InsertedOn.Month == month)
                && (string.IsNullOrEmpty(q.Subject) || (mail.Subject ?? "").Contains(q.Subject, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(q.CodeRef) || (mail.Reference ?? "").Contains(q.CodeRef, StringComparison.OrdinalIgnoreCase) || mail.PrintDocument.Contains(q.CodeRef, StringComparison.OrdinalIgnoreCase))
                && Has(mail.From, q.FromTags) && Has(mail.To, q.ToTags) && Has(mail.Tags, q.Tags)
                && Between(mail.InsertedOn, q.FromDateTime, q.ToDateTime) && Between(mail.Date, q.FromDateRef, q.ToDateRef);
        }
    }
}
