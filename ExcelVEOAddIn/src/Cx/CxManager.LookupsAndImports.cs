/*
 * Looks up Cx items, phases, tracked issues, checklists and item links held in this manager's maps
 * and lists, and runs the bulk operations that query, import and write back those records. The
 * phase and issue lookups check each table they need. If the table exists in the project but is
 * not yet in tablesWeHaveAlreadyQueried, the lookup marks it, starts a QueryTask whose per-table
 * actions fill the maps, and returns an empty result at once, so data shows up only on a later
 * call. Each bulk operation first waits on bulkOperationMutex and wraps its callback in a handler
 * that releases it, so every exit path must run that handler exactly once. The two imports run a
 * pre-flight that queries missing tables, then a post-flight that runs the importer; the
 * upload-file import also turns its results into project diffs and a changelog summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows.Forms;
using CxLibrary;
using CxLibrary.Reports;
using Excel = Microsoft.Office.Interop.Excel;
using ExcelVEOAddIn;
using M6Geometry;
using M6Geometry.Structs;
using M6Geometry.ObjectProperties;
using m6pb_cs;
using Record = M6Geometry.ObjectProperties.Record;
using messenger_cs;
using office = Microsoft.Office.Core;
using Scaffold_CSharp;
using Shared.UI;
using Guid = System.Guid;

namespace ExcelVEOAddIn.Cx
{
    partial class CxManager : IntelPivotTableHelper.DataSource
    {
        /// <summary>
        /// Selects the cell holding the given Cx item id in the Cx item table's view; when that
        /// table has no VEOTable, nothing happens. The match value goes in as a string field, and
        /// the descriptor carries the Cx item id field metadata with ColumnIndex set to -1.
        /// </summary>
        public void SelectCxItem(string cxItemId)
        {
            VEOTable veoTable = Globals.ThisAddIn.getVeoTable(IntelCxItemRecord.RecordMetadataId);
            if (veoTable == null) return;
            Field.Builder fieldBuilder = Field.CreateBuilder();
            fieldBuilder.ValueString = cxItemId;
            FieldUIDescriptor.Builder fudBuilder = FieldUIDescriptor.CreateBuilder();
            fudBuilder.ColumnIndex = -1;
            fudBuilder.Fmd = IntelCxItemRecord.FMD_CX_ITEM_ID;
            veoTable.SelectCellMatchingField(IntelCxItemRecord.FMD_CX_ITEM_ID, fieldBuilder, fudBuilder.Build());
        }

        #region QUERIES

        /// <summary>
        /// Sends one RecordQuery for each of the four tables, in the order issues, dependencies,
        /// phases, Cx items. Each builder sets only TableId. The replies are handled elsewhere;
        /// this method does not wait for them.
        /// </summary>
        public void DoStandardCxQueries(System.Action callback)
        {
            // Blocks until no other bulk operation holds the mutex; completionHandler is the only
            // release, so any new early return must call it.
            bulkOperationMutex.WaitOne();
            Action completionHandler = () => {
                bulkOperationMutex.ReleaseMutex();
                callback();
            };

            logger.Info(System.Reflection.MethodBase.GetCurrentMethod().Name);
            RecordQuery.Builder builderCx = RecordQuery.CreateBuilder();
            builderCx.TableId = m6pb_cs.Guid.Convert(IntelCxItemRecord.RecordMetadataId);
            RecordQuery.Builder builderPhase = RecordQuery.CreateBuilder();
            builderPhase.TableId = m6pb_cs.Guid.Convert(IntelCxItemPhaseRecord.RecordMetadataId);
            RecordQuery.Builder builderDependency = RecordQuery.CreateBuilder();
            builderDependency.TableId = m6pb_cs.Guid.Convert(TaskDependencyRecord.RecordMetadataId);
            RecordQuery.Builder builderIssue = RecordQuery.CreateBuilder();
            builderIssue.TableId = m6pb_cs.Guid.Convert(TrackedIssueRecord.RecordMetadataId);

            // we only want to request these records because we will need them to determine when we can complete phases
            Globals.ThisAddIn.NetworkManagerCallback.SendQuery(builderIssue.Build());

            Globals.ThisAddIn.NetworkManagerCallback.SendQuery(builderDependency.Build());
            Globals.ThisAddIn.NetworkManagerCallback.SendQuery(builderPhase.Build());
            Globals.ThisAddIn.NetworkManagerCallback.SendQuery(builderCx.Build());

            // Runs right after the queries are sent, so the mutex is released and the callback
            // fires before any reply has been processed.
            completionHandler();
        }

        /// <summary>
        /// Returns a status string built from the item's phase rows in the VEO phase table, matched
        /// by parent instance id against the item's instance id. Returns null for a null item or
        /// when the phase table has no VEOTable.
        /// </summary>
        public string CalculateStatusForCxItem(IntelCxItemRecord cxItem)
        {
            if (cxItem == null) return null;

            VEOTable veoTable = Globals.ThisAddIn.getVeoTable(IntelCxItemPhaseRecord.RecordMetadataId);
            if (veoTable == null) return null;

            Field.Builder fieldBuilder = Field.CreateBuilder();
            fieldBuilder.ValueGuid = m6pb_cs.Guid.Convert(cxItem.InstanceId);
            List<Record> allRecords = veoTable.GetRecordsMatchingField(IntelCxItemPhaseRecord.FMD_PARENT_INSTANCE_ID, fieldBuilder);

            List<IntelCxItemPhaseRecord> recordsToProcess = new List<IntelCxItemPhaseRecord>();
            foreach (Record r in allRecords)
            {
                // The cast throws InvalidCastException if a matching row is not an
                // IntelCxItemPhaseRecord.
                recordsToProcess.Add((IntelCxItemPhaseRecord)r);
            }

            return calculateStatusFromPhaseRecords(recordsToProcess);
        }

        /// <summary>
        /// Lists each started phase as "name: status", comma separated, with a completed phase
        /// moved to the front. Example: phases A complete, B with status S, C not started give "A:
        /// " + STATUS_Complete + ", B: S". Not-started phases are left out. An empty list, or one
        /// where every phase is not started, returns STATUS_NotStarted.
        /// </summary>
        private string calculateStatusFromPhaseRecords(List<IntelCxItemPhaseRecord> phaseRecords)
        {
            StringBuilder incompletePhasesStringBuilder = new StringBuilder();
            string completePhase = null;

            foreach (IntelCxItemPhaseRecord phaseRecord in phaseRecords)
            {
                Field.Builder statusFieldBuilder = phaseRecord.GetField(IntelCxItemPhaseRecord.FMD_STATUS);
                // A null status is not equal to STATUS_NotStarted, so such a phase is listed, with
                // an empty status after its name.
                if (!IntelCxItemStatusHelper.STATUS_NotStarted.Equals(statusFieldBuilder.ValueString))
                {
                    Field.Builder phaseNameFieldBuilder = phaseRecord.GetField(IntelCxItemPhaseRecord.FMD_PHASE_NAME);

                    if (IntelCxItemStatusHelper.STATUS_Complete.Equals(statusFieldBuilder.ValueString))
                    {
                        // Each complete phase overwrites the previous one, so only the last
                        // complete phase in list order appears in the result.
                        completePhase = phaseNameFieldBuilder.ValueString;
                        continue;
                    }

                    if (incompletePhasesStringBuilder.Length > 0)
                    {
                        incompletePhasesStringBuilder.Append(", ");
                    }
                    incompletePhasesStringBuilder.Append(phaseNameFieldBuilder.ValueString);
                    incompletePhasesStringBuilder.Append(": ");
                    incompletePhasesStringBuilder.Append(statusFieldBuilder.ValueString);
                }
            }

            // Nothing was started or completed, so the not-started constant stands for the whole
            // item rather than an empty string.
            if (incompletePhasesStringBuilder.Length == 0 && completePhase == null)
            {
                return IntelCxItemStatusHelper.STATUS_NotStarted;
            }

            //
            // put the completed phase at the beginning of the string
            //

            if (completePhase != null)
            {
                // The separator goes in first so that inserting the complete phase at index 0
                // leaves "complete, rest" in that order.
                if (incompletePhasesStringBuilder.Length > 0)
                {
                    incompletePhasesStringBuilder.Insert(0, ", ");
                }
                string statusString = completePhase + ": " + IntelCxItemStatusHelper.STATUS_Complete;
                incompletePhasesStringBuilder.Insert(0, statusString);
            }
            return incompletePhasesStringBuilder.ToString();
        }

        /// <summary>
        /// If the phase table exists but has not been queried, this starts a query and returns an
        /// empty list immediately. The records arrive through actionHandleCxItemPhase, and a later
        /// call returns them. If the table is already queried or does not exist, the cached phases
        /// are returned with no query.
        /// </summary>
        public List<IntelCxItemPhaseRecord> GetPhaseRecordsForCxItem(IntelCxItemRecord cxItem)
        {
            if (!tablesWeHaveAlreadyQueried.Contains(IntelCxItemPhaseRecord.RecordMetadataId) && existingTableIdList.Contains(IntelCxItemPhaseRecord.RecordMetadataId))
            {
                List<Guid> tablesToQuery = new List<Guid>();

                tablesToQuery.Add(IntelCxItemPhaseRecord.RecordMetadataId);

                foreach (Guid tableId in tablesToQuery)
                {
                    // The table is marked before the reply arrives, so a second call in the
                    // meantime does not send the same query again; it reads the still-empty cache
                    // instead.
                    tablesWeHaveAlreadyQueried.Add(tableId);
                }

                // The completion action calls the lookup again, but its result is discarded
                // because no handler is passed.
                QueryTask phaseTask = new QueryTask(Globals.ThisAddIn, tablesToQuery, (taskId) => {
                    _getPhaseRecordsForCxItem(cxItem, null);
                });
                phaseTask.SetActionForTable(actionHandleCxItemPhase, IntelCxItemPhaseRecord.RecordMetadataId);
                // The task is stored under its TaskId before Go is called.
                queryRequestIdToQueryTaskMap[phaseTask.TaskId] = phaseTask;
                phaseTask.Go();

                return new List<IntelCxItemPhaseRecord>();
            }

            return _getPhaseRecordsForCxItem(cxItem, null);
        }

        /// <summary>
        /// Reads only the cached phases and never starts a query, so the list is empty until the
        /// phase table has been loaded by some other path.
        /// </summary>
        internal List<IntelCxItemPhaseRecord> GetPhaseRecordsForCxItemWithoutQuery(IntelCxItemRecord cxItem)
        {
            return _getPhaseRecordsForCxItem(cxItem, null);
        }

        /// <summary>
        /// Returns a new list holding the cached phase records for the item, so a caller adding to
        /// or removing from it does not change the map's list. The records themselves are shared. A
        /// non-null handler is called synchronously with true, the list and an empty message.
        /// </summary>
        private List<IntelCxItemPhaseRecord> _getPhaseRecordsForCxItem(IntelCxItemRecord cxItem, System.Action<bool, List<IntelCxItemPhaseRecord>, string> completionHandler)
        {
            List<IntelCxItemPhaseRecord> returnValue = new List<IntelCxItemPhaseRecord>();
            if (phaseRecordMapByParentId.ContainsKey(cxItem.InstanceId))
            {
                returnValue.AddRange(phaseRecordMapByParentId[cxItem.InstanceId]);
            }
            if (completionHandler != null)
            {
                completionHandler(true, returnValue, "");
            }
            return returnValue;
        }

        /// <summary>
        /// Same as the phase version for issue history records, keyed by the issue's instance id.
        /// It never queries and returns an empty list when nothing is cached.
        /// </summary>
        internal List<TrackedIssueHistoryRecord> GetIssueHistoryRecordsForIssueWithoutQuery(TrackedIssueRecord issue)
        {
            List<TrackedIssueHistoryRecord> returnValue = new List<TrackedIssueHistoryRecord>();
            if (issueHistoryRecordMapByParentId.ContainsKey(issue.InstanceId))
            {
                returnValue.AddRange(issueHistoryRecordMapByParentId[issue.InstanceId]);
            }
            return returnValue;
        }

        /// <summary>
        /// Linear search through every issue's history list; returns the first record with the
        /// instance id, or null.
        /// </summary>
        internal TrackedIssueHistoryRecord GetTrackedIssueHistoryRecord(Guid instanceId)
        {
            foreach (Guid parentId in issueHistoryRecordMapByParentId.Keys)
            {
                foreach (TrackedIssueHistoryRecord historyRecord in issueHistoryRecordMapByParentId[parentId])
                {
                    if (instanceId.Equals(historyRecord.InstanceId))
                    {
                        return historyRecord;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the issues linked to a Cx item or phase, both directly and through that item's
        /// checklists. If the item-link or issue table still needs its first query, this starts the
        /// query and returns an empty list. The action handlers fill the maps, and the caller must
        /// ask again to see issues.
        /// </summary>
        public List<TrackedIssueRecord> GetIssuesForCxItemOrPhase(Guid cxItemOrPhaseId)
        {
            List<TrackedIssueRecord> issues = new List<TrackedIssueRecord>();

            // First query the issue tables - we are done if they are populated, and therefore already queried
            // If we have not queried them because we have not yet needed to, then we will ask for them (there may be no records in some of the tables)

            List<Guid> tableIdsToQuery = new List<Guid>();
            if (!tablesWeHaveAlreadyQueried.Contains(ItemLinkRecord.RecordMetadataId) && existingTableIdList.Contains(ItemLinkRecord.RecordMetadataId))
            {
                tableIdsToQuery.Add(ItemLinkRecord.RecordMetadataId);
            }
            if (!tablesWeHaveAlreadyQueried.Contains(TrackedIssueRecord.RecordMetadataId) && existingTableIdList.Contains(TrackedIssueRecord.RecordMetadataId))
            {
                tableIdsToQuery.Add(TrackedIssueRecord.RecordMetadataId);
            }

            if (tableIdsToQuery.Count > 0)
            {
                foreach (Guid tableId in tableIdsToQuery)
                {
                    tablesWeHaveAlreadyQueried.Add(tableId);
                }

                // The completion action is empty; the per-table actions do all the map building.
                QueryTask issueTask = new QueryTask(Globals.ThisAddIn, tableIdsToQuery, (taskId) => {
                    // we only need to take an action when issue records are received
                });

                issueTask.SetActionForTable(actionHandleItemLink, ItemLinkRecord.RecordMetadataId);
                issueTask.SetActionForTable(actionHandleTrackedIssues, TrackedIssueRecord.RecordMetadataId);
                issueTask.SetActionForTable(actionHandleChecklistQuestions, ChecklistQuestionRecord.RecordMetadataId);
                queryRequestIdToQueryTaskMap[issueTask.TaskId] = issueTask;
                issueTask.Go();
                // Returns the still-empty list, even if one of the two tables was already loaded,
                // because the lookup waits for the whole set.
                return issues;
            }

            //
            // Get the issues connected to this item or phase if there are any
            //

            if (itemRecordIdToIssueIdListMap.ContainsKey(cxItemOrPhaseId))
            {
                List<Guid> issueIds = itemRecordIdToIssueIdListMap[cxItemOrPhaseId];

                foreach (Guid issueId in issueIds)
                {
                    // Issue ids whose record is not in trackedIssueRecordList are skipped rather
                    // than returned as null.
                    TrackedIssueRecord issue = getTrackedIssueRecord(issueId);
                    if (issue != null)
                    {
                        issues.Add(issue);
                    }
                }
            }

            //
            // Get the issues connected to this item or phase through a checklist if there are any
            //

            if (itemRecordIdToChecklistIdListMap.ContainsKey(cxItemOrPhaseId))
            {
                // Path item → checklist ids → question response ids that have issues → issue ids.
                // An issue reached both directly and through a checklist is added twice, since the
                // list is not de-duplicated.
                List<Guid> checklistIds = itemRecordIdToChecklistIdListMap[cxItemOrPhaseId];

                foreach (Guid checklistId in checklistIds)
                {
                    if (checklistIdToQuestionResponseIdListWithIssuesMap.ContainsKey(checklistId))
                    {
                        List<Guid> questionResponseIds = checklistIdToQuestionResponseIdListWithIssuesMap[checklistId];

                        foreach (Guid questionResponseId in questionResponseIds)
                        {
                            if (checklistQuestionResponseIdToIssueIdListMap.ContainsKey(questionResponseId))
                            {
                                List<Guid> issueIds = checklistQuestionResponseIdToIssueIdListMap[questionResponseId];

                                foreach (Guid issueId in issueIds)
                                {
                                    TrackedIssueRecord issue = getTrackedIssueRecord(issueId);
                                    if (issue != null)
                                    {
                                        issues.Add(issue);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return issues;
        }

        /// <summary>
        /// Follows the reverse item-link map from the issue back to Cx items. Each link entry under
        /// the issue names its other end by LinkTypeA and KeyA. A question-response end is mapped
        /// to its checklist, and a checklist end is followed to the phases linked to it. A phase
        /// end goes to its parent item, and a Cx item end is used directly. An item can appear more
        /// than once when several links reach it.
        /// </summary>
        public List<IntelCxItemRecord> GetCxItemsLinkedToIssue(TrackedIssueRecord issue)
        {
            //
            // set up for iteration
            //

            List<IntelCxItemRecord> returnValue = new List<IntelCxItemRecord>();

            // No link of issue type has been recorded at all, or none for this issue, so there is
            // nothing to follow.
            if (!reverseItemLinkMap.ContainsKey(ItemLinkManager.ITEM_LINK_TYPE_Issue))
            {
                return returnValue;
            }

            if (!reverseItemLinkMap[ItemLinkManager.ITEM_LINK_TYPE_Issue].ContainsKey(issue.InstanceId))
            {
                return returnValue;
            }

            List<ItemLinkRecordWrapper> mapRecordsToProcess = reverseItemLinkMap[ItemLinkManager.ITEM_LINK_TYPE_Issue][issue.InstanceId];

            //
            // process each reverse-map record
            //

            foreach (ItemLinkRecordWrapper itemLinkRecord in mapRecordsToProcess)
            {
                // Here KeyA is a checklist question response id; it is turned into its checklist
                // id, and that checklist's own reverse links are searched for phase ends.
                if (ItemLinkManager.ITEM_LINK_TYPE_ChecklistQuestion.Equals(itemLinkRecord.LinkTypeA))
                {
                    if (checklistQuestionResponseIdToChecklistIdMap.ContainsKey(itemLinkRecord.KeyA))
                    {
                        Guid checklistId = checklistQuestionResponseIdToChecklistIdMap[itemLinkRecord.KeyA];

                        if (!reverseItemLinkMap.ContainsKey(ItemLinkManager.ITEM_LINK_TYPE_Checklist))
                        {
                            // Inside the loop, continue moves on to the next link entry rather
                            // than ending the whole lookup.
                            continue;
                        }

                        if (!reverseItemLinkMap[ItemLinkManager.ITEM_LINK_TYPE_Checklist].ContainsKey(checklistId))
                        {
                            continue;
                        }

                        List<ItemLinkRecordWrapper> mapRecordsForChecklistToProcess = reverseItemLinkMap[ItemLinkManager.ITEM_LINK_TYPE_Checklist][checklistId];
                        foreach (ItemLinkRecordWrapper itemLinkRecordForChecklist in mapRecordsForChecklistToProcess)
                        {
                            if (ItemLinkManager.ITEM_LINK_TYPE_CxItemPhase.Equals(itemLinkRecordForChecklist.LinkTypeA) &&
                                phaseRecordIdToCxItemIdMap.ContainsKey(itemLinkRecordForChecklist.KeyA))
                            {
                                Guid cxItemId = phaseRecordIdToCxItemIdMap[itemLinkRecordForChecklist.KeyA];
                                // getCxItemWithCxItemGuid returns null for an id with no loaded
                                // item, and such items are skipped.
                                IntelCxItemRecord cxItem = getCxItemWithCxItemGuid(cxItemId);
                                if (cxItem != null)
                                {
                                    returnValue.Add(cxItem);
                                }
                            }
                        }
                    }
                }
                else if (ItemLinkManager.ITEM_LINK_TYPE_Checklist.Equals(itemLinkRecord.LinkTypeA))
                {
                    if (!reverseItemLinkMap.ContainsKey(ItemLinkManager.ITEM_LINK_TYPE_Checklist))
                    {
                        continue;
                    }

                    if (!reverseItemLinkMap[ItemLinkManager.ITEM_LINK_TYPE_Checklist].ContainsKey(itemLinkRecord.KeyA))
                    {
                        continue;
                    }

                    List<ItemLinkRecordWrapper> mapRecordsForChecklistTypeAToProcess = reverseItemLinkMap[ItemLinkManager.ITEM_LINK_TYPE_Checklist][itemLinkRecord.KeyA];
                    foreach (ItemLinkRecordWrapper itemLinkRecordForChecklistTypeA in mapRecordsForChecklistTypeAToProcess)
                    {
                        if (ItemLinkManager.ITEM_LINK_TYPE_CxItemPhase.Equals(itemLinkRecordForChecklistTypeA.LinkTypeA) &&
                            phaseRecordIdToCxItemIdMap.ContainsKey(itemLinkRecordForChecklistTypeA.KeyA))
                        {
                            Guid cxItemId = phaseRecordIdToCxItemIdMap[itemLinkRecordForChecklistTypeA.KeyA];
                            IntelCxItemRecord cxItem = getCxItemWithCxItemGuid(cxItemId);
                            if (cxItem != null)
                            {
                                returnValue.Add(cxItem);
                            }
                        }
                    }
                }
                else if (ItemLinkManager.ITEM_LINK_TYPE_CxItemPhase.Equals(itemLinkRecord.LinkTypeA))
                {
                    if (phaseRecordIdToCxItemIdMap.ContainsKey(itemLinkRecord.KeyA))
                    {
                        Guid cxItemId = phaseRecordIdToCxItemIdMap[itemLinkRecord.KeyA];
                        IntelCxItemRecord cxItem = getCxItemWithCxItemGuid(cxItemId);
                        if (cxItem != null)
                        {
                            returnValue.Add(cxItem);
                        }
                    }
                }
                else if (ItemLinkManager.ITEM_LINK_TYPE_CxItem.Equals(itemLinkRecord.LinkTypeA))
                {
                    // A Cx item end needs no mapping; KeyA is already the item's instance id.
                    Guid cxItemId = itemLinkRecord.KeyA;
                    IntelCxItemRecord cxItem = getCxItemWithCxItemGuid(cxItemId);
                    if (cxItem != null)
                    {
                        returnValue.Add(cxItem);
                    }
                }
            }

            //
            // return return value
            //

            return returnValue;
        }

        /// <summary>
        /// Returns the Cx items whose phases are linked to the checklist, found through the
        /// checklist's reverse links. Only link entries whose A end is a phase with a known parent
        /// item count; a Cx item linked to the checklist directly is not returned.
        /// </summary>
        public List<IntelCxItemRecord> GetCxItemsLinkedToChecklist(IntelChecklistRecord checklist)
        {
            //
            // set up for iteration
            //

            List<IntelCxItemRecord> returnValue = new List<IntelCxItemRecord>();

            if (!reverseItemLinkMap.ContainsKey(ItemLinkManager.ITEM_LINK_TYPE_Checklist))
            {
                return returnValue;
            }

            if (!reverseItemLinkMap[ItemLinkManager.ITEM_LINK_TYPE_Checklist].ContainsKey(checklist.InstanceId))
            {
                return returnValue;
            }

            List<ItemLinkRecordWrapper> mapRecordsToProcess = reverseItemLinkMap[ItemLinkManager.ITEM_LINK_TYPE_Checklist][checklist.InstanceId];

            //
            // process each reverse-map record
            //

            foreach (ItemLinkRecordWrapper itemLinkRecord in mapRecordsToProcess)
            {
                if (ItemLinkManager.ITEM_LINK_TYPE_CxItemPhase.Equals(itemLinkRecord.LinkTypeA) &&
                    phaseRecordIdToCxItemIdMap.ContainsKey(itemLinkRecord.KeyA))
                {
                    Guid cxItemId = phaseRecordIdToCxItemIdMap[itemLinkRecord.KeyA];
                    IntelCxItemRecord cxItem = getCxItemWithCxItemGuid(cxItemId);
                    if (cxItem != null)
                    {
                        returnValue.Add(cxItem);
                    }
                }
            }

            //
            // return return value
            //

            return returnValue;
        }

        /// <summary>
        /// Finds one link record among those that point at (itemTypeB, keyB), by its instance id;
        /// returns null when the type, key or id is not found.
        /// </summary>
        internal ItemLinkRecordWrapper GetItemLinkRecordWrapper(string itemTypeB, Guid keyB, Guid itemLinkRecordInstanceId)
        {
            if (reverseItemLinkMap.ContainsKey(itemTypeB) && reverseItemLinkMap[itemTypeB].ContainsKey(keyB))
            {
                List<ItemLinkRecordWrapper> itemLinkRecordWrapperList = reverseItemLinkMap[itemTypeB][keyB];
                foreach (ItemLinkRecordWrapper itemLinkRecordWrapper in itemLinkRecordWrapperList)
                {
                    if (itemLinkRecordWrapper.InstanceId.Equals(itemLinkRecordInstanceId))
                    {
                        return itemLinkRecordWrapper;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Linear scan over trackedIssueRecordList; returns the first issue with the instance id,
        /// or null.
        /// </summary>
        internal TrackedIssueRecord getTrackedIssueRecord(Guid instanceId)
        {
            foreach (TrackedIssueRecord issueRecord in trackedIssueRecordList)
            {
                if (instanceId.Equals(issueRecord.InstanceId))
                {
                    return issueRecord;
                }
            }
            return null;
        }

        /// <summary>
        /// Dictionary lookup; null when the checklist has not been loaded.
        /// </summary>
        internal IntelChecklistRecord getChecklist(Guid instanceId)
        {
            if (checklistMap.ContainsKey(instanceId))
            {
                return checklistMap[instanceId];
            }
            return null;
        }

        /// <summary>
        /// Linear scan over itemRecordList by instance id; returns the first match, or null.
        /// </summary>
        internal IntelCxItemRecord getCxItemWithCxItemGuid(Guid id)
        {
            foreach (IntelCxItemRecord itemRecord in itemRecordList)
            {
                if (id.Equals(itemRecord.InstanceId))
                {
                    return itemRecord;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns every loaded item whose Cx item id field equals the string exactly
        /// (case-sensitive), since the id is not treated as unique here. A null argument gives an
        /// empty list, and items with a null id never match.
        /// </summary>
        internal List<IntelCxItemRecord> getCxItemsWithCxItemId(string cxItemId)
        {
            List<IntelCxItemRecord> returnValue = new List<IntelCxItemRecord>();
            if (cxItemId == null)
            {
                return returnValue;
            }

            foreach (IntelCxItemRecord itemRecord in itemRecordList)
            {
                string itemRecordCxItemId = itemRecord.GetField(IntelCxItemRecord.FMD_CX_ITEM_ID).ValueString;
                if (cxItemId.Equals(itemRecordCxItemId))
                {
                    returnValue.Add(itemRecord);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Two steps: the phase id gives its parent item id, and that item's phase list is then
        /// searched for the phase itself. Either map missing an entry gives null.
        /// </summary>
        internal IntelCxItemPhaseRecord getCxItemPhaseWithId(Guid id)
        {
            if (!phaseRecordIdToCxItemIdMap.ContainsKey(id))
            {
                return null;
            }

            Guid cxItemId = phaseRecordIdToCxItemIdMap[id];

            if (!phaseRecordMapByParentId.ContainsKey(cxItemId))
            {
                return null;
            }

            foreach (IntelCxItemPhaseRecord phaseRecord in phaseRecordMapByParentId[cxItemId])
            {
                if (id.Equals(phaseRecord.InstanceId))
                {
                    return phaseRecord;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first loaded item whose FMD_EXT_ID_1 field equals the given id, or null; a
        /// null or empty id returns null without scanning.
        /// </summary>
        internal IntelCxItemRecord getCxItemWithVPlannerId(string vPlannerId)
        {
            if (vPlannerId == null || vPlannerId.Length == 0)
            {
                return null;
            }

            foreach (IntelCxItemRecord itemRecord in itemRecordList)
            {
                Field.Builder fieldBuilder = itemRecord.GetField(IntelCxItemRecord.FMD_EXT_ID_1);
                if (vPlannerId.Equals(fieldBuilder.ValueString))
                {
                    return itemRecord;
                }
            }
            return null;
        }

        /// <summary>
        /// Queries the checklist question responses with the given response ids and hands their
        /// records to the callback once the reply has arrived. An empty id list calls back at once
        /// with an empty list.
        /// </summary>
        internal void getChecklistQuestionResponses(List<m6pb_cs.Guid> responseIdList, Action<List<m6pb_cs.Record>> callback)
        {
            queryChecklistQuestionResponses(ChecklistQuestionResponseRecord.FMD_RESPONSE_ID, responseIdList, callback);
        }

        /// <summary>
        /// Like getChecklistQuestionResponses, for the responses of the given checklists.
        /// </summary>
        internal void getChecklistQuestionResponsesForChecklistIds(List<m6pb_cs.Guid> checklistIdList, Action<List<m6pb_cs.Record>> callback)
        {
            queryChecklistQuestionResponses(ChecklistQuestionResponseRecord.FMD_CHECKLIST_ID, checklistIdList, callback);
        }

        /// <summary>
        /// Runs one QueryTask on the response table for the rows whose field fmd holds one of the
        /// ids. The reply's records are collected by the table action, which runs before the
        /// completion action that calls back.
        /// </summary>
        private void queryChecklistQuestionResponses(FieldMetadata fmd, List<m6pb_cs.Guid> idList, Action<List<m6pb_cs.Record>> callback)
        {
            List<m6pb_cs.Record> responseRecordList = new List<m6pb_cs.Record>();
            // The early return also keeps createParticleMatchingAnyId from being called with a
            // count of zero, which it cannot handle.
            if (idList.Count == 0)
            {
                callback(responseRecordList);
                return;
            }

            RecordQuery.Builder rqb = RecordQuery.CreateBuilder();
            rqb.TableId = m6pb_cs.Guid.Convert(ChecklistQuestionResponseRecord.RecordMetadataId);
            // One particle covers every id, so all matching responses come back from a single
            // query.
            rqb.Particle = createParticleMatchingAnyId(fmd, idList, 0, idList.Count);

            List<Guid> tablesToQuery = new List<Guid>();
            tablesToQuery.Add(ChecklistQuestionResponseRecord.RecordMetadataId);
            QueryTask responseTask = new QueryTask(Globals.ThisAddIn, tablesToQuery, (taskId) => {
                callback(responseRecordList);
            });
            responseTask.SetQueryForTable(rqb, ChecklistQuestionResponseRecord.RecordMetadataId);
            // The action fills the list captured by the completion lambda, so the callback
            // receives the same list object.
            responseTask.SetActionForTable((rqr) => {
                responseRecordList.AddRange(rqr.RecordList);
            }, ChecklistQuestionResponseRecord.RecordMetadataId);
            queryRequestIdToQueryTaskMap[responseTask.TaskId] = responseTask;
            responseTask.Go();
        }

        /// <summary>
        /// "fmd equals one of idList[start .. start+count-1]" as a balanced tree of OR particles,
        /// so the nesting depth grows only with the logarithm of the id count.
        /// </summary>
        private static QueryParticle createParticleMatchingAnyId(FieldMetadata fmd, List<m6pb_cs.Guid> idList, int start, int count)
        {
            QueryParticle.Builder qpb = QueryParticle.CreateBuilder();
            // Base case: a single EQUALS particle on fmd with the id at start. Callers must pass
            // count of at least one; with zero, both halves would again be zero and the recursion
            // would never end.
            if (count == 1)
            {
                Field.Builder fb = Field.CreateBuilder();
                fb.ValueGuid = idList[start];
                qpb.Field = fb.Build();
                qpb.FieldType = fmd;
                qpb.EvalType = QueryParticle.Types.EvalType.EQUALS;
                return qpb.Build();
            }
            qpb.ParticleType = QueryParticle.Types.ParticleType.BOOLEAN;
            // Example with five ids a to e: the left half gets start 0, count 2 (a, b); the right
            // half gets start 2, count 3. That right half splits into c alone and d, e, giving a
            // tree three levels deep.
            qpb.LeftParticle = createParticleMatchingAnyId(fmd, idList, start, count / 2);
            qpb.RightParticle = createParticleMatchingAnyId(fmd, idList, start + count / 2, count - count / 2);
            qpb.BooleanOp = QueryParticle.Types.BoolType.OR;
            return qpb.Build();
        }

        #endregion

        #region CREATE WORKFLOW RULES

        /// <summary>
        /// Under the bulk-operation mutex, creates the workflow rules through
        /// IntelCxWorkflowHelper. It does nothing when the user cannot write to the project, and
        /// calls back either way.
        /// </summary>
        internal void CreateWorkflowRules(System.Action callback)
        {
            bulkOperationMutex.WaitOne();
            Action completionHandler = () => {
                bulkOperationMutex.ReleaseMutex();
                callback();
            };

            if (!Globals.ThisAddIn.CanUserWriteToProject())
            {
                completionHandler();
                return;
            }

            IntelCxWorkflowHelper.CreateWorkflowRules();
            completionHandler();
        }

        #endregion

        #region VPLANNER IMPORT

        /// <summary>
        /// Holds the mutex from here until the post-flight calls completionHandler. When a query is
        /// needed, that happens asynchronously, after the reply.
        /// </summary>
        internal void ImportVPlanner(System.Action callback)
        {
            bulkOperationMutex.WaitOne();
            Action completionHandler = () => {
                bulkOperationMutex.ReleaseMutex();
                callback();
            };

            // The pre-flight receives the wrapping handler, not the raw callback, so the mutex
            // release travels down the chain.
            ImportVPlanner_preFlight(completionHandler);
        }

        private void ImportVPlanner_preFlight(System.Action callback)
        {
            // Without write access the chain ends here, and the callback releases the mutex.
            if (!Globals.ThisAddIn.CanUserWriteToProject())
            {
                callback();
                return;
            }

            logger.Info(System.Reflection.MethodBase.GetCurrentMethod().Name);
            List<Guid> tablesToQuery = new List<Guid>();
            // Only the Cx item and phase tables are loaded first; tables that do not exist in the
            // project are not queried.
            if (!tablesWeHaveAlreadyQueried.Contains(IntelCxItemRecord.RecordMetadataId) && existingTableIdList.Contains(IntelCxItemRecord.RecordMetadataId))
            {
                tablesToQuery.Add(IntelCxItemRecord.RecordMetadataId);
            }
            if (!tablesWeHaveAlreadyQueried.Contains(IntelCxItemPhaseRecord.RecordMetadataId) && existingTableIdList.Contains(IntelCxItemPhaseRecord.RecordMetadataId))
            {
                tablesToQuery.Add(IntelCxItemPhaseRecord.RecordMetadataId);
            }

            if (tablesToQuery.Count > 0)
            {
                foreach (Guid tableId in tablesToQuery)
                {
                    tablesWeHaveAlreadyQueried.Add(tableId);
                }

                // The import runs from the completion action, after both table actions have stored
                // their records.
                QueryTask task = new QueryTask(Globals.ThisAddIn, tablesToQuery, (taskId) => {
                    ImportVPlanner_postFlight(callback);
                });
                task.SetActionForTable(actionHandleCxItem, IntelCxItemRecord.RecordMetadataId);
                task.SetActionForTable(actionHandleCxItemPhase, IntelCxItemPhaseRecord.RecordMetadataId);
                queryRequestIdToQueryTaskMap[task.TaskId] = task;
                task.Go();
                // Returning here keeps the post-flight from running twice, once now and once from
                // the query.
                return;
            }

            // no query is needed, so all of the record lists are already populated
            ImportVPlanner_postFlight(callback);
        }

        /// <summary>
        /// The importer is given this manager, and the callback runs right after Go returns.
        /// </summary>
        private void ImportVPlanner_postFlight(System.Action callback)
        {
            VPlannerImporter importer = new VPlannerImporter(this);
            importer.Go();
            callback();
        }

        #endregion

        #region INTEL UPLOAD FILE IMPORT

        /// <summary>
        /// Imports the upload file under the mutex. It stops without importing when the user cannot
        /// write or when project diffs are still pending, showing a warning in the second case. The
        /// completion handler runs on every path.
        /// </summary>
        internal void ImportIntelUploadFile(System.Action callback)
        {
            bulkOperationMutex.WaitOne();
            Action completionHandler = () => {
                bulkOperationMutex.ReleaseMutex();
                callback();
            };

            if (!Globals.ThisAddIn.CanUserWriteToProject())
            {
                completionHandler();
                return;
            }
            logger.Info(System.Reflection.MethodBase.GetCurrentMethod().Name);

            // The import compares file data with the loaded records and queues diffs of its own,
            // and it refuses to start while earlier diffs are unpublished.
            if (Globals.ThisAddIn.ProjectDiffManager.HasPendingProjectDiffs)
            {
                MessageBox.Show("Please publish pending updates before importing from the upload file.", "Warning");
                completionHandler();
                return;
            }

            ImportIntelUploadFile_preFlight(completionHandler);
        }

        private void ImportIntelUploadFile_preFlight(System.Action callback)
        {
            List<Guid> tablesToQuery = new List<Guid>();
            // Loads Cx items, phases, phase sets, tracked issues and checklists when they exist in
            // the project and have not been queried yet.
            if (!tablesWeHaveAlreadyQueried.Contains(IntelCxItemRecord.RecordMetadataId) && existingTableIdList.Contains(IntelCxItemRecord.RecordMetadataId))
            {
                tablesToQuery.Add(IntelCxItemRecord.RecordMetadataId);
            }
            if (!tablesWeHaveAlreadyQueried.Contains(IntelCxItemPhaseRecord.RecordMetadataId) && existingTableIdList.Contains(IntelCxItemPhaseRecord.RecordMetadataId))
            {
                tablesToQuery.Add(IntelCxItemPhaseRecord.RecordMetadataId);
            }
            if (!tablesWeHaveAlreadyQueried.Contains(IntelCxItemPhaseSetRecord.RecordMetadataId) && existingTableIdList.Contains(IntelCxItemPhaseSetRecord.RecordMetadataId))
            {
                tablesToQuery.Add(IntelCxItemPhaseSetRecord.RecordMetadataId);
            }
            if (!tablesWeHaveAlreadyQueried.Contains(TrackedIssueRecord.RecordMetadataId) && existingTableIdList.Contains(TrackedIssueRecord.RecordMetadataId))
            {
                tablesToQuery.Add(TrackedIssueRecord.RecordMetadataId);
            }
            if (!tablesWeHaveAlreadyQueried.Contains(IntelChecklistRecord.RecordMetadataId) && existingTableIdList.Contains(IntelChecklistRecord.RecordMetadataId))
            {
                tablesToQuery.Add(IntelChecklistRecord.RecordMetadataId);
            }

            if (tablesToQuery.Count > 0)
            {
                foreach (Guid tableId in tablesToQuery)
                {
                    tablesWeHaveAlreadyQueried.Add(tableId);
                }

                // As in the VPlanner import, the post-flight runs only after every queried table
                // has been handled by its action.
                QueryTask task = new QueryTask(Globals.ThisAddIn, tablesToQuery, (taskId) => {
                    ImportIntelUploadFile_postFlight(callback);
                });
                task.SetActionForTable(actionHandleUPNs, IntelUPNRecord.RecordMetadataId);
                task.SetActionForTable(actionHandleCxItem, IntelCxItemRecord.RecordMetadataId);
                task.SetActionForTable(actionHandleCxItemPhase, IntelCxItemPhaseRecord.RecordMetadataId);
                task.SetActionForTable(actionHandleCxItemPhaseSet, IntelCxItemPhaseSetRecord.RecordMetadataId);
                task.SetActionForTable(actionHandleTrackedIssues, TrackedIssueRecord.RecordMetadataId);
                task.SetActionForTable(actionHandleIntelChecklists, IntelChecklistRecord.RecordMetadataId);
                queryRequestIdToQueryTaskMap[task.TaskId] = task;
                task.Go();
                return;
            }

            // no query is needed, so all of the record lists are already populated
            ImportIntelUploadFile_postFlight(callback);
        }

        /// <summary>
        /// Runs the importer and, when it reports success, queues add diffs for new items and
        /// phases. It then queues update diffs for changed items, phases, issues and checklists,
        /// and builds a summary sheet from the changelog. Both outcomes clear
        /// tablesWeHaveAlreadyQueried, so the next lookup of these tables starts a fresh query.
        /// </summary>
        private void ImportIntelUploadFile_postFlight(System.Action callback)
        {
            IntelUploadFileImporter importer = new IntelUploadFileImporter(this);
            bool outcome = importer.Go();

            // A failed import queues no diffs and builds no summary sheet.
            if (!outcome)
            {
                tablesWeHaveAlreadyQueried.Clear();
                callback();
                return;
            }

            //
            // Create Record Diffs for the new records...
            // 

            createRecordDiffsForNewRecords(IntelCxItemRecord.RecordMetadata, new List<Record>(importer.NewCxItemList.Cast<Record>()));
            createRecordDiffsForNewRecords(IntelCxItemPhaseRecord.RecordMetadata, new List<Record>(importer.NewCxItemPhaseList.Cast<Record>()));

            //
            // Create Record Diffs for the updated records...
            // 

            Dictionary<Guid, StringBuilder> idMap = new Dictionary<Guid, StringBuilder>();
            // Diffs are created, and both value flags are false, so the changelog lists only the
            // names of changed fields.
            createRecordDiffsForUpdatedRecords(IntelCxItemRecord.RecordMetadata, importer.UpdatedCxItemList, idMap, true, false, false);
            createRecordDiffsForUpdatedRecords(IntelCxItemPhaseRecord.RecordMetadata, importer.UpdatedCxItemPhaseList, idMap, true, false, false);
            createRecordDiffsForUpdatedRecords(TrackedIssueRecord.RecordMetadata, importer.UpdatedIssueList, idMap, true, false, false);
            createRecordDiffsForUpdatedRecords(IntelChecklistRecord.RecordMetadata, importer.UpdatedChecklistList, idMap, true, false, false);

            createUploadFileImportSummarySheet(importer, idMap);

            // Clearing the set makes later lookups query the tables again instead of trusting
            // caches loaded before the import.
            tablesWeHaveAlreadyQueried.Clear();
            callback();
        }

        #endregion

        #region RECORD DIFFS

        /// <summary>
        /// Upper bound on rows or column updates in a single project diff; for example, 25000 new
        /// records become diffs of 10000, 10000 and 5000 rows.
        /// </summary>
        private const int MAX_ROWS_PER_DIFF = 10000;

        /// <summary>
        /// Stamps the creation info on the records and queues diffs that add them to table rmd, at
        /// most MAX_ROWS_PER_DIFF rows per diff. An empty list queues nothing.
        /// </summary>
        internal void createRecordDiffsForNewRecords(RecordMetadata rmd, List<Record> recordList)
        {
            // Each pass takes the next block of at most MAX_ROWS_PER_DIFF records and turns it
            // into one RowsAdded diff.
            for (int start = 0; start < recordList.Count; start += MAX_ROWS_PER_DIFF)
            {
                ProjectDiff_RecordTable.Builder prt = createRecordTableDiff(rmd, ProjectDiff_RecordTable.Types.RecordTableDiffType.RowsAdded);
                foreach (Record rcd in recordList.Skip(start).Take(MAX_ROWS_PER_DIFF))
                {
                    // The creation info is written into the caller's Record objects themselves,
                    // before each is copied into a protobuf row.
                    Globals.ThisAddIn.RecordTableManager.SetCreationInfoForCurrentUser(Globals.ThisAddIn.NetworkManager.User, rcd);
                    m6pb_cs.Record.Builder fmrb = m6pb_cs.Record.CreateBuilder();
                    rcd.ToRecord(fmrb);
                    prt.AddRow(fmrb);
                }
                // The summary count comes from the rows actually added to this diff, so a final
                // partial block reports its own size.
                addProjectDiff(prt, String.Format("Created {0} {1} records.", prt.RowCount, rmd.RecordTypeName));
            }
        }

        /// <summary>
        /// Writes each pair's changed fields (A before, B after) into changelog and, when
        /// createDiffs is set, queues column-update diffs that make them, at most
        /// MAX_ROWS_PER_DIFF records per diff; without it this only reports. A changelog entry is
        /// keyed by the record's instance id and starts with that id and the record's own id (the
        /// Cx item id, or the SPIID of an issue or checklist). A phase goes into its Cx item's
        /// entry as its phase name followed by its changes. Each change is one tab-separated cell:
        /// the field name, then " from 'old'" when logOldValues and " to 'new'" when logNewValues.
        /// </summary>
        internal void createRecordDiffsForUpdatedRecords(RecordMetadata rmd, List<RecordPair> recordPairList, Dictionary<Guid, StringBuilder> changelog, bool createDiffs, bool logOldValues, bool logNewValues)
        {
            List<ColumnUpdate.Builder> columnUpdateList = new List<ColumnUpdate.Builder>();
            foreach (RecordPair rp in recordPairList)
            {
                // The entry is fetched before any comparison, so a pair with no changed fields
                // still gets an entry, and a phase still appends its name.
                StringBuilder changelogEntry = getChangelogEntry(rp.B, changelog);

                ColumnUpdate.Builder cu = ColumnUpdate.CreateBuilder();
                Column.Builder primCol = Column.CreateBuilder();
                // The row to update is identified by the instance id of A, the record as it was
                // before the import.
                primCol.Index = rmd.FieldIndexInstanceId;
                Field.Builder primKeyField = Field.CreateBuilder();
                primKeyField.ValueGuid = m6pb_cs.Guid.Convert(rp.A.InstanceId);
                primCol.Field = primKeyField.Build();
                cu.AddPrimaryKey(primCol);

                foreach (FieldMetadata fmd in rmd.FieldMetadataList)
                {
                    Field.Builder av = rp.A.GetField(fmd);
                    Field.Builder bv = rp.B.GetField(fmd);
                    // Fields whose before and after values compare equal under the field's
                    // metadata add nothing to the update, the undo or the changelog.
                    if (Record.FieldValuesEqual(fmd, av, bv))
                    {
                        continue;
                    }

                    Column.Builder updateCol = Column.CreateBuilder();
                    updateCol.Index = fmd.Index;
                    // The update column carries the new value from B, and the matching undo column
                    // carries the old value from A, so the diff can be reversed.
                    updateCol.Field = bv.Build();
                    cu.AddUpdate(updateCol);

                    Column.Builder undoCol = Column.CreateBuilder();
                    undoCol.Index = fmd.Index;
                    undoCol.Field = av.Build();
                    cu.AddUndo(undoCol);

                    // Example: a change to field F with both flags set appends a tab, then "F from
                    // 'x' to 'y'"; with both flags false, only the tab and F.
                    changelogEntry.Append("\t").Append(fmd.FieldName);
                    if (logOldValues)
                    {
                        changelogEntry.Append(" from '").Append(getFieldValueString(av)).Append("'");
                    }
                    if (logNewValues)
                    {
                        changelogEntry.Append(" to '").Append(getFieldValueString(bv)).Append("'");
                    }
                }

                // Pairs with no changed field produce no ColumnUpdate, so they never reach a diff.
                if (cu.UpdateCount > 0)
                {
                    columnUpdateList.Add(cu);
                }
            }

            // In report-only mode the changelog is already filled, so nothing more is needed.
            if (!createDiffs)
            {
                return;
            }
            for (int start = 0; start < columnUpdateList.Count; start += MAX_ROWS_PER_DIFF)
            {
                ProjectDiff_RecordTable.Builder prt = createRecordTableDiff(rmd, ProjectDiff_RecordTable.Types.RecordTableDiffType.RowsUpdated);
                foreach (ColumnUpdate.Builder cu in columnUpdateList.Skip(start).Take(MAX_ROWS_PER_DIFF))
                {
                    prt.AddColumnUpdate(cu);
                }
                addProjectDiff(prt, String.Format("Updated {0} {1} records.", prt.ColumnUpdateCount, rmd.RecordTypeName));
            }
        }

        /// <summary>
        /// The changelog entry the record's changes go into, started with its key id and record
        /// id when it is new. A phase's entry is its Cx item's, and the phase name is appended.
        /// </summary>
        private StringBuilder getChangelogEntry(Record record, Dictionary<Guid, StringBuilder> changelog)
        {
            Guid key = record.InstanceId;
            Record keyRecord = record;
            IntelCxItemPhaseRecord phaseRecord = record as IntelCxItemPhaseRecord;
            if (phaseRecord != null)
            {
                key = m6pb_cs.Guid.Convert(phaseRecord.GetField(IntelCxItemPhaseRecord.FMD_PARENT_INSTANCE_ID).ValueGuid);
                keyRecord = getCxItemWithCxItemGuid(key);
            }

            if (!changelog.ContainsKey(key))
            {
                string recordId = "";
                if (keyRecord is IntelCxItemRecord)
                {
                    recordId = keyRecord.GetField(IntelCxItemRecord.FMD_CX_ITEM_ID).ValueString;
                }
                else if (keyRecord is TrackedIssueRecord)
                {
                    recordId = keyRecord.GetField(TrackedIssueRecord.FMD_SPIID).ValueString;
                }
                else if (keyRecord is IntelChecklistRecord)
                {
                    recordId = keyRecord.GetField(IntelChecklistRecord.FMD_SPIID).ValueString;
                }
                // The entry begins with the key Guid in its default string form, a tab, and the
                // record id; record types other than the three listed start with an empty record
                // id.
                changelog[key] = new StringBuilder().Append(key).Append("\t").Append(recordId);
            }

            StringBuilder changelogEntry = changelog[key];
            if (phaseRecord != null)
            {
                // The phase name is appended on every call for a phase, so each phase's changes
                // follow its own name within the shared entry.
                changelogEntry.Append("\t").Append(phaseRecord.GetField(IntelCxItemPhaseRecord.FMD_PHASE_NAME).ValueString);
            }
            return changelogEntry;
        }

        /// <summary>
        /// Gives the field's value as text for the changelog; a null value is written as the word
        /// null.
        /// </summary>
        private static string getFieldValueString(Field.Builder field)
        {
            object value = Record.GetFieldValueObject(field);
            return value != null ? value.ToString() : "null";
        }

        /// <summary>
        /// Starts an empty table diff of the given type for table rmd, carrying its id and full
        /// definition; the caller adds the rows or column updates.
        /// </summary>
        private static ProjectDiff_RecordTable.Builder createRecordTableDiff(RecordMetadata rmd, ProjectDiff_RecordTable.Types.RecordTableDiffType diffType)
        {
            ProjectDiff_RecordTable.Builder prt = ProjectDiff_RecordTable.CreateBuilder();
            prt.DiffType = diffType;
            prt.TableId = rmd.Id;
            prt.TableDefinition = rmd;
            return prt;
        }

        /// <summary>
        /// Wraps the table diff in a project diff with a new random id, the given summary and the
        /// FILE_SYNCTABLE callback type. It then hands the diff to ProjectDiffManager, where it
        /// counts as pending until it is published.
        /// </summary>
        private static void addProjectDiff(ProjectDiff_RecordTable.Builder prt, String summaryText)
        {
            ProjectDiff.Builder pd = ProjectDiff.CreateBuilder();
            pd.ProjectDiffId = m6pb_cs.Guid.Convert(Guid.NewGuid());
            pd.ProjectDiffRecordTable = prt.Build();
            pd.SummaryText = summaryText;
            pd.VeoCommandCallback = ProjectDiff.Types.VeoCommandCallback.FILE_SYNCTABLE;
            Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(pd.Build());
        }

        #endregion
    }
}
