/*
 * Stores raw byte data for an avatar, keyed by the Id of the entity it belongs to.
 */
using Mailroom.Core.Models.Attributes;
using Mailroom.Core.Models.Data.Interfaces;
using System;

namespace Mailroom.Core.Models.Data.Avatar
{
    [notLocalEntity]
    public class mAvatar : IBaseEntity
    {
        public Guid Id { get; set; }
        public string Controller { get { return "Avatar"; } }
        public Guid EntityId { get; set; }
        public Guid AreaId { get; set; }
        /// <summary>
        /// Null until assigned; nothing here sets it.
        /// </summary>
        public byte[] Data { get; set; }
        public string Action { get; set; }
        public Guid syncId { get; set; }
    }
}
