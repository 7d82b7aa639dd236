/*
 * Typed client that pairs mMailType with LocalMailType and takes all its behavior from the
 * WebClient base.
 */
using Mailroom.Core.Helpers;
using Mailroom.Core.LocalModels;
using Mailroom.Core.LocalModels.Type;
using Mailroom.Core.Models.Data.MailType;
using Mailroom.Core.Models.System;
using Newtonsoft.Json;
using Microsoft.Extensions.DependencyInjection;

namespace Mailroom.Core.Services.Data
{
    public class MailTypeService : WebClient<mMailType, LocalMailType>
    {
    }
}
