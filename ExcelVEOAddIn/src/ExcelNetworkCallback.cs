/*
 * Implements NetworkManagerCallback for the Excel add-in. Incoming server messages (query
 * responses, table lists, publish results and notifications, access and logout events) are routed
 * to the add-in's managers and ribbon through Globals.ThisAddIn, and the class also sends queries
 * and publish requests. pendingPublishes follows each publish that SendPublishRequest starts, from
 * registration through the response flags until PublishCompleteEventHandler removes it.
 * queryStartTimeMap pairs the send time of each query with its response so the processing time can
 * be logged. lastSubscribedProjectInfo remembers what to unsubscribe from when the project
 * changes, and suppressUpdateNotification decides whether update notifications open a prompt.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Google.ProtocolBuffers;
using log4net;
using M6Geometry.ObjectProperties;
using m6pb_cs;
using DateTime = System.DateTime;
using Messenger_CSharp;
using SharedUI_CSharp;
using System.Windows.Forms;
using System.Windows.Threading;
using Scaffold_CSharp;
using Guid = System.Guid;
using Record = M6Geometry.ObjectProperties.Record;


namespace ExcelVEOAddIn
{
    public class ExcelNetworkCallback : NetworkManagerCallback
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private delegate void logDelegate(String s);

        /// <summary>
        /// Keyed by PendingPublish.Id. The publish handlers below set flags on entries, and
        /// handlePublishNotify checks the count to decide whether to prompt.
        /// </summary>
        private Dictionary<Guid, PendingPublish> pendingPublishes = new Dictionary<Guid, PendingPublish>();

        private ProjectInfo lastSubscribedProjectInfo;

        /// <summary>
        /// Holds the send time for each request id; the entry is removed when its response arrives.
        /// </summary>
        private Dictionary<Guid, DateTime> queryStartTimeMap = new Dictionary<Guid,DateTime>();

        /// <summary>
        /// Set to true just before each prompt's ShowDialog, so any handlePublishNotify that runs
        /// while the dialog is open takes the no-prompt branch. Afterwards it follows the dialog's
        /// checkbox.
        /// </summary>
        private bool suppressUpdateNotification = false;


        public ExcelNetworkCallback()
        {
        }

        /// <summary>
        /// The pending entry is registered and its id attached to a waiting Cx import before
        /// publishing, so that later responses can be matched by id. Queries on the tables in the
        /// publish are disabled here and re-enabled in PublishCompleteEventHandler. The publish
        /// callback reacts only to failure.
        /// </summary>
        public void SendPublishRequest()
        {
            ProjectDiffManager pdm = Globals.ThisAddIn.ProjectDiffManager;

            PendingPublish pending = new PendingPublish();
            pending.PublishCompleteEvent += PublishCompleteEventHandler;
            pendingPublishes.Add(pending.Id, pending);

            ImportHelper importHelper = Globals.ThisAddIn.ImportHelper;
            if (importHelper.CxImportAvailable)
            {
                importHelper.CxImportPublishId = pending.Id;
            }

            // Records the tables for this publish id; PublishCompleteEventHandler reads them back
            // with the same id.
            List<RecordMetadata> rmdsInPublish = pdm.GenerateRmdsInPublish(pending.Id);

            Globals.Ribbons.ManageTaskPaneRibbon.DisableTableQuery(rmdsInPublish);

            pdm.PublishPendingProjectDiffs(
                delegate(bool success, String errorMsg)
                {
                    if (!success)
                    {
                        System.Windows.Forms.MessageBox.Show(errorMsg, "Error Publishing Updates");
                    }
                }
                , pending.Id
                , null
                );
        }

        /// <summary>
        /// First unsubscribes from the previous project's id and, if different, its raw ProjectId.
        /// Then, for a non-empty new id, it requests the table list, subscribes to both ids and
        /// stores the new info. An empty new id unsubscribes only and leaves
        /// lastSubscribedProjectInfo unchanged.
        /// </summary>
        internal void ActiveProjectChanged(ProjectInfo projectInfo)
        {
            if (lastSubscribedProjectInfo != null)
            {
                Guid projectId = Globals.ThisAddIn.GetProjectIdOrGroupId(lastSubscribedProjectInfo);
                Globals.ThisAddIn.NetworkManager.requestUnsubscribe(projectId);

                // When ProjectId equals the project-or-group id, the second unsubscribe is
                // skipped.
                Guid projectOrGroupId = lastSubscribedProjectInfo.ProjectId.Convert(); ;
                if (!projectOrGroupId.Equals(projectId))
                {
                    Globals.ThisAddIn.NetworkManager.requestUnsubscribe(projectOrGroupId);
                }
            }

            Guid lastProjectId = projectInfo.ProjectId.Convert();
            if (!lastProjectId.Equals(Guid.Empty))
            {
                Guid projectId = Globals.ThisAddIn.GetProjectIdOrGroupId(projectInfo);

                // Send a record table list request when joining a new project.
                Globals.ThisAddIn.NetworkManager.SendRecordTableListRequest(projectId);
                Log("Opened project '" + projectInfo.ProjectName + "'");
                Globals.ThisAddIn.NetworkManager.requestSubscribe(projectId);

                // Subscribes to the raw ProjectId as well when it differs from the
                // project-or-group id, mirroring the two unsubscribes above.
                if (!lastProjectId.Equals(projectId))
                {
                    Globals.ThisAddIn.NetworkManager.requestSubscribe(lastProjectId);
                }

                ProjectInfo.Builder lastBuilder = ProjectInfo.CreateBuilder(projectInfo);
                lastSubscribedProjectInfo = lastBuilder.Build();
            }
        }

        public void Log(String s)
        {
            Globals.ThisAddIn.ReportStatus(s);
        }

        /// <summary>
        /// Undoes DisableTableQuery from SendPublishRequest for the same tables, re-runs the latest
        /// queries and drops the pending entry.
        /// </summary>
        private void PublishCompleteEventHandler(Object sender, PublishCompleteEventArgs args)
        {
            Guid completedPublishId = args.Id;

            logger.DebugFormat("Completed publish: {0}", completedPublishId.ToString());

            List<RecordMetadata> rmdsInPublish = Globals.ThisAddIn.ProjectDiffManager.GetRmdsInPublish(completedPublishId, true);

            Globals.Ribbons.ManageTaskPaneRibbon.EnableTableQuery(rmdsInPublish);

            Globals.ThisAddIn.RefreshLatestQueries();

            pendingPublishes.Remove(completedPublishId);
        }

        #region NetworkManagerCallback implementation with logging

        /// <summary>
        /// For each response, the handler registers unknown metadata and then offers the response
        /// to five managers in a fixed order, stopping at the first that returns true. If none
        /// claims it, the records are converted and either fill the saved-query list or create or
        /// update a VEO table. A response without metadata is only timed.
        /// </summary>
        public void handleRecordQueryResponse(Msg_RecordQueryResponse rqr)
        {
            DateTime queryResponseReceived = DateTime.Now;

            Guid requestId = rqr.RequestId.Convert();

            // When the request id is known, the start time replaces the arrival time, so the
            // logged duration runs from send to finish; otherwise it runs from arrival.
            if (queryStartTimeMap.ContainsKey(requestId))
            {
                queryResponseReceived = queryStartTimeMap[requestId];
                queryStartTimeMap.Remove(requestId);
            }


            String recordTypeName = "";
            if (rqr.HasRecordMetadata)
            {
                RecordMetadata rmd = rqr.RecordMetadata;

                recordTypeName = rmd.RecordTypeName;

                // Registration happens before any handler or Record.FromRecord below sees the
                // response.
                if (!Record.RecordMetadataIsRegistered(rmd))
                {   // The RMD is new, so register it
                    Record.RegisterForeignRecordMetadata(rmd);
                }

                bool queryResponseProcessed = false;
                queryResponseProcessed = Globals.ThisAddIn.RecordTableManager.HandleRecordQueryResponse(rqr);

                if (!queryResponseProcessed)
                {
                    queryResponseProcessed = Globals.ThisAddIn.UIManager.handleRecordQueryResponse(rqr);
                }

                if (!queryResponseProcessed)
                {
                    queryResponseProcessed = Globals.ThisAddIn.CxManager.HandleRecordQueryResponse(rqr);
                }

                if (!queryResponseProcessed)
                {
                    queryResponseProcessed = Globals.ThisAddIn.ReportManager.handleRecordQueryResponse(rqr);
                }

                if (!queryResponseProcessed)
                {
                    queryResponseProcessed = Globals.ThisAddIn.SpatialHierarchyManager.HandleRecordQueryResponse(rqr);
                }

                if (!queryResponseProcessed)
                {
                    List<Record> records = new List<Record>();
                    foreach (m6pb_cs.Record r in rqr.RecordList)
                    {
                        // Records for which FromRecord returns null are dropped.
                        Record rec = Record.FromRecord(r);
                        if (rec != null)
                            records.Add(rec);
                    }

                    // The "SavedQuery" table feeds the ribbon's saved-query list instead of a
                    // worksheet table.
                    if (rmd.RecordTypeName.Equals("SavedQuery"))
                    {
                        Globals.Ribbons.ManageTaskPaneRibbon.PopulateSavedQuery(records);
                    }
                    else
                    {
                        VEOTable t = Globals.ThisAddIn.CreateOrUpdateVEOTableOptimized(rmd, records, true, true);
                        Globals.ThisAddIn.CxManager.VeoTableCreatedOrUpdatedFollowingRecordQueryResponse(t);
                    }
                   
                }



            }

            DateTime processCompleteTime = DateTime.Now;

            // For example, 2,500,000 ticks is 250 ms, since one tick is 100 ns.
            long diffInTicks = processCompleteTime.Ticks - queryResponseReceived.Ticks;

            TimeSpan span = new TimeSpan(diffInTicks);

            double ms = span.TotalMilliseconds;

            Log(String.Format("{0} Query response complete in {1} ms", recordTypeName, ms));
        }

        /// <summary>
        /// RecordTableManager sees the list first. ProjectSetting and ProjectRole tables are then
        /// queried in full, since only TableId is set, and the add-in is notified last.
        /// </summary>
        public void handleRecordTableListResponse(Msg_RecordTableListResponse rtlr)
        {
            Globals.ThisAddIn.RecordTableManager.handleRecordTableListResponse(rtlr);

            foreach(RecordMetadata recordMetadata in rtlr.RecordMetadataList)
            {
                if (recordMetadata.RecordTypeName == ProjectSettingRecord.RecordMetadata.RecordTypeName)
                {
                    RecordQuery.Builder builder = RecordQuery.CreateBuilder();
                    builder.TableId = recordMetadata.Id;
                    SendQuery(builder.Build());
                }

                if (recordMetadata.RecordTypeName == ProjectRoleRecord.RecordMetadata.RecordTypeName)
                {
                    RecordQuery.Builder builder = RecordQuery.CreateBuilder();
                    builder.TableId = recordMetadata.Id;
                    SendQuery(builder.Build());
                }
            }
            Globals.ThisAddIn.HandleRecordTableListResponse(rtlr);
        }

        #endregion NetworkManagerCallback implementation with logging

        #region NetworkManagerCallback implemenation with no logging

        /// <summary>
        /// Library query responses are ignored.
        /// </summary>
        public void HandleLibraryQueryResponse(LibraryQueryResponse lqr)
        {
        }

        public void handleAccessMessage(Msg_Access accessMessage)
        {
            Globals.ThisAddIn.handleAccessMessage(accessMessage);
        }

        public void HandleGetRuidResponse(GetRuidResponse grr)
        {
            Globals.ThisAddIn.HandleGetRuidResponse(grr);
        }

        public Guid ActiveVEOProjectIdOrGroupId()
        {
            return Globals.ThisAddIn.ActiveVEOProjectIdOrGroupId;
            
        }

        public Guid ActiveVEOProjectRevision()
        {
            return Globals.ThisAddIn.ActiveVEOProjectRevision;
        }

        /// <summary>
        /// Only a server-forced logout shows a message; the ribbon is reset and the project list
        /// cleared in every case.
        /// </summary>
        public void UserHasBeenLoggedOut(bool forcedByServer)
        {
            if (forcedByServer)
            {
                MessageBox.Show("Forced logout by server. Possible cause is that a duplicate login is detected.");

            }

            Globals.Ribbons.ManageTaskPaneRibbon.ResetControls();
            Globals.Ribbons.ManageTaskPaneRibbon.ClearProjectList();
        }

        public Dispatcher GetDispatcher()
        {
            return Globals.ThisAddIn.Dispatcher;
        }

        public void ResetOnException(Uri rmUri, Exception e)
        {
            Globals.ThisAddIn.ResetOnException(rmUri, e);
        }

        /// <summary>
        /// On success, this clears pending diffs, per-table pending changes and saved-query edit
        /// bookkeeping, and re-enables table creation; on failure it shows the server's message. In
        /// both cases it then marks the pending publish, finishes a Cx import tied to this publish
        /// id once, resets the UI and requests a fresh table list. The pending entry is not removed
        /// here.
        /// </summary>
        public void handlePublishResponse(Msg_PublishResponse pr)
        {
            Guid responsePublishId = pr.PublishId.Convert();

            if (pr.Success)
            {
                Log("Database updated successfully");
                Globals.ThisAddIn.ProjectDiffManager.Reset(false);

                foreach (VEOConfigTable veoConfigTable in Globals.ThisAddIn.VeoConfigTableMap.Values)
                {
                    veoConfigTable.ClearPendingChange();
                }
                Globals.ThisAddIn.QueriesToBeDeleted.Clear();
                Globals.ThisAddIn.OriginalForEditedSavedQueryMap.Clear();

                Globals.Ribbons.ManageTaskPaneRibbon.EnableTableCreation();
            }
            else
            {
                MessageBox.Show(pr.ErrorMessage, "Error");
            }

            if (pendingPublishes.ContainsKey(responsePublishId))
            {
                pendingPublishes[responsePublishId].PublishResponseReceived = true;

                ImportHelper importHelper = Globals.ThisAddIn.ImportHelper;
                if (importHelper.CxImportAvailable && importHelper.CxImportPublishId.Equals(responsePublishId))
                {
                    //this MUST be located after all of the CxManager diffs have been generated
                    Checklists.ChecklistTemplateTool.PostImportInitialize();

                    // Clearing the flag and id keeps PostImportInitialize from running again for
                    // later publishes.
                    importHelper.CxImportAvailable = false;
                    importHelper.CxImportPublishId = Guid.Empty;
                }
            }
            else
            {
                Log("Received unexpected publish response: " + responsePublishId + "   expected: " + String.Join(", ", pendingPublishes.Keys));
            }

            Globals.ThisAddIn.UIManager.ResetRelatedToProjectUpdate();

            {
                // Requesting the table list again after every publish response leads
                // handleRecordTableListResponse to re-query the settings and roles tables.
                Guid projectId = Globals.ThisAddIn.ActiveVEOProjectIdOrGroupId;
                Globals.ThisAddIn.NetworkManager.SendRecordTableListRequest(projectId);
            }
        }

        /// <summary>
        /// Only sets a flag; ids not in pendingPublishes are ignored silently.
        /// </summary>
        public void HandlePublishProcessed( Msg_PublishProcessed pp )
        {
            Guid responsePublishId = pp.PublishId.Convert();

            if (pendingPublishes.ContainsKey(responsePublishId))
            {
                pendingPublishes[responsePublishId].PublishProcessedResponseReceived = true;
            }
        }

        /// <summary>
        /// If unsaved diffs exist, a prompt appears only when no publish is pending: Yes saves to
        /// the server and clears UpdatePending, and No sets it. With pending publishes nothing
        /// further happens. Without unsaved diffs, Yes updates immediately. In both cases a
        /// suppressed prompt just sets UpdatePending, and a checked box keeps later prompts
        /// suppressed.
        /// </summary>
        public void handlePublishNotify(Msg_PublishNotify pn)
        {
            Guid responsePublishId = pn.ProjectPublishId.Convert();

            if (pendingPublishes.ContainsKey(responsePublishId))
            {
                pendingPublishes[responsePublishId].PublishNotifyResponseReceived = true;
            }

            if (Globals.ThisAddIn.ProjectDiffManager.HasPendingProjectDiffs)
            {
                if (pendingPublishes.Count == 0)
                {
                    if (!suppressUpdateNotification)
                    {
                        MessageBoxWithCheckbox message = new MessageBoxWithCheckbox("Updates have arrived, however you have unsaved changes.\n\nWhat would you like to do?", "Updates Available", "Save and Update", "Update Later");
                        suppressUpdateNotification = true;
                        DialogResult result = message.ShowDialog();

                        if (result == System.Windows.Forms.DialogResult.Yes)
                        {
                            Globals.ThisAddIn.SaveDiffToServer();
                            Globals.ThisAddIn.UpdatePending = false;
                        }
                        else
                        {
                            Globals.ThisAddIn.UpdatePending = true;
                        }

                        if (message.IsChecked)
                            suppressUpdateNotification = true;
                        else
                            suppressUpdateNotification = false;

                    }
                    else
                    {
                        Globals.ThisAddIn.UpdatePending = true;
                    }
                }
            }
            else
            {
                if (!suppressUpdateNotification)
                {
                    MessageBoxWithCheckbox message = new MessageBoxWithCheckbox("Updates have arrived.\n\nWhat would you like to do?", "Updates Available", "Update Now", "Update Later");
                    suppressUpdateNotification = true;
                    DialogResult result = message.ShowDialog();

                    if (result == System.Windows.Forms.DialogResult.Yes)
                    {
                        Globals.ThisAddIn.Update();
                    }
                    else
                    {
                        Globals.ThisAddIn.UpdatePending = true;
                    }

                    if (message.IsChecked)
                        suppressUpdateNotification = true;
                    else
                        suppressUpdateNotification = false;
                }
                else
                {
                    Globals.ThisAddIn.UpdatePending = true;
                }

            }
        }


        #endregion NetworkManagerCallback implemenation with no logging


        /// <summary>
        /// Uses the active project and a new request id.
        /// </summary>
        public void SendQuery(RecordQuery rq)
        {
            Guid projectId = Globals.ThisAddIn.ActiveVEOProjectIdOrGroupId;
            Guid requestId = Guid.NewGuid();
            SendQuery(projectId, rq, requestId);
        }

        /// <summary>
        /// The start time is stored before sending so the response can be timed. The
        /// ProjectDiffManager then keeps this query as the latest one for its table.
        /// </summary>
        public void SendQuery(Guid projectId, RecordQuery rq, Guid requestId)
        {
            queryStartTimeMap[requestId] = DateTime.Now;

            Globals.ThisAddIn.NetworkManager.SendQuery(projectId, rq, requestId);

            Globals.ThisAddIn.ProjectDiffManager.SetLatestQuery(rq.TableId.Convert(), rq);
        }

        public bool CanUserWriteToProject()
        {
            return Globals.ThisAddIn.CanUserWriteToProject();
        }
    }
}
