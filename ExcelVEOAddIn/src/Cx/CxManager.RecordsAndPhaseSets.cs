/*
 * Turns record query responses into in-memory lookup structures on CxManager, and builds insert
 * diffs for the Workspace pick list and the Cx phase sets. Each processQueryResponse handler first
 * checks the response's table id. On a mismatch it shows an error and returns with its maps
 * untouched; otherwise it clears and refills its maps from the records that convert to the
 * expected record type. CreateWorkspacePickList and CreatePhaseSets hold bulkOperationMutex until
 * their callback runs, do nothing for users who cannot write to the project, and queue one
 * ProjectDiff through ProjectDiffManager. createPhaseRecordsForCxItems expands each Cx item into
 * one phase record per phase of its workspace's set in workspacePhaseMap, and getPhaseOrdinal
 * gives each phase's position in that set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using Action = System.Action;       // some confusion between this and Message.Action

using log4net;

using M6Geometry;
using M6Geometry.ObjectProperties;

using CxLibrary.Reports;
using CxLibrary.Pivot.Intel;

using ExcelVEOEngine;
using SharedLib_CS;

using m6pb_cs;
using DateTime = System.DateTime;
using CxLibrary;
using Scaffold_CSharp;

using Guid = System.Guid;
using Record = M6Geometry.ObjectProperties.Record;
using FieldBuilder = m6pb_cs.Field.Builder;

namespace ExcelVEOAddIn.Cx {
    internal partial class CxManager : IntelPivotTableHelper.DataSource {



        #region Processing of query results
        /// <summary>
        /// Groups tracked issue history records by the parent instance id stored in each record, so
        /// one parent can map to many history entries, kept in response order.
        /// </summary>
        private void processQueryResponseTrackedIssueHistory(m6pb_cs.Msg_RecordQueryResponse rqr) {
            if (!m6pb_cs.Guid.Convert(rqr.TableId).Equals(TrackedIssueHistoryRecord.RecordMetadataId)) {
                MessageBox.Show("Error:  Unexpected Issue History table id");
                return;
            }

            // Cleared only after the table id check passes, so a wrong table leaves the previous
            // grouping in place. Records that do not convert to TrackedIssueHistoryRecord are
            // skipped.
            this.issueHistoryRecordMapByParentId.Clear();

            foreach (m6pb_cs.Record r in rqr.RecordList) {
                TrackedIssueHistoryRecord ihr = Record.FromRecord(r) as TrackedIssueHistoryRecord;
                if (null != ihr) {
                    var fbParent = ihr.GetField(TrackedIssueHistoryRecord.FMD_PARENT_INSTANCE_ID);
                    var parentId = m6pb_cs.Guid.Convert(fbParent.ValueGuid);
                    // The first record for a parent creates its list; later records for the same
                    // parent append to it.
                    if (!issueHistoryRecordMapByParentId.ContainsKey(parentId)) {
                        issueHistoryRecordMapByParentId[parentId] = new List<TrackedIssueHistoryRecord>();
                    }
                    issueHistoryRecordMapByParentId[parentId].Add(ihr);
                }
            }
        }


        /// <summary>
        /// Replaces the open status configuration list with the records of this response, in
        /// response order. GetOpenStatusFromGeneralStatus searches this list, so its answers depend
        /// on this having run.
        /// </summary>
        private void processQueryResponseIssueOpenStatusConfiguration(m6pb_cs.Msg_RecordQueryResponse rqr) {
            if (!m6pb_cs.Guid.Convert(rqr.TableId).Equals(IssueOpenStatusConfigurationRecord.RecordMetadataId)) {
                MessageBox.Show("Error:  Unexpected IssueOpenStatusConfigurationRecord table id");
                return;
            }

            this.issueOpenStatusConfigurationRecordList.Clear();

            foreach (m6pb_cs.Record r in rqr.RecordList) {
                IssueOpenStatusConfigurationRecord record = Record.FromRecord(r) as IssueOpenStatusConfigurationRecord;
                if (null != record) {
                    issueOpenStatusConfigurationRecordList.Add(record);
                }
            }
        }


        /// <summary>
        /// Maps an issue status to its open status by a linear scan of the configuration list,
        /// returning the first record whose issue status equals the argument. The comparison is
        /// case-sensitive and ordinal. A null argument yields the literal text "null", and a status
        /// with no match is logged and yields "error", so neither of these cases returns null.
        /// </summary>
        public string GetOpenStatusFromGeneralStatus(string issueStatus) {
            if (null == issueStatus)
                return "null";

            foreach (IssueOpenStatusConfigurationRecord ioscr in this.issueOpenStatusConfigurationRecordList) {
                String issueStatusStr = ioscr.GetField(IssueOpenStatusConfigurationRecord.FMD_ISSUE_STATUS).ValueString;
                // Equals is called on the argument, so a record whose issue status string is null
                // simply fails to match rather than throwing.
                if (issueStatus.Equals(issueStatusStr)) {
                    string openStatus = ioscr.GetField(IssueOpenStatusConfigurationRecord.FMD_OPEN_STATUS).ValueString;
                    return openStatus;
                }
            }

            logger.ErrorFormat("GetOpenStatusFromGeneralStatus() Unknown open status for issue status: \"{0}\"", issueStatus);
            return "error";
        }




        /// <summary>
        /// Indexes checklist templates by their template name, which must be unique. On the first
        /// repeated name it shows an error and returns, so the map keeps only the templates read
        /// before the repeat and the rest of the response is not loaded.
        /// </summary>
        private void processQueryResponseChecklistTemplate(m6pb_cs.Msg_RecordQueryResponse rqr) {
            if (!m6pb_cs.Guid.Convert(rqr.TableId).Equals(ChecklistTemplateRecord.RecordMetadataId)) {
                MessageBox.Show("Error:  Unexpected Checklist Template table id");
                return;
            }

            this.checklistTemplateMap.Clear();

            foreach (m6pb_cs.Record r in rqr.RecordList) {
                ChecklistTemplateRecord checklistTemplateRecord = Record.FromRecord(r) as ChecklistTemplateRecord;
                if (null != checklistTemplateRecord) {
                    var fb = checklistTemplateRecord.GetField(ChecklistTemplateRecord.FMD_TEMPLATE_NAME);
                    // For example, if templates named A, B, A arrive, A and B are stored, the
                    // second A triggers the message, and nothing after it is read.
                    if (this.checklistTemplateMap.Keys.Contains(fb.ValueString)) {
                        MessageBox.Show("Error:  More than one checklist template have the same name.");
                        return;
                    }
                    this.checklistTemplateMap[fb.ValueString] = checklistTemplateRecord;
                }
            }
        }


        /// <summary>
        /// Builds two views of the checklist records: checklistMap keyed by checklist id, where a
        /// repeated id keeps the last record, and a grouping keyed by the Cx item number string.
        /// Both are cleared together after the table id check, so they describe the same response.
        /// </summary>
        private void processQueryResponseIntelChecklist(m6pb_cs.Msg_RecordQueryResponse rqr) {
            if (!m6pb_cs.Guid.Convert(rqr.TableId).Equals(IntelChecklistRecord.RecordMetadataId)) {
                MessageBox.Show("Error:  Unexpected Intel Checklist table id");
                return;
            }

            this.checklistMap.Clear();
            this.cxItemIdToChecklistListMap.Clear();

            foreach (m6pb_cs.Record r in rqr.RecordList) {
                IntelChecklistRecord record = Record.FromRecord(r) as IntelChecklistRecord;
                if (null != record) {
                    // checklist map
                    FieldBuilder fb = record.GetField(IntelChecklistRecord.FMD_CHECKLIST_ID);
                    Guid guid = m6pb_cs.Guid.Convert(fb.ValueGuid);
                    checklistMap[guid] = record;

                    // checklist by cx item id
                    FieldBuilder fbCxItemNumber = record.GetField(IntelChecklistRecord.FMD_CX_ITEM_NUMBER);
                    String cxItemNumber = fbCxItemNumber.ValueString;
                    // Adds the record to the list GetChecklistsForCxItemId returns for this item
                    // number, rather than indexing cxItemIdToChecklistListMap directly here.
                    List<IntelChecklistRecord> checklistList = GetChecklistsForCxItemId(cxItemNumber);
                    checklistList.Add(record);
                }
            }
        }


        /// <summary>
        /// Groups checklist questions by the template id they belong to, keeping response order
        /// within each template. It then logs how many templates were found and the question count
        /// for each.
        /// </summary>
        private void processQueryResponseChecklistQuestion(m6pb_cs.Msg_RecordQueryResponse rqr) {
            if (!m6pb_cs.Guid.Convert(rqr.TableId).Equals(ChecklistQuestionRecord.RecordMetadataId)) {
                MessageBox.Show("Error:  Unexpected Checklist Question table id");
                return;
            }

            logger.Info("processQueryResponseChecklistQuestion()");

            this.checklistTemplateIdToQuestionListMap.Clear();

            foreach (m6pb_cs.Record r in rqr.RecordList) {
                ChecklistQuestionRecord record = Record.FromRecord(r) as ChecklistQuestionRecord;
                if (null != record) {
                    // map for checklist template
                    FieldBuilder fb = record.GetField(ChecklistQuestionRecord.FMD_TEMPLATE_ID);
                    Guid checklistTemplateGuid = m6pb_cs.Guid.Convert(fb.ValueGuid);
                    List<ChecklistQuestionRecord> checklistQuestionList = null;
                    // The first question for a template creates and stores its list. The local
                    // reference is then appended to, so the stored list grows with it.
                    if (this.checklistTemplateIdToQuestionListMap.Keys.Contains(checklistTemplateGuid)) {
                        checklistQuestionList = this.checklistTemplateIdToQuestionListMap[checklistTemplateGuid];
                    }
                    else {
                        checklistQuestionList = new List<ChecklistQuestionRecord>();
                        this.checklistTemplateIdToQuestionListMap[checklistTemplateGuid] = checklistQuestionList;
                    }
                    checklistQuestionList.Add(record);
                }
            }


            // The count logged is the number of distinct template ids among the questions, not the
            // number of entries in checklistTemplateMap.
            logger.InfoFormat("processQueryResponseChecklistQuestion() complete. Found {0} checklist templates", this.checklistTemplateIdToQuestionListMap.Count);
            foreach (Guid guid in this.checklistTemplateIdToQuestionListMap.Keys) {
                List<ChecklistQuestionRecord> checklist = this.checklistTemplateIdToQuestionListMap[guid];
                logger.InfoFormat("Found {0} questions for checklist id {1}", checklist.Count, guid);
            }
        }



        /// <summary>
        /// Rebuilds the question-response indexes from a raw record list rather than a query
        /// response, so no table id is checked; records that do not convert to
        /// ChecklistQuestionResponseRecord are skipped. It reads
        /// checklistQuestionResponseIdToIssueIdListMap without clearing it. That map must already
        /// hold the current response-to-issue links when this runs, or the with-issues map is built
        /// from whatever it held before.
        /// </summary>
        private void processChecklistQuestionResponseRecords(IList<m6pb_cs.Record> questionResponseRecordList) {
            // All four maps are rebuilt from this list alone. A response id seen twice keeps its
            // last checklist id, but it is added to the checklist's id list twice.
            this.checklistIdToQuestionResponseIdListWithIssuesMap.Clear();
            this.checklistIdToChecklistQuestionResponseIdMap.Clear();
            this.checklistQuestionResponseIdToChecklistIdMap.Clear();
            this.checklistQuestionResponseMap.Clear();
            foreach (m6pb_cs.Record r in questionResponseRecordList) {
                ChecklistQuestionResponseRecord record = Record.FromRecord(r) as ChecklistQuestionResponseRecord;
                if (null != record) {
                    // MAP from response id to checklist ID
                    FieldBuilder fbResponseId = record.GetField(ChecklistQuestionResponseRecord.FMD_RESPONSE_ID);
                    Guid responseGuid = m6pb_cs.Guid.Convert(fbResponseId.ValueGuid);

                    FieldBuilder fbChecklistId = record.GetField(ChecklistQuestionResponseRecord.FMD_CHECKLIST_ID);
                    Guid checklistGuid =  m6pb_cs.Guid.Convert(fbChecklistId.ValueGuid);

                    // Both of these maps are keyed by response id, so the later of two records
                    // with the same id wins in each.
                    this.checklistQuestionResponseIdToChecklistIdMap[responseGuid] = checklistGuid;
                    this.checklistQuestionResponseMap[responseGuid] = record;

                    // MAP from checklist to list of response IDs
                    if (!this.checklistIdToChecklistQuestionResponseIdMap.ContainsKey(checklistGuid)) {
                        this.checklistIdToChecklistQuestionResponseIdMap[checklistGuid] = new List<Guid>();
                    }
                    this.checklistIdToChecklistQuestionResponseIdMap[checklistGuid].Add(responseGuid);

                    // MAP from checklist to list of response IDS that have issues associated w/ them
                    if (this.checklistQuestionResponseIdToIssueIdListMap.Keys.Contains(responseGuid)) {
                        List<Guid> responseIdList = null;
                        if (this.checklistIdToQuestionResponseIdListWithIssuesMap.ContainsKey(checklistGuid)) {
                            responseIdList = this.checklistIdToQuestionResponseIdListWithIssuesMap[checklistGuid];
                        }
                        else {
                            responseIdList = new List<Guid>();
                            this.checklistIdToQuestionResponseIdListWithIssuesMap[checklistGuid] = responseIdList;
                        }
                        responseIdList.Add(responseGuid);
                    }
                }
            }
        }


        /// <summary>
        /// Indexes comment records by their instance id; a repeated id keeps the later record.
        /// </summary>
        private void processQueryResponseComment(m6pb_cs.Msg_RecordQueryResponse rqr) {
            if (!m6pb_cs.Guid.Convert(rqr.TableId).Equals(CommentRecord.RecordMetadataId)) {
                MessageBox.Show("Error:  Unexpected Comment table id");
                return;
            }

            this.commentMap.Clear();

            foreach (m6pb_cs.Record r in rqr.RecordList) {
                CommentRecord record = Record.FromRecord(r) as CommentRecord;
                if (null != record) {
                    this.commentMap[record.InstanceId] = record;
                }
            }
        }
        #endregion Processing of query results

        #region Workspace Pick List
        /// <summary>
        /// This creates a record table diff message that inserts new entries for each IntelCx worksapce 
        /// name defined in IntelCxConfig.WorkspaceNameList
        /// </summary>
        internal void CreateWorkspacePickList(Action callback) {
            // Blocks until bulkOperationMutex is free. The mutex stays held through the possibly
            // asynchronous query below and is released only by done, which each branch calls; in
            // the query branch it is called from inside the response action.
            bulkOperationMutex.WaitOne();
            // Wraps release and callback so the caller's callback runs after the mutex is freed on
            // every branch, including when the user lacks write permission.
            Action done = () => {
                bulkOperationMutex.ReleaseMutex();
                callback();
            };
            // A user without write access gets no rows and no message, but the callback still
            // runs.
            if (! Globals.ThisAddIn.CanUserWriteToProject()) {
                done();
                return;
            }
            logger.Info(MethodBase.GetCurrentMethod().Name);

            // submit a query to see if there are already entries for the pick list
            if (this.existingTableIdList.Contains(GenericPickListRecord.RecordMetadataId)) {
                // The query runs only when the pick list table already exists; the else branch
                // below inserts without querying.
                List<Guid> guidList = new List<Guid>();
                guidList.Add(GenericPickListRecord.RecordMetadataId);
                // The completion callback passed here does nothing; the work happens in the
                // per-table action set below.
                QueryTask qt = new QueryTask(Globals.ThisAddIn, guidList, taskId => { });

                // setup query
                QueryParticle.Builder qpb1 = QueryParticle.CreateBuilder();
                FieldBuilder fb1 = Field.CreateBuilder();
                fb1.ValueString = "IntelCx";
                qpb1.Field = fb1.Build();
                qpb1.FieldType = GenericPickListRecord.FMD_CATEGORY;
                qpb1.EvalType = QueryParticle.Types.EvalType.EQ;

                QueryParticle.Builder qpb2 = QueryParticle.CreateBuilder();
                FieldBuilder fb2 = Field.CreateBuilder();
                fb2.ValueString = "Workspace";
                qpb2.Field = fb2.Build();
                qpb2.FieldType = GenericPickListRecord.FMD_LIST_NAME;
                qpb2.EvalType = QueryParticle.Types.EvalType.EQ;

                // The filter is category equals "IntelCx" AND list name equals "Workspace", so
                // rows of other categories or lists in the same table do not block the insert.
                QueryParticle.Builder qpb = QueryParticle.CreateBuilder();
                qpb.ParticleType = QueryParticle.Types.ParticleType.BOOLEAN;
                qpb.LeftParticle = qpb1.Build();
                qpb.RightParticle = qpb2.Build();
                qpb.BooleanOp = QueryParticle.Types.BoolType.AND;

                RecordQuery.Builder rqb = RecordQuery.CreateBuilder();
                rqb.TableId = m6pb_cs.Guid.Convert(GenericPickListRecord.RecordMetadataId);
                rqb.Particle = qpb.Build();

                qt.SetQueryForTable(rqb, GenericPickListRecord.RecordMetadataId);

                // Any matching row stops the insert with a warning, so a second run does not add
                // the workspace entries again once the first insert is in the table.
                qt.SetActionForTable(delegate(Msg_RecordQueryResponse rqr) {
                    if (rqr.RecordList.Count > 0) {
                        MessageBox.Show("Generic pick list table already has entries for IntelCx / Workspace", "Warning");
                        done();
                    }
                    else {
                        createWorkspacePicklistRecords();
                        done();
                    }
                }, GenericPickListRecord.RecordMetadataId);

                // Registered under its task id in queryRequestIdToQueryTaskMap before Go() starts
                // it.
                queryRequestIdToQueryTaskMap[qt.TaskId] = qt;
                qt.Go();
            }
            else {
                createWorkspacePicklistRecords();
                done();
            }
        }


        /// <summary>
        /// Builds one INSERT table diff holding a pick list row for each name in
        /// IntelCxConfig.WorkspaceNameList, and queues it through ProjectDiffManager.
        /// </summary>
        private void createWorkspacePicklistRecords() {
            // create new record table diff message
            ProjectDiff_RecordTable.Builder prtb = ProjectDiff_RecordTable.CreateBuilder();
            prtb.DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.INSERT;
            prtb.TableId = m6pb_cs.Guid.Convert(GenericPickListRecord.RecordMetadataId);
            prtb.TableDefinition = GenericPickListRecord.RecordMetadata;

            // add input list values to table diff message
            int i = 0;
            // Ordinals follow list order from 0, so three names X, Y and Z get ordinals 0, 1 and
            // 2.
            foreach (String workspaceName in IntelCxConfig.WorkspaceNameList) {
                GenericPickListRecord gplr = new GenericPickListRecord();

                FieldBuilder fb1 = Field.CreateBuilder();
                fb1.ValueString = "IntelCx";
                gplr.SetField(GenericPickListRecord.FMD_CATEGORY, fb1);

                FieldBuilder fb2 = Field.CreateBuilder();
                fb2.ValueString = "Workspace";
                gplr.SetField(GenericPickListRecord.FMD_LIST_NAME, fb2);

                FieldBuilder fb3 = Field.CreateBuilder();
                fb3.ValueString = workspaceName;
                gplr.SetField(GenericPickListRecord.FMD_ITEM_NAME, fb3);

                FieldBuilder fb4 = Field.CreateBuilder();
                fb4.ValueInt = i++;
                gplr.SetField(GenericPickListRecord.FMD_ORDINAL, fb4);

                // set creation time + user info
                Globals.ThisAddIn.RecordTableManager.SetCreationInfoForCurrentUser(Globals.ThisAddIn.NetworkManager.User, gplr);

                // Creation info is set before the record is serialised into the row, so each row
                // carries it.
                m6pb_cs.Record.Builder rb = m6pb_cs.Record.CreateBuilder();
                gplr.ToRecord(rb);
                prtb.AddRow(rb);
            }

            // add table diff message to progect dif message queue
            ProjectDiff.Builder pdb = ProjectDiff.CreateBuilder();
            // Each call gets a fresh diff id. The summary counts rows from the same list the loop
            // walked, so it matches the rows added.
            pdb.ProjectDiffId = m6pb_cs.Guid.Convert(Guid.NewGuid());
            pdb.ProjectDiffRecordTable = prtb.Build();
            pdb.SummaryText = "Created Workspace pick list w/ " + IntelCxConfig.WorkspaceNameList.Count + " rows";
            pdb.VeoCommandCallback = ProjectDiff.Types.VeoCommandCallback.ABSOLUTE_REFRESH;
            Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(pdb.Build());


        }
        #endregion Workspace Pick List


        #region Phase Sets
        /// <summary>
        /// Inserts the fixed phase sets for five workspaces in one diff, and shows the same records
        /// in a VEO table whose worksheet is then activated. Each helper appends its rows to prtb
        /// and returns the records, so the diff and the sheet come from one pass. With the sets
        /// below that is 9 + 7 + 7 + 7 + 9 = 39 rows, and the summary reads "Created phase set list
        /// with 39 items".
        /// </summary>
        internal void CreatePhaseSets(Action callback) {
            // Same locking pattern as CreateWorkspacePickList, but everything here runs
            // synchronously, so done is called at the end of this method.
            bulkOperationMutex.WaitOne();
            Action done = () => {
                bulkOperationMutex.ReleaseMutex();
                callback();
            };
            if (! Globals.ThisAddIn.CanUserWriteToProject()) {
                done();
                return;
            }
            logger.Info(MethodBase.GetCurrentMethod().Name);

            // create new record table diff message
            ProjectDiff_RecordTable.Builder prtb = ProjectDiff_RecordTable.CreateBuilder();
            prtb.DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.INSERT;
            prtb.TableId = m6pb_cs.Guid.Convert(IntelCxItemPhaseSetRecord.RecordMetadataId);
            prtb.TableDefinition = IntelCxItemPhaseSetRecord.RecordMetadata;

            // The order of these calls sets the row order in both the diff and the table. Ordinals
            // restart at 0 for each workspace.
            List<Record> newRecordList = new List<Record>();
            newRecordList.AddRange(createPhaseSet_MEP(prtb));
            newRecordList.AddRange(createPhaseSet_Laterals(prtb));
            newRecordList.AddRange(createPhaseSet_CleanArch(prtb));
            newRecordList.AddRange(createPhaseSet_NonCleanArch(prtb));
            newRecordList.AddRange(createPhaseSet_PSSS(prtb));
            
            // add table diff message to progect dif message queue
            ProjectDiff.Builder pdb = ProjectDiff.CreateBuilder();
            pdb.ProjectDiffId = m6pb_cs.Guid.Convert(Guid.NewGuid());
            pdb.ProjectDiffRecordTable = prtb.Build();
            pdb.SummaryText = "Created phase set list with " + newRecordList.Count + " items";
            pdb.VeoCommandCallback = ProjectDiff.Types.VeoCommandCallback.ABSOLUTE_REFRESH;
            Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(pdb.Build());


            bool setupEvent = true;
            // The table is built from newRecordList, the records the helpers returned, not from
            // the built diff.
            VEOTable vt = Globals.ThisAddIn.CreateOrUpdateVEOTableOptimized(IntelCxItemPhaseSetRecord.RecordMetadata, newRecordList, setupEvent);
            vt.Worksheet.Activate();

            done();
        }


        /// <summary>
        /// Phase set for WorkspaceNameList[0], with nine phases. The ordinal is the position in
        /// this set, not the index into PhaseNameList, so PhaseNameList[12] gets ordinal 7 and
        /// PhaseNameList[14] gets ordinal 8. Both lists must hold these indexes, or the indexer
        /// throws.
        /// </summary>
        private static List<Record> createPhaseSet_MEP(ProjectDiff_RecordTable.Builder b) {
            IntelCxItemPhaseSetRecord phaseSetRecord = new IntelCxItemPhaseSetRecord();

            FieldBuilder fbWorkspace = Field.CreateBuilder();
            // This one field builder is passed to every row of the workspace, so all of its rows
            // get the same workspace name.
            fbWorkspace.ValueString = IntelCxConfig.WorkspaceNameList[0];      // MEP

            int currentOrdinalVal = 0;
            List<Record> phaseSetsForWorkspace = new List<Record>();
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[0], b, currentOrdinalVal++));   // Admin
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[1], b, currentOrdinalVal++));   // RFI
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[2], b, currentOrdinalVal++));   // Mock-up
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[3], b, currentOrdinalVal++));   // Ready to Ship
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[4], b, currentOrdinalVal++));   // Shipped
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[5], b, currentOrdinalVal++));   // Arrived   	
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[6], b, currentOrdinalVal++));   // Installed
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[12], b, currentOrdinalVal++));  // Furniture
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[14], b, currentOrdinalVal++));  // Liquidation
            
            return phaseSetsForWorkspace;
        }


        /// <summary>
        /// WorkspaceNameList[1] with seven phases. PhaseNameList[4] and [6] are not used, so [5]
        /// takes ordinal 4.
        /// </summary>
        private static List<Record> createPhaseSet_Laterals(ProjectDiff_RecordTable.Builder b) {
            IntelCxItemPhaseSetRecord phaseSetRecord = new IntelCxItemPhaseSetRecord();

            FieldBuilder fbWorkspace = Field.CreateBuilder();
            fbWorkspace.ValueString = IntelCxConfig.WorkspaceNameList[1];      // Laterals

            int currentOrdinalVal = 0;
            List<Record> phaseSetsForWorkspace = new List<Record>();
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[0], b, currentOrdinalVal++));   // Admin
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[1], b, currentOrdinalVal++));   // RFI
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[2], b, currentOrdinalVal++));   // Mock-up
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[3], b, currentOrdinalVal++));   // Ready to Ship
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[5], b, currentOrdinalVal++));   // Installed
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[12], b, currentOrdinalVal++));  // Furniture
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[14], b, currentOrdinalVal++));  // Liquidation

            return phaseSetsForWorkspace;
        }


        /// <summary>
        /// WorkspaceNameList[2] with seven phases, using PhaseNameList[13] in place of [12]; it
        /// takes ordinal 5.
        /// </summary>
        private static List<Record> createPhaseSet_CleanArch(ProjectDiff_RecordTable.Builder b) {
            IntelCxItemPhaseSetRecord phaseSetRecord = new IntelCxItemPhaseSetRecord();

            FieldBuilder fbWorkspace = Field.CreateBuilder();
            fbWorkspace.ValueString = IntelCxConfig.WorkspaceNameList[2];      // Clean Arch

            int currentOrdinalVal = 0;
            List<Record> phaseSetsForWorkspace = new List<Record>();
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[0], b, currentOrdinalVal++));   // Admin
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[1], b, currentOrdinalVal++));   // RFI
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[2], b, currentOrdinalVal++));   // Mock-up
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[3], b, currentOrdinalVal++));   // Ready to Ship
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[5], b, currentOrdinalVal++));   // Installed
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[13], b, currentOrdinalVal++));  // CA 2 (Clean Arch - 2)
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[14], b, currentOrdinalVal++));  // Liquidation

            return phaseSetsForWorkspace;
        }


        /// <summary>
        /// Uses the same seven PhaseNameList indexes, in the same order, as
        /// createPhaseSet_CleanArch, but for WorkspaceNameList[3].
        /// </summary>
        private static List<Record> createPhaseSet_NonCleanArch(ProjectDiff_RecordTable.Builder b) {
            IntelCxItemPhaseSetRecord phaseSetRecord = new IntelCxItemPhaseSetRecord();

            FieldBuilder fbWorkspace = Field.CreateBuilder();
            fbWorkspace.ValueString = IntelCxConfig.WorkspaceNameList[3];      // Non Clean Arch

            int currentOrdinalVal = 0;
            List<Record> phaseSetsForWorkspace = new List<Record>();
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[0], b, currentOrdinalVal++));   // Admin
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[1], b, currentOrdinalVal++));   // RFI
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[2], b, currentOrdinalVal++));   // Mock-up
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[3], b, currentOrdinalVal++));   // Ready to Ship
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[5], b, currentOrdinalVal++));   // Installed
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[13], b, currentOrdinalVal++));  // CA 2 (Clean Arch - 2)
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[14], b, currentOrdinalVal++));  // Liquidation

            return phaseSetsForWorkspace;
        }


        /// <summary>
        /// WorkspaceNameList[4] with nine phases, in an order that does not follow PhaseNameList.
        /// For example, PhaseNameList[1] comes fifth, after [7] and [8], and gets ordinal 4. This
        /// set has no PhaseNameList[14] entry.
        /// </summary>
        private static List<Record> createPhaseSet_PSSS(ProjectDiff_RecordTable.Builder b) {
            IntelCxItemPhaseSetRecord phaseSetRecord = new IntelCxItemPhaseSetRecord();

            FieldBuilder fbWorkspace = Field.CreateBuilder();
            fbWorkspace.ValueString = IntelCxConfig.WorkspaceNameList[4];      // PSSS

            int currentOrdinalVal = 0;
            List<Record> phaseSetsForWorkspace = new List<Record>();
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[0], b, currentOrdinalVal++));   // Admin
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[2], b, currentOrdinalVal++));   // Mock-up
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[7], b, currentOrdinalVal++));   // Acceptance
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[8], b, currentOrdinalVal++));   // Ready to Ship
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[1], b, currentOrdinalVal++));   // RFI
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[9], b, currentOrdinalVal++));   // Shipped
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[10], b, currentOrdinalVal++));  // Received
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[11], b, currentOrdinalVal++));  // Installed
            phaseSetsForWorkspace.Add(createPhaseSetRecord(fbWorkspace, IntelCxConfig.PhaseNameList[12], b, currentOrdinalVal++));  // Furniture

            return phaseSetsForWorkspace;
        }


        /// <summary>
        /// Builds one phase set record from the workspace, phase name and ordinal, appends its
        /// serialised row to the table diff b, and returns the record. Callers use both effects:
        /// the row for the diff and the record for the worksheet table.
        /// </summary>
        static private Record createPhaseSetRecord(FieldBuilder fbWorkspace, String phaseName, ProjectDiff_RecordTable.Builder b, int ordinal) {
            // create new IntelCxItemPhaseSetRecord
            IntelCxItemPhaseSetRecord phaseSetRecord = new IntelCxItemPhaseSetRecord();

            // set the workspace
            phaseSetRecord.SetField(IntelCxItemPhaseSetRecord.FMD_WORKSPACE_NAME, fbWorkspace);

            // set the phase name
            FieldBuilder fbPhaseName = Field.CreateBuilder();
            fbPhaseName.ValueString = phaseName;
            phaseSetRecord.SetField(IntelCxItemPhaseSetRecord.FMD_PHASE_NAME, fbPhaseName);

            // set the ordinal
            FieldBuilder fbOrdinal = Field.CreateBuilder();
            fbOrdinal.ValueInt = ordinal;
            phaseSetRecord.SetField(IntelCxItemPhaseSetRecord.FMD_ORDINAL, fbOrdinal);

            // set the creation info
            Globals.ThisAddIn.RecordTableManager.SetCreationInfoForCurrentUser(Globals.ThisAddIn.NetworkManager.User, phaseSetRecord);

            // Creation info is already set at this point, so the serialised row includes it.
            m6pb_cs.Record.Builder rb = m6pb_cs.Record.CreateBuilder();
            phaseSetRecord.ToRecord(rb);
            b.AddRow(rb);

            return phaseSetRecord;
        }



        /// <summary>
        /// Create phase records for the IntelCx items from the phase sets defined for each item's workspace
        /// </summary>
        internal List<IntelCxItemPhaseRecord> createPhaseRecordsForCxItems(List<IntelCxItemRecord> cxItemList, List<PhaseDateOffset> dateOffsetList, List<MilestoneBaselineDateTriple> milestoneBaselineDateList, List<Dictionary<String, DateTime>> phaseDateMapList) {
            // Returns one phase record per phase in each item's workspace phase set, with items in
            // input order and phases in set order.
            List<IntelCxItemPhaseRecord> intelCxItemPhaseRecordList = new List<IntelCxItemPhaseRecord>();

            // Without phase sets it shows a message and returns the empty list, so callers get an
            // empty result rather than an exception.
            if (workspacePhaseMap.Count == 0) {      // phase sets not defined
                MessageBox.Show("Please create the Cx Phase Set table first.");
                return intelCxItemPhaseRecordList;
            }
            
            // milestoneBaselineDateList may be null, which gives every item a null baseline; when
            // present it must pair one-to-one with cxItemList by index. phaseDateMapList has no
            // such check and is read at index i, so it must hold at least as many entries as
            // cxItemList.
            if ((null != milestoneBaselineDateList) && (milestoneBaselineDateList.Count != cxItemList.Count)) {
                MessageBox.Show(String.Format("Cx item count = {0} but baseline date count = {1}", cxItemList.Count, milestoneBaselineDateList.Count));
                return intelCxItemPhaseRecordList;
            }

            for (int i = 0; i < cxItemList.Count; i++) {
                IntelCxItemRecord cxItem =  cxItemList[i];
                MilestoneBaselineDateTriple milestoneBaselineDate = null;
                if (null != milestoneBaselineDateList) {
                    milestoneBaselineDate = milestoneBaselineDateList[i];
                }
                Dictionary<String, DateTime>  phaseDateMap = phaseDateMapList[i];

                // get workspace
                FieldBuilder fb = cxItem.GetField(IntelCxItemRecord.FMD_WORKSPACE);
                String workspace = fb.ValueString;
                
                // Items whose workspace is absent from workspacePhaseMap are skipped without a
                // message and produce no records.
                if (workspacePhaseMap.ContainsKey(workspace)) {
                    List<String> phaseNameList = workspacePhaseMap[workspace];
                    foreach (String phaseName in phaseNameList) {
                        // get phase ordinal
                        int ordinal = getPhaseOrdinal(workspace, phaseName);
                        IntelCxItemPhaseRecord intelCxItemPhaseRecord = createPhaseRecordForCxItem(
                            cxItem,
                            phaseName,
                            ordinal > -1 ? ordinal : 0,
                            dateOffsetList,
                            milestoneBaselineDate,
                            phaseDateMap);
                        intelCxItemPhaseRecordList.Add(intelCxItemPhaseRecord);
                    }
                }

            }
            return intelCxItemPhaseRecordList;
        }


        /// <summary>
        /// The phase's position in its workspace's phase set, the order the phase set table gave,
        /// or -1 when the workspace has no phase set or the set lacks the phase.
        /// </summary>
        internal int getPhaseOrdinal(String workspace, String phaseName) {
            // With a set [Admin, RFI, Shipped], the lookup for "Shipped" returns 2 and the lookup
            // for "Installed" returns -1. IndexOf uses default string equality, so the match is
            // case-sensitive.
            if (!workspacePhaseMap.ContainsKey(workspace)) {
                return -1;
            }
            return workspacePhaseMap[workspace].IndexOf(phaseName);
        }
        #endregion Phase Sets
    }
}
