/*
 * Holds process-wide session settings in static properties shared by every caller: server address,
 * credentials, area, user and terminal Ids, view flags, temp path, language and roles.
 */
using Mailroom.Core.Models.Data.User;
using System;
using System.Collections.Generic;

namespace Mailroom.Core.Models.Runtime
{
    public static class RuntimePreferences
    {
        public static String BaseUri { get; set; }
        public static String UserName { get; set; }
        public static String Password { get; set; }
        public static Guid AreaId { get; set; }
        public static Guid UserId { get; set; }
        public static Guid TerminalId { get; set; }
        /// <summary>
        /// Read from Environment.MachineName on every access and cannot be set.
        /// </summary>
        public static string ComputerName { get { return Environment.MachineName; } }
        /// <summary>
        /// True (the default) reads lists from the server, false from the local cache.
        /// </summary>
        public static bool ServerSide { get; set; } = true;
        public static bool MailView { get; set; }
        public static string TempFilesPath { get; set; }
        public static string Language { get; set; }
        /// <summary>
        /// Null until assigned; nothing here initializes it.
        /// </summary>
        public static List<mUserRoles> Roles { get; set; }


    }
}
