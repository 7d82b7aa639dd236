/*
 * Stores automation jobs in the local database and links each job to its tags through separate
 * AutomationJobTag rows. A job's From, To and Tags lists are not kept on the job row. Saving
 * flattens them into link rows marked with a TagType, and loading sorts those rows back into the
 * three lists. Saving first deletes the job and its link rows, so the stored links match the lists
 * being saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mailroom.Core.LocalModels.Automation;
using Mailroom.Core.Models.Data.Mail;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.Runtime;

namespace Mailroom.Core.Services.Data
{
    public class AutomationService
    {
        /// <summary>
        /// Creates both tables on construction, before any other method reads or writes them.
        /// </summary>
        public AutomationService()
        {
            LocalDatabaseService.CreateTable<AutomationJob>(true);
            LocalDatabaseService.CreateTable<AutomationJobTag>(true);
        }


        public List<AutomationJob> GetJobs()
        {
            var jobs = new List<AutomationJob>();
            foreach (var job in LocalDatabaseService.FindAll<AutomationJob>().ToList())
            {
                // The three lists are replaced with fresh empty ones and filled only from this
                // job's link rows.
                job.Tags = new List<mTag>();
                job.From = new List<mTag>();
                job.To = new List<mTag>();

                foreach (var autoJobTag in LocalDatabaseService.FindAll<AutomationJobTag>(q => q.AutomationJobId == job.Id).ToList())
                {

                    // The tag is rebuilt from the Id and Name copied into the link row; no other
                    // mTag field is restored.
                    var jobTag = new mTag { Id = autoJobTag.TagId, Name = autoJobTag.TagName };
                    switch (autoJobTag.TagType)
                    {
                        case (short)mMailTagCollectionType.From:
                            job.From.Add(jobTag);
                            break;

                        case (short)mMailTagCollectionType.To:
                            job.To.Add(jobTag);
                            break;

                        case (short)mMailTagCollectionType.Tags:
                            job.Tags.Add(jobTag);
                            break;

                        // A link row with any other TagType is skipped.
                        default:
                            break;
                    }
                }

                jobs.Add(job);
            }

            return jobs;
        }

        /// <summary>
        /// Returns false if any step throws; rows written before the failure are not undone here.
        /// Calling RemoveJob first turns a save of an existing job into a full replacement of its
        /// link rows. For a new job, RemoveJob finds nothing and swallows the resulting exception.
        /// </summary>
        public bool SaveJob(AutomationJob newJob)
        {
            try
            {
                RemoveJob(newJob);

                LocalDatabaseService.InsertOrReplace(newJob);
                foreach (var addTag in newJob.Tags)
                {
                    // Each link row gets a fresh Guid and records the current
                    // RuntimePreferences.AreaId. A tag that appears in two lists produces one row
                    // per list.
                    LocalDatabaseService.InsertOrReplace(new AutomationJobTag
                    {
                        Id = Guid.NewGuid(),
                        AutomationJobId = newJob.Id,
                        TagId = addTag.Id,
                        TagName = addTag.Name,
                        TagType = (short)mMailTagCollectionType.Tags,
                        AreaId = RuntimePreferences.AreaId
                    });
                }

                foreach (var addFrom in newJob.From)
                {
                    LocalDatabaseService.InsertOrReplace(new AutomationJobTag
                    {
                        Id = Guid.NewGuid(),
                        AutomationJobId = newJob.Id,
                        TagId = addFrom.Id,
                        TagName = addFrom.Name,
                        TagType = (short)mMailTagCollectionType.From,
                        AreaId = RuntimePreferences.AreaId
                    });
                }

                foreach (var addTo in newJob.To)
                {
                    LocalDatabaseService.InsertOrReplace(new AutomationJobTag
                    {
                        Id = Guid.NewGuid(),
                        AutomationJobId = newJob.Id,
                        TagId = addTo.Id,
                        TagName = addTo.Name,
                        TagType = (short)mMailTagCollectionType.To,
                        AreaId = RuntimePreferences.AreaId
                    });
                }


                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void RemoveJob(AutomationJob remJob)
        {
            RemoveJob(remJob.Id);
        }

        /// <summary>
        /// Deletes the job row, then every link row pointing at it. Any exception is swallowed, and
        /// link rows are removed only when the job row is found.
        /// </summary>
        public void RemoveJob(Guid remJobId)
        {
            try
            {
                var target = LocalDatabaseService.FindFirst<AutomationJob>(q => q.Id == remJobId);
                LocalDatabaseService.Delete<AutomationJob>(target);
                LocalDatabaseService.DeleteAll(LocalDatabaseService.FindAll<AutomationJobTag>(q => q.AutomationJobId == target.Id).ToList());

            }
            catch (Exception)
            {
            }
        }
    }
}
