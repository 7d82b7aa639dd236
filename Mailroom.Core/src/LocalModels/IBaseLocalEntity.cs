/*
 * Contracts for local SQLite rows: every row has a Guid key, an area id and a LoadAssociates hook,
 * which WebClient.GetAll calls before mapping rows to server entities.
 */
using SQLite;
using System;
using System.Collections.Generic;

namespace Mailroom.Core.LocalModels
{
    public interface IBaseLocalEntity
    {
        [PrimaryKey]
        System.Guid Id { get; set; }
        System.Guid AreaId { get; set; }

        void LoadAssociates();
    }
    public interface IBaseLocalEntityWithTag : IBaseLocalEntity
    {
        string Designation { get; set; }
        LocalTag Tag { get; set; }
    }
    public interface IBaseLocalEntityCorrespondence : IBaseLocalEntity
    {
        List<LocalTag> Tags { get; set; }
     }
}
