/*
 * Common contract: a read-only controller name plus Id, area, action and sync Id.
 */
using System;

namespace Mailroom.Core.Models.Data.Interfaces
{
    public interface IBaseEntity
    {
        string Controller { get; }
        Guid Id { get; set; }
        Guid AreaId { get; set; }
        string Action { get; set; }
        Guid syncId { get; set; }        
    }
}
