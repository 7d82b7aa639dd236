/*
 * Carries the raw string read from a barcode together with a set of lettered members typed as
 * strings, decimals and one Int16. It also has the common Id, area, action and sync members, so it
 * can be handled like any other base entity.
 */
using Mailroom.Core.Models.Data.Interfaces;
using System;

namespace Mailroom.Core.Models.Data.BarCode
{
    public class mBarcode : IBaseEntity
    {
        /// <summary>
        /// Raw text as read; the lettered members sit beside it as separate values and nothing here
        /// fills them from it.
        /// </summary>
        public string stringRead { get; set; }
				
		public string Controller {
			get { return "Barcode"; }
		}

		public string A { get; set; }
        public string B { get; set; }
        public string C { get; set; }
        public string D { get; set; }
        public string E { get; set; }
        public string F { get; set; }
        public string G { get; set; }
        public string H { get; set; }
        public string I1 { get; set; }
        /// <summary>
        /// The I, J and K groups share one shape: a string in slot 1 followed by seven decimals in
        /// slots 2 to 8.
        /// </summary>
        public decimal I2 { get; set; }
        public decimal I3 { get; set; }
        public decimal I4 { get; set; }
        public decimal I5 { get; set; }
        public decimal I6 { get; set; }
        public decimal I7 { get; set; }
        public decimal I8 { get; set; }
        public string J1 { get; set; }
        public decimal J2 { get; set; }
        public decimal J3 { get; set; }
        public decimal J4 { get; set; }
        public decimal J5 { get; set; }
        public decimal J6 { get; set; }
        public decimal J7 { get; set; }
        public decimal J8 { get; set; }
        public string K1 { get; set; }
        public decimal K2 { get; set; }
        public decimal K3 { get; set; }
        public decimal K4 { get; set; }
        public decimal K5 { get; set; }
        public decimal K6 { get; set; }
        public decimal K7 { get; set; }
        public decimal K8 { get; set; }
        public decimal L { get; set; }
        public decimal M { get; set; }
        public decimal N { get; set; }
        public decimal O { get; set; }
        public decimal P { get; set; }
        public string Q { get; set; }
        public Int16 R { get; set; }
        public string S { get; set; }
        /// <summary>
        /// These four members satisfy IBaseEntity. Unlike mAttach, which holds a list of this type,
        /// this class carries no notLocalEntity marker.
        /// </summary>
        public Guid Id { get; set; }      
        public Guid AreaId { get; set; }
        public string Action { get; set; }
        public Guid syncId { get; set; }
    }
}
