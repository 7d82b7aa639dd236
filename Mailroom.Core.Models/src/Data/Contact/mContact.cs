/*
 * Represents a contact with a designation, free-text data, an owning organization and tags. Both
 * constructors make Tag and Tags non-null. The parameterless one also creates an empty
 * organization, while the other stores the caller's organization as given.
 */
using Mailroom.Core.Models.Attributes;
using Mailroom.Core.Models.Data.Interfaces;
using Mailroom.Core.Models.Data.Organization;
using Mailroom.Core.Models.Data.Tag;
using System;
using System.Collections.Generic;

namespace Mailroom.Core.Models.Data.Contact
{
    [notLocalEntity]
    public class mContact : IBaseEntityWithTag
    {
        public Guid Id { get; set; }
        public string Controller { get { return "Contact"; } }
        public string Designation { get; set; }
        public string Data { get; set; }
        //FIELDS TO LINK WITH ORGANIZATION        
        public mOrganization Organization { get; set; }
        /// <summary>
        /// Single primary tag, kept apart from the Tags list.
        /// </summary>
        public mTag Tag { get; set; }
		public List<mTag> Tags { get; set; }

		public Guid AreaId { get; set; }
        public string Action { get; set; }
        public Guid syncId { get; set; }

        public mContact()
        {
            this.Tag = new mTag();
            this.Organization = new mOrganization();
			Tags = new List<mTag>();
		}

        /// <summary>
        /// The organization is stored by reference; a null argument leaves Organization null.
        /// </summary>
        public mContact(mOrganization d)
        {   
            this.Organization = d;
            this.Tag = new mTag();
			Tags = new List<mTag>();
        }
    }
}
