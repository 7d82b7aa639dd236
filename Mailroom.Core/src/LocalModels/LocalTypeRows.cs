/*
 * Cache rows for journals, mail types, SAF-T document classifications, areas, avatars and archive
 * folders, each kept by sqlite-net in a table of its own and keyed by the inherited Id. Rows built
 * on BaseLocalEntityWithTag get their designation and TagId from that base, while the archive
 * folder row keeps its own TagId and a LoadAssociates of the same shape.
 */
using System;

namespace Mailroom.Core.LocalModels.Type
{
    public class LocalJournal : BaseLocalEntityWithTag
    {
    }

    public class LocalMailType : BaseLocalEntityWithTag
    {
        public string Direction { get; set; }
    }
}

namespace Mailroom.Core.LocalModels.SaftTDocumentClassification
{
    public class LocalSaftTDocumentClassification : BaseLocalEntityWithTag
    {
        public string Cod { get; set; }
        public string DesignationPT { get; set; }
        public string DesignationEN { get; set; }
    }
}

namespace Mailroom.Core.LocalModels.Area
{
    public class LocalArea : BaseLocalEntity
    {
        public string Designation { get; set; }
        public string EmailUserName { get; set; }
        public string EmailServer { get; set; }
        public Int32 EmailPort { get; set; }
        public string EmailFolder { get; set; }
        public string VatNumber { get; set; }
    }
}

namespace Mailroom.Core.LocalModels.Avatar
{
    public class LocalAvatar : BaseLocalEntity
    {
        public Guid EntityId { get; set; }
        /// <summary>
        /// sqlite-net stores the byte array as a blob column.
        /// </summary>
        public byte[] Data { get; set; }
    }
}

namespace Mailroom.Core.LocalModels.EntityArchiveStructure
{
    using Mailroom.Core.Services;
    using SQLite;

    /// <summary>
    /// Cache row of an archive folder; the folder's tag is read back by LoadAssociates.
    /// </summary>
    public class LocalEntityArchiveStructure : BaseLocalEntity
    {
        public Guid ParentId { get; set; }
        public Guid EntityId { get; set; }
        public Guid TagId { get; set; }
        [Ignore]
        public LocalTag Tag { get; set; }

        /// <summary>
        /// Tag is not stored, so it stays null after a read until this runs; it then holds the
        /// first LocalTag whose Id equals TagId, or null when none matches.
        /// </summary>
        public override void LoadAssociates()
        {
            Tag = LocalDatabaseService.FindFirst<LocalTag>(q => q.Id == TagId);
        }
    }
}
