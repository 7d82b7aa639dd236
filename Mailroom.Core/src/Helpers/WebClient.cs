/*
 * Generic base for per-entity REST clients that pairs a server entity type T with a local SQLite
 * row type U. Each operation builds a route from the controller name that a T instance reports and
 * sends the request through the client obtained from GetClient. It then unwraps the ApiResult
 * reply and, except in GetOneById and SyncOk, reports back through the caller's callbacks instead
 * of a return value. Update and Delete(T) also mirror the server's returned entity into the local
 * database through the shared CoreMapper, unless the entity's type carries notLocalEntity. GetAll
 * and GetOneById can read from that local copy instead of the server.
 */
using AutoMapper;
using Mailroom.Core.Contracts.Services;
using Mailroom.Core.LocalModels;
using Mailroom.Core.Models;
using Mailroom.Core.Models.Attributes;
using Mailroom.Core.Models.Data.Interfaces;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.Runtime;
using Mailroom.Core.Models.System;
using Mailroom.Core.Services;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace Mailroom.Core.Helpers
{
    /// <summary>
    /// T and U both need parameterless constructors because the class creates fresh instances as
    /// templates and mapping targets; U's Id is what local lookups by Guid match against.
    /// </summary>
    public abstract class WebClient<T, U> : WebApiProvider, IWebClient,IDisposable
       where T : IBaseEntity, new()
        where U : IBaseLocalEntity, new()
    {
        /// <summary>
        /// Template instance created once in the constructor, so _controllerName can read T's
        /// Controller without a caller-supplied object.
        /// </summary>
        T objBaseT;
        /// <summary>
        /// Route segment used in every URI below; for example, a Controller of "Orders" gives
        /// "/api/Orders/Save".
        /// </summary>
        public string _controllerName
        {
            get
            {
                return objBaseT.Controller;
            }
        }
        public WebClient()
        {
            objBaseT = new T();
        }

        //-------------------------------------------------------------------------------------
        // saves a new entity
        //-------------------------------------------------------------------------------------
        public virtual async void Save(T objT, Action<T> success, Action failed,
            Action<List<ApiErrorMessage>> messages)
        {
            try
            {
                // Posts the whole entity as JSON. Unlike Update, a successful save is not written
                // to the local database here.
                string uri = $"/api/{_controllerName}/Save";
                var response = await GetClient().PostAsJsonAsync<T>(uri, objT);
                if (response.IsSuccessStatusCode)
                {
                    // An HTTP success status is not enough: the body's apiResultStatus decides
                    // between success and failed.
                    response.Extract<ApiResult<T>>(result =>
                    {
                        if (result.apiResultStatus == ApiResultSatus.Ok)
                            success.Invoke(result.Data);
                        else
                            failed.Invoke();

                        // Messages are passed on in both branches, so callers also receive server
                        // warnings when the save succeeded.
                        messages.Invoke(result.apiErrorMessages);

                    });
                }
                else
                {
                    // For a non-success HTTP status, failed runs first, followed by the error
                    // messages that ApiResult builds from the raw response.
                    failed.Invoke();
                    messages.Invoke(new ApiResult<Guid>(response).apiErrorMessages);
                }

            }
            catch (Exception ex)
            {
                // Any exception, including a network failure, is reported like a rejected save:
                // failed, then a single message wrapping the exception.
                failed.Invoke();
                messages.Invoke(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
            }
        }
        /// <summary>
        /// Overload for callers that only watch messages; a no-op failed callback lets the main
        /// Save run unchanged.
        /// </summary>
        public virtual async void Save(T objT, Action<T> success, Action<List<ApiErrorMessage>> messages)
        {
            Save(objT, success, () => { }, messages);
        }
        //-------------------------------------------------------------------------------------
        // deletes an entity
        //-------------------------------------------------------------------------------------
        public virtual async void Delete(T objT, Action<bool> success, Action<List<ApiErrorMessage>> messages)
        {
            try
            {
                // Posts the entity itself rather than only its id, unlike the Guid overload below.
                string uri = $"/api/{_controllerName}/Delete";
                var response = await GetClient().PostAsJsonAsync<T>(uri, objT);

                if (response.IsSuccessStatusCode)
                {
                    response.Extract<ApiResult<T>>(result =>
                    {
                        // success is only ever called with true; a failed delete reaches the
                        // caller only through messages.
                        if (result.apiResultStatus == ApiResultSatus.Ok)
                        {
                            success.Invoke(true);
                            messages.Invoke(result.apiErrorMessages);

                            // The row removed locally is mapped from the server's returned data,
                            // not from objT, so it is keyed by whatever Id the server echoes back.
                            if (!isNotLocalEntity(objT))
                            {
                                U objU = new U();
                                NMapperConfig.CoreMapper.Map<T, U>(result.Data, objU);
                                Services.LocalDatabaseService.Delete<U>(objU);
                            }
                        }
                        else
                        {
                            messages.Invoke(result.apiErrorMessages);
                        }
                    });
                }
                else
                {
                    messages.Invoke(new ApiResult<T>(response).apiErrorMessages);
                }
            }
            catch (Exception ex)
            {
                messages.Invoke(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
            }
        }
        public virtual async void Delete(Guid Id, Action<bool> success, Action<List<ApiErrorMessage>> messages)
        {
            try
            {
                // The id travels in the query string, and the body is just the literal true.
                string uri = $"/api/{_controllerName}/Delete?id={Id}";
                var response = await GetClient().PostAsJsonAsync<bool>(uri, true);

                if (response.IsSuccessStatusCode)
                {
                    response.Extract<ApiResult<T>>(result =>
                    {
                        // Unlike Delete(T), this overload leaves the local database untouched even
                        // when the server confirms the delete.
                        if (result.apiResultStatus == ApiResultSatus.Ok)
                        {
                            success.Invoke(true);
                            messages.Invoke(result.apiErrorMessages);
                        }
                        else
                        {
                            messages.Invoke(result.apiErrorMessages);
                        }
                    });
                }
                else {
                    messages.Invoke(new ApiResult<T>(response).apiErrorMessages);
                }
            }
            catch (Exception ex)
            {
                messages.Invoke(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
            }
        }
        //-------------------------------------------------------------------------------------
        //updates an entity
        //-------------------------------------------------------------------------------------
        public async void Update(T objT, Action<T> success, Action failed, Action<List<ApiErrorMessage>> messages)
        {
            try
            {
                // Same reply handling as Save, plus a local mirror write on success.
                string uri = $"/api/{_controllerName}/Update";
                var response = await GetClient().PostAsJsonAsync<T>(uri, objT);

                if (response.IsSuccessStatusCode)
                {
                    response.Extract<ApiResult<T>>(result =>
                    {
                        if (result.apiResultStatus == ApiResultSatus.Ok)
                        {
                            // success receives the server's version of the entity, which may
                            // differ from objT, and that same version is then written locally.
                            success.Invoke(result.Data);
                            messages.Invoke(result.apiErrorMessages);

                            if (!isNotLocalEntity(objT))
                            {
                                U objU = new U();
                                NMapperConfig.CoreMapper.Map<T, U>(result.Data, objU);
                                // InsertOrReplace means a row missing from the local database is
                                // created rather than skipped.
                                Services.LocalDatabaseService.InsertOrReplace<U>(objU);
                            }
                        }
                        else
                        {
                            // The failure path matches Save: failed first, then messages.
                            failed.Invoke();
                            messages.Invoke(result.apiErrorMessages);
                        }
                    });
                }
                else
                {
                    failed.Invoke();
                    messages.Invoke(new ApiResult<T>(response).apiErrorMessages);
                }
            }
            catch (Exception ex)
            {
                failed.Invoke();
                messages.Invoke(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
            }
        }

        public async void Update(T objT, Action<T> success,
            Action<List<ApiErrorMessage>> messages)
        {
            // A no-op failed callback, as in the Save overload.
            Update(objT, success, () => { }, messages);
        }
        //-------------------------------------------------------------------------------------
        // gets all entities
        //-------------------------------------------------------------------------------------
        public virtual async void GetAll(Action<List<T>> success, Action<List<ApiErrorMessage>> messages)
        {
            // RuntimePreferences.ServerSide picks the source: the server's GetAll endpoint or the
            // local SQLite copy.
            if (RuntimePreferences.ServerSide)
            {
                try
                {
                    var response = await GetClient().GetAsync($"/api/{_controllerName}/GetAll");

                    if (response.IsSuccessStatusCode)
                    {
                        response.Extract<ApiResult<List<T>>>(result =>
                        {
                            if (result.apiResultStatus == ApiResultSatus.Ok)
                            {
                                success.Invoke(result.Data);
                                messages.Invoke(result.apiErrorMessages);
                            }
                            else
                            {
                                messages.Invoke(result.apiErrorMessages);
                            }
                        });
                    }
                    else
                    {
                        messages.Invoke(new ApiResult<T>(response).apiErrorMessages);
                    }
                }
                catch (Exception ex)
                {
                    messages.Invoke(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
                }
            }
            else
            {
                // Any exception on the local path is swallowed, so neither success nor messages
                // runs and the caller gets no callback at all.
                try
                {
                    // Each local row loads its associated data before mapping, so the mapped T
                    // objects carry it too.
                    var objLocalT = LocalDatabaseService.FindAll<U>();
                    foreach (var item in objLocalT)
                    {
                        item.LoadAssociates();
                    }

                    List<T> lstT = new List<T>();
                    // Maps the whole local sequence into a new list of T, which is handed straight
                    // to success with no messages call.
                    NMapperConfig.CoreMapper.Map<IEnumerable<U>, List<T>>(objLocalT, lstT);
                    success(lstT);
                }
                catch (Exception)
                {
                }
            }
        }
        //-------------------------------------------------------------------------------------
        // gets one entity by Id
        //-------------------------------------------------------------------------------------
        public virtual T GetOneById(Guid Id, bool serverSide=true)
        {
            // The server path waits on .Result, so the calling thread blocks until the reply
            // arrives.
            if (serverSide)
            {
                var response = GetClient().GetAsync($"/api/{_controllerName}/GetOneById?Id={Id}").Result;

                if (response.IsSuccessStatusCode)
                {
                    var result = response.Extract<ApiResult<T>>();
                    // Data is returned only when both the HTTP status and apiResultStatus are Ok;
                    // any other reply falls through to default(T).
                    if (result.apiResultStatus == ApiResultSatus.Ok)
                        return result.Data;
                }
            }
            else {
                try
                {
                    // The local path finds the row whose Id matches and maps it into a fresh T;
                    // any exception returns default(T) instead.
                    var result = LocalDatabaseService.FindFirst<U>(q => q.Id == Id);
                    T t = new T();
                    NMapperConfig.CoreMapper.Map<U, T>(result,t);
                    return t;
                }
                catch(Exception) { 
                
                }
            }

            return default(T);
        }
        //-------------------------------------------------------------------------------------
        // gets all new entries since terminalId perspective
        //-------------------------------------------------------------------------------------
        public virtual async void SyncNewEntries<TEntry>(Guid terminalId, Action<ApiResult<List<TEntry>>> success, Action<List<string>> err)
        {
            // The terminal id is a path segment here, not a query parameter. Exceptions from the
            // request are not caught in this method.
            var response = await GetClient().GetAsync($"/api/{_controllerName}/Sync/{terminalId}");

            if (response.IsSuccessStatusCode)
            {
                response.Extract<ApiResult<List<TEntry>>>(result =>
                {

                    // The whole ApiResult goes to success without checking apiResultStatus, so the
                    // caller must inspect it.
                    success.Invoke(result);
                });
            }
            else
            {
                err.Invoke(new List<string>() {"tttt","abc" });
            }

        }
        //-------------------------------------------------------------------------------------
        // acknowledges server that entries were received by client
        //-------------------------------------------------------------------------------------
        public virtual void SyncOk(List<Guid> lstSyncTrackOk)
        {
            string uri = $"/api/{_controllerName}/SyncOk";

            // The returned task is not awaited, so the method returns at once and the server's
            // reply is never inspected.
            GetClient().PostAsJsonAsync<List<Guid>>(uri, lstSyncTrackOk);
        }

        //-------------------------------------------------------------------------------------
        // set tags for an Entity
        public async void SetTags(Guid entityid, List<mTagsActions> tagsactions, Action<List<mTagsActions>> success,
           Action<List<ApiErrorMessage>> messages)
        {
            try
            {
                // The entity id goes in the query string and the tag actions go in the body;
                // success receives the list the server returns.
                string uri = $"/api/{_controllerName}/SetTags?entityid={entityid}";
                var response = await GetClient().PostAsJsonAsync<List<mTagsActions>>(uri, tagsactions);

                if (response.IsSuccessStatusCode)
                {
                    response.Extract<ApiResult<List<mTagsActions>>>(result =>
                    {
                        if (result.apiResultStatus == ApiResultSatus.Ok)
                        {
                            success.Invoke(result.Data);
                        }
                        // messages runs after every parsed reply, whether the status was Ok or
                        // not.
                        messages.Invoke(result.apiErrorMessages);
                    });
                }
                else
                {

                    messages.Invoke(new ApiResult<mTag>(response).apiErrorMessages);

                }
            }
            catch (Exception ex)
            {
                messages.Invoke(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
            }
        }
        //-------------------------------------------------------------------------------------
        // get all tags for an Entity
        //-------------------------------------------------------------------------------------
        public async void GetEntityTags(Guid entityid, Action<List<mTag>> success,
            Action<List<ApiErrorMessage>> messages)
        {
            try
            {
                // Same flow as SetTags, but as a GET with no body.
                string uri = $"/api/{_controllerName}/GetEntityTags?entityid={entityid}";
                var response = await GetClient().GetAsync(uri);

                if (response.IsSuccessStatusCode)
                {
                    response.Extract<ApiResult<List<mTag>>>(result =>
                    {
                        if (result.apiResultStatus == ApiResultSatus.Ok)
                        {
                            success.Invoke(result.Data);
                        }

                        // As in SetTags, messages follows success and also runs when the status is
                        // not Ok.
                        messages.Invoke(result.apiErrorMessages);
                    });
                }
                else
                {
                    messages.Invoke(new ApiResult<T>(response).apiErrorMessages);
                }
            }
            catch (Exception ex)
            {
                messages.Invoke(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
            }
        }
        /// <summary>
        /// Checks the runtime type of objT, so a subclass marked notLocalEntity opts out even when
        /// T itself is not marked. Returns true on the first match.
        /// </summary>
        private bool isNotLocalEntity(T objT)
        {
            var attributes = Attribute.GetCustomAttributes(objT.GetType());
            foreach (var item in attributes)
            {
                if (item is notLocalEntity)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// No field here needs releasing; each call fetches its client from GetClient instead of
        /// holding one.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
