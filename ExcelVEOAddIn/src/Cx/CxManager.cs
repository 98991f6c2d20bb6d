/*
 * Keeps in-memory caches of record tables that arrive in query replies. Each reply goes to the
 * QueryTask registered under its request id, or, if none is registered, to a handler chosen by
 * table id. Each handler checks the table id, clears its caches and converts every record. It then
 * rebuilds lists and lookup maps keyed by ids, names or link types, so each reply replaces what
 * was cached for that table. The constructor runs initActions, which wraps the handlers as
 * delegates. Reset empties the caches, and properties expose them as read-only views or as the
 * live dictionaries.
 */
using CxLibrary.Reports;
using log4net;
using M6Geometry.ObjectProperties;
using M6ObjectGraph;
using m6pb_cs;
using Scaffold_CSharp;
using System;
using System.Collections.Generic;
using System.Threading;
using Guid = System.Guid;

namespace ExcelVEOAddIn.Cx
{
    partial class CxManager : IntelPivotTableHelper.DataSource
    {
        /// <summary>
        /// Ids of tables named in table-list replies, appended in arrival order. Nothing here
        /// removes duplicates, so a table listed twice appears twice until Reset empties the list.
        /// </summary>
        private List<Guid> existingTableIdList = new List<Guid>();
        /// <summary>
        /// Tables whose contents are already cached.
        /// VeoTableCreatedOrUpdatedFollowingRecordQueryResponse adds to it, and as a set it ignores
        /// a table marked more than once.
        /// </summary>
        private HashSet<Guid> tablesWeHaveAlreadyQueried = new HashSet<Guid>();

        /// <summary>
        /// Workspace name to its phase names in reply order, rebuilt by
        /// processQueryResponseCxItemPhaseSet.
        /// </summary>
        private Dictionary<string, List<string>> workspacePhaseMap = new Dictionary<string, List<string>>();

        /// <summary>
        /// An unnamed Mutex is local to this process and owned by the thread that acquires it, so
        /// the same thread must release it.
        /// </summary>
        private Mutex bulkOperationMutex = new Mutex();
        /// <summary>
        /// Pending queries by request id. An entry stays while replies for that request keep
        /// arriving, and HandleRecordQueryResponse removes it once its task reports IsComplete.
        /// </summary>
        private Dictionary<Guid, QueryTask> queryRequestIdToQueryTaskMap = new Dictionary<Guid, QueryTask>();

        internal CxManager()
        {
            // The thirteen handler delegate fields are assigned here, so they are non-null as soon
            // as the instance exists.
            initActions();
        }

        /// <summary>
        /// MethodImplOptions.Synchronized makes the whole method hold the lock on this instance, so
        /// two Reset calls cannot interleave. Pending query tasks are dropped along with the
        /// caches, so a late reply for one of their request ids falls through to the table-id
        /// dispatch in HandleRecordQueryResponse.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void Reset()
        {
            logger.Info("Reset()");
            existingTableIdList.Clear();
            tablesWeHaveAlreadyQueried.Clear();
            this.workspacePhaseMap.Clear();
            this.taskDependencyMap.Clear();
            this.itemRecordList.Clear();
            this.phaseRecordMapByParentId.Clear();
            this.phaseRecordIdToCxItemIdMap.Clear();
            this.upnRecordList.Clear();
            queryRequestIdToQueryTaskMap.Clear();
            this.taskDependencyRecordList.Clear();
            this.itemRecordIdToIssueIdListMap.Clear();
            this.itemRecordIdToChecklistIdListMap.Clear();
            this.checklistTemplateMap.Clear();
            this.checklistMap.Clear();
            this.checklistTemplateIdToQuestionListMap.Clear();
            this.checklistIdToQuestionResponseIdListWithIssuesMap.Clear();
            this.checklistQuestionResponseIdToIssueIdListMap.Clear();
            this.checklistQuestionResponseIdToChecklistIdMap.Clear();
            this.checklistIdToChecklistQuestionResponseIdMap.Clear();
            this.checklistQuestionResponseMap.Clear();
            this.commentMap.Clear();
            this.trackedIssueRecordList.Clear();
            this.issueHistoryRecordMapByParentId.Clear();
            this.issueOpenStatusConfigurationRecordList.Clear();
            this.reverseItemLinkMap.Clear();
            this.itemLinkWrapperList.Clear();
        }

        #region Actions and Action Handler Method definitions

        /// <summary>
        /// Each field holds one handler as an Action&lt;Msg_RecordQueryResponse&gt;, so the handler
        /// can be passed around as a value. initActions sets all thirteen.
        /// </summary>
        private Action<Msg_RecordQueryResponse> actionHandleCxItem;
        private Action<Msg_RecordQueryResponse> actionHandleCxItemPhase;
        private Action<Msg_RecordQueryResponse> actionHandleCxItemPhaseSet;
        private Action<Msg_RecordQueryResponse> actionHandleTaskDependencies;
        private Action<Msg_RecordQueryResponse> actionHandleUPNs;
        private Action<Msg_RecordQueryResponse> actionHandleItemLink;
        private Action<Msg_RecordQueryResponse> actionHandleTrackedIssues;
        private Action<Msg_RecordQueryResponse> actionHandleTrackedIssueHistories;
        private Action<Msg_RecordQueryResponse> actionHandleIssueOpenStatusConfiguration;
        private Action<Msg_RecordQueryResponse> actionHandleChecklistTemplates;
        private Action<Msg_RecordQueryResponse> actionHandleIntelChecklists;
        private Action<Msg_RecordQueryResponse> actionHandleChecklistQuestions;
        private Action<Msg_RecordQueryResponse> actionHandleComments;

        /// <summary>
        /// Each lambda captures this and forwards the reply unchanged. Invoking a delegate is
        /// therefore the same as calling the handler directly, including that handler's table-id
        /// check.
        /// </summary>
        private void initActions()
        {
            actionHandleCxItem = (rqr) =>
                {
                    this.processQueryResponseCxItem(rqr);
                };

            actionHandleCxItemPhase = (rqr) =>
                {
                    this.processQueryResponseCxItemPhase(rqr);
                };

            actionHandleCxItemPhaseSet = (rqr) =>
                {
                    this.processQueryResponseCxItemPhaseSet(rqr);
                };

            actionHandleTaskDependencies = (rqr) =>
                {
                    this.processQueryResponseTaskDependency(rqr);
                };

            actionHandleUPNs = (rqr) =>
                {
                    this.processQueryResponseUPN(rqr);
                };

            actionHandleItemLink = (rqr) =>
                {
                    this.processQueryResponseItemLink(rqr);
                };

            actionHandleTrackedIssues = (rqr) =>
                {
                    this.processQueryResponseTrackedIssue(rqr);
                };

            // Tracked issue histories, issue open-status configurations and comments have no
            // branch in the table-id chain of HandleRecordQueryResponse. In this class, these
            // delegates are how replies for those tables reach their handlers.
            actionHandleTrackedIssueHistories = (rqr) =>
                {
                    this.processQueryResponseTrackedIssueHistory(rqr);
                };

            actionHandleIssueOpenStatusConfiguration = (rqr) =>
                {
                    this.processQueryResponseIssueOpenStatusConfiguration(rqr);
                };

            actionHandleChecklistTemplates = (rqr) =>
                {
                    this.processQueryResponseChecklistTemplate(rqr);
                };

            actionHandleIntelChecklists = (rqr) =>
                {
                    this.processQueryResponseIntelChecklist(rqr);
                };

            actionHandleChecklistQuestions = (rqr) =>
                {
                    this.processQueryResponseChecklistQuestion(rqr);
                };

            actionHandleComments = (rqr) =>
                {
                    this.processQueryResponseComment(rqr);
                };
        }
        #endregion

        #region Response Handlers

        /// <summary>
        /// Converts each listed table's id and appends it to existingTableIdList. An empty list
        /// adds nothing, and ids from earlier replies are kept.
        /// </summary>
        internal void HandleRecordTableListResponse(Msg_RecordTableListResponse rtlr)
        {
            foreach (RecordMetadata recordMetadata in rtlr.RecordMetadataList)
            {
                // m6pb_cs.Guid.Convert turns the message id into System.Guid, the key type every
                // id map and RecordMetadataId comparison here uses.
                Guid tableGuid = m6pb_cs.Guid.Convert(recordMetadata.Id);
                existingTableIdList.Add(tableGuid);
            }
        }

        /// <summary>
        /// Returns true only when a registered query task reports that it handled the reply.
        /// Replies routed by table id are still cached but return false, so the caller treats them
        /// as unclaimed. A reply with no registered task and a table outside the chain below is
        /// ignored and also returns false.
        /// </summary>
        internal bool HandleRecordQueryResponse(Msg_RecordQueryResponse rqr)
        {
            Guid tableId = m6pb_cs.Guid.Convert(rqr.TableId);
            Guid requestId = m6pb_cs.Guid.Convert(rqr.RequestId);
            RecordMetadata recordMetadata = rqr.RecordMetadata;
            RecordTableInfo recordTableInfo = recordMetadata.RecordTableInfo;
            bool wasHandled = false;
            // The request id is checked first. A reply whose request id is registered never
            // reaches the table-id handlers below, even when its table is one of the cached ones.
            if (queryRequestIdToQueryTaskMap.ContainsKey(requestId))
            {
                QueryTask queryTask = queryRequestIdToQueryTaskMap[requestId];
                // The task decides whether it handled the reply, and its answer becomes this
                // method's return value.
                wasHandled = queryTask.QueryResponseReceived(tableId, rqr, true, "");
                if (queryTask.IsComplete)
                {
                    // Removing the task only when it is complete lets one task receive several
                    // replies under the same request id.
                    queryRequestIdToQueryTaskMap.Remove(requestId);
                }
            }
            else if (tableId.Equals(IntelCxItemRecord.RecordMetadataId))
            {
                // This chain covers the same ten tables as tableIdsCachedFromAnyReply. A table
                // added to one must also be added to the other. Otherwise it is either cached
                // without being marked as queried, or marked as queried without being cached.
                processQueryResponseCxItem(rqr);
            }
            else if (tableId.Equals(IntelCxItemPhaseRecord.RecordMetadataId))
            {
                processQueryResponseCxItemPhase(rqr);
            }
            else if (tableId.Equals(IntelCxItemPhaseSetRecord.RecordMetadataId))
            {
                processQueryResponseCxItemPhaseSet(rqr);
            }
            else if (tableId.Equals(TaskDependencyRecord.RecordMetadataId))
            {
                processQueryResponseTaskDependency(rqr);
            }
            else if (tableId.Equals(IntelUPNRecord.RecordMetadataId))
            {
                processQueryResponseUPN(rqr);
            }
            else if (tableId.Equals(ItemLinkRecord.RecordMetadataId))
            {
                processQueryResponseItemLink(rqr);
            }
            else if (tableId.Equals(TrackedIssueRecord.RecordMetadataId))
            {
                processQueryResponseTrackedIssue(rqr);
            }
            else if (tableId.Equals(ChecklistTemplateRecord.RecordMetadataId))
            {
                processQueryResponseChecklistTemplate(rqr);
            }
            else if (tableId.Equals(IntelChecklistRecord.RecordMetadataId))
            {
                processQueryResponseIntelChecklist(rqr);
            }
            else if (tableId.Equals(ChecklistQuestionRecord.RecordMetadataId))
            {
                processQueryResponseChecklistQuestion(rqr);
            }
            // wasHandled becomes true only in the query-task branch.
            return wasHandled;
        }

        /// <summary>
        /// Tables whose replies HandleRecordQueryResponse loads into the caches by table id.
        /// </summary>
        private static readonly Guid[] tableIdsCachedFromAnyReply = {
            IntelCxItemRecord.RecordMetadataId, IntelCxItemPhaseRecord.RecordMetadataId, IntelCxItemPhaseSetRecord.RecordMetadataId,
            TaskDependencyRecord.RecordMetadataId, IntelUPNRecord.RecordMetadataId, ItemLinkRecord.RecordMetadataId,
            TrackedIssueRecord.RecordMetadataId, ChecklistTemplateRecord.RecordMetadataId, IntelChecklistRecord.RecordMetadataId,
            ChecklistQuestionRecord.RecordMetadataId };

        /// <summary>
        /// Called once a reply that no manager claimed has filled the table's sheet. Such a reply
        /// for a table in tableIdsCachedFromAnyReply has already been loaded into the caches by
        /// HandleRecordQueryResponse, so the table counts as queried and the lazy lookups answer
        /// from the caches instead of querying it again.
        /// </summary>
        internal void VeoTableCreatedOrUpdatedFollowingRecordQueryResponse(VEOTable veoTable)
        {
            // Array.IndexOf compares the table id against the ten ids with Guid.Equals. A table
            // not in the array stays unmarked and is queried again when needed.
            if (Array.IndexOf(tableIdsCachedFromAnyReply, veoTable.TableId) >= 0)
            {
                // HashSet.Add does nothing when the table is already marked, so repeated updates
                // of the same sheet leave the set unchanged.
                tablesWeHaveAlreadyQueried.Add(veoTable.TableId);
            }
        }

        /// <summary>
        /// Cx item records from the latest reply for their table, in reply order.
        /// </summary>
        private List<IntelCxItemRecord> itemRecordList = new List<IntelCxItemRecord>();
        /// <summary>
        /// If the table id does not match, the method shows a message box and returns before
        /// clearing, so the previous cache is kept. Each accepted reply replaces the whole list,
        /// meaning a reply is treated as the complete table rather than an increment. An empty
        /// reply leaves the list empty.
        /// </summary>
        private void processQueryResponseCxItem(Msg_RecordQueryResponse rqr)
        {
            if (!m6pb_cs.Guid.Convert(rqr.TableId).Equals(IntelCxItemRecord.RecordMetadataId))
            {
                System.Windows.Forms.MessageBox.Show("Error:  Unexpected Cx Item table id");
                return;
            }
            this.itemRecordList.Clear();
            foreach (m6pb_cs.Record record in rqr.RecordList)
            {
                // FromRecord builds the matching record class. The as cast yields null for a
                // record of any other class, and such a record is skipped instead of throwing.
                IntelCxItemRecord cxItem = M6Geometry.ObjectProperties.Record.FromRecord(record) as IntelCxItemRecord;
                if (cxItem != null)
                {
                    this.itemRecordList.Add(cxItem);
                }
            }
        }

        /// <summary>
        /// Parent cx item id to its phase records, in reply order.
        /// </summary>
        private Dictionary<Guid, List<IntelCxItemPhaseRecord>> phaseRecordMapByParentId = new Dictionary<Guid, List<IntelCxItemPhaseRecord>>();
        /// <summary>
        /// Phase instance id to its parent cx item id, for going from a phase back to its item.
        /// </summary>
        private Dictionary<Guid, Guid> phaseRecordIdToCxItemIdMap = new Dictionary<Guid, Guid>();
        private void processQueryResponseCxItemPhase(Msg_RecordQueryResponse rqr)
        {
            if (!m6pb_cs.Guid.Convert(rqr.TableId).Equals(IntelCxItemPhaseRecord.RecordMetadataId))
            {
                System.Windows.Forms.MessageBox.Show("Error:  Unexpected Cx Item Phase table id");
                return;
            }
            // Both maps are cleared together so they always describe the same reply.
            this.phaseRecordMapByParentId.Clear();
            this.phaseRecordIdToCxItemIdMap.Clear();
            foreach (m6pb_cs.Record record in rqr.RecordList)
            {
                IntelCxItemPhaseRecord cxItemPhase = M6Geometry.ObjectProperties.Record.FromRecord(record) as IntelCxItemPhaseRecord;
                if (cxItemPhase != null)
                {
                    // Example: phases P1 and P2 with parent I1 give phaseRecordMapByParentId {I1:
                    // [P1, P2]} and phaseRecordIdToCxItemIdMap {P1: I1, P2: I1}. A repeated phase
                    // instance id overwrites its entry in the second map but appears twice in the
                    // first.
                    Field.Builder idField = cxItemPhase.GetField(IntelCxItemPhaseRecord.FMD_PARENT_INSTANCE_ID);
                    Guid cxItemId = m6pb_cs.Guid.Convert(idField.ValueGuid);
                    phaseRecordIdToCxItemIdMap[cxItemPhase.InstanceId] = cxItemId;
                    // The first phase seen for an item creates that item's list.
                    if (!this.phaseRecordMapByParentId.ContainsKey(cxItemId))
                    {
                        this.phaseRecordMapByParentId[cxItemId] = new List<IntelCxItemPhaseRecord>();
                    }
                    this.phaseRecordMapByParentId[cxItemId].Add(cxItemPhase);
                }
            }
        }

        /// <summary>
        /// Each record pairs a workspace name with one phase name, and the names are grouped by
        /// workspace. Example: records (W1, A), (W1, B), (W2, A) give {W1: [A, B], W2: [A]}.
        /// </summary>
        private void processQueryResponseCxItemPhaseSet(Msg_RecordQueryResponse rqr)
        {
            if (!m6pb_cs.Guid.Convert(rqr.TableId).Equals(IntelCxItemPhaseSetRecord.RecordMetadataId))
            {
                System.Windows.Forms.MessageBox.Show("Error:  Unexpected Cx Item Phase Set table id");
                return;
            }
            this.workspacePhaseMap.Clear();
            foreach (m6pb_cs.Record record in rqr.RecordList)
            {
                IntelCxItemPhaseSetRecord cxItemPhaseSet = M6Geometry.ObjectProperties.Record.FromRecord(record) as IntelCxItemPhaseSetRecord;
                if (cxItemPhaseSet != null)
                {
                    Field.Builder workspaceNameField = cxItemPhaseSet.GetField(IntelCxItemPhaseSetRecord.FMD_WORKSPACE_NAME);
                    // Nothing removes duplicates here, so a phase listed twice for one workspace
                    // appears twice.
                    if (!workspacePhaseMap.ContainsKey(workspaceNameField.ValueString))
                    {
                        workspacePhaseMap[workspaceNameField.ValueString] = new List<string>();
                    }
                    List<string> phaseNameList = workspacePhaseMap[workspaceNameField.ValueString];
                    Field.Builder phaseNameField = cxItemPhaseSet.GetField(IntelCxItemPhaseSetRecord.FMD_PHASE_NAME);
                    phaseNameList.Add(phaseNameField.ValueString);
                }
            }
        }

        /// <summary>
        /// Dependencies between cx items: each ID_A string maps to its distinct ID_B strings, built
        /// only from records whose task type is "CxItem".
        /// </summary>
        private Dictionary<string, List<string>> taskDependencyMap = new Dictionary<string, List<string>>();
        /// <summary>
        /// Every task dependency record from the latest reply, whatever its task type.
        /// </summary>
        private List<TaskDependencyRecord> taskDependencyRecordList = new List<TaskDependencyRecord>();
        /// <summary>
        /// Example: records (CxItem, A, B), (CxItem, A, B), (CxItem, A, C), (Other, A, D) leave all
        /// four in taskDependencyRecordList and give taskDependencyMap {A: [B, C]}.
        /// </summary>
        private void processQueryResponseTaskDependency(Msg_RecordQueryResponse rqr)
        {
            if (!m6pb_cs.Guid.Convert(rqr.TableId).Equals(TaskDependencyRecord.RecordMetadataId))
            {
                System.Windows.Forms.MessageBox.Show("Error:  Unexpected task dependency table id");
                return;
            }
            taskDependencyMap.Clear();
            taskDependencyRecordList.Clear();
            foreach (m6pb_cs.Record record in rqr.RecordList)
            {
                TaskDependencyRecord taskDependencyRecord = M6Geometry.ObjectProperties.Record.FromRecord(record) as TaskDependencyRecord;
                if (taskDependencyRecord != null)
                {
                    taskDependencyRecordList.Add(taskDependencyRecord);
                    Field.Builder idTypeField = taskDependencyRecord.GetField(TaskDependencyRecord.FMD_TASK_TYPE);
                    // Calling Equals on the literal is an ordinal, case-sensitive comparison. A
                    // null ValueString simply fails the test instead of throwing.
                    if ("CxItem".Equals(idTypeField.ValueString))
                    {
                        Field.Builder parentTaskField = taskDependencyRecord.GetField(TaskDependencyRecord.FMD_ID_A);
                        string parentTaskId = parentTaskField.ValueString;
                        if (!taskDependencyMap.ContainsKey(parentTaskId))
                        {
                            taskDependencyMap[parentTaskId] = new List<string>();
                        }
                        List<string> dependentTaskIdList = taskDependencyMap[parentTaskId];
                        Field.Builder taskIdField = taskDependencyRecord.GetField(TaskDependencyRecord.FMD_ID_B);
                        string taskId = taskIdField.ValueString;
                        // List.Contains is a linear scan that keeps each dependent only once per
                        // parent, which is why the duplicate in the example is dropped.
                        if (!dependentTaskIdList.Contains(taskId))
                        {
                            dependentTaskIdList.Add(taskId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// UPN records from the latest reply for their table, in reply order.
        /// </summary>
        private List<IntelUPNRecord> upnRecordList = new List<IntelUPNRecord>();
        /// <summary>
        /// Follows the same check, clear and convert pattern as processQueryResponseCxItem, so a
        /// mismatched table id keeps the old list.
        /// </summary>
        private void processQueryResponseUPN(Msg_RecordQueryResponse rqr)
        {
            if (!m6pb_cs.Guid.Convert(rqr.TableId).Equals(IntelUPNRecord.RecordMetadataId))
            {
                System.Windows.Forms.MessageBox.Show("Error:  Unexpected UPN table id");
                return;
            }
            this.upnRecordList.Clear();
            foreach (m6pb_cs.Record record in rqr.RecordList)
            {
                IntelUPNRecord upnRecord = M6Geometry.ObjectProperties.Record.FromRecord(record) as IntelUPNRecord;
                if (upnRecord != null)
                {
                    this.upnRecordList.Add(upnRecord);
                }
            }
        }

        /// <summary>
        /// Cx item or phase id (the link's KeyA) to the ids of the issues linked from it (KeyB).
        /// </summary>
        private Dictionary<Guid, List<Guid>> itemRecordIdToIssueIdListMap = new Dictionary<Guid, List<Guid>>();
        /// <summary>
        /// Cx item or phase id (KeyA) to the ids of the checklists linked from it (KeyB).
        /// </summary>
        private Dictionary<Guid, List<Guid>> itemRecordIdToChecklistIdListMap = new Dictionary<Guid, List<Guid>>();
        /// <summary>
        /// One wrapper per item-link record in the latest item-link reply, exposed live by
        /// ItemLinkWrapperList.
        /// </summary>
        private List<ItemLinkRecordWrapper> itemLinkWrapperList = new List<ItemLinkRecordWrapper>();
        /// <summary>
        /// Maps LinkTypeB, then KeyB, to the links whose B side is that object. A caller can use it
        /// to find every link pointing at a given key.
        /// </summary>
        private Dictionary<string, Dictionary<Guid, List<ItemLinkRecordWrapper>>> reverseItemLinkMap = new Dictionary<string, Dictionary<Guid, List<ItemLinkRecordWrapper>>>();
        /// <summary>
        /// From one reply, this rebuilds the wrapper list, the reverse map and three forward id
        /// maps. All five are cleared first, so links from an earlier reply never mix with the new
        /// ones.
        /// </summary>
        private void processQueryResponseItemLink(Msg_RecordQueryResponse rqr)
        {
            if (!m6pb_cs.Guid.Convert(rqr.TableId).Equals(ItemLinkRecord.RecordMetadataId))
            {
                System.Windows.Forms.MessageBox.Show("Error:  Unexpected Item Link table id");
                return;
            }
            itemLinkWrapperList.Clear();
            this.reverseItemLinkMap.Clear();
            this.itemRecordIdToIssueIdListMap.Clear();
            this.itemRecordIdToChecklistIdListMap.Clear();
            // This map is cleared with the other link maps because its entries come from item
            // links whose A side is a checklist question.
            this.checklistQuestionResponseIdToIssueIdListMap.Clear();

            foreach (m6pb_cs.Record record in rqr.RecordList)
            {
                ItemLinkRecord itemLink = M6Geometry.ObjectProperties.Record.FromRecord(record) as ItemLinkRecord;
                if (itemLink != null)
                {
                    ItemLinkRecordWrapper itemLinkWrapper = new ItemLinkRecordWrapper(itemLink);
                    this.itemLinkWrapperList.Add(itemLinkWrapper);
                    // Add to reverse item link map
                    if (!reverseItemLinkMap.ContainsKey(itemLinkWrapper.LinkTypeB))
                    {
                        // Every link enters the reverse map before the type tests below, whatever
                        // its types. Example: links (CxItem, I1 → Issue, S1) and (Checklist, C1 →
                        // Issue, S1) both land under ["Issue"][S1].
                        reverseItemLinkMap[itemLinkWrapper.LinkTypeB] = new Dictionary<Guid, List<ItemLinkRecordWrapper>>();
                    }
                    if (!reverseItemLinkMap[itemLinkWrapper.LinkTypeB].ContainsKey(itemLinkWrapper.KeyB))
                    {
                        reverseItemLinkMap[itemLinkWrapper.LinkTypeB][itemLinkWrapper.KeyB] = new List<ItemLinkRecordWrapper>();
                    }
                    reverseItemLinkMap[itemLinkWrapper.LinkTypeB][itemLinkWrapper.KeyB].Add(itemLinkWrapper);

                    Field.Builder keyAField;
                    Guid keyA;

                    Field.Builder keyBField;
                    Guid keyB;

                    // Only A-side types CxItem, CxItemPhase and ChecklistQuestion feed the forward
                    // maps. Links of any other A-side type appear only in the wrapper list and the
                    // reverse map.
                    Field.Builder itemTypeField = itemLink.GetField(ItemLinkRecord.FMD_ITEM_TYPE_A);
                    // Cx item and phase ids share the same two maps and are told apart only by
                    // their guids.
                    if (ItemLinkManager.ITEM_LINK_TYPE_CxItem.Equals(itemTypeField.ValueString) ||
                        ItemLinkManager.ITEM_LINK_TYPE_CxItemPhase.Equals(itemTypeField.ValueString))
                    {
                        Field.Builder issueItemTypeBField = itemLink.GetField(ItemLinkRecord.FMD_ITEM_TYPE_B);
                        if (ItemLinkManager.ITEM_LINK_TYPE_Issue.Equals(issueItemTypeBField.ValueString))
                        {
                            keyAField = itemLink.GetField(ItemLinkRecord.FMD_KEY_A);
                            keyA = m6pb_cs.Guid.Convert(keyAField.ValueGuid);
                            // Nothing removes duplicates here, unlike taskDependencyMap, so two
                            // link records with the same keys add the issue id twice. Example:
                            // (CxItem, I1 → Issue, S1) and (CxItemPhase, P1 → Issue, S1) give {I1:
                            // [S1], P1: [S1]}.
                            List<Guid> issueIdList = null;
                            if (itemRecordIdToIssueIdListMap.ContainsKey(keyA))
                            {
                                issueIdList = itemRecordIdToIssueIdListMap[keyA];
                            }
                            else
                            {
                                issueIdList = new List<Guid>();
                                itemRecordIdToIssueIdListMap[keyA] = issueIdList;
                            }

                            keyBField = itemLink.GetField(ItemLinkRecord.FMD_KEY_B);
                            keyB = m6pb_cs.Guid.Convert(keyBField.ValueGuid);
                            issueIdList.Add(keyB);
                        }
                        else if (ItemLinkManager.ITEM_LINK_TYPE_Checklist.Equals(issueItemTypeBField.ValueString))
                        {
                            // Same steps as the issue branch, but the link's KeyB is recorded as a
                            // checklist id under the item or phase's KeyA.
                            keyAField = itemLink.GetField(ItemLinkRecord.FMD_KEY_A);
                            keyA = m6pb_cs.Guid.Convert(keyAField.ValueGuid);
                            List<Guid> checklistIdList = null;
                            if (itemRecordIdToChecklistIdListMap.ContainsKey(keyA))
                            {
                                checklistIdList = itemRecordIdToChecklistIdListMap[keyA];
                            }
                            else
                            {
                                checklistIdList = new List<Guid>();
                                itemRecordIdToChecklistIdListMap[keyA] = checklistIdList;
                            }
                            keyBField = itemLink.GetField(ItemLinkRecord.FMD_KEY_B);
                            keyB = m6pb_cs.Guid.Convert(keyBField.ValueGuid);
                            checklistIdList.Add(keyB);
                        }
                    }
                    else if (ItemLinkManager.ITEM_LINK_TYPE_ChecklistQuestion.Equals(itemTypeField.ValueString))
                    {
                        // For a checklist-question A side, only Issue B sides are kept. They are
                        // stored under the link's KeyA in
                        // checklistQuestionResponseIdToIssueIdListMap.
                        Field.Builder issueItemTypeBField = itemLink.GetField(ItemLinkRecord.FMD_ITEM_TYPE_B);
                        if (ItemLinkManager.ITEM_LINK_TYPE_Issue.Equals(issueItemTypeBField.ValueString))
                        {
                            keyAField = itemLink.GetField(ItemLinkRecord.FMD_KEY_A);
                            keyA = m6pb_cs.Guid.Convert(keyAField.ValueGuid);
                            List<Guid> issueIdList = null;
                            if (checklistQuestionResponseIdToIssueIdListMap.ContainsKey(keyA))
                            {
                                issueIdList = checklistQuestionResponseIdToIssueIdListMap[keyA];
                            }
                            else
                            {
                                issueIdList = new List<Guid>();
                                checklistQuestionResponseIdToIssueIdListMap[keyA] = issueIdList;
                            }

                            keyBField = itemLink.GetField(ItemLinkRecord.FMD_KEY_B);
                            keyB = m6pb_cs.Guid.Convert(keyBField.ValueGuid);
                            issueIdList.Add(keyB);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cx item number string to its tracked issues, used through GetIssuesForCxItemId.
        /// </summary>
        private Dictionary<string, List<TrackedIssueRecord>> cxItemIdToTrackedIssueListMap = new Dictionary<string, List<TrackedIssueRecord>>();
        /// <summary>
        /// Every tracked issue from the latest reply, in reply order.
        /// </summary>
        private List<TrackedIssueRecord> trackedIssueRecordList = new List<TrackedIssueRecord>();
        /// <summary>
        /// The list and the by-number map are cleared together, then refilled from this reply. A
        /// mismatched table id keeps both unchanged.
        /// </summary>
        private void processQueryResponseTrackedIssue(Msg_RecordQueryResponse rqr)
        {
            if (!m6pb_cs.Guid.Convert(rqr.TableId).Equals(TrackedIssueRecord.RecordMetadataId))
            {
                System.Windows.Forms.MessageBox.Show("Error:  Unexpected Issue table id");
                return;
            }
            this.trackedIssueRecordList.Clear();
            cxItemIdToTrackedIssueListMap.Clear();
            foreach (m6pb_cs.Record record in rqr.RecordList)
            {
                TrackedIssueRecord trackedIssueRecord = M6Geometry.ObjectProperties.Record.FromRecord(record) as TrackedIssueRecord;
                if (trackedIssueRecord != null)
                {
                    this.trackedIssueRecordList.Add(trackedIssueRecord);
                    //Get the issue's CxItemNumber and add it to this.cxItemIdToTrackedIssueListMap
                    Field.Builder cxItemNumberField = trackedIssueRecord.GetField(TrackedIssueRecord.FMD_CX_ITEM_NUMBER);
                    string cxItemId = cxItemNumberField.ValueString;
                    // The map was cleared above, so GetIssuesForCxItemId works against a map
                    // holding only issues from this reply, and the issue is appended to the list
                    // that call returns.
                    GetIssuesForCxItemId(cxItemId).Add(trackedIssueRecord);
                }
            }
        }

        #region Handling TrackedIssueHistories
        /// <summary>
        /// Issue history records grouped by a parent id. Reset empties it.
        /// </summary>
        private Dictionary<Guid, List<TrackedIssueHistoryRecord>> issueHistoryRecordMapByParentId = new Dictionary<Guid, List<TrackedIssueHistoryRecord>>();
        #endregion

        #region Handling IssueOpenStatusConfigurations
        /// <summary>
        /// Open-status configuration records, exposed read-only by
        /// IssueOpenStatusConfigurationRecordList. Reset empties it.
        /// </summary>
        private List<IssueOpenStatusConfigurationRecord> issueOpenStatusConfigurationRecordList = new List<IssueOpenStatusConfigurationRecord>();
        #endregion

        #region Handling ChecklistTemplates
        /// <summary>
        /// Checklist templates keyed by a string, returned as the live dictionary by
        /// ChecklistTemplateMap.
        /// </summary>
        private Dictionary<string, ChecklistTemplateRecord> checklistTemplateMap = new Dictionary<string, ChecklistTemplateRecord>();
        #endregion

        #region Handling Checklists
        /// <summary>
        /// Checklists by id, returned as the live dictionary by ChecklistMap.
        /// </summary>
        private Dictionary<Guid, IntelChecklistRecord> checklistMap = new Dictionary<Guid, IntelChecklistRecord>();
        #endregion

        #region Handling ChecklistQuestions
        /// <summary>
        /// Checklist template id to its question records.
        /// </summary>
        private Dictionary<Guid, List<ChecklistQuestionRecord>> checklistTemplateIdToQuestionListMap = new Dictionary<Guid, List<ChecklistQuestionRecord>>();

        /// <summary>
        /// Cx item id string to its checklists.
        /// </summary>
        private Dictionary<string, List<IntelChecklistRecord>> cxItemIdToChecklistListMap = new Dictionary<string, List<IntelChecklistRecord>>();

        /// <summary>
        /// Returns the live map, not a copy. Callers see it emptied and rebuilt in place by
        /// processQueryResponseItemLink and Reset, and any change a caller makes is seen by every
        /// other user.
        /// </summary>
        internal Dictionary<Guid, List<Guid>> ItemRecordIdToChecklistIdListMap
        {
            get { return this.itemRecordIdToChecklistIdListMap; }
        }

        /// <summary>
        /// Returns the live map, not a copy, so callers see Reset emptying it.
        /// </summary>
        internal Dictionary<Guid, List<Guid>> ChecklistIdToChecklistQuestionResponseIdMap
        {
            get { return this.checklistIdToChecklistQuestionResponseIdMap; }
        }

        /// <summary>
        /// Map from checklistQuestionResponsId to ParentChecklistId
        /// </summary>
        internal Dictionary<Guid, Guid> ChecklistQuestionResponseIdToChecklistIdMap
        {
            get { return this.checklistQuestionResponseIdToChecklistIdMap; }
        }

        /// <summary>
        /// Map from checklistQuestionResponseId to ChecklistQuestionResponseRecord
        /// </summary>
        internal Dictionary<Guid, ChecklistQuestionResponseRecord> ChecklistQuestionResponseMap
        {
            get { return this.checklistQuestionResponseMap; }
        }

        /// <summary>
        /// Map from CommentId to CommentRecord
        /// </summary>
        internal Dictionary<Guid, CommentRecord> CommentMap
        {
            get { return this.commentMap; }
        }

        /// <summary>
        /// Checklist id to the ids of its question responses that have issues. Reset empties it.
        /// </summary>
        private Dictionary<Guid, List<Guid>> checklistIdToQuestionResponseIdListWithIssuesMap = new Dictionary<Guid, List<Guid>>();
        /// <summary>
        /// Filled by processQueryResponseItemLink from links whose A side is a ChecklistQuestion
        /// and whose B side is an Issue.
        /// </summary>
        private Dictionary<Guid, List<Guid>> checklistQuestionResponseIdToIssueIdListMap = new Dictionary<Guid, List<Guid>>();
        /// <summary>
        /// Question-response id to its parent checklist id. Each response has at most one entry,
        /// since it is a plain dictionary.
        /// </summary>
        private Dictionary<Guid, Guid> checklistQuestionResponseIdToChecklistIdMap = new Dictionary<Guid, Guid>();
        /// <summary>
        /// Checklist id to the ids of its question responses.
        /// </summary>
        private Dictionary<Guid, List<Guid>> checklistIdToChecklistQuestionResponseIdMap = new Dictionary<Guid, List<Guid>>();
        /// <summary>
        /// Question-response id to its record.
        /// </summary>
        private Dictionary<Guid, ChecklistQuestionResponseRecord> checklistQuestionResponseMap = new Dictionary<Guid, ChecklistQuestionResponseRecord>();
        #endregion

        #region Handling Comments
        /// <summary>
        /// Comment id to comment record, returned live by CommentMap.
        /// </summary>
        private Dictionary<Guid, CommentRecord> commentMap = new Dictionary<Guid, CommentRecord>();
        #endregion

        #endregion

        #region Public Properties
        /// <summary>
        /// ReadOnlyCollection wraps the list without copying. A caller holding it sees later
        /// reloads, which clear and refill the same list, and a reload during enumeration makes the
        /// enumerator throw InvalidOperationException, as with any List.
        /// </summary>
        internal System.Collections.ObjectModel.ReadOnlyCollection<IntelCxItemRecord> CxItemRecordList
        {
            get
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<IntelCxItemRecord>(this.itemRecordList);
            }
        }

        /// <summary>
        /// Read-only view over the live UPN list, with the same reload behaviour as
        /// CxItemRecordList.
        /// </summary>
        internal System.Collections.ObjectModel.ReadOnlyCollection<IntelUPNRecord> UpnRecordList
        {
            get
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<IntelUPNRecord>(this.upnRecordList);
            }
        }

        /// <summary>
        /// Read-only view over every task dependency record, including those of types other than
        /// CxItem.
        /// </summary>
        internal System.Collections.ObjectModel.ReadOnlyCollection<TaskDependencyRecord> TaskDependencyRecordList
        {
            get
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<TaskDependencyRecord>(this.taskDependencyRecordList);
            }
        }

        /// <summary>
        /// Returns the live map, so callers can modify it, and processQueryResponseTaskDependency
        /// clears it in place on the next reply.
        /// </summary>
        internal Dictionary<string, List<string>> TaskDependencyMap
        {
            get
            {
                return this.taskDependencyMap;
            }
        }

        internal Dictionary<string, ChecklistTemplateRecord> ChecklistTemplateMap
        {
            get
            {
                return this.checklistTemplateMap;
            }
        }

        internal Dictionary<Guid, IntelChecklistRecord> ChecklistMap
        {
            get
            {
                return this.checklistMap;
            }
        }

        internal Dictionary<Guid, List<ChecklistQuestionRecord>> ChecklistTemplateIdToQuestionListMap
        {
            get
            {
                return this.checklistTemplateIdToQuestionListMap;
            }
        }

        /// <summary>
        /// Read-only view over the live tracked issue list, rebuilt in place by
        /// processQueryResponseTrackedIssue.
        /// </summary>
        internal System.Collections.ObjectModel.ReadOnlyCollection<TrackedIssueRecord> TrackedIssueRecordList
        {
            get
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<TrackedIssueRecord>(this.trackedIssueRecordList);
            }
        }

        /// <summary>
        /// Read-only view over the live configuration list, which Reset empties in place.
        /// </summary>
        internal System.Collections.ObjectModel.ReadOnlyCollection<IssueOpenStatusConfigurationRecord> IssueOpenStatusConfigurationRecordList
        {
            get
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<IssueOpenStatusConfigurationRecord>(this.issueOpenStatusConfigurationRecordList);
            }
        }

        /// <summary>
        /// Returns the list itself rather than a read-only view, unlike the record-list properties
        /// above, so a caller can add or remove wrappers directly.
        /// </summary>
        internal List<ItemLinkRecordWrapper> ItemLinkWrapperList
        {
            get
            {
                return this.itemLinkWrapperList;
            }
        }

        #endregion
    }
}
