using Mailroom.Core.Models.Data.Tag;
using SQLite;
using System;
using System.Collections.Generic;

namespace Mailroom.Core.LocalModels.Automation
{
    /// <summary>
    /// A saved automation job; its From, To and Tags lists are stored as AutomationJobTag rows.
    /// </summary>
    public class AutomationJob
    {
        /// <summary>
        /// Watches a folder and registers each new file as a mail.
        /// </summary>
        public const string FOLDERWATCHAUTOMATIONTYPEJOB = "FOLDERWATCH";

        [PrimaryKey]
        public Guid Id { get; set; }
        public string Designation { get; set; }
        public string AutomationTypeJob { get; set; }
        public string Path { get; set; }
        public Guid MailTypeId { get; set; }
        [Ignore]
        public List<mTag> From { get; set; } = new List<mTag>();
        [Ignore]
        public List<mTag> To { get; set; } = new List<mTag>();
        [Ignore]
        public List<mTag> Tags { get; set; } = new List<mTag>();
    }

    /// <summary>
    /// One tag of a job; TagType 0 is From, 1 To and 2 Tags.
    /// </summary>
    public class AutomationJobTag
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid AutomationJobId { get; set; }
        public Guid TagId { get; set; }
        public string TagName { get; set; }
        public short TagType { get; set; }
        public Guid AreaId { get; set; }
    }
}
