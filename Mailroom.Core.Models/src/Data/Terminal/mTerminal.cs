/*
 * A terminal entity that records a computer name within an area, alongside the common base
 * members.
 */
using Mailroom.Core.Models.Data.Interfaces;
using System;

namespace Mailroom.Core.Models.Data.Terminal
{
    public class mTerminal : IBaseEntity
    {
        public Guid Id { get; set; }
        public string Controller { get { return "Terminal"; } }
        public Guid AreaId { get; set; }
        public string ComputerName { get; set; }
        public string Action { get; set; }
        public Guid syncId { get; set; }
    }
}
