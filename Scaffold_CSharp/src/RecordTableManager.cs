using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using m6pb_cs;
using Record = M6Geometry.ObjectProperties.Record;
using DateTime = System.DateTime;
using M6Geometry;
using M6Geometry.ObjectProperties;
using log4net;
using ExcelVEOAddIn;
using Google.ProtocolBuffers.Collections;
using Guid = System.Guid;

namespace Scaffold_CSharp
{
    // Records are the objects that the add-in uses to interact with table data.
    // A RecordTableManager manages the mapping between the Record objects held by the add-in and the underlying
    // rows read from the project's database.
    public class RecordTableManager
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private Managers managers;

        // hintMap records hints about tables offered by the server.
        private Dictionary<RecordTableInfo.Types.RecordTableTypeHint, RecordMetadata> hintMap = new Dictionary<RecordTableInfo.Types.RecordTableTypeHint, RecordMetadata>();

        // knownTableIdList lists all project tables known to the VEO add-in.
        private HashSet<Guid> knownTableIdList = new HashSet<Guid>();

        /// <summary>
        /// Holds pending query tasks by task id until each task reports that it is complete.
        /// </summary>
        private Dictionary<Guid, QueryTask> queryRequestIdToQueryTaskMap = new Dictionary<Guid, QueryTask>();

        public RecordTableManager(Managers managers)
        {
            this.managers = managers;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Reset()
        {
            hintMap.Clear();
            knownTableIdList.Clear();
            queryRequestIdToQueryTaskMap.Clear();
        }

        public bool ProjectHasRecordTableWithId(Guid tableId)
        {
            return this.knownTableIdList.Contains(tableId);
        }

        // The RecordTableListResponse handed to this method contains RecordMetadata describing all of the
        // Excel-style tables that are available in this project.  Map the received table ids into internal collections.
        // Note that the RecordMetadata collection might contain hints.
        public void handleRecordTableListResponse(Msg_RecordTableListResponse rtlr)
        {
            // Adds table ids without clearing the old ones, so tables known from earlier responses
            // stay known until Reset.
            foreach (RecordMetadata rmd in rtlr.RecordMetadataList)
            {
                Guid tableId = m6pb_cs.Guid.Convert(rmd.Id);
                knownTableIdList.Add(tableId);

                if (rmd.HasRecordTableInfo)
                {
                    RecordTableInfo rti = rmd.RecordTableInfo;
                    // When two tables carry the same hint, the later one wins.
                    hintMap[rti.RecordTableTypeHint] = rmd;
                }
            }
        }

        // When a RecordQueryRequest is finished, the response message is dispatched to the RecordTableManager for
        // processing.  The RecordQueryRequest was tagged with a requestId that corresponds to the data that needs to
        // be merged into the Record collection when the response arrives.
        public void ExecuteQueryTask(QueryTask task)
        {
            // The task is registered before Go so that a fast response can still find it.
            queryRequestIdToQueryTaskMap[task.TaskId] = task;
            task.Go();
        }

        public bool HandleRecordQueryResponse(Msg_RecordQueryResponse rqr)
        {
            Guid tableId = m6pb_cs.Guid.Convert(rqr.TableId);
            Guid requestId = m6pb_cs.Guid.Convert(rqr.RequestId);
            bool ret = false;

            // A response with an unknown or already finished request id is ignored and returns
            // false.
            if (queryRequestIdToQueryTaskMap.ContainsKey(requestId))
            {
                QueryTask task = queryRequestIdToQueryTaskMap[requestId];
                ret = task.QueryResponseReceived(tableId, rqr, true, "");
                if (task.IsComplete)
                {
                    // Removing the task only once it is complete allows one request to be answered
                    // by several responses.
                    queryRequestIdToQueryTaskMap.Remove(requestId);
                }
            }
            return ret;
        }

        public Guid GetTableIdForRecordTableTypeHint(RecordTableInfo.Types.RecordTableTypeHint hint)
        {
            if (hintMap.ContainsKey(hint))
            {
                RecordMetadata rmd = hintMap[hint];
                Guid id = m6pb_cs.Guid.Convert(rmd.Id);
                return id;
            }
            return Guid.Empty;
        }

        public RecordMetadata GetRecordMetadataForRecordTableTypeHint(RecordTableInfo.Types.RecordTableTypeHint hint)
        {
            if (hintMap.ContainsKey(hint))
            {
                RecordMetadata rmd = hintMap[hint];
                return rmd;
            }
            return null;
        }

        public void SetCreationInfoForCurrentUser(User user, Record r)
        {
            String userName = user.UserName;
            Guid userId = m6pb_cs.Guid.Convert(user.UserId);
            // Uses local time, not UTC.
            DateTime dateTime = DateTime.Now;
            r.SetCreationInfo(userName, userId, dateTime);
        }


        ///////////////////////////////////////////////////////////////
        // Util method.
        // Returns a subset of the Records given in 'sourceList'.  The subset is selected using
        // the 'fmd/value' arguments to define a match criterion.  The Fields array is used to define
        // a comparator that is used to sort the result set.
        //
        // Return Record objects in 'sourceList' according to the criteria encoded
        // in the Lists:  (fmd[i] Record value[i])
        //
        // Return the result in sorted order according to the RecordTableInfo.defaultResultOrder
        // for the RecordMetadata associated with the Records.
        //
        public List<Record> getRecordsFromRecordTable(IEnumerable<Record> sourceList,
            List<FieldMetadata> fmds,
            List<Field.Builder> values,
            bool useDefaultSort)
        {
            List<RecordComparer> sortList = new List<RecordComparer>();
            // The sort order comes from the metadata of the first record, so every record is
            // assumed to be from the same table.
            if (useDefaultSort && sourceList.Count() > 0)
            {
                RecordMetadata rmd = sourceList.ElementAt(0).GetRecordMetadata();
                sortList = getComparator_default(rmd);
            }
            return getRecordsFromRecordTable(sourceList, fmds, values, sortList);
        }

        // Return Record objects in 'sourceList' according to the criteria encoded
        // in the Lists:  (fmd[i] Record value[i])
        //
        // Return the result in sorted order as given by comparatorArray, which is ordered from high-order
        // sort key to low-order sort key.
        //
        public List<Record> getRecordsFromRecordTable(IEnumerable<Record> sourceList,
            List<FieldMetadata> fmds,
            List<Field.Builder> values,
            List<RecordComparer> comparatorArray)
        {
            List<Record> ret = new List<Record>();
            // With no criteria every record matches; values must be at least as long as fmds.
            if (fmds.Count == 0)
            {
                ret.AddRange(sourceList);
            }
            else
            {
                foreach (Record r in sourceList)
                {
                    bool allMatch = true;
                    for (int i = 0; allMatch && i < fmds.Count; i++)
                    {
                        Field.Builder value = r.GetField(fmds[i]);
                        if (Record.FieldValuesEqual(fmds[i], value, values[i]) == false)
                        {
                            allMatch = false;
                        }
                    }
                    if (allMatch)
                    {
                        ret.Add(r);
                    }
                }
            }
            if (comparatorArray != null && ret.Count > 0)
            {
                // One sort compares by each comparer in turn, high-order first, and falls
                // through to the next key only on ties.
                ret.Sort((a, b) =>
                {
                    foreach (RecordComparer rc in comparatorArray)
                    {
                        int c = rc.Compare(a, b);
                        if (c != 0)
                        {
                            return c;
                        }
                    }
                    return 0;
                });
            }

            return ret;
        }

        private List<RecordComparer> getComparator_default(RecordMetadata rmd)
        {
            if (rmd.HasRecordTableInfo)
            {
                RecordTableInfo rti = rmd.RecordTableInfo;
                if (rti.DefaultResultOrderCount > 0)
                {
                    List<RecordComparer> sortList = new List<RecordComparer>();
                    for (int i = 0; i < rti.DefaultResultOrderCount; i++)
                    {
                        ResultOrder ro = rti.DefaultResultOrderList[i];
                        sortList.Add(new RecordComparer(ro));
                    }
                    return sortList;
                }
            }
            // Returns null when there is no default order, and the caller then leaves the result
            // unsorted.
            return null;
        }

        // Returns the Record in Array that exactly matches the given Guid.  
        // Returns null if there isn't one.
        public Record getRecordFromArray(IEnumerable<Record> array, Guid instanceId)
        {
            foreach (Record r in array)
            {
                if (instanceId.Equals(r.InstanceId))
                {
                    return r;
                }
            }
            return null;
        }

        /////////////////////////////////////////////////////////////////////
        // Methods for generating ProjectDiffs
        public bool createProjectDiffIfChangedAndAddToProjectDiffManager(Record recordBefore,
                Record recordAfter, bool editingExisting, String summaryStrPrefix)
        {
            m6pb_cs.ProjectDiff.Builder projectDiffBuilder = m6pb_cs.ProjectDiff.CreateBuilder();
            bool anyChanged = Record.getProjectDiff(projectDiffBuilder, recordBefore,
                recordAfter, editingExisting, managers.NetworkManager.User.UserName,
                m6pb_cs.Guid.Convert(managers.NetworkManager.User.UserId), summaryStrPrefix);
            if (anyChanged)
            {
                managers.ProjectDiffManager.AddProjectDiff(projectDiffBuilder.Build());
            }
            return anyChanged;
        }
        /// <summary>
        /// Returns null when nothing changed; otherwise it returns the builder without adding it to
        /// the diff manager.
        /// </summary>
        public m6pb_cs.ProjectDiff.Builder createProjectDiffIfChanged(Record recordBefore,
                Record recordAfter, bool editingExisting, String summaryStrPrefix)
        {
            m6pb_cs.ProjectDiff.Builder projectDiffBuilder = m6pb_cs.ProjectDiff.CreateBuilder();
            bool anyChanged = Record.getProjectDiff(projectDiffBuilder, recordBefore,
                recordAfter, editingExisting, managers.NetworkManager.User.UserName,
                m6pb_cs.Guid.Convert(managers.NetworkManager.User.UserId), summaryStrPrefix);
            if (anyChanged == false)
            {
                return null;
            }
            return projectDiffBuilder;
        }

    }
}
