/*
 * Contract for supplying SampleOrder collections asynchronously, with one method for each kind of
 * view: content grid, grid and master-detail.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Mailroom.Core.Models;

namespace Mailroom.Core.Contracts.Services
{
    public interface ISampleDataService
    {
        Task<IEnumerable<SampleOrder>> GetContentGridDataAsync();

        Task<IEnumerable<SampleOrder>> GetGridDataAsync();

        Task<IEnumerable<SampleOrder>> GetMasterDetailDataAsync();
    }
}
