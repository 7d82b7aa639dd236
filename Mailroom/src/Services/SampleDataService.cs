/*
 * Serves one fixed in-memory list of three sample orders to the template pages. Each of the three
 * methods wraps a freshly built list in a completed task, so callers can await it even though no
 * I/O happens, and changes to one result never reach another.
 */
using Mailroom.Core.Contracts.Services;
using Mailroom.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mailroom.Services
{
    /// <summary>
    /// The sample orders of the template pages, built in code.
    /// </summary>
    public class SampleDataService : ISampleDataService
    {
        /// <summary>
        /// Built anew on each call, so no state is shared between callers.
        /// </summary>
        private static IEnumerable<SampleOrder> AllOrders()
        {
            return new List<SampleOrder>()
            {
                new SampleOrder { OrderID = 10643, OrderDate = new DateTime(2026, 8, 25), Company = "Alfreds Futterkiste", ShipTo = "Berlin", OrderTotal = 814.50, Status = "Closed" },
                new SampleOrder { OrderID = 10692, OrderDate = new DateTime(2026, 10, 3), Company = "Ana Trujillo", ShipTo = "Mexico D.F.", OrderTotal = 878.00, Status = "Shipped" },
                new SampleOrder { OrderID = 10702, OrderDate = new DateTime(2026, 10, 13), Company = "Antonio Moreno", ShipTo = "Mexico D.F.", OrderTotal = 330.00, Status = "New" },
            };
        }

        public Task<IEnumerable<SampleOrder>> GetContentGridDataAsync() => Task.FromResult(AllOrders());

        public Task<IEnumerable<SampleOrder>> GetGridDataAsync() => Task.FromResult(AllOrders());

        public Task<IEnumerable<SampleOrder>> GetMasterDetailDataAsync() => Task.FromResult(AllOrders());
    }
}
