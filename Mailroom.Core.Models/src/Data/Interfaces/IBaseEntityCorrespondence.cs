/*
 * Extends the base entity contract with a settable list of tags.
 */
using Mailroom.Core.Models.Data.Tag;
using System.Collections.Generic;

namespace Mailroom.Core.Models.Data.Interfaces
{
    public interface IBaseEntityCorrespondence : IBaseEntity
    {
        List<mTag> Tags { get; set; }
    }
}
