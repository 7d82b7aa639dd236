/*
 * Adds nothing to WebClient; all contact calls come from that base, typed to mContact and
 * LocalContact.
 */
using Mailroom.Core.Helpers;
using Mailroom.Core.LocalModels;
using Mailroom.Core.Models.Data.Contact;
using Mailroom.Core.Models.System;
using System.Net;

namespace Mailroom.Core.Services.Data
{
    public class ContactService : WebClient<mContact,LocalContact>
    {
       
    }
}
