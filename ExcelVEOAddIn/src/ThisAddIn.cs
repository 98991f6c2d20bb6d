/*
 * Acts as the add-in's central hub, linking Excel worksheets to record tables and to the COBie
 * sheets. Each bound worksheet sits in one of three maps: veoTableMap, keyed by the Guid stored in
 * the sheet's "VEOTableId" custom property; VeoConfigTableMap, keyed by name; and cobieTableMap,
 * keyed by the Sheets enum. Workbook sheet events are looked up in these maps and passed to the
 * matching table object. Login state, the active project, write permission and lazily created
 * manager objects are also kept here. Edits to tables and saved queries become ProjectDiff entries
 * in the ProjectDiffManager, which are later published through the network callback or discarded.
 * SetActiveProject empties every map and resets the managers, so any change of project has to go
 * through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Google.ProtocolBuffers;
using M6Geometry.Persistence;
using Microsoft.Office.Tools.Ribbon;
using m6pb_cs;
using M6Geometry;
using M6Geometry.ObjectProperties;
using SharedUI_CSharp;
using System.IO;
using Messenger_CSharp;
using System.Threading;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Scaffold_CSharp;
using ExcelVEOAddIn.Cx;
using Guid = System.Guid;
using Record = M6Geometry.ObjectProperties.Record;
using Util = m6pb_cs.Guid;

namespace ExcelVEOAddIn
{
  public partial class ThisAddIn : Scaffold_CSharp.Managers, Scaffold_CSharp.ProjectDiffManager.ProjectDiffManagerListener
  {
    /// <summary>
    /// Equals the number of members in Sheets (Information = 1 through Document = 13).
    /// CreateCobieDeliverable uses it as SheetsInNewWorkbook, so that worksheet indexes 1 to 13
    /// exist when initializeCobieWorksheets and formatAll look up each sheet by its enum value. If
    /// a member is added to Sheets without raising this count, that member has no sheet to name or
    /// format.
    /// </summary>
    const int NUMBER_OF_COBIE_WORKSHEETS = 13;

    #region Fields

    /// <summary>
    /// A static log4net logger named after this class. ThisAddIn_Startup applies the basic
    /// configuration only when the repository has not been configured yet.
    /// </summary>
    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Filled by the User getter the first time a login succeeds, and reused on every later read.
    /// handleAccessMessage copies the user's email into it.
    /// </summary>
    M6Geometry.Persistence.User _user = null;
    /// <summary>
    /// Captured in ThisAddIn_Startup as the dispatcher of the thread that runs startup, and exposed
    /// through the Dispatcher property.
    /// </summary>
    System.Windows.Threading.Dispatcher _dispatcher = null;
    /// <summary>
    /// Created on first read of pm and disposed in ThisAddIn_Shutdown. Shutdown reads this field
    /// instead of the property, so closing never creates a persistence manager.
    /// </summary>
    PersistenceManager _pm = null;
    /// <summary>
    /// Set in ThisAddIn_Startup from NetworkManagerCallback. Several methods call this field
    /// directly to publish or to announce a project change, so they depend on startup having
    /// already run.
    /// </summary>
    ExcelNetworkCallback networkCallback = null;
    /// <summary>
    /// An empty value means no cache directory has been chosen yet. getPMCacheDir fills it once and
    /// returns the stored name afterwards.
    /// </summary>
    private string veoCacheDirName = string.Empty;
    /// <summary>
    /// Maps each table Guid, the value written to a worksheet's "VEOTableId" custom property, to
    /// its VEOTable. Entries leave the map when their workbook closes, when RemoveVEOTable runs,
    /// when SheetActivate finds the worksheet gone, or when SetActiveProject clears the map.
    /// </summary>
    private Dictionary<Guid, VEOTable> veoTableMap = new Dictionary<Guid, VEOTable>();
    /// <summary>
    /// Keyed by table name. activeWorkbook_SheetChange finds an entry by taking a sheet name that
    /// contains "-Config" and removing that suffix's length from its end.
    /// </summary>
    public Dictionary<string, VEOConfigTable> VeoConfigTableMap = new Dictionary<string, VEOConfigTable>();
    /// <summary>
    /// Holds one COBieTable per Sheets member, filled by initializeCobieWorksheets. The COBie event
    /// handlers find an entry by parsing the sheet name as a Sheets member.
    /// </summary>
    private Dictionary<Sheets, ExcelVEOAddIn.COBie_Tables.COBieTable> cobieTableMap = new Dictionary<Sheets, ExcelVEOAddIn.COBie_Tables.COBieTable>();
    /// <summary>
    /// Maps object Guids to a flag. SetActiveProject empties it whenever the project changes.
    /// </summary>
    private Dictionary<Guid, bool> objectIsRoomVolumeMap = new Dictionary<Guid, bool>();
    /// <summary>
    /// The key is (record type name, query name) and the value is (query id, query). SaveQuery uses
    /// this map to tell an edit from a new query, and discardQueryChanges writes the saved
    /// originals back into it.
    /// </summary>
    internal Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, RecordQuery>> SavedQueryMap = new Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, RecordQuery>>();
    /// <summary>
    /// Holds the first version of each saved query edited since the last reset. SaveQuery adds a
    /// key only if it is not already present, so repeated edits keep the earliest original.
    /// discardQueryChanges copies these entries back into SavedQueryMap and empties this map.
    /// </summary>
    internal Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, RecordQuery>> OriginalForEditedSavedQueryMap = new Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, RecordQuery>>();
    /// <summary>
    /// Filled by RemoveQueries with Dictionary.Add, so removing the same key twice throws
    /// ArgumentException. discardQueryChanges re-adds every entry to the ribbon, and SaveQuery
    /// reuses an entry's id and query when a deleted name is saved again.
    /// </summary>
    internal Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, RecordQuery>> QueriesToBeDeleted = new Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, RecordQuery>>();
    /// <summary>
    /// Loaded from the last selected server setting at startup. The NetworkManager getter compares
    /// it with the current manager's Hostname and builds a new manager when they differ.
    /// </summary>
    internal string ServerUrl = "";
    /// <summary>
    /// Changed through AutoSelect, whose setter pushes the value to the ribbon. Writing this field
    /// directly would leave the ribbon showing the old state. The same applies to _autoFrame and
    /// AutoFrame.
    /// </summary>
    private bool _autoSelect;
    private bool _autoFrame;
    /// <summary>
    /// Starts as true, so auto-tag warnings are on until WarnOnAutoTag turns them off.
    /// </summary>
    private bool _warnOnAutoTag = true;
    internal bool AdminPreserveModificationDetails;
    internal bool AdminCanModifyReadOnly;
    internal bool ShowLocationIDFields;
    /// <summary>
    /// The workbook last treated as active, set at startup and by Application_WorkbookOpen so that
    /// each new candidate gets its event handlers attached.
    /// </summary>
    private Excel.Workbook _activeWorkbook = null;
    /// <summary>
    /// Records every workbook that addWorkbookEventHandlers has already wired. Without it, a second
    /// call for the same workbook would attach each handler again and every sheet event would be
    /// handled twice.
    /// </summary>
    private List<Excel.Workbook> _workbookEventHandlersAdded = new List<Excel.Workbook>();
    /// <summary>
    /// This control and its pane, like the Cx Phase Summary pair below, are created and hidden in
    /// ThisAddIn_Startup. They are null until startup has run.
    /// </summary>
    TaskPaneControl_CxDependencies taskPaneControl_CxDependencies;
    public TaskPaneControl_CxDependencies TaskPaneControl_CxDependencies
    {
      get { return taskPaneControl_CxDependencies; }
    }

    Microsoft.Office.Tools.CustomTaskPane taskPaneValue_CxDependencies;
    public Microsoft.Office.Tools.CustomTaskPane TaskPane_CxDependencies
    {
      get { return taskPaneValue_CxDependencies; }
    }

    ExcelVEOAddIn.Cx.TaskPaneControl_CxPhaseSummary taskPaneControl_CxPhaseSummary;
    public ExcelVEOAddIn.Cx.TaskPaneControl_CxPhaseSummary TaskPaneControl_CxPhaseSummary
    {
      get { return taskPaneControl_CxPhaseSummary; }
    }

    Microsoft.Office.Tools.CustomTaskPane taskPaneValue_CxPhaseSummary;
    public Microsoft.Office.Tools.CustomTaskPane TaskPane_CxPhaseSummary
    {
      get { return taskPaneValue_CxPhaseSummary; }
    }

    /// <summary>
    /// Null until the first SetActiveProject, which replaces a null argument with an empty
    /// ProjectInfo. ActiveVEOProjectRevision and GetProjectIdOrGroupId return Guid.Empty while it
    /// is null.
    /// </summary>
    private ProjectInfo activeVEOProject = null;
    /// <summary>
    /// Set by handleAccessMessage from the project's "Write" access groups, and read by
    /// CanUserWriteToProject.
    /// </summary>
    private bool canUserAccessProject = false;
    /// <summary>
    /// Once the user ticks the checkbox in any of the three CanUserWriteToProject warnings, this is
    /// set and all three warnings are skipped on later calls.
    /// </summary>
    private bool suppressCanUserWriteWarning = false;

    /// <summary>
    /// Created at startup as an ExcelProjectDiffManager, with this add-in registered as its
    /// listener so that ProjectDiffsUpdated runs when the diff list changes.
    /// </summary>
    private ProjectDiffManager projectDiffManager = null;
    public ProjectDiffManager ProjectDiffManager
    {
      get { return projectDiffManager; }
    }

    #region Network Fields
    private NetworkManager networkManager = null;
    public NetworkManager NetworkManager
    {
      // Builds a manager when none exists or when ServerUrl no longer matches its Hostname. A
      // logged-in old manager is stopped before it is replaced. For example, after ServerUrl
      // changes from server A to server B, the next read stops A's session and returns a new
      // manager for B. Many methods use the networkManager field instead of this property, so they
      // keep the old instance until this getter is read.
      get
      {
        if (networkManager == null || (networkManager != null && networkManager.Hostname != this.ServerUrl))
        {
          if (networkManager != null && networkManager.UserLoggedIn)
          {
            networkManager.Stop(false);
          }
          networkManager = new NetworkManager(this.ServerUrl, NetworkManagerCallback);
        }

        return networkManager;
      }
    }
    #endregion

    #region C# Plugin Fields
    /// <summary>
    /// Created at startup with a VEOExcelUI. Its viewer port is taken from settings only when that
    /// setting is not empty.
    /// </summary>
    private ExcelVEOEngine.VEOEngine veoEngine = null;
    public ExcelVEOEngine.VEOEngine VeoEngine { get { return veoEngine; } }

    #endregion

    /// <summary>
    /// Set by SheetDeactivate when the user leaves a sheet that is in veoTableMap. The next
    /// SheetActivate uses it to check whether that table's worksheet still exists in the active
    /// workbook, and then sets it back to Guid.Empty.
    /// </summary>
    private Guid lastDeactivatedTableId = Guid.Empty;

    #region Plugin Managers
    private PulseManager pulseManager = null;
    private RecordTableManager recordTableManager = null;
    private TeamManager teamManager = null;
    private UIManager uiManager = null;
    private ReportManager reportManager = null;
    private ImportHelper importHelper = null;
    private ExcelVEOAddIn.Cx.CxManager cxManager = null;
    private ExcelVEOAddIn.Cx.ChecklistManager checklistManager = null;
    private SpatialHierarchyManager spatialHierarchyManager = null;
    private ItemLinkManager itemLinkManager = null;

    public PulseManager PulseManager
    {
      // Each manager in this region is created on first read and reused afterwards. Unlike the
      // getters in the Get Managers region, these getters are not marked Synchronized.
      get
      {
        if (pulseManager == null)
        {
          pulseManager = new PulseManager();
        }

        return pulseManager;
      }
    }

    internal ExcelVEOAddIn.Cx.CxManager CxManager
    {
      get
      {
        if (cxManager == null)
        {
          cxManager = new ExcelVEOAddIn.Cx.CxManager();
        }
        return cxManager;
      }
    }

    internal ExcelVEOAddIn.Cx.ChecklistManager ChecklistManager
    {
      get
      {
        if (checklistManager == null)
        {
          checklistManager = new ExcelVEOAddIn.Cx.ChecklistManager();
        }
        return checklistManager;
      }
    }

    public SpatialHierarchyManager SpatialHierarchyManager
    {
      get
      {
        if (spatialHierarchyManager == null)
        {
          // The spatial hierarchy manager receives this add-in. ProcessSpatialHierarchy goes
          // through this property, so the manager exists before any path lookup.
          spatialHierarchyManager = new SpatialHierarchyManager(this);
        }
        return spatialHierarchyManager;
      }
    }

    public ItemLinkManager ItemLinkManager
    {
      get
      {
        if (itemLinkManager == null)
        {
          itemLinkManager = new ItemLinkManager(this);
        }
        return itemLinkManager;
      }
    }

    PersistenceManagerInterop persistenceManagerInterop = null;
    public PersistenceManagerInterop PersistenceManagerInterop
    {
      // Wraps pm, so the first read can trigger pm's cache directory choice and user login.
      get
      {
        if (persistenceManagerInterop == null)
        {
          persistenceManagerInterop = new PersistenceManagerInterop(pm);
        }
        return persistenceManagerInterop;
      }
    }

    public AttachmentManager AttachmentManager
    {
      get
      {
        return null;
      }
    }
    #endregion

    public Dispatcher Dispatcher { get { return _dispatcher; } }

    /// <summary>
    /// Registers ProcessSpatialHierarchy as the post-processor for three record types. It is called
    /// once, from ThisAddIn_Startup.
    /// </summary>
    private void RegisterRecordPostProcessors()
    {
      Record.RegisterRecordPostProcessor(TrackedIssueRecord.RecordMetadataId, ProcessSpatialHierarchy);
      Record.RegisterRecordPostProcessor(IntelChecklistRecord.RecordMetadataId, ProcessSpatialHierarchy);
      Record.RegisterRecordPostProcessor(IntelCxItemRecord.RecordMetadataId, ProcessSpatialHierarchy);
    }

    /// <summary>
    /// Fills the campus, building, level and room fields from the record's spatial hierarchy node.
    /// A missing node Guid is first written back as Guid.Empty, so the field always holds a value
    /// afterwards. The deprecated location Guid is only passed through as a second input to
    /// GetPathForNode. Path components go to the four fields in order, and fields without a
    /// component are set to "". For example, the path ["Main", "B2"] gives campus "Main", building
    /// "B2", and empty level and room. Components past the fourth are ignored.
    /// </summary>
    private void ProcessSpatialHierarchy(Record r)
    {
      //  check for setting spatial hierarchy fields
      FieldMetadata fmd = Record.GetFieldMetadata(r.GetRecordMetadata(), "FMD_SPATIAL_HIERARCHY");
      Guid node_id;
      if (r.GetField(fmd).HasValueGuid)
      {
        node_id = Util.Convert(r.GetField(fmd).ValueGuid);
      }
      else
      {
        node_id = Guid.Empty;
        r.SetField(fmd, r.GetField(fmd).SetValueGuid(Util.Convert(Guid.Empty)));
      }
      fmd = Record.GetFieldMetadata(r.GetRecordMetadata(), "FMD_SPATIAL_NODE_LOCATION");
      Guid deprecated_location_id = (r.GetField(fmd).HasValueGuid)
        ? Util.Convert(r.GetField(fmd).ValueGuid)
        : Guid.Empty;
      List<string> pathComponents = SpatialHierarchyManager.GetPathForNode(node_id, deprecated_location_id);
      List<FieldMetadata> fmds = new List<FieldMetadata>();
      fmd = Record.GetFieldMetadata(r.GetRecordMetadata(), "FMD_CAMPUS");
      fmds.Add(fmd);
      fmd = Record.GetFieldMetadata(r.GetRecordMetadata(), "FMD_BUILDING");
      fmds.Add(fmd);
      fmd = Record.GetFieldMetadata(r.GetRecordMetadata(), "FMD_LEVEL");
      fmds.Add(fmd);
      fmd = Record.GetFieldMetadata(r.GetRecordMetadata(), "FMD_ROOM");
      fmds.Add(fmd);
      // The index pairs each field with the path component at the same depth: index 0 is campus
      // and index 3 is room.
      for (int i = 0; i < fmds.Count; i++)
      {
        Field.Builder field = r.GetField(fmds[i]);
        if (i < pathComponents.Count)
        {
          field.ValueString = pathComponents[i];
        }
        else
        {
          field.ValueString = "";
        }
        r.SetField(fmds[i], field);
      }
    }

    /// <summary>
    /// Returns the engine's constant local viewer URL. QuerySceneGraphNodes sends its tag request
    /// to this URL.
    /// </summary>
    public string GetLocalViewerURL()
    {
      return ExcelVEOEngine.VEOEngine.LOCAL_VIEWER_URL;
    }

    /// <summary>Reports the tags of the scene nodes selected in the local viewer (TaskPaneControl's Query Tags).</summary>
    public void QuerySceneGraphNodes()
    {
      // On success the response text goes to the status bar; on failure the error message does.
      // Either way the text also reaches the log through ReportStatus.
      M6Geometry.Utility.ExternalRequestHelperResult result = M6Geometry.Utility.ExternalRequestHelper.RequestGetSelectedTags(GetLocalViewerURL(), Guid.Empty.ToString());
      ReportStatus(result.Success ? result.Response : result.ErrorMessage);
    }

    /// <summary>
    /// Registered in InternalStartup. It disposes the persistence manager and stops the network
    /// manager without the flag that Stop takes. It uses the fields directly, so a manager that was
    /// never created is not created here.
    /// </summary>
    private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
    {
      if (_pm != null)
      {
        ((IDisposable)_pm).Dispose();
      }
      if (networkManager != null)
      {
        networkManager.Stop(false);
      }
      logger.Info("-------- ThisAddIn_Shutdown() --------");
      logger.Info("--------------------------------------\r\n\r\n");
    }

    internal bool AutoSelect
    {
      get { return _autoSelect; }
      // The setter requires Globals.Ribbons to be loaded, because it always forwards the new value
      // to ManageTaskPaneRibbon.
      set { _autoSelect = value; Globals.Ribbons.ManageTaskPaneRibbon.SetAutoSelect(_autoSelect); }
    }

    internal bool AutoFrame
    {
      get { return _autoFrame; }
      set { _autoFrame = value; Globals.Ribbons.ManageTaskPaneRibbon.SetAutoFrame(_autoFrame); }
    }

    #region AutoTag Settings
    internal bool WarnOnAutoTag
    {
      get { return _warnOnAutoTag; }
      set { _warnOnAutoTag = value; Globals.Ribbons.ManageTaskPaneRibbon.SetWarnAutoTag(_warnOnAutoTag); }
    }
    /// <summary>
    /// Listener callback from ProjectDiffManager. Only the most recent diff's summary is shown:
    /// with three diffs, diffList[2].SummaryText reaches the status bar. The ribbon's pending flag
    /// is true exactly when at least one diff exists.
    /// </summary>
    public void ProjectDiffsUpdated(ProjectDiffManager projectDiffManager)
    {
      List<ProjectDiff> diffList = projectDiffManager.DiffList;
      int diffCount = diffList.Count;

      if (diffCount > 0)
      {
        ProjectDiff diff = diffList[diffCount - 1];
        this.ReportStatus(diff.SummaryText);
      }

      Globals.Ribbons.ManageTaskPaneRibbon.SetDiffPending((diffCount > 0) ? true : false);
    }
    #endregion

    bool _updatePending;
    
    #region Update Pending
    /// <summary>
    /// Every assignment is forwarded to the ribbon's update-pending indicator. Update sets it to
    /// false after each branch that handles the pending changes.
    /// </summary>
    internal bool UpdatePending
    {
      get { return _updatePending; }
      set
      {
        _updatePending = value;
        Globals.Ribbons.ManageTaskPaneRibbon.SetUpdatePending(_updatePending);
      }
    }
    
    #endregion

    #region Uprev from VEO 8.2 C# to 2.0
    public VEOTable CreateOrUpdateVEOTable(Guid tableId, string tableName, List<Record> objectPropertyList, bool replaceTable)
    {
      VEOTable veoTable = getVeoTable(tableId, tableName);
      MessageBox.Show("This feature is currently disabled");
      return veoTable;
    }

    /// <summary>
    /// Calls the full overload with userTriggerQueryCheck set to false, so the table is always
    /// brought to the front.
    /// </summary>
    public VEOTable CreateOrUpdateVEOTableOptimized(RecordMetadata rmd, List<Record> records, bool replaceTable)
    {
      return CreateOrUpdateVEOTableOptimized(rmd, records, replaceTable, false);
    }

    /// <summary>
    /// Converts the metadata id into the table key and creates the worksheet if needed.
    /// ActiveMetadata is set before UpdateOptimized, so the update sees the new metadata. With
    /// userTriggerQueryCheck set, the sheet comes to the front only when the diff manager reports
    /// that the query was triggered by the user for this metadata.
    /// </summary>
    public VEOTable CreateOrUpdateVEOTableOptimized(RecordMetadata rmd, List<Record> records, bool replaceTable, bool userTriggerQueryCheck)
    {
      Guid tableId = Util.Convert(rmd.Id);
      VEOTable veoTable = getVeoTable(tableId, rmd.RecordTypeName);
      veoTable.ActiveMetadata = rmd;
      veoTable.UpdateOptimized(rmd, records, replaceTable);
      if (!userTriggerQueryCheck || Globals.ThisAddIn.ProjectDiffManager.CheckUserTriggeredQuery(rmd))
      {
        veoTable.BringToFront();
      }
      return veoTable;
    }

    /// <summary>
    /// Gets or creates the table like the other overloads, then passes the raw 2-D array to
    /// VEOTable.Update along with the header and auto-fit flags.
    /// </summary>
    public VEOTable CreateOrUpdateVEOTable(Guid tableId, string tableName, object[,] objectArray, bool replaceTable, bool firstRowIsHeader, bool autoFitColumns)
    {
      VEOTable veoTable = getVeoTable(tableId, tableName);
      veoTable.Update(objectArray, replaceTable, firstRowIsHeader, autoFitColumns);
      return veoTable;
    }

    /// <summary>
    /// Identifies this client to the server as EXCEL, with the major, minor and build numbers of
    /// this add-in's assembly version. The revision number is not sent.
    /// </summary>
    public Messenger_CSharp.NetworkManager.ClientInfo GetClientInfo()
    {
      Messenger_CSharp.NetworkManager.ClientInfo clientInfo = new Messenger_CSharp.NetworkManager.ClientInfo();
      clientInfo.ClientType = m6pb_cs.ClientType.Types.ClientTypeEnum.EXCEL;
      System.Version version = typeof(ThisAddIn).Assembly.GetName().Version;
      clientInfo.VersionMajor = version.Major;
      clientInfo.VersionMinor = version.Minor;
      clientInfo.VersionBuild = version.Build;
      return clientInfo;
    }

    internal void AskUserToSelectVEOProjectUsingLocalPM()
    {
    }

    /// <summary>
    /// Logs in through the networkManager field when needed, and returns if login still fails.
    /// Pending diffs trigger the save-or-discard prompt before the project list is shown. If the
    /// dialog is cancelled it returns null, and SetActiveProject then installs an empty project, so
    /// cancelling also clears the current project.
    /// </summary>
    internal void AskUserToSelectVEOProject()
    {
      if (!networkManager.UserLoggedIn)
      {
        networkManager.AuthenticateUser(GetClientInfo());
      }
      if (!networkManager.UserLoggedIn)
      {
        return;
      }
      if (projectDiffManager.HasPendingProjectDiffs)
      {
        promptToSaveOrDiscardPendingProjectDiffs();
      }
      ProjectInfo projectInfo = ShowProjectSelectionDialog(networkManager.ProjectList, false);
      SetActiveProject(projectInfo, false);
    }

    private void promptToSaveOrDiscardPendingProjectDiffs()
    {
      // "Yes" sends a publish request. "No" does nothing here; both callers go on to
      // SetActiveProject, which resets the diff manager.
      DialogResult result = MessageBox.Show(
        "You have unsaved database updates.  Click 'Yes' to save these changes, or 'No' to discard them.",
        "Save pending updates?",
        MessageBoxButtons.YesNo);
      if (result == DialogResult.Yes)
      {
        networkCallback.SendPublishRequest();
      }
    }

    /// <summary>
    /// The column count is taken from the first row. For example, [[1, 2], [3, 4]] becomes a 2×2
    /// array. An empty list gives a 0×0 array. A row shorter than the first throws
    /// ArgumentOutOfRangeException, and extra cells in longer rows are dropped.
    /// </summary>
    public object[,] convertListToObjectArray(List<List<object>> list)
    {
      int rowCount = list.Count;
      int columnCount = 0;
      if (list.Count > 0)
      {
        columnCount = list[0].Count;
      }
      object[,] objectArray = new object[rowCount, columnCount];
      for (int row = 0; row < rowCount; row++)
      {
        for (int column = 0; column < columnCount; column++)
        {
          objectArray[row, column] = list[row][column];
        }
      }
      return objectArray;
    }

    public ReadOnlyCollection<VEOTable> VEOTables
    {
      // Returns a snapshot copy, so tables added or removed later do not show up in a collection
      // that has already been returned.
      get { return new ReadOnlyCollection<VEOTable>(veoTableMap.Values.ToList()); }
    }

    /// <summary>
    /// Searches linearly by ActiveMetadata.RecordTypeName and returns the first match in dictionary
    /// enumeration order, or null if there is none.
    /// </summary>
    internal VEOTable getVeoTable(string tableName)
    {
      foreach (KeyValuePair<Guid, VEOTable> kvp in this.veoTableMap)
      {
        VEOTable vt = kvp.Value;
        if (vt.ActiveMetadata.RecordTypeName == tableName)
        {
          return vt;
        }
      }

      return null;
    }

    /// <summary>
    /// Returns null for an unknown id and never creates a table. The two-argument overload is the
    /// one that creates.
    /// </summary>
    public VEOTable getVeoTable(Guid tableId)
    {
      bool found = veoTableMap.ContainsKey(tableId);
      if (found)
      {
        return veoTableMap[tableId];
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// For an unknown id, this uses the active workbook, or adds and activates a new one when no
    /// workbook is open. It wires that workbook's events, adds a worksheet and tags it with the
    /// "VEOTableId" custom property. That tag is what GetTableId reads in every sheet event
    /// handler, so a sheet without it is never routed to its table.
    /// </summary>
    public VEOTable getVeoTable(Guid tableId, string tableName)
    {
      bool found = veoTableMap.ContainsKey(tableId);

      if (found)
      {
        return veoTableMap[tableId];
      }
      else
      {
        Excel.Workbook workbook = Application.ActiveWorkbook;
        if (workbook == null)
        {
          workbook = Application.Workbooks.Add(missing);
          workbook.Activate();
        }

        addWorkbookEventHandlers(workbook);

        Excel.Worksheet worksheet = workbook.Worksheets.Add(
          missing,
          missing,
          missing,
          missing
        ) as Excel.Worksheet;

        worksheet.CustomProperties.Add("VEOTableId", tableId.ToString());

        // if table name is too long, excel doesn't like it.  
        // This will truncate it as needed.
        if (tableName.Length > 30)
        {
          // A 35-character name keeps only its first 30 characters. Both the worksheet and the
          // VEOTable get the shortened name, while the map key stays tableId.
          tableName = tableName.Substring(0, 30);
        }
        

        Scaffold_CSharp.ExcelUtil.ApplyNameToWorksheet(tableName, worksheet);

        VEOTable  veoTable = new VEOTable(tableId, tableName, worksheet);

        veoTableMap[tableId] = veoTable;

        return veoTable;
      }
    }

    /// <summary>
    /// Returns the active VEOTable or null if the active worksheet is no VEO Table.
    /// </summary>
    /// <returns>the active table or null</returns>
    public VEOTable GetActiveVeoTable()
    {
      // When the active sheet is not a Worksheet, the cast yields null. GetTableId then catches
      // the resulting exception, reports it to the status bar and returns Guid.Empty, so this
      // method returns null.
      Excel.Workbook workbook = Application.ActiveWorkbook;
      Excel.Worksheet worksheet = workbook.ActiveSheet as Excel.Worksheet;
      Guid tableId = GetTableId(worksheet);

      if (Guid.Empty.Equals(tableId)) // is not a veo table
      {
        return null;
      }

      bool found = veoTableMap.ContainsKey(tableId);

      if (found)
      {
        return veoTableMap[tableId];
      }
      return null;
    }

    public ExcelVEOAddIn.COBie_Tables.COBieTable GetActiveCOBieTable()
    {
      Excel.Workbook workbook = Application.ActiveWorkbook;
      Excel.Worksheet worksheet = workbook.ActiveSheet as Excel.Worksheet;

      // The sheet name must match a Sheets member name exactly, because Enum.IsDefined with a
      // string is case-sensitive. "Floor" maps to Sheets.Floor, while "floor" returns null.
      String wks_name = worksheet.Name;
      if (!Enum.IsDefined(typeof(Sheets), wks_name))
      {
        return null;
      }
      Sheets wks = (Sheets)Enum.Parse(typeof(Sheets), wks_name);
      if (cobieTableMap.ContainsKey(wks))
      {
        return cobieTableMap[wks];
      }
      return null;
    }

    private void Application_WorkbookBeforeSave(Excel.Workbook Wb, bool SaveAsUI, ref bool Cancel)
    {
    }

    private void Application_WorkbookBeforeClose(Excel.Workbook Wb, ref bool Cancel)
    {
      // Collects every table and config table whose worksheet belongs to the closing workbook, so
      // that both maps can be pruned together after one confirmation.
      int numberWorkbooks = Application.Workbooks.Count;

      List<VEOTable> tableDependencies = new List<VEOTable>();
      List<VEOConfigTable> configDependencies = new List<VEOConfigTable>();
      foreach (Excel.Worksheet worksheet in Wb.Worksheets)
      {
        foreach (VEOTable veoTable in veoTableMap.Values)
        {
          if (worksheet.Equals(veoTable.Worksheet))
          {
            tableDependencies.Add(veoTable);
          }
        }
        foreach (VEOConfigTable veoConfigTable in VeoConfigTableMap.Values)
        {
          if (worksheet.Equals(veoConfigTable.Worksheet))
          {
            configDependencies.Add(veoConfigTable);
          }
        }
      }

      if (tableDependencies.Count > 0 || configDependencies.Count > 0)
      {
        DialogResult dr = MessageBox.Show(
          "You have open VEO Tables in a workbook you are closing. Would you like to continue?",
          "VEO Excel Plugin",
          MessageBoxButtons.YesNo);
        // Answering No cancels the close and leaves both maps unchanged.
        if (dr == DialogResult.No)
        {
          Cancel = true;
          return;
        }

        foreach (VEOTable veoTable in tableDependencies)
        {
          veoTableMap.Remove(veoTable.TableId);
        }
        foreach (VEOConfigTable veoConfigTable in configDependencies)
        {
          VeoConfigTableMap.Remove(veoConfigTable.TableName);
        }
      }
      
      // The closing workbook is still counted at this point, so a count of 1 means the last
      // workbook is closing. With two open workbooks, closing one does not reset. The reset call
      // passes false, so pending diffs still trigger the save prompt.
      if (Application.Workbooks.Count == 1)
      {
        Reset(false);
      }

      // This handler sets Cancel to false whenever it gets this far, which lets the close go
      // ahead.
      Cancel = false;
    }

    private void Application_WorkbookOpen(Excel.Workbook Wb)
    {
      // The candidate is Application.ActiveWorkbook at the moment of the event, not the Wb
      // argument. addWorkbookEventHandlers still skips any workbook it has already wired.
      Excel.Workbook newActiveWorkbookCandidate = Application.ActiveWorkbook;
      if(_activeWorkbook == null || newActiveWorkbookCandidate != _activeWorkbook)
      {
        _activeWorkbook = newActiveWorkbookCandidate;
        addWorkbookEventHandlers(_activeWorkbook);
      }
    }

    private void activeWorkbook_SheetSelectionChange(object sheet, Excel.Range Target)
    {
      Excel.Worksheet worksheet = sheet as Excel.Worksheet;
      Guid tableId = GetTableId(worksheet);

      if (Guid.Empty.Equals(tableId)) // is not a veo table
      {
        return;
      }

      bool found = veoTableMap.ContainsKey(tableId);

      if (found)
      {
        // The selection event is routed only when the sheet's "VEOTableId" property maps to an
        // open table.
        veoTableMap[tableId].HandleSheetSelectionChange(Target);
      }
    }

    private void activeWorkbook_SheetChange(object sheet, Excel.Range Target)
    {
      Excel.Worksheet worksheet = sheet as Excel.Worksheet;
      // Config sheets are checked first, because a sheet handled here returns before the table
      // lookup. The suffix is removed by length from the end. For example, "Rooms-Config" becomes
      // "Rooms". "A-Config-x" becomes "A-C", which matches no entry, so that sheet falls through
      // to the table lookup.
      if (worksheet.Name.Contains("-Config"))
      {
        String name = worksheet.Name.Remove(worksheet.Name.Length - "-Config".Length);
        if (VeoConfigTableMap.Keys.Contains(name))
        {
          VeoConfigTableMap[name].HandleSheetChange(Target);
          return;
        }
      }

      Guid tableId = GetTableId(worksheet);

      if (Guid.Empty.Equals(tableId)) // is not a veo table
      {
        return;
      }

      bool found = veoTableMap.ContainsKey(tableId);

      if (found)
      {
        veoTableMap[tableId].HandleSheetChange(Target);
      }
    }

    private void activeWorkbook_SheetBeforeDoubleClick(object sheet, Excel.Range Target, ref bool Cancel)
    {
      Excel.Worksheet worksheet = sheet as Excel.Worksheet;
      Guid tableId = GetTableId(worksheet);

      if (Guid.Empty.Equals(tableId)) // is not a veo table
      {
        return;
      }

      bool found = veoTableMap.ContainsKey(tableId);

      if (found)
      {
        // Cancel is passed by reference, so the table can stop Excel's default double-click
        // action.
        veoTableMap[tableId].HandleDoubleClick(Target, ref Cancel);
      }
    }

    private void activeWorkbook_SheetDeactivate(object sheet)
    {
      Excel.Worksheet worksheet = sheet as Excel.Worksheet;
      Guid tableId = GetTableId(worksheet);

      if (Guid.Empty.Equals(tableId)) // is not a veo table
      {
        return;
      }

      bool found = veoTableMap.ContainsKey(tableId);

      if (found)
      {
        // Only sheets that belong to a table in veoTableMap are remembered. SheetActivate returns
        // at once for every other sheet.
        lastDeactivatedTableId = tableId;
      }
    }

    private void activeWorkbook_SheetActivate(object sheet)
    {
      // Nothing is checked unless the sheet deactivated just before this one belonged to a table.
      if (Guid.Empty.Equals(lastDeactivatedTableId))
      {
        // activating a non-VDB sheet
        return;
      }
      VEOTable veoTable;
      if (!veoTableMap.TryGetValue(lastDeactivatedTableId, out veoTable) || veoTable == null)
      {
        return;
      }
      Excel.Workbook workbook = Application.ActiveWorkbook;
      bool found = false;
      // Compares the remembered table's worksheet with each sheet of the active workbook. If none
      // matches, the table's entry is removed, so a deleted table sheet drops out of veoTableMap.
      foreach (Excel.Worksheet worksheet in workbook.Worksheets)
      {
        if (veoTable.Worksheet.Equals(worksheet))
        {
          found = true;
          break;
        }
      }
      if (!found)
      {
        veoTableMap.Remove(lastDeactivatedTableId);
      }
      // Cleared on every path that reaches here, so each deactivation is checked only once.
      lastDeactivatedTableId = Guid.Empty;
    }

    private void cobieWorkbook_SheetSelectionChange(object sheet, Excel.Range Target)
    {
      Excel.Worksheet worksheetRef = sheet as Excel.Worksheet;
      // All three COBie handlers route by the sheet name parsed as a Sheets member. Sheets with
      // any other name are ignored.
      if (!Enum.IsDefined(typeof(Sheets), worksheetRef.Name))
      {
        return;
      }
      Sheets wks = (Sheets)Enum.Parse(typeof(Sheets), worksheetRef.Name);

      if (cobieTableMap.ContainsKey(wks))
      {
        cobieTableMap[wks].HandleSheetSelectionChange(Target);
      }
    }

    private void cobieWorkbook_SheetChange(object sheet, Excel.Range Target)
    {
      Excel.Worksheet worksheetRef = sheet as Excel.Worksheet;
      if (!Enum.IsDefined(typeof(Sheets), worksheetRef.Name))
      {
        return;
      }
      Sheets wks = (Sheets)Enum.Parse(typeof(Sheets), worksheetRef.Name);
      if (cobieTableMap.ContainsKey(wks))
      {
        cobieTableMap[wks].HandleSheetChange(Target);
      }
    }

    private void cobieWorkbook_SheetBeforeDoubleClick(object sheet, Excel.Range Target, ref bool Cancel)
    {
      Excel.Worksheet worksheetRef = sheet as Excel.Worksheet;
      if (!Enum.IsDefined(typeof(Sheets), worksheetRef.Name))
      {
        return;
      }
      Sheets wks = (Sheets)Enum.Parse(typeof(Sheets), worksheetRef.Name);
      if (cobieTableMap.ContainsKey(wks))
      {
        cobieTableMap[wks].HandleDoubleClick(Target, ref Cancel);
      }
    }

    /// <summary>
    /// Walks the worksheet's custom properties (indexed from 1) and parses the first one named
    /// "VEOTableId". A sheet without that property gives Guid.Empty. A value that is not a Guid,
    /// such as "not-a-guid", raises FormatException, which is caught, written to the status bar,
    /// and turned into Guid.Empty.
    /// </summary>
    public Guid GetTableId(Excel.Worksheet worksheet)
    {
      try
      {
        string tableIdString = string.Empty;
        for (int i = 1; i <= worksheet.CustomProperties.Count; i++)
        {
          if (worksheet.CustomProperties[i].Name == "VEOTableId")
          {
            tableIdString = worksheet.CustomProperties[i].Value.ToString();
            break;
          }
        }

        if (tableIdString.Equals(string.Empty))
        {
          return Guid.Empty;
        }
        Guid tableId = new Guid(tableIdString);

        return tableId;
      }
      catch (Exception ex)
      {
        ReportStatus(ex.ToString());
      }

      return Guid.Empty;
    }
    #endregion

    #region VEO Plugin Code

    #region Data Access Fields
    /// <summary>
    /// This is a friendly wrapper for PM.GetCurrent(...)
    /// It will authenticate the user if no user is logged in.
    /// </summary>
    public PersistenceManager pm
    {
      // The first read builds a PersistenceManager_SQL from getPMCacheDir and User. That read can
      // open the cache directory chooser, log the user in, or throw ApplicationException or
      // LoginException.
      get
      {
        if (_pm == null)
        {
          _pm = new PersistenceManager_SQL(getPMCacheDir(), User);
        }
        return _pm;
      }
    }

    /// <summary>
    /// The choice depends on how many valid directories exist. With one, it is used directly. With
    /// several, the chooser dialog picks one. With none, ApplicationException is thrown. The chosen
    /// name is stored, so the dialog appears at most once per stored choice.
    /// </summary>
    private String getPMCacheDir()
    {
      if (veoCacheDirName.Equals(string.Empty))
      {
        List<string> veoCacheDirs = CacheDirSelectorForm.GetValidVEOCacheDirectories();

        if (veoCacheDirs.Count == 1)
        {
          veoCacheDirName = veoCacheDirs[0];
        }
        else if (veoCacheDirs.Count > 1)
        {
          CacheDirSelectorForm chooser = new CacheDirSelectorForm();
          chooser.SetCacheDirNames(veoCacheDirs);
          chooser.ShowDialog();

          veoCacheDirName = chooser.SelectedCacheDirectoryName;
        }
        else
        {
          throw new ApplicationException("No valid VEO cache directory located");
        }
      }

      return veoCacheDirName;
    }

    public M6Geometry.Persistence.User User
    {
      // Authenticates through the networkManager field only while no user is cached. A user is
      // built only if that login succeeds. Otherwise LoginException is thrown, so callers never
      // receive null.
      get
      {
        if (_user == null)
        {
          networkManager.AuthenticateUser(GetClientInfo());

          if (networkManager.UserLoggedIn)
          {
            _user = new M6Geometry.Persistence.User();
            _user.FromProtoBuf(networkManager.User);
          }
        }

        if (_user == null)
        {
          throw new LoginException("User not logged in.");
        }

        return _user;
      }
    }
    #endregion

    #region Network Callback
    //Callback object
    public NetworkManagerCallback NetworkManagerCallback
    {
      // Synchronized on an instance member locks this object for the duration of the getter, so
      // concurrent first reads create a single callback. The getters in the next region follow the
      // same pattern.
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      get
      {
        if (networkCallback == null)
        {
          networkCallback = new ExcelNetworkCallback();
        }
        return networkCallback;
      }
    }
    #endregion

    #region Get Managers
    public RecordTableManager RecordTableManager
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      get
      {
        if (recordTableManager == null)
        {
          // Returns the Excel-specific ExcelRecordTableManager and passes it this add-in.
          recordTableManager = new ExcelRecordTableManager(this);
        }
        return recordTableManager;
      }
    }

    public TeamManager TeamManager
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      get
      {
        if (teamManager == null)
        {
          teamManager = new TeamManager(this);
        }
        return teamManager;
      }
    }

    public UIManager UIManager
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      get
      {
        if (uiManager == null)
        {
          uiManager = new UIManager();
        }
        return uiManager;
      }
    }

    public ReportManager ReportManager
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      get
      {
        if(reportManager == null)
        {
          reportManager = new ReportManager();
        }
        return reportManager;
      }
    }

    internal ImportHelper ImportHelper
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      get
      {
        if (importHelper == null)
        {
          importHelper = new ImportHelper();
        }
        return importHelper;
      }
    }
    #endregion

    #region Access Message Handling
    /// <summary>
    /// TeamManager is updated first, so GetUserForUserId can find the current user's record. When
    /// that record has an email, the email is pushed to the cached user, the network manager and
    /// the UI manager.
    /// </summary>
    internal void handleAccessMessage(m6pb_cs.Msg_Access accessMessage)
    {
      AccessListResponse accessListResponse = accessMessage.AccessListResponse;

      TeamManager.HandleAccessMessage(accessMessage);

      Guid userId = Util.Convert(networkManager.User.UserId);
      M6Geometry.Persistence.User thisUser = TeamManager.GetUserForUserId(userId);

      if (thisUser != null && thisUser.UserEmail != null && thisUser.UserEmail.Length > 0)
      {
        if (_user != null)
        {
          _user.UserEmail = thisUser.UserEmail;
        }
        Globals.ThisAddIn.NetworkManager.WorkaroundToSetCurrentUsersEmail(thisUser.UserEmail);
        Globals.ThisAddIn.UIManager.ResetWithUserEmail();
      }

      //allow user to write if they are in the AccessGroup that contains:
      //  referent_id = ActiveVEOProjectIdOrGroupId
      //  and name endsWith "Write"
      AccessGroup ag = null;
      Dictionary<m6pb_cs.Guid, AccessGroup> agMap = new Dictionary<m6pb_cs.Guid, AccessGroup>();
      List<m6pb_cs.Guid> agIdList = new List<m6pb_cs.Guid>();

      // A group counts as a write group only when its ReferentId equals the active project or
      // group id and its name ends with "Write". A USER-type write group grants access at once if
      // it lists the user. Otherwise its subgroup ids are queued. Every other group is indexed by
      // id so the queued subgroups can be resolved.
      for (int i = 0; i < accessListResponse.AccessGroupCount; i++)
      {
        ag = accessListResponse.AccessGroupList[i];

        if ((Util.Convert(ag.ReferentId) == ActiveVEOProjectIdOrGroupId)
          && (ag.Name.EndsWith("Write")))
        {
          if (ag.AccessGroupType == EditAccessGroup.Types.AccessGroupType.USER)
          {
            for (int j = 0; j < ag.UserIdCount; j++)
            {
              if (ag.UserIdList[j].Equals(networkManager.User.UserId))
              {
                canUserAccessProject = true;
                return;
              }
            }

            for (int j = 0; j < ag.SubGroupIdCount; j++)
            {
              agIdList.Add(ag.GetSubGroupId(j));
            }
          }
        }
        else
        {
          // Dictionary.Add throws ArgumentException if two groups in the response share an id.
          agMap.Add(ag.Id, ag);
        }
      }

      // Only one level of subgroups is checked, and only among groups that are not write groups.
      // For example, if "ProjWrite" lists subgroup S and S lists the user, the result is true. A
      // subgroup of S is not searched.
      for (int i = 0; i < agIdList.Count; i++)
      {
        if (!agMap.TryGetValue(agIdList[i], out ag))
        {
          continue;
        }
        for (int j = 0; j < ag.UserIdCount; j++)
        {
          if (ag.UserIdList[j].Equals(networkManager.User.UserId))
          {
            canUserAccessProject = true;
            return;
          }
        }
      }

      // Reached only when no direct or subgroup membership was found, so a previous true value is
      // replaced by false.
      canUserAccessProject = false;
    }

    /// <summary>
    /// Three checks run in order: a read-only account, project write membership, and role
    /// permission. The first failure returns false and shows its own warning, so one call shows at
    /// most one message box. Any ticked checkbox silences all three warnings.
    /// </summary>
    public bool CanUserWriteToProject()
    {
      if (networkManager.User.IsReadOnly)
      {
        if (suppressCanUserWriteWarning)
        {
          // do not show msg box
        }
        else
        {
          SharedUI_CSharp.MessageBoxWithCheckbox mbc = new MessageBoxWithCheckbox("Your VEO user account is Read-Only. Your changes will not be saved.");
          mbc.ShowDialog();
          if (mbc.IsChecked)
          {
            suppressCanUserWriteWarning = true;
          }
        }
        return false;
      }

      if (!canUserAccessProject)
      {
        if (suppressCanUserWriteWarning)
        {
          // do not show msg box
        }
        else
        {
          SharedUI_CSharp.MessageBoxWithCheckbox mbc = new MessageBoxWithCheckbox("You don't have Write Access to this project. Your changes will not be saved.");
          mbc.ShowDialog();
          if (mbc.IsChecked)
          {
            suppressCanUserWriteWarning = true;
          }
        }
        return false;
      }

      if (!this.UIManager.CurrentUserRoleCanUpdateDatabase())
      {
        if (suppressCanUserWriteWarning)
        {
          // do not show msg box
        }
        else
        {
          SharedUI_CSharp.MessageBoxWithCheckbox mbc = new MessageBoxWithCheckbox("Your project role does not allow updating this project. Your changes will not be saved.");
          mbc.ShowDialog();
          if (mbc.IsChecked)
          {
            suppressCanUserWriteWarning = true;
          }
        }
        return false;
      }

      return true;
    }
    #endregion

    #region Login and Project Selection
    /// <summary>
    /// Opens a temporary persistence manager with an empty User, disposed by the using block, and
    /// shows the login form up to three times. OK with a user returns that user. OK without one
    /// shows a retry message. Cancel returns null at once. Any other result just loops. After three
    /// attempts it returns null.
    /// </summary>
    M6Geometry.Persistence.User authenticateUserUsingLocalPM()
    {
      M6Geometry.Persistence.User returnValue = new M6Geometry.Persistence.User();
      using (PersistenceManager pmTmp = new PersistenceManager_SQL(getPMCacheDir(), returnValue))
      {
        LoginForm form = new LoginForm(pmTmp);

        const int numAttempts = 3;
        for (int i = 0; i < numAttempts; i++)
        {
          DialogResult dr = form.ShowDialog();
          if (dr == DialogResult.OK)
          {
            if (form.User != null)
            {
              return form.User;
            }
            else
            {
              MessageBox.Show("Please try again.", "Authentication Failed");
            }
          }
          else if (dr == DialogResult.Cancel)
          {
            return null;
          }
        }
      }

      return null;
    }

    public List<string> GetProjectListUsingLocalPM(out List<M6Geometry.Persistence.PersistenceManagerItem> pmItemListOut)
    {
      // get all projects in the PM
      List<PersistenceManagerItem> pmItemList = pm.GetProjectList(User); // this uses local PM
      // Keeps one item per project id. A later entry replaces the stored one only when its
      // timestamp compares strictly greater, so with equal timestamps the first one seen is kept.
      Dictionary<Guid, PersistenceManagerItem> veoProjectMap = new Dictionary<Guid, PersistenceManagerItem>();
      foreach (PersistenceManagerItem pmItem in pmItemList)
      {
        if (!veoProjectMap.ContainsKey(pmItem.id))
        {
          veoProjectMap.Add(pmItem.id, pmItem);
        }
        else // if we already have a project with with the same id
        {
          // check if the timestamp is later than the project we have on record
          if (pmItem.timestamp.CompareTo(veoProjectMap[pmItem.id].timestamp) > 0)
          {
            // remove and replace the project with this new one
            veoProjectMap.Remove(pmItem.id);
            veoProjectMap.Add(pmItem.id, pmItem);
          }
        }
      }

      List<string> projectNames = new List<string>();
      pmItemListOut = new List<PersistenceManagerItem>();
      // Each kept item loads its project to read the name. The names list and pmItemListOut are
      // filled in the same order, so index i in one matches index i in the other.
      foreach (PersistenceManagerItem pmItem in veoProjectMap.Values)
      {
        Project project = (Project)pm.LoadProject(pmItem.id, pmItem.version, User);
        projectNames.Add(project.Name);
        pmItemListOut.Add(pmItem);
      }
      return projectNames;
    }

    public ProjectInfo ActiveVEOProject { get { return activeVEOProject; } }

    public Guid ActiveVEOProjectRevision 
    {
      // Returns Guid.Empty before any project has been set. Otherwise it converts the project's
      // latest version.
      get 
      {
        if (activeVEOProject == null)
        {
          return Guid.Empty;
        }
        return Util.Convert(activeVEOProject.LatestVersion); 
      }
    }
    public Guid ActiveVEOProjectIdOrGroupId
    {
      get
      {
        return GetProjectIdOrGroupId(activeVEOProject);
      }
    }
    public Guid GetProjectIdOrGroupId(ProjectInfo projectInfo)
    {
      // Prefers a non-empty project group id and falls back to the project id. It returns
      // Guid.Empty for a null project or one with neither id, which preConnectionCheck reads as
      // "no project selected".
      if (projectInfo == null) return Guid.Empty;
      if(projectInfo.HasProjectGroupId)
      {
        Guid projectGroupId = Util.Convert(projectInfo.ProjectGroupId);
        if(!Guid.Empty.Equals(projectGroupId))
        {
          return projectGroupId;
        }
      }
      if(projectInfo.HasProjectId)
      {
        return Util.Convert(projectInfo.ProjectId);
      }

      return Guid.Empty;
    }

    /// <summary>
    /// Asks whether to delete the worksheets of open VEO database tables.
    /// This function clears all Worksheets containing current VEO database - this function should be called before setting ActiveVEOProject to a new project too avoid duplicate database tables. 
    /// </summary>
    public void SetActiveProject(ProjectInfo projectInfo, bool force = false)
    {
      if (veoTableMap.Count > 0 || VeoConfigTableMap.Count > 0)
      {
        // The default button is No. With force set, no question is asked and the sheets are
        // deleted.
        DialogResult dr = DialogResult.No;
        if (!force)
        {
          dr = MessageBox.Show(
            "You have open VEO database tables.\r\n" +
            "Would you like to delete the associated worksheets?\r\n\r\n" +
            "Clicking \"Yes\" will delete the local worksheets but will not remove VEO database tables from your project.\r\n" +
            "Clicking \"No\" will keep local copies of the database tables open in Excel.",
            "VEO Excel Plugin",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question,
            MessageBoxDefaultButton.Button2);
        }

        if (force || dr == DialogResult.Yes) // close/delete tables
        {
          Excel.Workbook workbook = Application.ActiveWorkbook;
          Excel.Worksheet newWorksheet;
          // When every sheet in the active workbook belongs to a table, a blank "Sheet1" is added
          // first, because Excel cannot delete a workbook's last sheet.
          if (workbook.Worksheets.Count == veoTableMap.Count+this.VeoConfigTableMap.Count)
          {
            newWorksheet = workbook.Worksheets.Add(
              missing,
              missing,
              missing,
              missing
            ) as Excel.Worksheet;
            newWorksheet.Name = "Sheet1";
          }
          // Turning off DisplayAlerts suppresses Excel's confirmation for each sheet deletion. It
          // is turned back on after both loops.
          Globals.ThisAddIn.Application.DisplayAlerts = false;
          // Each pass removes element 0 instead of using foreach, because a dictionary cannot be
          // changed while it is being enumerated.
          while (veoTableMap.Count > 0)
          {
            Guid key = veoTableMap.ElementAt(0).Key;
              
            VEOTable veoTable = veoTableMap[key];
            Excel.Worksheet worksheet = veoTable.Worksheet;
            worksheet.Delete(); // delete the associated worksheet
            veoTableMap.Remove(key);
          }
          while (VeoConfigTableMap.Count > 0)
          {
            String key = VeoConfigTableMap.ElementAt(0).Key;
            VEOConfigTable veoTable = VeoConfigTableMap[key];
            Excel.Worksheet worksheet = veoTable.Worksheet;
            worksheet.Delete(); // delete the associated worksheet
            VeoConfigTableMap.Remove(key);
          }
          Globals.ThisAddIn.Application.DisplayAlerts = true;
        }
        else  // keep tables open as is and rely on veoTableMap
        {
          foreach (VEOTable veoTable in veoTableMap.Values)
          {
            // Setting Tab.Color to false removes the tab colour, which shows that a kept sheet is
            // no longer linked.
            veoTable.Worksheet.Tab.Color = false; // clear the tabs of color when clearning the connection to the table.
          }
          foreach (VEOConfigTable veoTable in VeoConfigTableMap.Values)
          {
            veoTable.Worksheet.Tab.Color = false; // clear the tabs of color when clearning the connection to the table.
          }
        }
      }

      // Runs whatever the answer was. Even kept sheets leave every map here, so they stop
      // receiving table events.
      projectDiffManager.Reset(true);
      veoTableMap.Clear();
      VeoConfigTableMap.Clear();
      cobieTableMap.Clear();
      objectIsRoomVolumeMap.Clear();
      
      if(projectInfo == null)
      {
        projectInfo = VeoGeneral.VeoUtil.createEmptyProjectInfo();
      }
      activeVEOProject = projectInfo;

      // The ribbon, the network callback and all managers are reset only after activeVEOProject is
      // set, so they see the new project id.
      Globals.Ribbons.ManageTaskPaneRibbon.ResetControlsOnProjectChange(projectInfo);
      networkCallback.ActiveProjectChanged(projectInfo);

      TeamManager.GetAccessGroupInfo();
      RecordTableManager.Reset();
      this.UIManager.Reset();
      TeamManager.Reset();
      this.ReportManager.Reset();
      CxManager.Reset();
      SpatialHierarchyManager.Reset();
      ItemLinkManager.Reset();
    }
    #endregion

    #region Table Functions
    /// <summary>
    /// An unknown id does nothing. Otherwise the worksheet is deleted without Excel's prompt, and
    /// then the map entry is removed.
    /// </summary>
    public void RemoveVEOTable(Guid tableId)
    {
      if (!veoTableMap.ContainsKey(tableId))
      {
        return;
      }

      VEOTable veoTable = veoTableMap[tableId];

      Globals.ThisAddIn.Application.DisplayAlerts = false;
      veoTable.Worksheet.Delete(); // delete the associated worksheet
      Globals.ThisAddIn.Application.DisplayAlerts = true;

      // remove from the veoTableMap
      veoTableMap.Remove(tableId);
    }
    #endregion

    #region COBie

    public void CreateCobieDeliverable()
    {
      try
      {
        AskUserToSelectVEOProjectUsingLocalPM();
        // Returns without building anything while no project is selected.
        if (Guid.Empty.Equals(Util.Convert(this.ActiveVEOProject.ProjectId)))
        {
          return;
        }
        Cursor.Current = Cursors.WaitCursor;
        Application.DisplayStatusBar = true;
        Application.StatusBar = "Creating Workbook";

        // The new workbook is created with one sheet per Sheets member, and the setting is then
        // set to 3 for later workbooks.
        Application.SheetsInNewWorkbook = NUMBER_OF_COBIE_WORKSHEETS;
        Excel.Workbook cobieWorkbook = Application.Workbooks.Add(missing);
        Application.SheetsInNewWorkbook = 3;
        initializeCobieWorksheets(cobieWorkbook);
        // The sheets are named and the tables created on this thread, and then the population runs
        // on a new highest-priority thread. This try block only covers work up to t.Start(), and
        // the finally block restores the cursor right after the start, not when population
        // finishes.
        Thread t = new Thread(()=>populateCobieWorksheets_DEPRECATED(cobieWorkbook))
        {
          Priority = System.Threading.ThreadPriority.Highest
        };
        t.Start();
      }
      catch (Exception exc)
      {
        MessageBox.Show(exc.ToString());
      }
      finally
      {
        Cursor.Current = Cursors.Default;
      }
    }

    /// <summary>TaskPaneControl's COBie button: the COBie deliverable.</summary>
    public void GoCOBie()
    {
      // Same behaviour as calling CreateCobieDeliverable directly.
      CreateCobieDeliverable();
    }

    /// <summary>Reports how many object properties the local cache holds for the active project, the COBie deliverable's source.</summary>
    public void QueryObjectProperties()
    {
      List<Record> cobieProperties, revitParameters;
      // Without an active project, Guid.Empty is passed as the project id.
      Guid projectId = ActiveVEOProject == null ? Guid.Empty : Util.Convert(ActiveVEOProject.ProjectId);
      ((PersistenceManager_SQL)pm).LoadObjectPropertiesForProject(projectId, out cobieProperties, out revitParameters, User);
      ReportStatus(cobieProperties.Count + " COBie properties, " + revitParameters.Count + " Revit parameters");
    }

    private void populateCobieWorksheets_DEPRECATED(Excel.Workbook cobieWorkbook)
    {
      // Runs on the worker thread started by CreateCobieDeliverable, and sets the status bar from
      // there. The steps are: load properties, fill the COBie tables, attach the file list to the
      // Document table, format, then release the status bar.
      Application.StatusBar = "Loading Object Properties";

      Guid projectId =  Util.Convert(this.ActiveVEOProject.ProjectId);
      List<Record> cobiePropertyList;
      List<Record> revitParametersList;
      PersistenceManagerResult pmresult = ((PersistenceManager_SQL)pm).LoadObjectPropertiesForProject(projectId, out cobiePropertyList, out revitParametersList, User);
      processCOBieProperties(cobieWorkbook, cobiePropertyList);
      processRevitParameters(cobieWorkbook, revitParametersList);

      List<m6pb_cs.FileInfo> fileInfoList;
      pmresult = ((PersistenceManager_SQL)pm).GetFileInfoListForCobieSheet(projectId, User, out fileInfoList);
      if (!pmresult.Success)
      {
        throw new Exception("Error calling pm.GetFileInfoList()");
      }

      ExcelVEOAddIn.COBie_Tables.COBieTable cobieTable = null;
      cobieTableMap.TryGetValue(Sheets.Document, out cobieTable);
      // The cast holds because initializeCobieWorksheets always stores a DocumentTable under
      // Sheets.Document.
      ExcelVEOAddIn.COBie_Tables.DocumentTable docTable = (ExcelVEOAddIn.COBie_Tables.DocumentTable)cobieTable;
      docTable.ProcessFileInfoList(fileInfoList);

      Application.StatusBar = "Formatting worksheets..";
      formatAll(cobieWorkbook);

      // Setting StatusBar to false gives the status bar back to Excel's default text.
      Application.StatusBar = false;
    }

    /// <summary>
    /// Names the workbook's sheets after the Sheets members, creates the table of each sheet in
    /// cobieTableMap and routes the workbook's sheet events to them.
    /// </summary>
    private void initializeCobieWorksheets(Excel.Workbook cobieWorkbook)
    {
      // Looks up each sheet by the member's value, 1 to 13, and renames it with the member's name.
      // The event handlers later parse that name back, so renaming a member also renames its
      // sheet.
      foreach (Sheets cw in Enum.GetValues(typeof(Sheets)))
      {
        ((Excel.Worksheet)cobieWorkbook.Worksheets.get_Item(cw)).Name = cw.ToString();
      }
      // The project's latest version is loaded only to build InformationTable. The other tables
      // take just a new Guid and the workbook.
      Project project = (Project)pm.LoadProject(Util.Convert(ActiveVEOProject.ProjectId), Util.Convert(ActiveVEOProject.LatestVersion), User);
      cobieTableMap.Clear();
      cobieTableMap[Sheets.Information] = new ExcelVEOAddIn.COBie_Tables.InformationTable(Guid.NewGuid(), cobieWorkbook, project);
      cobieTableMap[Sheets.Contact] = new ExcelVEOAddIn.COBie_Tables.ContactTable(Guid.NewGuid(), cobieWorkbook);
      cobieTableMap[Sheets.Facility] = new ExcelVEOAddIn.COBie_Tables.FacilityTable(Guid.NewGuid(), cobieWorkbook);
      cobieTableMap[Sheets.Floor] = new ExcelVEOAddIn.COBie_Tables.FloorTable(Guid.NewGuid(), cobieWorkbook);
      cobieTableMap[Sheets.Space] = new ExcelVEOAddIn.COBie_Tables.SpaceTable(Guid.NewGuid(), cobieWorkbook);
      cobieTableMap[Sheets.Zone] = new ExcelVEOAddIn.COBie_Tables.ZoneTable(Guid.NewGuid(), cobieWorkbook);
      cobieTableMap[Sheets.Type] = new ExcelVEOAddIn.COBie_Tables.TypeTable(Guid.NewGuid(), cobieWorkbook);
      cobieTableMap[Sheets.Component] = new ExcelVEOAddIn.COBie_Tables.ComponentTable(Guid.NewGuid(), cobieWorkbook);
      cobieTableMap[Sheets.System] = new ExcelVEOAddIn.COBie_Tables.SystemTable(Guid.NewGuid(), cobieWorkbook);
      cobieTableMap[Sheets.Spare] = new ExcelVEOAddIn.COBie_Tables.SpareTable(Guid.NewGuid(), cobieWorkbook);
      cobieTableMap[Sheets.Resource] = new ExcelVEOAddIn.COBie_Tables.ResourceTable(Guid.NewGuid(), cobieWorkbook);
      cobieTableMap[Sheets.Job] = new ExcelVEOAddIn.COBie_Tables.JobTable(Guid.NewGuid(), cobieWorkbook);
      cobieTableMap[Sheets.Document] = new ExcelVEOAddIn.COBie_Tables.DocumentTable(Guid.NewGuid(), cobieWorkbook);
      // These handlers are attached to the new COBie workbook only, without going through
      // _workbookEventHandlersAdded.
      cobieWorkbook.SheetSelectionChange += new Excel.WorkbookEvents_SheetSelectionChangeEventHandler(cobieWorkbook_SheetSelectionChange);
      cobieWorkbook.SheetChange += new Excel.WorkbookEvents_SheetChangeEventHandler(cobieWorkbook_SheetChange);
      cobieWorkbook.SheetBeforeDoubleClick += new Excel.WorkbookEvents_SheetBeforeDoubleClickEventHandler(cobieWorkbook_SheetBeforeDoubleClick);
    }

    private void processRevitParameters(Excel.Workbook cobieWorkbook, List<Record> revitParametersList)
    {
      throw new Exception("unimplemented. need to get sceneId for object");
    }

    private void processCOBieProperties(Excel.Workbook cobieWorkbook, List<Record> cobiePropertyList)
    {
      // The counter is shown before it is increased, so the first message reads "Processing 0 of
      // n".
      int i = 0, n = cobiePropertyList.Count;
      // The foreach casts each Record to ObjectProperty, so a record of any other type throws
      // InvalidCastException.
      foreach (ObjectProperty cobieProperty in cobiePropertyList)
      {
        Application.StatusBar = "Processing " + i + " of " + n + " CobieProperties";
        i++;

        cobieProperty.GetDefaultRUID();

        ExcelVEOAddIn.COBie_Tables.COBieTable cobieTable = null;
        // The table is chosen by the property's runtime subtype. No subtype maps to
        // Sheets.Information.
        if(cobieProperty is M6Geometry.ObjectProperties.COBie.Contact_CobieProperty) {
          cobieTableMap.TryGetValue(Sheets.Contact, out cobieTable);
        }else if (cobieProperty is M6Geometry.ObjectProperties.COBie.Facility_CobieProperty) {
          cobieTableMap.TryGetValue(Sheets.Facility, out cobieTable);
        }else if (cobieProperty is M6Geometry.ObjectProperties.COBie.Floor_CobieProperty) {
          cobieTableMap.TryGetValue(Sheets.Floor, out cobieTable);
        }else if (cobieProperty is M6Geometry.ObjectProperties.COBie.Space_CobieProperty) {
          cobieTableMap.TryGetValue(Sheets.Space, out cobieTable);
        }else if (cobieProperty is M6Geometry.ObjectProperties.COBie.Zone_CobieProperty) {
          cobieTableMap.TryGetValue(Sheets.Zone, out cobieTable);
        }else if (cobieProperty is M6Geometry.ObjectProperties.COBie.Type_CobieProperty) {
          cobieTableMap.TryGetValue(Sheets.Type, out cobieTable);
        }else if (cobieProperty is M6Geometry.ObjectProperties.COBie.Component_CobieProperty) {
          cobieTableMap.TryGetValue(Sheets.Component, out cobieTable);
        }else if (cobieProperty is M6Geometry.ObjectProperties.COBie.System_CobieProperty) {
          cobieTableMap.TryGetValue(Sheets.System, out cobieTable);
        }else if (cobieProperty is M6Geometry.ObjectProperties.COBie.Spare_CobieProperty) {
          cobieTableMap.TryGetValue(Sheets.Spare, out cobieTable);
        }else if (cobieProperty is M6Geometry.ObjectProperties.COBie.Resource_CobieProperty) {
          cobieTableMap.TryGetValue(Sheets.Resource, out cobieTable);
        }else if (cobieProperty is M6Geometry.ObjectProperties.COBie.Job_CobieProperty) {
          cobieTableMap.TryGetValue(Sheets.Job, out cobieTable);
        }else if (cobieProperty is M6Geometry.ObjectProperties.COBie.Document_CobieProperty) {
          cobieTableMap.TryGetValue(Sheets.Document, out cobieTable);
        }

        if (cobieTable != null)
        {
          cobieTable.ProcessCobieProperty(cobieProperty);
        }
        else 
        {
          // A property with no matching subtype, or with no table, stops processing of all
          // remaining properties.
          throw new Exception("Attempt to use uninitialized COBie sheet");
        }
      }
    }

    /**
     * Currently only formats COBie sheets.
     */
    private void formatAll(Excel.Workbook cobieWorkbook)
    {
      Excel.Worksheet worksheet;
      foreach (Sheets cw in Enum.GetValues(typeof(Sheets)))
      {
        // Every column is auto-fitted, and the third column gets a date-and-time number format.
        worksheet = cobieWorkbook.Worksheets.get_Item(cw) as Excel.Worksheet;
        worksheet.Cells.EntireColumn.AutoFit();
        worksheet.Cells[missing, 3].EntireColumn.NumberFormat = "m/d/yyyy  h:mm AM/PM";
      }
    }

    private void styleHeaderRow(Excel.Range headerRow)
    {
      // Styles a header row with a light gray fill, bold text rotated 90 degrees, continuous
      // borders, a height of 100 and centered alignment.
      headerRow.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.LightGray);
      headerRow.Font.Bold = true;
      headerRow.Orientation = 90;
      headerRow.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
      headerRow.RowHeight = 100;
      headerRow.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
    }

    //Sheets of the COBie deliverable.  This enum needs to be in the same order as the COBie
    //production rules exported from Revit.  The callback needs to match this order too.
    enum Sheets
    {
      /// <summary>
      /// Information starts at 1 so that each value equals the worksheet index used by get_Item.
      /// Document ends at 13, which is NUMBER_OF_COBIE_WORKSHEETS.
      /// </summary>
      Information = 1, 
      Contact,
      Facility, 
      Floor, 
      Space,
      Zone, 
      Type,
      Component, 
      System, 
      Spare,
      Resource, 
      Job, 
      Document
    }
    #endregion COBie

    private void InternalStartup()
    {
      // Called from the designer's FinishInitialization, before OnStartup.
      this.Startup += new System.EventHandler(ThisAddIn_Startup);
      this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
    }

    private void ThisAddIn_Startup(object sender, System.EventArgs e)
    {
      // Basic configuration is applied only if nothing configured log4net earlier.
      if (!log4net.LogManager.GetRepository().Configured)
      {
        log4net.Config.BasicConfigurator.Configure();
      }
      logger.Info("-------- ThisAddIn_Startup() --------");
      _dispatcher = Dispatcher.CurrentDispatcher;
      // ServerUrl is set before the NetworkManager getter runs below, so the first manager is
      // built for the last selected server.
      ServerUrl = Properties.Settings.Default.M6_LAST_SELECTED_SERVER_URL;

      projectDiffManager = new ExcelProjectDiffManager(this);
      projectDiffManager.AddProjectDiffManagerListener(this);
      // The cast succeeds because NetworkManagerCallback always creates an ExcelNetworkCallback.
      networkCallback = (ExcelNetworkCallback)NetworkManagerCallback;
      networkManager = NetworkManager;

      veoEngine = new ExcelVEOEngine.VEOEngine(new VEOExcelUI(), false);
      if (!string.IsNullOrEmpty(Properties.Settings.Default.VIEWER_PORT))
      {
        veoEngine.SetPort(Properties.Settings.Default.VIEWER_PORT);
      }

      taskPaneControl_CxPhaseSummary = new TaskPaneControl_CxPhaseSummary();
      // Both task panes are added hidden, and other code shows them through the TaskPane
      // properties.
      taskPaneValue_CxPhaseSummary = CustomTaskPanes.Add(taskPaneControl_CxPhaseSummary, "Cx Phase Summary");
      taskPaneValue_CxPhaseSummary.Visible = false;
      taskPaneControl_CxDependencies = new TaskPaneControl_CxDependencies();
      taskPaneValue_CxDependencies = CustomTaskPanes.Add(taskPaneControl_CxDependencies, "Cx Dependencies");
      taskPaneValue_CxDependencies.Visible = false;

      RegisterRecordPostProcessors();
      UIManager.Reset();
      // The report manager fills the ribbon's date mode drop-down when it is created.
      ReportManager.Reset();

      Application.WorkbookOpen += new Excel.AppEvents_WorkbookOpenEventHandler(Application_WorkbookOpen);
      Application.WorkbookBeforeClose += new Excel.AppEvents_WorkbookBeforeCloseEventHandler(Application_WorkbookBeforeClose);
      Application.WorkbookBeforeSave += new Excel.AppEvents_WorkbookBeforeSaveEventHandler(Application_WorkbookBeforeSave);
      // WorkbookOpen does not fire for a workbook that is already open when the add-in starts, so
      // that workbook is wired here.
      if (Application.ActiveWorkbook != null)
      {
        _activeWorkbook = Application.ActiveWorkbook;
        addWorkbookEventHandlers(_activeWorkbook);
      }
    }

    /// <summary>
    /// Routes a workbook's sheet events to the table handlers. Each workbook is wired once.
    /// </summary>
    private void addWorkbookEventHandlers(Excel.Workbook workbook)
    {
      // Checking the list before attaching keeps each workbook to a single set of handlers.
      if (_workbookEventHandlersAdded.Contains(workbook))
      {
        return;
      }
      _workbookEventHandlersAdded.Add(workbook);
      workbook.SheetSelectionChange += new Excel.WorkbookEvents_SheetSelectionChangeEventHandler(activeWorkbook_SheetSelectionChange);
      workbook.SheetChange += new Excel.WorkbookEvents_SheetChangeEventHandler(activeWorkbook_SheetChange);
      workbook.SheetBeforeDoubleClick += new Excel.WorkbookEvents_SheetBeforeDoubleClickEventHandler(activeWorkbook_SheetBeforeDoubleClick);
      workbook.SheetDeactivate += new Excel.WorkbookEvents_SheetDeactivateEventHandler(activeWorkbook_SheetDeactivate);
      workbook.SheetActivate += new Excel.WorkbookEvents_SheetActivateEventHandler(activeWorkbook_SheetActivate);
    }

    #endregion

    #region TaskPane Control Methods

    /// <summary>
    /// Used to restore the plugin back to a clean state.
    /// </summary>
    /// <param name="confirmed">If the user has already been said that their changes will be lost.</param>
    internal void Reset(bool confirmed)
    {
      // If the caller has not confirmed, pending diffs trigger the save prompt. Passing confirmed
      // as force makes SetActiveProject delete the table sheets without asking.
      if (!confirmed && projectDiffManager.HasPendingProjectDiffs)
      {
        promptToSaveOrDiscardPendingProjectDiffs();
      }

      //Clear the ManageTaskPane.
      SetActiveProject(null, confirmed);
      Globals.Ribbons.ManageTaskPaneRibbon.ResetControls();
      Globals.Ribbons.ManageTaskPaneRibbon.ClearProjectList();

      //Clear the NetworkManager and UI
      networkManager.Stop(false);
    }

    internal void ResetOnException(Uri rmUri, Exception e)
    {
      // Shows the lost URI and the full exception text. The following SetActiveProject call still
      // asks about the open table sheets.
      MessageBox.Show(string.Format("An network error has occurred.\nExcel has lost connection to: {0}" +
        "\nPlease check your network connection.\n\nTechnical Details:\n{1}", rmUri, e.ToString()), "Network Error");

      SetActiveProject(null);
      Globals.Ribbons.ManageTaskPaneRibbon.ResetControls();
      Globals.Ribbons.ManageTaskPaneRibbon.ClearProjectList();
    }

    internal bool preConnectionCheck()
    {
      // Logs in through the networkManager field. Both login and project selection are tried at
      // most once per call.
      if (!networkManager.UserLoggedIn)
      {
        networkManager.AuthenticateUser(GetClientInfo());

        if (!networkManager.UserLoggedIn)
        {
          return false;
        }
      }

      // A project counts as selected when either its group id or its project id is non-empty.
      if (Guid.Empty.Equals(ActiveVEOProjectIdOrGroupId))
      {
        AskUserToSelectVEOProject();

        if (Guid.Empty.Equals(ActiveVEOProjectIdOrGroupId))
        {
          return false;
        }
      }

      return true;
    }

    internal void HandleRecordTableListResponse(m6pb_cs.Msg_RecordTableListResponse rtlr)
    {
      // Forwards the response to the ribbon, the Cx manager and the spatial hierarchy manager. The
      // spatial hierarchy manager gets null as its second argument.
      Globals.Ribbons.ManageTaskPaneRibbon.HandleRecordTableListResponse(rtlr);
      CxManager.HandleRecordTableListResponse(rtlr);
      SpatialHierarchyManager.HandleRecordTableListResponse(rtlr, null);
    }

    /// <summary>
    /// Not yet implemented
    /// </summary>
    /// <param name="tableName"></param>
    internal void QueryAll(string tableName)
    {
    }

    /// <summary>
    /// Saves the pending diffs to the server and handles the results of that save.
    /// </summary>
    internal void SaveDiffToServer()
    {
      // If no project is selected, this returns before any write-permission warning can appear.
      if (!preConnectionCheck())
      {
        // We could not get a valid project
        return;
      }

      if (!CanUserWriteToProject())
      {
        return;
      }

      // Only the publish request is sent here, and nothing waits for its result.
      networkCallback.SendPublishRequest();
    }

    internal void DiscardDiff()
    {
      DialogResult result = MessageBox.Show(
        "Are you sure you want to discard pending updates to the database?",
        "Discard Changes?",
        MessageBoxButtons.OKCancel
      );

      // Only OK discards. The diff manager is reset before RefreshLatestQueries, which reads its
      // query map, so the refresh sees the state after the discard.
      if (DialogResult.OK == result)
      {
        projectDiffManager.Reset(false);
        spatialHierarchyManager.Reset();
        RefreshLatestQueries();
        Globals.Ribbons.ManageTaskPaneRibbon.DiscardDiff();

        discardQueryChanges();

        foreach (KeyValuePair<string, VEOConfigTable> kvp in this.VeoConfigTableMap)
        {
          VEOConfigTable table = kvp.Value;
          table.Rollback();
        }
      }
    }

    private void discardQueryChanges()
    {
      // Every deleted query goes back to the ribbon, and every edited query gets its original back
      // in SavedQueryMap. Removing the first key until the map is empty avoids changing it while
      // enumerating.
      foreach (KeyValuePair<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, RecordQuery>> kvp in this.QueriesToBeDeleted)
      {
        Globals.Ribbons.ManageTaskPaneRibbon.AddSavedQueryToClient(
          kvp.Key.Key, kvp.Key.Value, kvp.Value.Key, kvp.Value.Value, true);
      }
      Globals.Ribbons.ManageTaskPaneRibbon.RemoveQueries(true);
      while (this.OriginalForEditedSavedQueryMap.Count > 0)
      {
        KeyValuePair<string, string> newKey = this.OriginalForEditedSavedQueryMap.First().Key;
        this.SavedQueryMap[newKey] = this.OriginalForEditedSavedQueryMap[newKey];
        this.OriginalForEditedSavedQueryMap.Remove(newKey);
      }
    }

    #region More Control Methods

    //This will return the project selected on the dialog.
    internal ProjectInfo ShowProjectSelectionDialog(List<ProjectInfo> list, bool hideCancelButton)
    {
      // The dialog's owner is Excel's main window handle, so the dialog stays over Excel. The
      // handle is released after the dialog closes. The method returns null unless the user
      // pressed OK.
      ProjectInfo returnValue = null;

      ProjectSelectionDialog form = new ProjectSelectionDialog(hideCancelButton);
      form.PopulateProjectList(list);
      NativeWindow wind = new NativeWindow();
      wind.AssignHandle(new System.IntPtr(Globals.ThisAddIn.Application.Hwnd));
      DialogResult dr = form.ShowDialog(wind);

      if (dr == DialogResult.OK)
      {
        returnValue = form.GetSelectedProject();
      }

      wind.ReleaseHandle();

      return returnValue;
    }
    #endregion

    #region Query To Send to Server Methods
    internal void Update()
    {
      // With pending changes, a DialogResult of No saves and returns without refreshing, Yes
      // discards and then refreshes, and any other result does nothing.
      if (projectDiffManager.HasPendingProjectDiffs)
      {
        MessageBoxWithCheckbox messageBoxWithCheckbox = new MessageBoxWithCheckbox(
          "You have pending changes. Please save or discard your changes before updating.\n\nWhat would you like to do?",
          "Pending Changes",
          "Save and Update",
          "Discard and Update",
          "Cancel",
          false
        );
        messageBoxWithCheckbox.ResizeButtons();
        DialogResult result = messageBoxWithCheckbox.ShowDialog();
        if (result == DialogResult.No)
        {
          SaveDiffToServer();
          UpdatePending = false;
          return;
        }
        else if (result == DialogResult.Yes)
        {
          // Same steps as DiscardDiff, but without its confirmation box.
          projectDiffManager.Reset(false);
          SpatialHierarchyManager.Reset();
          RefreshLatestQueries();
          Globals.Ribbons.ManageTaskPaneRibbon.DiscardDiff();
          discardQueryChanges();
          foreach (KeyValuePair<string, VEOConfigTable> kvp in this.VeoConfigTableMap)
          {
            kvp.Value.Rollback();
          }
          UpdatePending = false;
        }
      }
      else
      {
        RefreshLatestQueries();
        Globals.ThisAddIn.UIManager.ResetRelatedToProjectUpdate();
        // With nothing pending, this refreshes the queries, resets the project-related UI and asks
        // the server for the project's table list.
        Globals.ThisAddIn.NetworkManager.SendRecordTableListRequest(ActiveVEOProjectIdOrGroupId);
        UpdatePending = false;
      }
    }

    public void RefreshLatestQueries()
    {
      // Each open table except the active one re-sends its pending diff query, and tables without
      // one are skipped. The active table is sent last, using its diff query or a query holding
      // only its TableId. For example, with A active, B having a diff query and C without one, B's
      // query is sent and then A's. Each config table then sends its config message.
      Dictionary<Guid, RecordQuery> diffTables = projectDiffManager.GetQueryMap();
      List<RecordQuery> queryList = new List<RecordQuery>();
      VEOTable activeVEOTable = Globals.ThisAddIn.GetActiveVeoTable();
      Guid activeTableId = Guid.Empty;
      if (activeVEOTable != null)
      {
        activeTableId = activeVEOTable.TableId;
      }
      foreach (VEOTable vt in this.VEOTables)
      {
        Guid tableId = vt.TableId;
        if (activeTableId.Equals(tableId) || !diffTables.ContainsKey(tableId))
        {
          continue;
        }
        RecordQuery rq = diffTables[tableId];
        queryList.Add(rq);
      }

      if (activeVEOTable != null)
      {
        if (diffTables.ContainsKey(activeTableId))
        {
          queryList.Add(diffTables[activeTableId]);
        }
        else
        {
          RecordMetadata rmd = activeVEOTable.ActiveMetadata;
          RecordQuery.Builder queryBuilder = RecordQuery.CreateBuilder();
          queryBuilder.TableId = rmd.Id;
          queryList.Add(queryBuilder.Build());
        }
      }

      foreach (RecordQuery rq in queryList)
      {
        NetworkManagerCallback.SendQuery(rq);
      }

      foreach (KeyValuePair<string, VEOConfigTable> kvp in this.VeoConfigTableMap)
      {
        RecordMetadata rmd = kvp.Value.ActiveMetadata;
        Globals.Ribbons.ManageTaskPaneRibbon.SendConfigMessage(rmd);
      }
    }

    internal void CreateEmptyTable(RecordMetadata rmd)
    {
      // Creates the sheet with no records and replaceTable set, then queues an
      // ADD_TABLE_DEFINITION diff with a new diff id, so the empty table is committed with the
      // next publish.
      Globals.ThisAddIn.CreateOrUpdateVEOTableOptimized(rmd, new List<Record>(), true);
      // also add as a pending diff to commit as an empty table
      ProjectDiff_RecordTable.Builder ptBuilder = new ProjectDiff_RecordTable.Builder();
      ptBuilder.DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.ADD_TABLE_DEFINITION;
      ptBuilder.TableId = rmd.Id;
      ptBuilder.TableDefinition = rmd;

      ProjectDiff.Builder diffBuilder = ProjectDiff.CreateBuilder();
      diffBuilder.ProjectDiffId = Util.Convert(Guid.NewGuid());
      diffBuilder.ProjectDiffRecordTable = ptBuilder.Build();
      diffBuilder.SummaryText = "New table named \"" + rmd.RecordTypeName + "\" is created";
      diffBuilder.VeoCommandCallback = ProjectDiff.Types.VeoCommandCallback.CALLBACK_ADDING_TABLE_ON_IMPORT;
      Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(diffBuilder.Build());
    }

    internal void DeleteTable(RecordMetadata rmd)
    {
      DialogResult result = MessageBox.Show("Are you sure you want to delete the entire table?\r\n" +
        "If you click 'Yes', the table named '" + rmd.RecordTypeName + "' will be deleted once you submit your pending updates.",
        "Delete Selected Table?",
        MessageBoxButtons.YesNo);

      // On Yes, the sheet is removed at once and a REMOVE_TABLE_DEFINITION diff is queued. Any
      // other answer changes nothing.
      if (DialogResult.Yes == result)
      {
        Globals.ThisAddIn.RemoveVEOTable(Util.Convert(rmd.Id));

        // add as a project difference
        ProjectDiff_RecordTable.Builder recordTableBuilder = ProjectDiff_RecordTable.CreateBuilder();
        recordTableBuilder.DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.REMOVE_TABLE_DEFINITION;
        recordTableBuilder.TableId = rmd.Id;
        recordTableBuilder.TableDefinition = rmd;

        ProjectDiff.Builder projectDiffBuilder = ProjectDiff.CreateBuilder();
        projectDiffBuilder.ProjectDiffId = Util.Convert(Guid.NewGuid());
        projectDiffBuilder.ProjectDiffRecordTable = recordTableBuilder.Build();
        projectDiffBuilder.SummaryText = "Deleted '" + rmd.RecordTypeName + "' table";
        projectDiffBuilder.VeoCommandCallback = ProjectDiff.Types.VeoCommandCallback.CALLBACK_ADDING_TABLE_ON_IMPORT;
        Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(projectDiffBuilder.Build());
      }
    }
    #endregion
    #endregion plugin code
    #endregion

    #region Logging & Status Messages
    internal void Log(string s)
    {
      logger.Info(s);
    }

    /// <summary>
    /// The log gets the full text. The status bar gets the text with line breaks turned into spaces
    /// and, if longer than 255 characters, cut to 254 plus an ellipsis. A 300-character message
    /// becomes 255 characters.
    /// </summary>
    internal void ReportStatus(string s)
    {
      Log(s);
      string text = s.Replace("\n", " ").Replace("\r", " ");
      if (text.Length > 255)
      {
        text = text.Substring(0, 254) + "…";
      }
      try
      {
        // A COMException from setting the status bar is swallowed, so reporting a status never
        // throws at this step.
        Application.StatusBar = text;
      }
      catch (System.Runtime.InteropServices.COMException)
      {
        // no-op
      }
    }
    #endregion

    internal RecordMetadata GetRmdFromId(m6pb_cs.Guid id)
    {
      // Searches only the default metadata list, in order, and returns null when nothing matches.
      // GetRmdFromName does the same by exact RecordTypeName.
      List<RecordMetadata> rmdList = ExcelVEOEngine.VEOProtoHelper.DefaultRmds;
      foreach (RecordMetadata rmd in rmdList)
      {
        if (rmd.Id.Equals(id))
        {
          return rmd;
        }
      }
      return null;
    }

    internal RecordMetadata GetRmdFromName(string tableName)
    {
      List<RecordMetadata> rmdList = ExcelVEOEngine.VEOProtoHelper.DefaultRmds;
      foreach (RecordMetadata rmd in rmdList)
      {
        if (rmd.RecordTypeName.Equals(tableName))
        {
          return rmd;
        }
      }
      return null;
    }

    internal void SaveQuery(RecordMetadata rmd, string queryName, RecordQuery rq)
    {
      bool isAdd = false;
      m6pb_cs.Guid newQueryId = null;
      RecordQuery origRQ = null;

      KeyValuePair<string, string> key = new KeyValuePair<string, string>(rmd.RecordTypeName, queryName);
      // There are three cases. An existing saved query is an edit: its first original is recorded
      // once and its id is kept. A query still in QueriesToBeDeleted is saved again under its old
      // id and query. Anything else gets a new id and counts as an add.
      if (SavedQueryMap.ContainsKey(key))
      {
        isAdd = false;
        if (!OriginalForEditedSavedQueryMap.ContainsKey(key))
        {
          OriginalForEditedSavedQueryMap.Add(key, SavedQueryMap[key]);
        }
        newQueryId = SavedQueryMap[key].Key;
        origRQ = SavedQueryMap[key].Value;
      }
      else if (QueriesToBeDeleted.ContainsKey(key))
      {
        isAdd = false;
        newQueryId = QueriesToBeDeleted[key].Key;
        origRQ = QueriesToBeDeleted[key].Value;
      }
      else
      {
        isAdd = true;
        newQueryId = Util.Convert(Guid.NewGuid());
      }
      Globals.Ribbons.ManageTaskPaneRibbon.AddSavedQueryToClient(rmd.RecordTypeName, queryName, newQueryId, rq, isAdd);
      SavedQuery sq = new SavedQuery();
      Field.Builder queryIdField = Field.CreateBuilder();
      queryIdField.ValueGuid = newQueryId;
      // The row holds the query id, the owning table id, the query name and the protocol buffer
      // bytes of the query.
      sq.SetField(SavedQuery.FMD_QUERY_ID, queryIdField);
      Field.Builder tableIdField = Field.CreateBuilder();
      tableIdField.ValueGuid = rmd.Id;
      sq.SetField(SavedQuery.FMD_TABLE_ID, tableIdField);
      Field.Builder nameField = Field.CreateBuilder();
      nameField.ValueString = queryName;
      sq.SetField(SavedQuery.FMD_NAME, nameField);
      Field.Builder bytesField = Field.CreateBuilder();
      bytesField.ValueBytes = rq.ToByteString();
      sq.SetField(SavedQuery.FMD_BYTES, bytesField);

      m6pb_cs.Record.Builder recordBuilder = m6pb_cs.Record.CreateBuilder();
      sq.ToRecord(recordBuilder);

      ProjectDiff_RecordTable.Builder ptBuilder = ProjectDiff_RecordTable.CreateBuilder();
      // A new query becomes ADD_OR_REPLACE_ROW, and an existing one becomes UPDATE_ROW with an
      // undo row.
      ptBuilder.DiffType = (isAdd) ? ProjectDiff_RecordTable.Types.RecordTableDiffType.ADD_OR_REPLACE_ROW : ProjectDiff_RecordTable.Types.RecordTableDiffType.UPDATE_ROW;
      ptBuilder.TableId = Util.Convert(SavedQuery.RecordMetadataId);
      ptBuilder.TableDefinition = SavedQuery.RecordMetadata;
      ptBuilder.AddRow(recordBuilder);
      if (!isAdd)
      {
        SavedQuery sqOrig = new SavedQuery();
        // The undo row reuses the same id, table and name fields, and differs only in holding the
        // original query's bytes.
        sqOrig.SetField(SavedQuery.FMD_QUERY_ID, queryIdField);
        sqOrig.SetField(SavedQuery.FMD_TABLE_ID, tableIdField);
        sqOrig.SetField(SavedQuery.FMD_NAME, nameField);
        Field.Builder origBytesField = Field.CreateBuilder();
        origBytesField.ValueBytes = origRQ.ToByteString();
        sqOrig.SetField(SavedQuery.FMD_BYTES, origBytesField);
        m6pb_cs.Record.Builder origRecordBuilder = m6pb_cs.Record.CreateBuilder();
        sqOrig.ToRecord(origRecordBuilder);
        ptBuilder.AddUndoRow(origRecordBuilder);
      }

      ProjectDiff.Builder diffBuilder = ProjectDiff.CreateBuilder();
      diffBuilder.ProjectDiffId = Util.Convert(Guid.NewGuid());
      diffBuilder.ProjectDiffRecordTable = ptBuilder.Build();
      // For example, saving "Open items" for the first time queues a diff with summary "Saved
      // query with name Open items" and no undo row.
      if (isAdd)
      {
        diffBuilder.SummaryText = "Saved query with name " + queryName;
      }
      else
      {
        diffBuilder.SummaryText = "Updated Saved Query with name " + queryName;
      }
      diffBuilder.VeoCommandCallback = ProjectDiff.Types.VeoCommandCallback.CALLBACK_ADDING_TABLE_ON_IMPORT;
      Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(diffBuilder.Build());
    }

    internal void RemoveQueries(Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, RecordQuery>> queriesToBeDeleted)
    {
      // All deletions share one DELETE_ROW diff, with one row per query that carries only its
      // query id.
      ProjectDiff_RecordTable.Builder ptBuilder = ProjectDiff_RecordTable.CreateBuilder();
      ptBuilder.DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.DELETE_ROW;
      ptBuilder.TableId = Util.Convert(SavedQuery.RecordMetadataId);
      ptBuilder.TableDefinition = SavedQuery.RecordMetadata;

      List<String> queryNameList = new List<string>();
      foreach (KeyValuePair<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, RecordQuery>> kvp in queriesToBeDeleted)
      {
        QueriesToBeDeleted.Add(kvp.Key, kvp.Value);
        queryNameList.Add(kvp.Key.Value);
        m6pb_cs.Guid queryId = kvp.Value.Key;
        SavedQuery sq = new SavedQuery();
        Field.Builder queryIdField = Field.CreateBuilder();
        queryIdField.ValueGuid = queryId;
        sq.SetField(SavedQuery.FMD_QUERY_ID, queryIdField);

        m6pb_cs.Record.Builder recordBuilder = m6pb_cs.Record.CreateBuilder();
        sq.ToRecord(recordBuilder);
        ptBuilder.AddRow(recordBuilder);
      }

      ProjectDiff.Builder diffBuilder = ProjectDiff.CreateBuilder();
      diffBuilder.ProjectDiffId = Util.Convert(Guid.NewGuid());
      diffBuilder.ProjectDiffRecordTable = ptBuilder.Build();
      StringBuilder queryListBuilder = new StringBuilder("Deleted " + queryNameList.Count + " Saved Query: ");
      foreach (String queryName in queryNameList)
      {
        queryListBuilder.Append(queryName + ", ");
      }
      // Drops the trailing ", " or, for an empty input, the ": ". Two queries a and b give
      // "Deleted 2 Saved Query: a, b."; no queries give "Deleted 0 Saved Query.".
      queryListBuilder.Remove(queryListBuilder.Length - 2, 2);
      queryListBuilder.Append(".");
      diffBuilder.SummaryText = queryListBuilder.ToString();
      diffBuilder.VeoCommandCallback = ProjectDiff.Types.VeoCommandCallback.CALLBACK_ADDING_TABLE_ON_IMPORT;
      ProjectDiffManager.AddProjectDiff(diffBuilder.Build());

      Globals.Ribbons.ManageTaskPaneRibbon.RemoveQueries(queriesToBeDeleted);
    }

    internal void EditQueries(Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, RecordQuery>> queriesToBeEdited)
    {
      // Each edited query is stored again through SaveQuery, using the metadata looked up from its
      // table name in the default list.
      foreach (KeyValuePair<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, RecordQuery>> kvp in queriesToBeEdited)
      {
        RecordMetadata rmd = GetRmdFromName(kvp.Key.Key);
        SaveQuery(rmd, kvp.Key.Value, kvp.Value.Value);
      }
    }

    internal void SetAdminPreserveOnImport(bool p)
    {
      if (AdminPreserveModificationDetails != p)
      {
        AdminPreserveModificationDetails = p;
      }
      // This runs even when the flag is unchanged. Preserving modification details turns off
      // RequestSPIIDsEnabled, and not preserving them turns it on.
      this.ProjectDiffManager.RequestSPIIDsEnabled = !p;
    }

    internal void SetAdminCanModifyReadOnly(bool p)
    {
      if (AdminCanModifyReadOnly != p)
      {
        AdminCanModifyReadOnly = p;
      }
    }

    internal void SetShowLocationFields(bool p)
    {
      if (ShowLocationIDFields != p)
      {
        ShowLocationIDFields = p;
      }
    }

    /// <summary>
    /// Whether records that come from the server are processed automatically. Callers that need
    /// it on for one step save it, set it and restore it afterwards.
    /// </summary>
    internal bool AutoProcessRecordsFromServer { get; set; }

    internal void HandleGetRuidResponse(GetRuidResponse grr)
    {
      // Forwards the response to the ribbon.
      Globals.Ribbons.ManageTaskPaneRibbon.HandleGetRuidResponse(grr);
    }
  }
}
