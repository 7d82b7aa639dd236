// Stand-in for the Mailroom API server, which can't be had here. It keeps everything in memory,
// starts empty and answers the routes that the Core services call (/api/{Controller}/{Action},
// Newtonsoft JSON of the 001 models, ApiResult<T>), computed from what the client sends. The
// /api routes need no token. The signed-in user of the user-avatar and password routes is the
// one named in the X-Mailroom-User header. It is also the licence server: /Token refuses the
// licence of every known user. OCR reads text files and PDFs (PdfPig); images, barcode reading
// beyond that text and the mailbox are plain stand-ins (see Store.cs).
using Mailroom.Core.Models.Data.Area;
using Mailroom.Core.Models.Data.Attach;
using Mailroom.Core.Models.Data.Avatar;
using Mailroom.Core.Models.Data.Contact;
using Mailroom.Core.Models.Data.Department;
using Mailroom.Core.Models.Data.EntityArchiveStructure;
using Mailroom.Core.Models.Data.Interfaces;
using Mailroom.Core.Models.Data.Journal;
using Mailroom.Core.Models.Data.Mail;
using Mailroom.Core.Models.Data.MailType;
using Mailroom.Core.Models.Data.mSaftTDocumentClassification;
using Mailroom.Core.Models.Data.OcrSuggestedTagsPayload;
using Mailroom.Core.Models.Data.Organization;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.Data.User;
using Mailroom.Core.Models.System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MailroomServer
{
    public static class Server
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var store = new Store();
            var types = new Dictionary<string, Type>
            {
                ["Area"] = typeof(mArea), ["Attach"] = typeof(mAttach), ["Avatar"] = typeof(mAvatar),
                ["Contact"] = typeof(mContact), ["Department"] = typeof(mDepartment),
                ["EntityArchiveStructure"] = typeof(mEntityArchiveStructure), ["Journal"] = typeof(mJournal),
                ["Mail"] = typeof(mMail), ["MailType"] = typeof(mMailType), ["Organization"] = typeof(mOrganization),
                ["SaftTDocumentClassification"] = typeof(mSaftTDocumentClassification), ["Tag"] = typeof(mTag), ["User"] = typeof(mUser),
            };

            // The routes every controller has.
            app.MapPost("/api/{controller}/Save", async (string controller, HttpContext ctx) =>
            {
                var entity = (IBaseEntity)await Body(ctx, types[controller]);
                lock (store) return Ok(store.Save(controller, entity));
            });
            app.MapPost("/api/{controller}/Update", async (string controller, HttpContext ctx) =>
            {
                var entity = (IBaseEntity)await Body(ctx, types[controller]);
                lock (store)
                {
                    if (entity is mArea changes && changes.Id == Guid.Empty) entity = store.ChangeArea(changes);
                    if (entity == null || store.Find(controller, entity.Id) == null) return NotOk<object>("Not found");
                    return Ok(store.Save(controller, entity));
                }
            });
            app.MapPost("/api/{controller}/Delete", async (string controller, HttpContext ctx) =>
            {
                var id = ctx.Request.Query.ContainsKey("id") ? QueryId(ctx, "id") : ((IBaseEntity)await Body(ctx, types[controller])).Id;
                lock (store)
                {
                    var removed = store.Delete(controller, id);
                    return removed == null ? NotOk<object>("Not found") : Ok(removed);
                }
            });
            app.MapGet("/api/{controller}/GetAll", (string controller) =>
            {
                lock (store) return Ok(store.Rows(controller).ToList());
            });
            app.MapGet("/api/{controller}/GetOneById", (string controller, HttpContext ctx) =>
            {
                lock (store)
                {
                    var row = store.Find(controller, QueryId(ctx, "Id"));
                    return row == null ? NotOk<object>("Not found") : Ok(row);
                }
            });
            app.MapGet("/api/{controller}/Sync/{terminalId}", (string controller, Guid terminalId) =>
            {
                lock (store) return Ok(store.Sync(controller, terminalId, types[controller]));
            });
            app.MapPost("/api/{controller}/SyncOk", async (HttpContext ctx) =>
            {
                var syncIds = await Body<List<Guid>>(ctx);
                lock (store) store.SyncOk(syncIds);
                return Ok(true);
            });
            app.MapPost("/api/{controller}/SetTags", async (string controller, HttpContext ctx) =>
            {
                var actions = await Body<List<mTagsActions>>(ctx);
                lock (store)
                {
                    var entity = store.Find(controller, QueryId(ctx, "entityid"));
                    return entity == null ? NotOk<List<mTagsActions>>("Not found") : Ok(store.SetTags(controller, entity, actions));
                }
            });
            app.MapGet("/api/{controller}/GetEntityTags", (string controller, HttpContext ctx) =>
            {
                lock (store)
                {
                    var entity = store.Find(controller, QueryId(ctx, "entityid"));
                    return entity == null ? NotOk<List<mTag>>("Not found") : Ok(Store.TagLists(entity).SelectMany(l => l).GroupBy(t => t.Id).Select(g => g.First()).ToList());
                }
            });

            // Mail
            app.MapPost("/api/Mail/AddAttach", async (HttpContext ctx) =>
            {
                var attach = await Body<mAttach>(ctx);
                lock (store)
                {
                    if (store.Find("Mail", attach.MailId) == null) return NotOk<mAttach>("Mail not found");
                    attach.Mail = null;
                    attach.Id = Guid.Empty;
                    attach.Status = 0;
                    return Ok(store.Save("Attach", attach));
                }
            });
            app.MapGet("/api/Mail/GetAttachesByMail", (HttpContext ctx) =>
            {
                lock (store) return Ok(store.AttachesOf(QueryId(ctx, "mailid")));
            });
            app.MapGet("/api/Mail/GetAvailableYears", () =>
            {
                lock (store) return Ok(store.Mails.Select(m => m.InsertedOn.Year).Distinct().OrderBy(y => y).Select(y => y.ToString()).ToList());
            });
            app.MapGet("/api/Mail/GetEmailsByTag", (HttpContext ctx) =>
            {
                var tagId = QueryId(ctx, "tagid");
                lock (store) return Ok(store.Mails.Where(m => Store.TagLists(m).Any(l => l.Any(t => t.Id == tagId))).ToList());
            });
            app.MapGet("/api/Mail/GetEmailsByPlainString", (string stringToSearch) =>
            {
                lock (store) return Ok(store.Mails.Where(m => store.Hits(m, stringToSearch).Count > 0).Select(m => m.Id).ToList());
            });
            app.MapGet("/api/Mail/GetMails", (short actualpage, short nmails, MailSort sort, MailOrder order, string tag, string stringToSearch) =>
            {
                var query = new mSearchQuery { Page = actualpage, Amount = nmails, Sort = sort, Order = order, Query = stringToSearch };
                if (Guid.TryParse(tag, out var tagId)) query.TagId = tagId;
                lock (store) return Ok(store.Search(query));
            });
            app.MapPost("/api/Mail/SearchDocuments", async (HttpContext ctx) =>
            {
                var query = await Body<mSearchQuery>(ctx);
                lock (store) return Ok(store.Search(query));
            });
            app.MapPost("/api/Mail/SearchDocumentsForBarcode", async (HttpContext ctx) =>
            {
                var query = await Body<mSearchQuery>(ctx);
                query.Amount = -1;
                lock (store) return Ok(store.Search(query).mails.SelectMany(m => store.AttachesOf(m.Id)).Select(store.WithBarcodes).ToList());
            });
            app.MapGet("/api/Mail/GetEmail", () => Ok(store.FetchMailbox()));

            // Attach
            app.MapPost("/api/Attach/PostAttach/{id}", async (Guid id, HttpContext ctx) =>
            {
                var bytes = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(bytes);
                lock (store)
                {
                    var attach = (mAttach)store.Find("Attach", id);
                    if (attach == null) return Results.NotFound();
                    store.AppendFile(attach, bytes.ToArray());
                    return Ok(true);
                }
            });
            app.MapGet("/api/Attach/GetAttachFileLen", (HttpContext ctx) =>
            {
                lock (store) return Ok((long)store.FileOf(QueryId(ctx, "attatchId")).Length);
            });
            app.MapGet("/api/Attach/GetAttach", (HttpContext ctx) =>
            {
                lock (store)
                {
                    var attach = (mAttach)store.Find("Attach", QueryId(ctx, "id"));
                    return attach == null ? Results.NotFound() : Results.Bytes(store.FileOf(attach.Id), attach.MimeType ?? "application/octet-stream");
                }
            });
            app.MapGet("/api/Attach/GetOcrDataAndSuggestedTags", (HttpContext ctx) =>
            {
                lock (store)
                {
                    var attach = (mAttach)store.Find("Attach", QueryId(ctx, "attachid"));
                    if (attach == null) return NotOk<mOcrSuggestedTagsPayload>("Not found");
                    var text = store.Ocr(attach);
                    return Ok(new mOcrSuggestedTagsPayload { Ocr = text, Tags = store.TagsIn(new[] { text }).ToList() });
                }
            });

            // Avatar
            app.MapGet("/api/Avatar/GetAvatar", (HttpContext ctx) => Picture(store, QueryId(ctx, "id").ToString()));
            app.MapPost("/api/Avatar/PostAvatar", async Task<IResult> (HttpContext ctx) => await SetPicture(store, QueryId(ctx, "id").ToString(), ctx));
            app.MapGet("/api/Avatar/DeleteAvatar/{id}", (Guid id) => SetPicture(store, id.ToString(), null));
            app.MapGet("/api/Avatar/GetUserAvatar", (HttpContext ctx) => SignedIn(store, ctx) is string user ? Picture(store, user) : Results.Unauthorized());
            app.MapPost("/api/Avatar/PostUserAvatar", async (HttpContext ctx) => SignedIn(store, ctx) is string user ? await SetPicture(store, user, ctx) : Results.Unauthorized());
            app.MapGet("/api/Avatar/DeleteUserAvatar", (HttpContext ctx) => SignedIn(store, ctx) is string user ? SetPicture(store, user, null).Result : Results.Unauthorized());

            // Area
            app.MapGet("/api/Area/ExistsArea", (string areadesignation) =>
            {
                lock (store) return Ok(store.Rows("Area").Cast<mArea>().FirstOrDefault(a => string.Equals(a.Designation, areadesignation, StringComparison.OrdinalIgnoreCase))?.Id ?? Guid.Empty);
            });
            app.MapGet("/api/Area/MailConnectionCheck", () =>
            {
                lock (store) return Ok(store.Rows("Area").Cast<mArea>().FirstOrDefault() is mArea area && Store.MailboxReachable(area, false));
            });
            app.MapPost("/api/Area/MailConnectionCheck", async Task<IResult> (HttpContext ctx) => Ok(Store.MailboxReachable(await Body<mArea>(ctx), false)));
            app.MapPost("/api/Area/MailFolderCheck", async Task<IResult> (HttpContext ctx) => Ok(Store.MailboxReachable(await Body<mArea>(ctx), true)));

            // Department and Organization
            app.MapPost("/api/Department/AddUser", (HttpContext ctx) =>
            {
                lock (store)
                {
                    var user = store.Associate(QueryId(ctx, "departmentid"), QueryId(ctx, "userid"), true);
                    return user == null ? NotOk<mDepartment>("Not found") : Ok(store.Find("Department", QueryId(ctx, "departmentid")));
                }
            });
            app.MapPost("/api/Department/AssociateUser", (HttpContext ctx) => Membership(store, ctx, true));
            app.MapPost("/api/Department/DisassociateUser", (HttpContext ctx) => Membership(store, ctx, false));
            app.MapGet("/api/Department/GetUsersByDepartment", (HttpContext ctx) =>
            {
                var id = QueryId(ctx, "departmentid");
                lock (store) return Ok(store.Rows("User").Cast<mUser>().Where(u => u.Departments.Any(d => d.Id == id)).ToList());
            });
            app.MapPost("/api/Organization/AddContact", async (HttpContext ctx) =>
            {
                var contact = await Body<mContact>(ctx);
                lock (store)
                {
                    if (contact.Organization == null || store.Find("Organization", contact.Organization.Id) == null) return NotOk<mContact>("Organization not found");
                    return Ok(store.Save("Contact", contact));
                }
            });
            app.MapGet("/api/Organization/GetContactsByOrganization", (HttpContext ctx) =>
            {
                var id = QueryId(ctx, "organizationid");
                lock (store) return Ok(store.Rows("Contact").Cast<mContact>().Where(c => c.Organization?.Id == id).ToList());
            });
            app.MapPost("/api/EntityArchiveStructure/SetMailToArchivePath", async (HttpContext ctx) =>
            {
                var payload = await Body<mSetMailToArchivePathPayload>(ctx);
                lock (store)
                {
                    var mail = (mMail)store.Find("Mail", payload.MailId);
                    if (mail == null || store.Find("EntityArchiveStructure", payload.ArchiveId) == null)
                        return Json(new ApiResult<bool>("Mail or archive folder not found", ApiResultErrorSeverity.Error));
                    mail.EntityArchiveStructureId = payload.ArchiveId;
                    store.Save("Mail", mail);
                    return Ok(true);
                }
            });

            // Tag
            app.MapGet("/api/Tag/IsTagInUse", (string tag) =>
            {
                lock (store) return Json(store.Mails.Any(m => Store.TagLists(m).Any(l => l.Any(t => string.Equals(t.Name, tag, StringComparison.OrdinalIgnoreCase)))));
            });
            app.MapPost("/api/Tag/GetPossibleTags", async (HttpContext ctx) =>
            {
                var texts = await Body<List<string>>(ctx);
                lock (store) return Json(store.TagsIn(texts).Select(t => t.Name).ToList());
            });
            app.MapGet("/api/Tag/GetTagsAlike", (string target, short? tagType) =>
            {
                lock (store) return Ok(store.TagsAlike(target ?? "", (mMailTagCollectionType?)tagType));
            });

            // User and account
            app.MapPost("/api/User/SetRoles", async (HttpContext ctx) =>
            {
                var roles = await Body<List<mUserRoles>>(ctx);
                lock (store)
                {
                    if (!(store.Find("User", QueryId(ctx, "userid")) is mUser user)) return NotOk<List<mUserRoles>>("User not found");
                    user.Roles = roles.Distinct().ToList();
                    return Ok(((mUser)store.Save("User", user)).Roles);
                }
            });
            app.MapPost("/api/User/AdminResetPassword", (HttpContext ctx) =>
            {
                lock (store) return store.Find("User", QueryId(ctx, "userid")) is mUser user ? Ok(store.SetPassword(user.UserName, null)) : NotOk<bool>("User not found");
            });
            app.MapPost("/api/User/ChangeUserPassword", async (HttpContext ctx) =>
            {
                var change = await Body<mChangePassword>(ctx);
                lock (store)
                {
                    if (!(SignedIn(store, ctx) is string user)) return Results.Unauthorized();
                    if (string.IsNullOrEmpty(change.OldPassword) || string.IsNullOrEmpty(change.NewPassword) || string.IsNullOrEmpty(change.NewPasswordConfirmation))
                        return NotOk<bool>("Fill in every password");
                    return Ok(store.SetPassword(user, change.NewPassword));
                }
            });
            app.MapPost("/api/Account/RecoverPassword", (string email) =>
            {
                lock (store)
                {
                    var user = store.Rows("User").Cast<mUser>().FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
                    return user == null ? NotOk<bool>("No user has this e-mail") : Ok(store.SetPassword(user.UserName, null));
                }
            });

            // Sign-in: the licence server refuses the licence of every known user.
            app.MapPost("/Token", async (HttpContext ctx) =>
            {
                var form = await ctx.Request.ReadFormAsync();
                lock (store)
                {
                    if (form["grant_type"] != "password") return Results.BadRequest(new { error = "unsupported_grant_type" });
                    if (!Guid.TryParse(form["areaid"], out var areaId) || store.Find("Area", areaId) == null) return Results.NotFound();
                    var known = store.Rows("User").Cast<mUser>().Any(u => u.AreaId == areaId && (string.Equals(u.UserName, form["username"], StringComparison.OrdinalIgnoreCase) || string.Equals(u.Email, form["username"], StringComparison.OrdinalIgnoreCase)));
                    if (!known || string.IsNullOrEmpty(form["password"])) return Results.BadRequest(new { error = "invalid_grant" });
                    return Results.BadRequest(new { error = "invalid_license" });
                }
            });
            return app;
        }

        private static IResult Membership(Store store, HttpContext ctx, bool associate)
        {
            lock (store)
            {
                var user = store.Associate(QueryId(ctx, "departmentid"), QueryId(ctx, "userid"), associate);
                return user == null ? NotOk<mUser>("Not found") : Ok(user);
            }
        }

        private static string SignedIn(Store store, HttpContext ctx)
        {
            string name = ctx.Request.Headers["X-Mailroom-User"];
            lock (store) return store.Rows("User").Cast<mUser>().Any(u => u.UserName == name) ? name : null;
        }

        private static IResult Picture(Store store, string key)
        {
            lock (store) return store.Pictures.TryGetValue(key, out var bytes) ? Results.Bytes(bytes, "application/octet-stream") : Results.NotFound();
        }

        private static async Task<IResult> SetPicture(Store store, string key, HttpContext upload)
        {
            var bytes = new MemoryStream();
            if (upload != null) await upload.Request.Body.CopyToAsync(bytes);
            lock (store)
            {
                if (upload == null) store.Pictures.Remove(key);
                else store.Pictures[key] = bytes.ToArray();
            }
            return Results.Ok();
        }

        private static Guid QueryId(HttpContext ctx, string name)
        {
            return Guid.TryParse(ctx.Request.Query[name], out var id) ? id : Guid.Empty;
        }

        private static async Task<object> Body(HttpContext ctx, Type type)
        {
            return JsonConvert.DeserializeObject(await new StreamReader(ctx.Request.Body).ReadToEndAsync(), type);
        }

        private static async Task<T> Body<T>(HttpContext ctx)
        {
            return (T)await Body(ctx, typeof(T));
        }

        private static IResult Json(object value)
        {
            return Results.Content(JsonConvert.SerializeObject(value), "application/json");
        }

        private static IResult Ok<T>(T data)
        {
            return Json(new ApiResult<T>(data));
        }

        private static IResult NotOk<T>(string message)
        {
            return Json(new ApiResult<T>(message, ApiResultErrorSeverity.Error));
        }
    }
}
