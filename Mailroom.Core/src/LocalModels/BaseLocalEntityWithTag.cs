using Mailroom.Core.Services;
using SQLite;
using System;

namespace Mailroom.Core.LocalModels
{
    /// <summary>
    /// Cache row keyed by Id, with no related data to load.
    /// </summary>
    public abstract class BaseLocalEntity : IBaseLocalEntity
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid AreaId { get; set; }

        public virtual void LoadAssociates()
        {
        }
    }

    /// <summary>
    /// Cache row with a designation and its own tag; the tag is stored by TagId and read back by
    /// LoadAssociates.
    /// </summary>
    public abstract class BaseLocalEntityWithTag : BaseLocalEntity, IBaseLocalEntityWithTag
    {
        public string Designation { get; set; }
        public Guid TagId { get; set; }
        [Ignore]
        public LocalTag Tag { get; set; }

        public override void LoadAssociates()
        {
            Tag = LocalDatabaseService.FindFirst<LocalTag>(q => q.Id == TagId);
        }
    }
}
