/*
 * Exposes journal records only through the inherited WebClient members, typed to mJournal and
 * LocalJournal.
 */
using Mailroom.Core.Helpers;
using Mailroom.Core.LocalModels.Type;
using Mailroom.Core.Models.Data.Journal;

namespace Mailroom.Core.Services.Data
{
    public class JournalService : WebClient<mJournal,LocalJournal>
    {
    }
}
