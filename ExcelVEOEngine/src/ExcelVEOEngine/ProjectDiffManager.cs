/*
 * Queues local project diffs until they are published. AddProjectDiff appends to an ordered list.
 * CreatePublishRequestMessage copies every queued diff into a single payload without clearing the
 * list, so the diffs stay queued until Reset is called. GetObjectPropertyIdListForPendingDeletes
 * reads the same list to find records whose deletion is still pending for a given table.
 */
using m6pb_cs;
using M6Geometry.ObjectProperties;
using System.Collections.Generic;

namespace ExcelVEOEngine {
    internal class ProjectDiffManager {
        private List<ProjectDiff> diffList = new List<ProjectDiff>();

        public ProjectDiffManager() {

        }

        /// <summary>
        /// True as soon as one diff is queued, whatever its kind.
        /// </summary>
        public bool HasPendingProjectDiffs {
            get {
                if (diffList.Count > 0) {
                    return true;
                }
                return false;
            }
        }

        internal void AddProjectDiff(ProjectDiff diff) {
            diffList.Add(diff);
        }

        internal void Reset()
        {
            diffList.Clear();
        }

        /// <summary>
        /// Can be called repeatedly on the same queue, and each call gives a new RequestId and
        /// PublishId for the same set of diffs.
        /// </summary>
        internal Msg_PublishRequest CreatePublishRequestMessage(System.Guid projectId)
        {
            Msg_PublishRequest.Builder builder = Msg_PublishRequest.CreateBuilder();
            builder.ProjectId = Guid.Convert(projectId);
            builder.RequestId = Guid.Convert(System.Guid.NewGuid());
            builder.PublishId = Guid.Convert(System.Guid.NewGuid());
            // All queued diffs go in one message, so the request is always marked as the last and
            // only part of the publish.
            builder.IsLast = true;

            PublishPayload.Builder payload = PublishPayload.CreateBuilder();
            // Diffs are added to the payload in the order they were queued.
            foreach (ProjectDiff diff in diffList) {
                payload.AddDiff(diff);
            }

            builder.SetPayload(payload.Build());

            return builder.Build();
        }

        /// <summary>
        /// Returns an empty list when nothing is queued or no diff matches. A row deleted in two
        /// queued diffs yields its InstanceId twice.
        /// </summary>
        internal List<System.Guid> GetObjectPropertyIdListForPendingDeletes(System.Guid tableId) {
            List<System.Guid> resultList = new List<System.Guid>();

            if (diffList.Count > 0) {
                foreach (ProjectDiff diff in diffList) {
                    if (diff.HasProjectDiffRecordTable) {
                        M6Geometry.ObjectProperties.Record rec = null;

                        ProjectDiff_RecordTable td = diff.ProjectDiffRecordTable;
                        System.Guid thisId = Guid.Convert(td.TableId);
                        // Only record-table diffs for this exact table with DiffType DELETE_RECORD
                        // count; other diffs for the same table are skipped.
                        if (tableId.Equals(thisId) && td.DiffType == ProjectDiff_RecordTable.Types.RecordTableDiffType.DELETE_RECORD)
                        {
                            foreach (m6pb_cs.Record r in td.RowList)
                            {
                                rec = M6Geometry.ObjectProperties.Record.FromRecord(r);
                                resultList.Add(rec.InstanceId);
                            }
                        }
                    }
                }
            }

            return resultList;
        }
    }
}
