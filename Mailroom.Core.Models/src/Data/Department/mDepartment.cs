/*
 * Models a department with its designation, primary tag, users, extra tags and archive-structure
 * nodes. The constructor creates empty Tags and EntityArchiveStructure lists but leaves Tag and
 * Users null, so callers must check those two before use.
 */
using Mailroom.Core.Models.Attributes;
using Mailroom.Core.Models.Data.EntityArchiveStructure;
using Mailroom.Core.Models.Data.Interfaces;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.Data.User;
using System;
using System.Collections.Generic;

namespace Mailroom.Core.Models.Data.Department
{
    [notLocalEntity]
    public class mDepartment : IBaseEntityWithTag
    {
        public Guid Id { get; set; }        
        public string Controller { get { return "Department"; } }
        public string Designation { get; set; }
        public mTag Tag { get; set; }
        public List<mUser> Users { get; set; }
        public List<mTag> Tags { get; set; }
        /// <summary>
        /// Starts as an empty list from the constructor, never null on a new instance.
        /// </summary>
        public List<mEntityArchiveStructure> EntityArchiveStructure { get; set; }
        public Guid AreaId { get; set; }
        public string Action { get; set; }
        public Guid syncId { get; set; }

        public mDepartment()
        {
            Tags = new List<mTag>();
            this.EntityArchiveStructure = new List<mEntityArchiveStructure>();
        }
    }     
}
