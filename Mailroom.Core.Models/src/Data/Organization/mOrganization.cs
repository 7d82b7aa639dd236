/*
 * Models an organization with a designation, VAT number, primary tag, extra tags and archive
 * nodes. The constructor creates empty Tags and EntityArchiveStructure lists but leaves Tag null.
 */
using Mailroom.Core.Models.Attributes;
using Mailroom.Core.Models.Data.EntityArchiveStructure;
using Mailroom.Core.Models.Data.Interfaces;
using Mailroom.Core.Models.Data.Tag;
using System;
using System.Collections.Generic;

namespace Mailroom.Core.Models.Data.Organization
{
    [notLocalEntity]
    public class mOrganization : IBaseEntityWithTag
    {
        public Guid Id { get; set; }
        public string Controller { get { return "Organization"; } }
        public string Designation { get; set; }
        public mTag Tag { get; set; }
        public List<mTag> Tags { get; set; }
        public List<mEntityArchiveStructure> EntityArchiveStructure { get; set; }
        public Guid AreaId { get; set; }
        public string Action { get; set; }
        public Guid syncId { get; set; }
        /// <summary>
        /// Held as a plain string, with no format check here.
        /// </summary>
        public string VatNumber { get; set; }

        public mOrganization()
        {
            Tags = new List<mTag>();
            this.EntityArchiveStructure = new List<mEntityArchiveStructure>();
        }
    }
}
