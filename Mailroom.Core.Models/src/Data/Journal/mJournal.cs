/*
 * A journal entity that holds only a designation and a primary tag besides the common base
 * members.
 */
using Mailroom.Core.Models.Attributes;
using Mailroom.Core.Models.Data.Interfaces;
using Mailroom.Core.Models.Data.Tag;
using System;

namespace Mailroom.Core.Models.Data.Journal
{
    [notLocalEntity]
    public class mJournal : IBaseEntityWithTag
    {
        public Guid Id { get; set; }
        public string Designation { get; set; }

        /// <summary>
        /// Never initialized here, so it is null until assigned.
        /// </summary>
        public mTag Tag { get; set; }
        public Guid AreaId { get; set; }

        public string Action { get; set; }
        public Guid syncId { get; set; }

        public string Controller
        {
            get { return "Journal"; }
        }
    }
}
