/*
 * Sets up this terminal's identity and pulls server-side changes into the local database.
 * InitialHandshakeAsync loads or creates the local preferences row, makes sure it has a non-empty
 * TerminalId and copies it into RuntimePreferences, where CallSyncService later reads it, so the
 * handshake has to run first. CallSyncService asks a WebClient for new entries of one entity type,
 * maps each to its local model, deletes or upserts it, then acknowledges the processed sync ids.
 * Errors and warnings are reported as strings through callbacks supplied by the caller.
 */
using Mailroom.Core.Helpers;
using Mailroom.Core.LocalModels;
using Mailroom.Core.Models.Data.Interfaces;
using Mailroom.Core.Models.Runtime;
using Mailroom.Core.Models.System;
using Mailroom.Core.Services.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mailroom.Core.Services
{
    public class SynchronizationService
    {
        /// <summary>
        /// Shared across instances; each constructor call replaces it with an empty list.
        /// </summary>
        public static List<string> Log;

        public SynchronizationService()
        {
            Log = new List<string>();
        }

        /// <summary>
        /// Handles three cases: with no preferences row it creates one with a new Id and
        /// TerminalId; a row whose TerminalId is Guid.Empty gets one assigned and saved; otherwise
        /// the stored id is reused, so it stays stable across runs.
        /// </summary>
        public async Task InitialHandshakeAsync(Action<string> errorCallback, Action<string> warningCallback)
        {
            try
            {
                var existingPrefs = LocalDatabaseService.FindFirst<LocalPreferences>();
                if (existingPrefs == null)
                {
                    existingPrefs = new LocalPreferences
                    {
                        Id = Guid.NewGuid(),
                        TerminalId = Guid.NewGuid()
                    };
                    LocalDatabaseService.Add(existingPrefs);
                }
                else if (existingPrefs.TerminalId == Guid.Empty)
                {
                    existingPrefs.TerminalId = Guid.NewGuid();
                    LocalDatabaseService.Update(existingPrefs);
                }
                // Published only after the row is saved, so a database failure leaves
                // RuntimePreferences unchanged and is reported through errorCallback.
                RuntimePreferences.TerminalId = existingPrefs.TerminalId;
            }
            catch (Exception ex)
            {
                errorCallback(ex.Message);
            }
        }

        public void InitiateSynchronization(Action<string> errorCallback, Action<string> warningCallback)
        {
            // The returned task is not awaited, so this method returns before the handshake
            // finishes.
            InitialHandshakeAsync(errorCallback, warningCallback);
        }

        /// <summary>
        /// T is the server entity and U its local model. When initial is set, CreateTable is called
        /// for U before syncing.
        /// </summary>
        private void CallSyncService<T, U>(WebClient<T, U> webclient, Action<string> errorCallback, Action<string> warningCallback, bool initial) where T : IBaseEntity, new() where U : LocalModels.IBaseLocalEntity, new()
        {
            try
            {
                if (initial)
                {
                    LocalDatabaseService.CreateTable<U>(true);
                }
                webclient.SyncNewEntries<T>(RuntimePreferences.TerminalId,
                    result =>
                    {
                        try
                        {
                            // Non-Ok results are routed by status: Error goes to errorCallback,
                            // and any other non-Ok status goes to warningCallback.
                            if (result.apiResultStatus == ApiResultSatus.Ok)
                            {
                                List<Guid> ids = new List<Guid>();
                                foreach (var resItem in result.Data)
                                {
                                    var localitem = new U();
                                    // Mapping happens before the Action check, so Delete also
                                    // receives a populated local entity.
                                    NMapperConfig.CoreMapper.Map<T, U>(resItem, localitem);
                                    // Only the exact string "Del" deletes; any other Action,
                                    // including null, is treated as insert-or-replace.
                                    if (resItem.Action == "Del")
                                    {
                                        LocalDatabaseService.Delete(localitem, true);
                                    }
                                    else
                                    {
                                        LocalDatabaseService.InsertOrReplace(localitem, true);
                                    }
                                    // Ids are collected for deleted and upserted items alike, and
                                    // only after the local write succeeds. An exception partway
                                    // through skips SyncOk for the whole batch.
                                    ids.Add(resItem.syncId);
                                }
                                // An empty batch sends no acknowledgement.
                                if (ids.Count() > 0)
                                {
                                    webclient.SyncOk(ids);
                                }
                            }
                            else
                            {
                                HandleSynchornizationErrors(result.apiErrorMessages, result.apiResultStatus == ApiResultSatus.Error ? errorCallback : warningCallback);
                            }
                        }
                        catch (Exception ex)
                        {
                            errorCallback(ex.Message);
                        }
                    },
                    err =>
                    {
                        // Transport-level errors arrive as plain strings and always go to
                        // errorCallback.
                        HandleSynchornizationErrors(err, errorCallback);
                    }
                );
            }
            catch (Exception ex)
            {
                errorCallback(ex.Message);
            }
        }

        private void HandleSynchornizationErrors(List<string> errors, Action<string> messageCallback)
        {
            foreach (var error in errors)
            {
                messageCallback(error);
            }
        }

        /// <summary>
        /// Overload for ApiResult messages that forwards only each errorMessage text.
        /// </summary>
        private void HandleSynchornizationErrors(List<ApiErrorMessage> errors, Action<string> messageCallback)
        {
            foreach (var error in errors)
            {
                messageCallback(error.errorMessage);
            }
        }
    }
}
