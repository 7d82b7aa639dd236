/*
 * Defines the tag entity, codes for tag types and tag actions, and mTagsActions, which describes
 * one tag change on a mail tag collection together with its outcome.
 */
using Mailroom.Core.Models.Data.Interfaces;
using System;

namespace Mailroom.Core.Models.Data.Tag
{
    public class mTag : IBaseEntity
    {
        public Guid Id { get; set; }        
        public string Controller { get { return "Tag"; } }
        public string Name { get; set; }
        /// <summary>
        /// Stored as a raw Int16, so values outside the mTagType range are not rejected.
        /// </summary>
        public Int16 TagTypeCode { get; set; }
        public Guid AreaId { get; set; }
        public string Action { get; set; }
        public Guid syncId { get; set; }
    }

    public enum mTagType
    {
        System = 0,
        Managment = 1,
        FreeForm = 2,
    }

    public enum TagAction
    {
        Ins=0,
        Del=1,
        Mark=2
    }

    public class mTagsActions
    {
        public Guid tagid { get; set; }
        public string tagname { get; set; }
        public TagAction action { get; set; }
        /// <summary>
        /// Outcome of this single action, expressed as an ApiErrorMessage.
        /// </summary>
        public Mailroom.Core.Models.System.ApiErrorMessage result { get; set; }
        public Data.Mail.mMailTagCollectionType mailtagcollectiontype { get; set; }

    }
}
