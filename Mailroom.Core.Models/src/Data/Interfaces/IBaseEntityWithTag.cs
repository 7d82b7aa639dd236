/*
 * Extends the base entity with a designation and one primary tag.
 */
using Mailroom.Core.Models.Data.Tag;

namespace Mailroom.Core.Models.Data.Interfaces
{
    public interface IBaseEntityWithTag : IBaseEntity
    {
        string Designation { get; set; }
        mTag Tag { get; set; }
    }
}
