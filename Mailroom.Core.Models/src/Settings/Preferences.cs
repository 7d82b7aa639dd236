/*
 * Stored login preferences: a remembered username and password, the last connection Id, a terminal
 * Id, and mail sort and order values.
 */
using System;

namespace Mailroom.Core.Models.Settings
{
    public class Preferences
    {
        public Guid Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool RememberUsername { get; set; }
        public Guid LastUsedConnection { get; set; }
        /// <summary>
        /// Plain Int16 values, not enum-typed, so any number is accepted.
        /// </summary>
        public Int16 MailSort{ get; set; }
        public Int16 MailOrder { get; set; }
        public Guid TerminalId { get; set; }    

        public Preferences()
        {
        }
    }
}
