/*
 * Names a connection by designation and URI, with a flag that marks it as local.
 */
using System;

namespace Mailroom.Core.Models.Settings
{
    public class Connection
    {
        public Guid Id { get; set; }
        public string Designation { get; set; }
        public bool IsLocal { get; set; }
        public string Uri { get; set; }

        public Connection()
        {
        }
    }
}
