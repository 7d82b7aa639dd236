using System;

namespace Mailroom.Core.Models
{
    /// <summary>
    /// A sample order shown by the template pages.
    /// </summary>
    public class SampleOrder
    {
        public long OrderID { get; set; }
        public DateTime OrderDate { get; set; }
        public string Company { get; set; }
        public string ShipTo { get; set; }
        public double OrderTotal { get; set; }
        public string Status { get; set; }
    }
}
