/*
 * Describes one archive-structure node that points by Id to a parent node, an owning entity and a
 * tag, and also holds a Tag object.
 */
using System;
using Mailroom.Core.Models.Data.Interfaces;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.Attributes;

namespace Mailroom.Core.Models.Data.EntityArchiveStructure
{
    [notLocalEntity]
    public class mEntityArchiveStructure : IBaseEntity
    {
		
		public string Controller {
			get { return "EntityArchiveStructure"; }
		}

		public Guid Id { get; set; }

        public Guid ParentId { get; set; }

        public Guid EntityId { get; set; }

        public Guid TagId { get; set; }

        /// <summary>
        /// The constructor fills this with a new mTag. Tag and TagId are independent, and nothing
        /// keeps them in step.
        /// </summary>
        public mTag Tag { get; set; }
      
        public Guid AreaId{ get; set; }
        public string Action { get; set; }

        public Guid syncId { get; set; }

        public mEntityArchiveStructure()
        {
            this.Tag = new mTag();
        }
    }
}
