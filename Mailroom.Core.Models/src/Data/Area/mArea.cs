/*
 * Holds an area's designation, mail-account connection settings and VAT number as a plain entity
 * that implements the shared base-entity contract.
 */
using Mailroom.Core.Models.Attributes;
using Mailroom.Core.Models.Data.Interfaces;
using System;

namespace Mailroom.Core.Models.Data.Area
{
    [notLocalEntity]
    public class mArea : IBaseEntity
    {
        public Guid Id { get; set; }        
        /// <summary>
        /// Fixed controller name returned for every instance; there is no setter.
        /// </summary>
        public string Controller { get { return "Area"; } }
        public string Designation { get; set; }
        public string EmailUserName { get; set; }
        public string EmailPassword { get; set; }
        public string EmailServer { get; set; }
        public Int32 EmailPort { get; set; }
        public string EmailFolder { get; set; }
        public string VatNumber { get; set; }
        public string Action { get; set; }
        public Guid syncId { get; set; }
        /// <summary>
        /// AreaId mirrors Id and the setter discards assignments, so an area always reports itself
        /// as its own area.
        /// </summary>
        public Guid AreaId { get { return this.Id; }  set { }}
    }
}
