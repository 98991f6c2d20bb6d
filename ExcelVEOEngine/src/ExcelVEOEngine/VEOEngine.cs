/*
 * Connects an Excel UI (IVEOExcelUI) to a networked project database and to a viewer reached over
 * localhost. In full mode the constructor creates the networking, diff and polling-group admin
 * helpers and captures the constructing thread's dispatcher; otherwise several calls are handed to
 * the UI instead. Login authenticates, builds a filtered and sorted project list and opens one
 * project, and SetActiveProject then asks the server for that project's record tables. Table and
 * saved-query edits are applied to the local lists at once but reach the server only as queued
 * ProjectDiff messages, which Save publishes and DiscardDiff rolls back. Two background loops read
 * rows in pages of 1000 and hand each page to the UI thread through the dispatcher.
 */
using System;
using System.Collections.Generic;
using Google.ProtocolBuffers;
using m6pb_cs;
using DateTime = System.DateTime;
using Guid = System.Guid;
using Record = M6Geometry.ObjectProperties.Record;
using System.Threading;
using System.Windows.Threading;
using System.Linq;
using System.Windows.Forms;
using m6pb = m6pb_cs;
using System.Diagnostics.Eventing.Reader;

namespace ExcelVEOEngine
{
    public class VEOEngine
    {
        internal static string DEFAULT_URL = "login.service.example";
        /// <summary>
        /// Default port for the local viewer; currentPort starts from it and is changed only by
        /// SetPort and ResetPort.
        /// </summary>
        public static string DEFAULT_PORT = "8084";
        /// <summary>
        /// Static, so a port change affects every engine instance and the next LOCAL_VIEWER_URL
        /// read.
        /// </summary>
        internal static string currentPort = VEOEngine.DEFAULT_PORT;
        /// <summary>
        /// Rebuilt on every read, so a new port applies to the next viewer request; after
        /// SetPort("9000") it yields "localhost:9000".
        /// </summary>
        public static string LOCAL_VIEWER_URL { get { return "localhost:" + VEOEngine.currentPort; } }

        /// <summary>
        /// True: the engine owns networking, diffs and the admin object. False: only excelUI is
        /// set, and ResetUrl and EditQueries are passed to the UI instead.
        /// </summary>
        private bool fullEngine;
        private IVEOExcelUI excelUI;
        private VEOMessageHandler messageHandler;
        private NetworkManager networkManager;
        private NetworkHelper networkHelper;
        private ProjectDiffManager diffManager;
        private ExcelVEOAddIn.BACnetAdmin bacNetAdmin;
        /// <summary>
        /// Dispatcher of the thread that built the engine; the background paging loops use it to
        /// run sheet writes back on that thread.
        /// </summary>
        private Dispatcher dispatcher;
        public Dispatcher Dispatcher { get { return this.dispatcher; } }

        /// <summary>
        /// Projects offered to the user, already filtered and sorted by setupProjectList;
        /// ActiveProjectIndex and ProjectNameList both read this list.
        /// </summary>
        private List<m6pb_cs.ProjectInfo> projectList = new List<m6pb_cs.ProjectInfo>();
        private m6pb_cs.ProjectInfo activeProject;
        /// <summary>
        /// Guid.Empty means no project is open; every query, publish and viewer request sends this
        /// value.
        /// </summary>
        private Guid activeProjectGuid = Guid.Empty;
        /// <summary>
        /// Schemas that currently have a worksheet table; createEmptyTable moves a schema here from
        /// RmdWithNoTable and discardTableChanges moves it back.
        /// </summary>
        public List<m6pb_cs.RecordMetadata> RmdWithTable = new List<m6pb_cs.RecordMetadata>();
        public List<m6pb_cs.RecordMetadata> RmdWithNoTable = new List<m6pb_cs.RecordMetadata>();
        /// <summary>
        /// Schemas created or deleted locally since the last reset; discardTableChanges walks them
        /// to undo the list moves made by createEmptyTable and DeleteTable.
        /// </summary>
        private List<m6pb_cs.RecordMetadata> rmdToBeCreated = new List<m6pb_cs.RecordMetadata>();
        private List<m6pb_cs.RecordMetadata> rmdToBeDeleted = new List<m6pb_cs.RecordMetadata>();
        /// <summary>
        /// Table ids; when non-empty, SetActiveProject warns the user and clears the sheets before
        /// switching projects.
        /// </summary>
        private List<Guid> veoTableList = new List<Guid>();

        //<tableName, queryName>
        public Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, m6pb_cs.RecordQuery>> SavedQueryMap = new Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, m6pb_cs.RecordQuery>>();
        /// <summary>
        /// Latest query sent per table id through Query(RecordQuery); RefreshLatestQueries re-sends
        /// these, and SetActiveProject clears them.
        /// </summary>
        private Dictionary<Guid, m6pb_cs.RecordQuery> currentQueryMap = new Dictionary<Guid, m6pb_cs.RecordQuery>();

        /// <summary>
        /// With full false only the UI reference is stored, so members that use networkManager,
        /// diffManager, bacNetAdmin or the dispatcher need a full engine.
        /// </summary>
        public VEOEngine(IVEOExcelUI ui, bool full)
        {
            this.excelUI = ui;
            this.fullEngine = full;
            if (this.fullEngine)
            {
                this.messageHandler = new VEOMessageHandler(this);
                this.networkManager = new NetworkManager(this.messageHandler);
                this.networkHelper = new NetworkHelper(this.networkManager);
                this.diffManager = new ProjectDiffManager();
                this.bacNetAdmin = new ExcelVEOAddIn.BACnetAdmin();

                // CurrentDispatcher returns the dispatcher of the calling thread, so the engine
                // should be constructed on the UI thread for the background page writes to land
                // there.
                this.dispatcher = Dispatcher.CurrentDispatcher;
            }
        }

        public string Url
        {
            get
            {
                return this.networkManager.Hostname;
            }
        }

        public string UserName
        {
            get
            {
                // Returns an empty string instead of reading User when no one is logged in.
                if (this.networkManager.UserLoggedIn)
                {
                    return this.networkManager.User.UserName;
                }
                return "";
            }
        }

        public Guid UserId
        {
            get
            {
                // Unlike UserName and AccountName, this does not check UserLoggedIn first.
                return m6pb_cs.Guid.Convert(this.networkManager.User.UserId);
            }
        }

        public string AccountName
        {
            get
            {
                if (this.networkManager.UserLoggedIn)
                {
                    return this.networkManager.Account;
                }
                return "";
            }
        }

        public int ActiveProjectIndex
        {
            get
            {
                // Yields -1 when no project is active or the active project is absent from the
                // filtered list, for example one picked in the dialog whose name contains "SSR".
                return this.projectList.IndexOf(this.activeProject);
            }
        }

        public m6pb_cs.Guid ActiveProjectIdOrGroupId
        {
            get
            {
                // Reads activeProject directly, so it throws NullReferenceException while no
                // project is open.
                return this.activeProject.ProjectId;
            }
        }

        public List<string> ProjectNameList
        {
            get
            {
                // Same order as projectList, so a position in this list matches
                // ActiveProjectIndex.
                return this.projectList.Select(p => p.ProjectName).ToList();
            }
        }

        /// <summary>
        /// Linear search by RecordTypeName, tables before schemas. The first match wins; returns
        /// null when neither list has the name.
        /// </summary>
        public m6pb_cs.RecordMetadata GetRMD(string name)
        {
            foreach (var rmd in RmdWithTable)
            {
                if (rmd.RecordTypeName == name)
                    return rmd;
            }
            foreach (var rmd in RmdWithNoTable)
            {
                if (rmd.RecordTypeName == name)
                    return rmd;
            }
            return null;
        }

        public bool HasPendingProjectDiffs { get { return this.diffManager.HasPendingProjectDiffs; } }
        private bool _autoSelect;
        public bool AutoSelect
        {
            get { return this._autoSelect; }
            // Each setter for these flags stores the value and pushes it to the UI so the display
            // follows the engine state.
            set { this._autoSelect = value; excelUI.SetAutoSelect(this._autoSelect); }
        }
        private bool _autoFrame;
        public bool AutoFrame
        {
            get { return this._autoFrame; }
            // _autoFrame is also sent with SelectTag and RequestSelectObjectsOrTagInViewer,
            // telling the viewer whether to frame the selection.
            set { this._autoFrame = value; excelUI.SetAutoFrame(this._autoFrame); }
        }
        private bool _warnOnAutoTag;
        public bool WarnOnAutoTag
        {
            get { return this._warnOnAutoTag; }
            set { this._warnOnAutoTag = value; this.excelUI.SetWarnOnAutoTag(this._warnOnAutoTag); }
        }

        private bool _suppressUpdateNotification;
        /// <summary>
        /// Plain flag with no UI side effect, unlike the neighbouring properties.
        /// </summary>
        public bool SuppressUpdateNotification { get { return this._suppressUpdateNotification; } set { this._suppressUpdateNotification = value; } }
        private bool _updatePending;
        /// <summary>
        /// Update sets this back to false after refreshing.
        /// </summary>
        public bool UpdatePending { get { return this._updatePending; } set { this._updatePending = value; this.excelUI.SetUpdatePending(this._updatePending); } }

        /// <summary>
        /// Returns true at once when already logged in; returns false only when authentication
        /// fails.
        /// </summary>
        public bool Login()
        {
            if (!this.networkManager.UserLoggedIn)
            {
                bool isSuccessful = networkManager.AuthenticateUser();
                if (!isSuccessful)
                {
                    return false;
                }
                // Built before the dialog so the fallback below can pick from the filtered, sorted
                // list.
                this.setupProjectList();

                //  let the user pick a project, otherwise take the first one in the list
                m6pb_cs.ProjectInfo projectInfo = this.ShowProjectSelectionDialog(networkManager.ProjectList, true);
                // A cancelled dialog falls back to the first project by name; for an empty list
                // FirstOrDefault gives null, and SetActiveProject(null) leaves no project open.
                if (projectInfo == null)
                {
                    projectInfo = this.projectList.FirstOrDefault();
                }
                this.SetActiveProject(projectInfo);
                return true;
            }
            return true;
        }

        public void Logout()
        {
            // Stops the network first, then clears the projects; SetActiveProject(null) also drops
            // pending diffs and remembered queries.
            networkManager.Stop();
            this.projectList.Clear();
            this.SetActiveProject(null);
        }

        private void setupProjectList()
        {
            List<m6pb_cs.ProjectInfo> temp = new List<m6pb_cs.ProjectInfo>();
            // Drops any project whose name contains "SSR" (case-sensitive), then sorts the rest by
            // name with the culture-sensitive String.Compare.
            foreach (m6pb_cs.ProjectInfo projectInfo in networkManager.ProjectList)
            {
                if (!projectInfo.ProjectName.Contains("SSR"))
                {
                    temp.Add(projectInfo);
                }
            }
            temp.Sort(delegate (m6pb_cs.ProjectInfo p1, m6pb_cs.ProjectInfo p2)
            { return String.Compare(p1.ProjectName, p2.ProjectName); }
            );
            this.projectList.Clear();
            this.projectList.AddRange(temp);
        }

        /// <summary>
        /// Returns null unless the dialog closes with OK; the flag p is not read.
        /// </summary>
        public m6pb_cs.ProjectInfo ShowProjectSelectionDialog(List<m6pb_cs.ProjectInfo> list, bool p)
        {
            m6pb_cs.ProjectInfo projectInfo = null;
            SharedUI_CSharp.ProjectSelectionDialog dps = new SharedUI_CSharp.ProjectSelectionDialog();
            dps.PopulateProjectList(list);
            DialogResult result = dps.ShowDialog();
            if (result == DialogResult.OK)
            {
                projectInfo = dps.GetSelectedProject();
            }
            return projectInfo;
        }

        /// <summary>
        /// Order matters: sheets tied to the old project are cleared, pending diffs and remembered
        /// queries are dropped without publishing, then the new project is set.
        /// </summary>
        public void SetActiveProject(m6pb_cs.ProjectInfo projectInfo)
        {
            if (this.veoTableList.Count > 0)
            {
                System.Windows.Forms.MessageBox.Show("About to close worksheets associated with VEO database queries.  You can save these worksheets, but it is typical to delete them since you will usually want to populate worksheets from database queries.", "Info");
                this.veoTableList.Clear();
                excelUI.ClearTables();
            }
            this.diffManager.Reset();
            this.currentQueryMap.Clear();
            this.activeProject = projectInfo;
            if (this.activeProject != null)
            {
                // Resolves the project or group id, then requests the table list; the reply
                // arrives later through the message handler.
                this.activeProjectGuid = VEOProtoHelper.GetProjectIdOrGroupId(projectInfo);
                this.networkHelper.SendRecordTableListRequest(this.activeProjectGuid);
                this.networkHelper.GetAccessGroupInfo();
                this.Log("Opened project '" + projectInfo.ProjectName + "'");
            }
            else
            {
                this.activeProjectGuid = Guid.Empty;
            }
        }

        private bool canUserWriteToProject()
        {
            return true;
        }

        /// <summary>
        /// Empties all four schema lists and the UI tables; ResetTables rebuilds them.
        /// </summary>
        internal void ClearTables()
        {
            RmdWithTable.Clear();
            RmdWithNoTable.Clear();
            this.rmdToBeCreated.Clear();
            this.rmdToBeDeleted.Clear();
            excelUI.ClearTables();
        }
        internal void ResetTables()
        {
            // Replaces RmdWithNoTable with a new list computed by VEOProtoHelper.RmdsFilter from
            // the default schemas and RmdWithTable, so any reference to the old list stops
            // tracking the engine.
            RmdWithNoTable = VEOProtoHelper.RmdsFilter(VEOProtoHelper.DefaultRmds, RmdWithTable);
            // Both lists are sorted by name before the UI receives them, so tables and schemas
            // appear alphabetically.
            RmdWithTable.Sort(delegate (m6pb_cs.RecordMetadata r1, m6pb_cs.RecordMetadata r2)
            { return String.Compare(r1.RecordTypeName, r2.RecordTypeName); }
            );
            excelUI.PopulateTables(RmdWithTable);
            RmdWithNoTable.Sort(delegate (m6pb_cs.RecordMetadata r1, m6pb_cs.RecordMetadata r2)
            { return String.Compare(r1.RecordTypeName, r2.RecordTypeName); }
            );
            excelUI.PopulateSchemas(RmdWithNoTable);
        }

        /// <summary>
        /// The dialog starts with an empty field list and receives the sheet name and headers; on
        /// OK the schema is registered and an empty table is created locally, and nothing reaches
        /// the server until Save.
        /// </summary>
        public void ShowSchemaDialog(string sheetName, string[] headerNames)
        {
            List<string> fieldList = new List<string>();
            SchemaDialog schemaDialog = new SchemaDialog(fieldList);
            schemaDialog.ExcelSheetName = sheetName;
            schemaDialog.ExcelHeaders = headerNames;
            DialogResult result = schemaDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                m6pb_cs.RecordMetadata rmd = schemaDialog.RMD;
                M6Geometry.ObjectProperties.Record.RegisterForeignRecordMetadata(rmd);
                bool success = true;
                if (success)
                {
                    this.createEmptyTable(rmd);
                }
            }
        }
        /// <summary>
        /// Moves the schema from the no-table list to the table list, records it for rollback,
        /// creates an empty sheet and queues a RECORD_TABLE_ADD diff with a fresh random diff id.
        /// </summary>
        private void createEmptyTable(m6pb_cs.RecordMetadata rmd)
        {
            this.rmdToBeCreated.Add(rmd);
            this.RmdWithNoTable.Remove(rmd);
            this.RmdWithTable.Add(rmd);
            List<m6pb_cs.RecordMetadata> temp = new List<m6pb_cs.RecordMetadata>();
            temp.Add(rmd);
            // One-item list because these UI methods take lists.
            excelUI.PopulateTables(temp);
            excelUI.RemoveSchemas(temp);
            excelUI.CreateOrUpdateVeoTableOptimized(rmd, new List<Record>(), true);
            m6pb_cs.ProjectDiff_RecordTable.Builder prt = m6pb_cs.ProjectDiff_RecordTable.CreateBuilder();
            prt.DiffType = m6pb_cs.ProjectDiff_RecordTable.Types.RecordTableDiffType.RECORD_TABLE_ADD;
            prt.TableId = rmd.Id;
            prt.TableDefinition = rmd;
            m6pb_cs.ProjectDiff_RecordTable projectDiffRecordTable = prt.Build();
            m6pb_cs.ProjectDiff.Builder pd = m6pb_cs.ProjectDiff.CreateBuilder();
            pd.ProjectDiffId = m6pb_cs.Guid.Convert(Guid.NewGuid());
            pd.ProjectDiffRecordTable = projectDiffRecordTable;
            pd.SummaryText = "Created empty new table '" + rmd.RecordTypeName + "'";
            pd.VeoCommandCallback = m6pb_cs.ProjectDiff.Types.VeoCommandCallback.CreateEmptyTable;
            this.AddProjectDiff(pd.Build());
        }

        /// <summary>
        /// Unknown schema names are ignored.
        /// </summary>
        public void CreateEmptyTable(string schemaName)
        {
            m6pb_cs.RecordMetadata rmd = GetRMD(schemaName);
            if (rmd != null)
                this.createEmptyTable(rmd);
        }

        internal void CreateOrUpdateVEOTable(m6pb_cs.RecordMetadata rmd, List<M6Geometry.ObjectProperties.Record> recordList, bool replaceTable)
        {
            excelUI.CreateOrUpdateVeoTableOptimized(rmd, recordList, replaceTable);
        }

        /// <summary>
        /// Mirrors createEmptyTable: the table leaves the local lists and sheets now, and a
        /// RECORD_TABLE_DELETE diff is queued; DiscardDiff puts the schema back into RmdWithTable.
        /// </summary>
        public void DeleteTable(string tableName)
        {
            m6pb_cs.RecordMetadata rmd = GetRMD(tableName);
            this.RmdWithTable.Remove(rmd);
            this.rmdToBeDeleted.Add(rmd);
            this.veoTableList.Remove(m6pb_cs.Guid.Convert(rmd.Id));
            excelUI.RemoveTable(tableName);
            m6pb_cs.ProjectDiff_RecordTable.Builder prt = m6pb_cs.ProjectDiff_RecordTable.CreateBuilder();
            prt.DiffType = m6pb_cs.ProjectDiff_RecordTable.Types.RecordTableDiffType.RECORD_TABLE_DELETE;
            prt.TableId = rmd.Id;
            prt.TableDefinition = rmd;
            m6pb_cs.ProjectDiff_RecordTable projectDiffRecordTable = prt.Build();
            m6pb_cs.ProjectDiff.Builder pd = m6pb_cs.ProjectDiff.CreateBuilder();
            pd.ProjectDiffId = m6pb_cs.Guid.Convert(Guid.NewGuid());
            pd.ProjectDiffRecordTable = projectDiffRecordTable;
            pd.SummaryText = "Deleted '" + rmd.RecordTypeName + "' table";
            pd.VeoCommandCallback = m6pb_cs.ProjectDiff.Types.VeoCommandCallback.CreateEmptyTable;
            this.AddProjectDiff(pd.Build());
        }

        /// <summary>
        /// Requests every row of the saved-query table for the active project; results come back
        /// through the message handler.
        /// </summary>
        internal void SendSavedQueryRequest()
        {
            m6pb_cs.RecordQuery.Builder rq = m6pb_cs.RecordQuery.CreateBuilder();
            rq.TableId = m6pb_cs.Guid.Convert(ExcelVEOAddIn.SavedQuery.RecordMetadataId);
            this.networkHelper.SendQuery(this.activeProjectGuid, rq.Build());
        }

        /// <summary>
        /// Tables pending deletion are searched too, so they can still be queried. An unknown name
        /// only activates a sheet with that name. The query sets only TableId and is not stored in
        /// currentQueryMap.
        /// </summary>
        public void QueryAll(string tableName)
        {
            List<m6pb_cs.RecordMetadata> list = new List<m6pb_cs.RecordMetadata>();
            list.AddRange(this.RmdWithTable);
            list.AddRange(this.rmdToBeDeleted);
            m6pb_cs.RecordMetadata rmd = list.FirstOrDefault(r => r.RecordTypeName == tableName);
            if (rmd == null)
            {
                excelUI.ActivateSheet(tableName);
                return;
            }
            m6pb_cs.RecordQuery.Builder rq = m6pb_cs.RecordQuery.CreateBuilder();
            rq.TableId = rmd.Id;
            this.networkHelper.SendQuery(this.activeProjectGuid, rq.Build());
        }

        public void Query(m6pb_cs.RecordQuery rq)
        {
            // Replaces any earlier query for the same table, so RefreshLatestQueries re-sends only
            // the latest one per table.
            this.currentQueryMap[m6pb_cs.Guid.Convert(rq.TableId)] = rq;
            this.networkHelper.SendQuery(this.activeProjectGuid, rq);
        }
        /// <summary>
        /// Throws KeyNotFoundException when the (table, query) name pair is not saved; the query is
        /// not remembered in currentQueryMap.
        /// </summary>
        public void Query(KeyValuePair<string, string> kvp)
        {
            m6pb_cs.RecordQuery rq = this.SavedQueryMap[kvp].Value;
            this.networkHelper.SendQuery(this.activeProjectGuid, rq);
        }

        /// <summary>
        /// Saved queries are keyed by (table name, query name). A null queryId marks a new query
        /// and gets a fresh Guid; the UI is told only when the name pair is new to the map.
        /// </summary>
        public void AddOrUpdateSavedQuery(string tableName, string queryName, m6pb_cs.Guid queryId, m6pb_cs.RecordQuery rq)
        {
            bool isNew = false;
            bool isExisting = false;
            KeyValuePair<string, string> nameOfQuery = new KeyValuePair<string, string>(tableName, queryName);
            if (queryId == null)
            {
                isNew = true;
                queryId = m6pb_cs.Guid.Convert(Guid.NewGuid());
            }
            KeyValuePair<m6pb_cs.Guid, m6pb_cs.RecordQuery> kvq = new KeyValuePair<m6pb_cs.Guid, m6pb_cs.RecordQuery>(queryId, rq);
            if (this.SavedQueryMap.ContainsKey(nameOfQuery))
            {
                isExisting = true;
                this.SavedQueryMap[nameOfQuery] = kvq;
            }
            else
            {
                this.SavedQueryMap.Add(nameOfQuery, kvq);
                excelUI.AddSavedQuery(tableName, queryName);
            }
            // A diff is queued when the id was null or the name pair already existed; a pair new
            // to the map that arrives with an id is only stored, with no diff.
            if (isNew || isExisting)
            {
                //  save savedQuery to server
                ExcelVEOAddIn.SavedQuery recordSavedQuery = new ExcelVEOAddIn.SavedQuery();
                // The record carries four fields: query id, table id, query name and the query
                // serialized as protocol-buffer bytes.
                m6pb_cs.Field.Builder queryIdField = m6pb_cs.Field.CreateBuilder();
                queryIdField.ValueGuid = queryId;
                recordSavedQuery.SetField(ExcelVEOAddIn.SavedQuery.FMD_QUERY_ID, queryIdField);
                m6pb_cs.Field.Builder tableIdField = m6pb_cs.Field.CreateBuilder();
                // Throws when tableName matches no known schema, since GetRMD then returns null.
                tableIdField.ValueGuid = this.GetRMD(tableName).Id;
                recordSavedQuery.SetField(ExcelVEOAddIn.SavedQuery.FMD_TABLE_ID, tableIdField);
                m6pb_cs.Field.Builder queryNameField = m6pb_cs.Field.CreateBuilder();
                queryNameField.ValueString = queryName;
                recordSavedQuery.SetField(ExcelVEOAddIn.SavedQuery.FMD_NAME, queryNameField);
                m6pb_cs.Field.Builder savedRqField = m6pb_cs.Field.CreateBuilder();
                savedRqField.ValueBytes = rq.ToByteString();
                recordSavedQuery.SetField(ExcelVEOAddIn.SavedQuery.FMD_BYTES, savedRqField);
                m6pb_cs.Record.Builder record = m6pb_cs.Record.CreateBuilder();
                //  allow add or update of new savedQuery
                recordSavedQuery.ToRecord(record);
                m6pb_cs.ProjectDiff_RecordTable.Builder prt = m6pb_cs.ProjectDiff_RecordTable.CreateBuilder();
                // One-row ADD_OR_UPDATE diff against the saved-query table, so the same path
                // serves both new and edited queries.
                prt.DiffType = m6pb_cs.ProjectDiff_RecordTable.Types.RecordTableDiffType.RECORD_TABLE_ADD_OR_UPDATE;
                prt.TableId = m6pb_cs.Guid.Convert(ExcelVEOAddIn.SavedQuery.RecordMetadataId);
                prt.TableDefinition = ExcelVEOAddIn.SavedQuery.RecordMetadata;
                prt.AddRow(record);
                m6pb_cs.ProjectDiff_RecordTable projectDiffRecordTable = prt.Build();
                m6pb_cs.ProjectDiff.Builder pd = m6pb_cs.ProjectDiff.CreateBuilder();
                pd.ProjectDiffId = m6pb_cs.Guid.Convert(Guid.NewGuid());
                pd.ProjectDiffRecordTable = projectDiffRecordTable;
                if (isNew)
                {
                    pd.SummaryText = "Saved query with name " + queryName;
                }
                else
                {
                    pd.SummaryText = "Updated Saved Query with name " + queryName;
                }
                pd.VeoCommandCallback = m6pb_cs.ProjectDiff.Types.VeoCommandCallback.CreateEmptyTable;
                this.AddProjectDiff(pd.Build());
            }
        }

        /// <summary>
        /// Asks the local viewer to batch auto-tag. Returns true only on success; failedTag is set
        /// on every path.
        /// </summary>
        public bool TagRow(M6Geometry.TagNameValuePair uniqueIdTag, List<M6Geometry.TagNameValuePair> tagList, out string failedTag)
        {
            M6Geometry.Utility.ExternalRequestHelperResult result = M6Geometry.Utility.ExternalRequestHelper.RequestBatchAutoTag(uniqueIdTag, tagList, true, VEOEngine.LOCAL_VIEWER_URL, Guid.Empty.ToString(),this.activeProjectGuid, Guid.Empty);
            if (result.Success)
            {
                this.Log(result.Response);
                failedTag = "";
                return true;
            }
            else
            {
                //  there are two cases here - either we didn't find the target or there's a miscellaneous error
                if (result.ErrorMessage.StartsWith("UNIQUE ID TAG NOT FOUND:"))
                {
                    // "UNIQUE ID TAG NOT FOUND:Pump-7" yields failedTag "Pump-7" with no message
                    // box; other errors are shown and leave failedTag empty.
                    failedTag = result.ErrorMessage.Substring("UNIQUE ID TAG NOT FOUND:".Length);
                }
                else
                {
                    MessageBox.Show(result.ErrorMessage);
                    failedTag = "";
                }
                return false;
            }
        }

        public void SelectTag(M6Geometry.TagNameValuePair tag)
        {
            // A "NO MATCHING TAG" failure is only logged; other failures are shown to the user.
            M6Geometry.Utility.ExternalRequestHelperResult result = M6Geometry.Utility.ExternalRequestHelper.RequestSelectTag(tag, VEOEngine.LOCAL_VIEWER_URL, Guid.Empty.ToString(), _autoFrame, this.activeProjectGuid, Guid.Empty);
            if (result.Success)
            {
                this.Log(result.Response);
            }
            else
            {
                if (result.ErrorMessage.StartsWith("NO MATCHING TAG"))
                {
                    this.Log(result.ErrorMessage);
                }
                else
                {
                    MessageBox.Show(result.ErrorMessage);
                }
            }
        }

        public void TagSelected(List<M6Geometry.TagNameValuePair> tagList)
        {
            // Sends the tags to apply to the current viewer selection; success is logged and
            // failure is shown in a message box.
            M6Geometry.Utility.ExternalRequestHelperResult result = M6Geometry.Utility.ExternalRequestHelper.RequestTagSelected(tagList, VEOEngine.LOCAL_VIEWER_URL, Guid.Empty.ToString(), true, this.activeProjectGuid, Guid.Empty);
            if (result.Success)
            {
                this.Log(result.Response);
            }
            else
            {
                MessageBox.Show(result.ErrorMessage);
            }
        }

        /// <summary>
        /// Ask viewer for count of tagname,value pairs, return true if none
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public bool Audit(M6Geometry.TagNameValuePair tag)
        {
            bool result = false;
            M6Geometry.Utility.ExternalRequestHelperResult myResult = M6Geometry.Utility.ExternalRequestHelper.RequestNumObjectsForTag(tag, VEOEngine.LOCAL_VIEWER_URL, Guid.Empty.ToString());
            if (myResult.Success)
            {
                // "NUM TAGS: 3" gives 3 and returns false, "NUM TAGS: 0" returns true;
                // Convert.ToInt32 throws FormatException when the rest is not a number.
                string numString = myResult.Response.Substring("NUM TAGS: ".Length);
                int num = Convert.ToInt32(numString);
                result = (num > 0 ? false : true);
            }
            else
            {
                // "TAG NOT FOUND" counts as zero objects, so the result is true; any other error
                // is shown and returns false.
                if (myResult.ErrorMessage.StartsWith("TAG NOT FOUND"))
                {
                    result = true;
                }
                else
                {
                    MessageBox.Show(myResult.ErrorMessage);
                    return false;
                }
            }
            return result;
        }

        /// <summary>
        /// The diff manager records the diff only in full mode, while the UI always receives it.
        /// </summary>
        public void AddProjectDiff(m6pb_cs.ProjectDiff diff)
        {
            if (this.fullEngine)
            {
                this.diffManager.AddProjectDiff(diff);
            }
            excelUI.AddProjectDiff(diff);
        }

        /// <summary>
        /// Order: pending diffs are reset, local table moves are undone, the UI drops its diff
        /// view, then queries are re-sent to reload server data.
        /// </summary>
        public void DiscardDiff()
        {
            DialogResult result = MessageBox.Show("Are you sure you want to discard pending updates to the database?", "Discard Changes?", MessageBoxButtons.OKCancel);
            if (DialogResult.OK == result)
            {
                this.diffManager.Reset();
                this.discardTableChanges();
                this.discardQueryChanges();
                excelUI.DiscardDiff();
                RefreshLatestQueries();
            }
        }
        /// <summary>
        /// Created tables go back to the schema list and their sheets are removed; deleted ones are
        /// only re-added to RmdWithTable. Both rollback lists are then emptied.
        /// </summary>
        private void discardTableChanges()
        {
            foreach (var rmd in rmdToBeCreated)
            {
                this.RmdWithNoTable.Add(rmd);
                this.RmdWithTable.Remove(rmd);
                excelUI.RemoveTable(rmd.RecordTypeName);
            }
            rmdToBeCreated.Clear();
            foreach (var rmd in rmdToBeDeleted)
            {
                this.RmdWithTable.Add(rmd);
            }
            rmdToBeDeleted.Clear();

        }
        private void discardQueryChanges()
        {
        }

        /// <summary>
        /// Publishes every pending diff for the active project in one request; the diffs are not
        /// reset here.
        /// </summary>
        public void Save()
        {
            //  send diffs to server
            m6pb_cs.Msg_PublishRequest publishRequest = this.diffManager.CreatePublishRequestMessage(this.activeProjectGuid);
            this.networkHelper.SendPublishRequest(publishRequest);
        }

        /// <summary>
        /// Re-sends remembered queries, requests the table list again and clears the pending-update
        /// flag.
        /// </summary>
        public void Update()
        {
            bool isDirty = this.diffManager.HasPendingProjectDiffs;
            RefreshLatestQueries();
            this.networkHelper.SendRecordTableListRequest(this.activeProjectGuid);
            UpdatePending = false;
        }

        /// <summary>
        /// Sends remembered queries for other tables first, skipping the saved-query table, and the
        /// active table's query last. With A and B remembered and B active it sends A then B; with
        /// C active and not remembered it sends A, B, then a plain all-rows query for C.
        /// </summary>
        internal void RefreshLatestQueries()
        {
            List<m6pb_cs.RecordQuery> list = new List<m6pb_cs.RecordQuery>();
            Guid activeTableGuid = excelUI.GetActiveTableGuid();
            foreach (var kvp in this.currentQueryMap)
            {
                if (kvp.Key != activeTableGuid && kvp.Key != ExcelVEOAddIn.SavedQuery.RecordMetadataId)
                    list.Add(kvp.Value);
            }

            // Guid.Empty from the UI means no VEO table is active, so only the other tables are
            // refreshed.
            if (activeTableGuid!=Guid.Empty)
            {
                if (this.currentQueryMap.ContainsKey(activeTableGuid))
                {
                    list.Add(this.currentQueryMap[activeTableGuid]);
                }
                else
                {
                    m6pb_cs.RecordMetadata rmd = excelUI.GetActiveTableRmd();
                    m6pb_cs.RecordQuery.Builder rq = m6pb_cs.RecordQuery.CreateBuilder();
                    rq.TableId = rmd.Id;
                    list.Add(rq.Build());
                }
            }
            foreach (var rq in list)
            {
                this.networkHelper.SendQuery(this.activeProjectGuid, rq);
            }
        }

        /// <summary>
        /// The form gets a new dictionary with the same entries, so adding or removing entries in
        /// the form leaves SavedQueryMap unchanged.
        /// </summary>
        public void ShowAdvancedForm(string url, List<m6pb_cs.RecordMetadata> rmds, Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, m6pb_cs.RecordQuery>> savedQueryMap, bool adminOptions, bool mitarelMode, bool preserve, bool readOnly, bool showLocations)
        {
            FormAdvanced form = new FormAdvanced(this);
            form.Url = url;
            form.Port = currentPort;
            form.Rmds = rmds;
            form.SavedQueryMap = new Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, m6pb_cs.RecordQuery>>(savedQueryMap);
            form.AdminOptions = adminOptions;
            form.MSIXOptions = mitarelMode;
            form.AdminPreserve = preserve;
            form.AdminReadOnly = readOnly;
            form.ShowLocations = showLocations;
            form.ShowDialog();
        }

        /// <summary>
        /// A full engine changes the network hostname; otherwise the URL is passed to the UI.
        /// </summary>
        internal void ResetUrl(string url)
        {
            if (this.fullEngine)
            {
                this.networkManager.Hostname = url;
            }
            else
            {
                excelUI.ResetUrl(url);
            }
        }

        public void SetPort(string port)
        {
            // Changes only the shared port; ResetPort below also tells the UI.
            currentPort = port;
        }

        internal void ResetPort(string port)
        {
            currentPort = port;
            this.excelUI.ResetPort(port);
        }

        /// <summary>
        /// Only the UI is told; SavedQueryMap is not changed here.
        /// </summary>
        internal void RemoveQueries(Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, m6pb_cs.RecordQuery>> queriesToBeDeleted)
        {
            excelUI.RemoveQueries(queriesToBeDeleted);
        }

        /// <summary>
        /// A full engine re-saves each entry through AddOrUpdateSavedQuery with its own id, so each
        /// pair already in the map queues an update diff.
        /// </summary>
        internal void EditQueries(Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, m6pb_cs.RecordQuery>> queriesToBeEdited)
        {
            if (this.fullEngine)
            {
                foreach (var kvp in queriesToBeEdited)
                {
                    this.AddOrUpdateSavedQuery(kvp.Key.Key, kvp.Key.Value, kvp.Value.Key, kvp.Value.Value);
                }
            }
            else
            {
                excelUI.EditQueries(queriesToBeEdited);
            }
        }

        internal void Log(string log)
        {
            excelUI.Log(log);
        }

        /// <summary>
        /// Like Logout but without stopping the network, plus a full UI reset.
        /// </summary>
        internal void ResetOnException()
        {
            this.projectList.Clear();
            this.SetActiveProject(null);
            excelUI.ResetUI();
        }

        /// <summary>
        /// An empty result writes nothing; otherwise the rows go to the fixed polling-groups table
        /// and that table is set up with the admin object.
        /// </summary>
        public void GetPollingGroups()
        {
            List<List<object>> list = this.bacNetAdmin.GetPollingGroups();
            if (list.Count > 0)
            {
                object[,] valueArray = this.convertListToObjectArray(list);
                excelUI.CreateOrUpdateVeoTable(ExcelVEOAddIn.BACnetAdmin.TABLE_ID_PollingGroups, "Polling Groups", valueArray, true, true, true);
                excelUI.BacNetTableSetup(ExcelVEOAddIn.BACnetAdmin.TABLE_ID_PollingGroups, this.bacNetAdmin);
            }
        }
        public void GetSensorPollingGroups()
        {
            List<List<object>> list = this.bacNetAdmin.GetSensorsInPollingGroup();
            if (list.Count > 0)
            {
                object[,] valueArray = this.convertListToObjectArray(list);
                excelUI.CreateOrUpdateVeoTable(ExcelVEOAddIn.BACnetAdmin.TABLE_ID_SensorsInPollingGroup, "Current Polling Group", valueArray, true, true, true);
                excelUI.BacNetTableSetup(ExcelVEOAddIn.BACnetAdmin.TABLE_ID_SensorsInPollingGroup, this.bacNetAdmin);
            }
        }
        /// <summary>
        /// Column count comes from the first row: two rows of three give a 2x3 array, an empty list
        /// gives 0x0. A shorter later row throws ArgumentOutOfRangeException and a longer one is
        /// cut.
        /// </summary>
        private object[,] convertListToObjectArray(List<List<object>> list)
        {
            int numRows = list.Count;
            int numCols = 0;
            if (list.Count > 0)
            {
                numCols = list[0].Count;
            }
            object[,] valueArray = new object[numRows, numCols];
            for (int r = 0; r < numRows; ++r)
            {
                for (int c = 0; c < numCols; ++c)
                {
                    valueArray[r, c] = list[r][c];
                }
            }
            return valueArray;
        }
        public void AddSelected()
        {
            this.bacNetAdmin.AddSelectedSensorsToCurrentPollingGroup();
        }
        public void RemoveSelected()
        {
            this.bacNetAdmin.RemoveSelectedSensorsFromCurrentPollingGroup();
        }

        public void SetPulseDate(DateTime start, DateTime end)
        {
            this.bacNetAdmin.QueryStart = start;
            this.bacNetAdmin.QueryFinish = end;
        }
        /// <summary>
        /// Runs on a new STA thread so the UI stays responsive; returns before any rows arrive.
        /// </summary>
        public void GetAllBODs()
        {
            ParameterizedThreadStart paraStart = new ParameterizedThreadStart(this.backgroundGetAllBODs);
            Thread readBackgroundThread = new Thread(paraStart);
            readBackgroundThread.SetApartmentState(ApartmentState.STA);
            readBackgroundThread.Start();
        }
        private delegate void handleDatabaseUpdateDelegate(int rangeStart, object[,] objectArray, bool autofitColumns);
        /// <summary>
        /// With 2500 rows and pages of 1000, pages start at 0, 1000 and 2000; after the third,
        /// start is 3000, which ends the loop after one final empty call. One connection serves all
        /// pages and is closed at the end.
        /// </summary>
        private void backgroundGetAllBODs(Object obj)
        {
            int bodCount = this.bacNetAdmin.GetBODCount();
            if (bodCount < 1)
                return;
            bool doWork = true;
            //this is 0-based, not 1
            int start = 0;
            int count = 1000;
            DateTime startTime = DateTime.Now;
            Guid connId = this.bacNetAdmin.OpenMultiQueryConnection();
            while (doWork)
            {
                this.Log("requesting BODs starting from " + start);
                List<List<object>> list = this.bacNetAdmin.GetBODs(start, count, connId);
                object[,] valueArray = this.convertListToObjectArray(list);
                // Invoke blocks until the page is written on the UI thread, so pages land in order
                // and never overlap.
                Dispatcher.Invoke(new handleDatabaseUpdateDelegate(handleDatabaseUpdateForBODPage), start, valueArray, false);
                start = start + count;
                if (start >= bodCount)
                {
                    doWork = false;
                    object[,] lastArray = new object[0, 0];
                    // rangeStart -1 makes first false, and the empty array skips the row write, so
                    // this last call only autofits columns and reruns table setup.
                    Dispatcher.Invoke(new handleDatabaseUpdateDelegate(handleDatabaseUpdateForBODPage), -1, lastArray, true);
                }
                // Short pause between page requests.
                Thread.Sleep(150);
            }
            this.bacNetAdmin.CloseMultiQueryConnection(connId);
            DateTime endTime = DateTime.Now;
            TimeSpan diff = endTime.Subtract(startTime);
            this.Log("Sensor descriptors retrieved in " + diff.Seconds + "." + diff.Milliseconds + " secs     (" + bodCount + " BODs)");
        }
        private void handleDatabaseUpdateForBODPage(int rangeStart, object[,] objectArray, bool autofitColumns)
        {
            // Only the page at row 0 passes true for both table flags; later pages pass false.
            bool first = (rangeStart == 0);
            // GetUpperBound(0) is -1 for a 0x0 array, so the row count is 0 and the write is
            // skipped unless autofit is requested.
            int numObjectArrayRows = objectArray.GetUpperBound(0) + 1;
            if (numObjectArrayRows > 0 || autofitColumns)
            {
                excelUI.CreateOrUpdateVeoTable(ExcelVEOAddIn.BACnetAdmin.TABLE_ID_AllSensors, "All Sensors", objectArray, first, first, autofitColumns);
            }
            // Table setup runs after every page, including the final autofit call.
            excelUI.BacNetTableSetup(ExcelVEOAddIn.BACnetAdmin.TABLE_ID_AllSensors, this.bacNetAdmin);
        }

        public void GetSensorData()
        {
            ThreadStart threadStart = new ThreadStart(this.backgroundGetSensorData);
            Thread readBackgroundThread = new Thread(threadStart);
            readBackgroundThread.SetApartmentState(ApartmentState.STA);
            readBackgroundThread.Start();
        }
        /// <summary>
        /// Same paging as backgroundGetAllBODs, reading sensor data in pages of 1000 into the
        /// sensor-query table.
        /// </summary>
        private void backgroundGetSensorData()
        {
            int valueCount = this.bacNetAdmin.GetSensorDataCount();
            if (valueCount < 1)
                return;
            bool doWork = true;
            //this is 0-based, not 1
            int start = 0;
            int count = 1000;
            DateTime startTime = DateTime.Now;
            Guid connId = this.bacNetAdmin.OpenMultiQueryConnection();
            while (doWork)
            {
                this.Log("requesting sensor data starting from " + start);
                List<List<object>> list = this.bacNetAdmin.GetSensorData(start, count, connId);
                object[,] valueArray = this.convertListToObjectArray(list);
                Dispatcher.Invoke(new handleDatabaseUpdateDelegate(handleDatabaseUpdateForSensorDataPage), start, valueArray, false);
                start = start + count;
                if (start >= valueCount)
                {
                    doWork = false;
                    object[,] lastArray = new object[0, 0];
                    Dispatcher.Invoke(new handleDatabaseUpdateDelegate(handleDatabaseUpdateForSensorDataPage), -1, lastArray, true);
                }
                Thread.Sleep(150);
            }
            this.bacNetAdmin.CloseMultiQueryConnection(connId);
            DateTime endTime = DateTime.Now;
            TimeSpan diff = endTime.Subtract(startTime);
            this.Log("Sensor data retrieved in " + diff.Seconds + "." + diff.Milliseconds + " secs     (" + valueCount + " values)");
        }
        private void handleDatabaseUpdateForSensorDataPage(int rangeStart, object[,] objectArray, bool autofitColumns)
        {
            // Same rules as handleDatabaseUpdateForBODPage, writing to the sensor-data table.
            bool first = (rangeStart == 0);
            int numObjectArrayRows = objectArray.GetUpperBound(0) + 1;
            if (numObjectArrayRows > 0 || autofitColumns)
            {
                excelUI.CreateOrUpdateVeoTable(ExcelVEOAddIn.BACnetAdmin.TABLE_ID_SensorData, "Sensor Query", objectArray, first, first, autofitColumns);
            }
            excelUI.BacNetTableSetup(ExcelVEOAddIn.BACnetAdmin.TABLE_ID_SensorData, this.bacNetAdmin);
        }

        public void RequestSelectObjectsOrTagInViewer(List<string> idStrList)
        {
            // Asks the viewer to select the given object ids, framing them when AutoFrame is on.
            M6Geometry.Utility.ExternalRequestHelperResult result = M6Geometry.Utility.ExternalRequestHelper.RequestSelectVeoIdList(idStrList, VEOEngine.LOCAL_VIEWER_URL, Guid.Empty.ToString(), _autoFrame, this.activeProjectGuid, Guid.Empty);
            if (result.Success)
            {
                this.Log(result.Response);
            }
            else
            {
                MessageBox.Show(result.ErrorMessage);
            }
        }
        public void RequestVisualReport(string reportName, string tagName, Dictionary<string, List<string>> d)
        {
            // Failures are shown to the user; success is not logged.
            M6Geometry.Utility.ExternalRequestHelperResult result = M6Geometry.Utility.ExternalRequestHelper.RequestApplyVisualReport(reportName, tagName, d, VEOEngine.LOCAL_VIEWER_URL, Guid.Empty.ToString());
            if (!result.Success)
            {
                MessageBox.Show(result.ErrorMessage);
            }
        }

        /// <summary>
        /// Clears pending diffs and the UI diff view but, unlike DiscardDiff, leaves the schema
        /// lists and sheets as they are.
        /// </summary>
        internal void ResetDiffManager()
        {
            diffManager.Reset();
            excelUI.ResetDiff();
        }

        public List<Guid> GetObjectPropertyIdListForPendingDeletes(Guid tableId)
        {
            // Delegates to the diff manager, which holds the pending deletes for the given table.
            return this.diffManager.GetObjectPropertyIdListForPendingDeletes(tableId);
        }

        /// <summary>
        /// These admin settings are passed straight to the UI and not stored by the engine.
        /// </summary>
        internal void SetAdminPreserveOnImport(bool p)
        {
            this.excelUI.SetAdminPreserveOnImport(p);
        }

        internal void SetAdminCanModifyReadOnly(bool p)
        {
            this.excelUI.SetAdminCanModifyReadOnly(p);
        }
        internal void SetShowLocationFields(bool p)
        {
            this.excelUI.SetShowLocationFields(p);
        }
    }
}
