/*
 * Holds one selectable direction option, pairing a stored code with the text shown for it.
 */
using Mailroom.Core.Models.Data.MailType;
using Mailroom.Core.Models.System;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;

namespace Mailroom.ViewModels.Detail
{
    public class Direction : BlankViewModel
    {
        public string Code { get; set; }
        public string Designation { get; set; }
    }
}
