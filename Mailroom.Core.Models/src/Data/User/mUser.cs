/*
 * Models a user with contact details, two string identity Ids, departments, roles and tags.
 * Designation is an alias for UserName, so the user fits the tagged-entity contract. Both
 * constructors create the Departments, Tags and Roles lists, and neither sets Tag.
 */
using Mailroom.Core.Models.Attributes;
using Mailroom.Core.Models.Data.Department;
using Mailroom.Core.Models.Data.Interfaces;
using Mailroom.Core.Models.Data.Tag;
using System;
using System.Collections.Generic;

namespace Mailroom.Core.Models.Data.User
{
    [notLocalEntity]
    public class mUser : IBaseEntityWithTag
    {
        public Guid Id { get; set; }
        public string Controller { get { return "User"; } }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }                
        public string UserName { get; set; }        
        /// <summary>
        /// AppUserId and AspNetUserId are strings, unlike the Guid Id.
        /// </summary>
        public string AppUserId { get; set; }
        public string AspNetUserId { get; set; }        
        public List<mDepartment> Departments { get; set; }        
        /// <summary>
        /// Reads and writes go straight to UserName; there is no separate backing value.
        /// </summary>
        public string Designation { get { return UserName; } set { UserName = value; } }

        public mTag Tag { get; set; }

        public List<mTag> Tags { get; set; }

        public Guid AreaId { get; set; }
        public string Action { get; set; }

        public Guid syncId { get; set; }

        public mUser()
        {
            Departments = new List<mDepartment>();
            Tags = new List<mTag>();
            Roles = new List<mUserRoles>();
        }

        public mUser(mDepartment d)
        {
            // The given department becomes the only list entry, even when it is null.
            Departments = new List<mDepartment>() { d };
            Tags = new List<mTag>();
            Roles = new List<mUserRoles>();
        }

        public List<mUserRoles> Roles { get; set; }
    }
}
