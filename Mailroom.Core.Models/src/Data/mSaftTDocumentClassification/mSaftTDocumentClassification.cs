/*
 * A document classification entity with a code, DesignationPT and DesignationEN, a separate
 * Designation and a primary tag.
 */
using Mailroom.Core.Models.Attributes;
using Mailroom.Core.Models.Data.Interfaces;
using Mailroom.Core.Models.Data.Tag;
using System;

namespace Mailroom.Core.Models.Data.mSaftTDocumentClassification
{
    [notLocalEntity]
    public class mSaftTDocumentClassification : IBaseEntityWithTag
    {
        public Guid Id { get; set; }
        public string Cod { get; set; }
        public string DesignationPT { get; set; }
        public string DesignationEN { get; set; }
        /// <summary>
        /// A plain property that is not derived from DesignationPT or DesignationEN.
        /// </summary>
        public string Designation { get; set; }
        public mTag Tag { get; set; }
        public Guid AreaId { get; set; }
        public string Action { get; set; }
        public Guid syncId { get; set; }
        public string Controller {
            get { return "SaftTDocumentClassification"; }
        }
    }
}
