/*
 * Holds spatial hierarchies, each a Directory deserialized from the protobuf bytes field of a
 * SpatialHierarchyRecord row and keyed by the record's instance id. HandleRecordTableListResponse
 * records which tables exist and, if the spatial hierarchy table is among them, starts a
 * QueryTask. HandleRecordQueryResponse passes matching responses to that task, whose registered
 * handler rebuilds records, hierarchies and the per-depth label lists. The query methods resolve
 * name paths to node ids, list the child names at a path and rebuild paths from node ids.
 * SaveSpatialHierarchy stores a Directory locally and emits a ProjectDiff that adds or updates its
 * row, with an undo row on update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using m6pb_cs;
using DateTime = System.DateTime;
using M6Geometry.ObjectProperties;
using ExcelVEOAddIn;
using System.Runtime.CompilerServices;
using Guid = System.Guid;
using Record = M6Geometry.ObjectProperties.Record;

namespace Scaffold_CSharp
{
  public class SpatialHierarchyManager
  {
    /// <summary>
    /// Handler registered on each spatial hierarchy QueryTask; built once in the constructor by
    /// initActions.
    /// </summary>
    private Action<Msg_RecordQueryResponse> actionHandleSHR;
    private Managers managers;
    /// <summary>
    /// Filled from table list responses and only checked with Contains; Reset clears it, and
    /// repeated responses append duplicates.
    /// </summary>
    private List<Guid> existingTableIdList = new List<Guid>();
    /// <summary>
    /// Tasks are stored under TaskId and looked up by the RequestId of incoming responses; an entry
    /// is removed once its task reports IsComplete.
    /// </summary>
    private Dictionary<Guid, QueryTask> queryRequestIdToQueryTaskMap = new Dictionary<Guid, QueryTask>();

    private Dictionary<Guid, Directory> spatialHierarchies = new Dictionary<Guid, Directory>();
    /// <summary>
    /// For each hierarchy, the label id for each depth, with index 0 for the root's children.
    /// </summary>
    private Dictionary<Guid, List<Guid>> spatialHierarchyLabels = new Dictionary<Guid, List<Guid>>();

    /// <summary>
    /// Last loaded record for each hierarchy id; SaveSpatialHierarchy uses it to choose between add
    /// and update and to build the undo row.
    /// </summary>
    private Dictionary<Guid, Record> records = new Dictionary<Guid, Record>();

    public SpatialHierarchyManager(Managers managers)
    {
      this.managers = managers;
      initActions();
    }

    /// <summary>
    /// Synchronized locks on the instance, but no other method takes that lock.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Reset()
    {
      existingTableIdList.Clear();
      queryRequestIdToQueryTaskMap.Clear();
      records.Clear();
      spatialHierarchies.Clear();
      spatialHierarchyLabels.Clear();
    }

    private void fetchSpatialHierarchyTable()
    {
      // Nothing is queried unless a table list response has already reported the spatial hierarchy
      // table.
      if (existingTableIdList.Contains(SpatialHierarchyRecord.RecordMetadataId))
      {
        List<Guid> tableIds = new List<Guid>();
        tableIds.Add(SpatialHierarchyRecord.RecordMetadataId);
        QueryTask task = new QueryTask(managers, tableIds, null);
        task.SetActionForTable(actionHandleSHR, SpatialHierarchyRecord.RecordMetadataId);
        queryRequestIdToQueryTaskMap[task.TaskId] = task;
        task.Go();
      }
    }

    private void initActions()
    {
      this.actionHandleSHR = (rqr) =>
      {
        // Responses for other tables are ignored. A matching response replaces all three maps, so
        // hierarchies missing from it disappear.
        if (!m6pb_cs.Guid.Convert(rqr.TableId).Equals(SpatialHierarchyRecord.RecordMetadataId))
        {
          return;
        }
        records.Clear();
        spatialHierarchies.Clear();
        spatialHierarchyLabels.Clear();
        foreach (var rec in rqr.RecordList)
        {
          SpatialHierarchyRecord shr = ExcelVEOAddIn.SpatialHierarchyRecord.FromRecord(rec) as SpatialHierarchyRecord;

          if (shr != null)
          {
            Guid recordId = GuidHelper.NewDeserializeGuid(shr.GetField(SpatialHierarchyRecord.FMD_INSTANCE_ID).ValueGuid);

            // Any exception while parsing or building labels is swallowed: the record is still
            // stored, but it has no hierarchy, or has a hierarchy without labels if the failure
            // happens in initLabelsForHierarchy.
            try
            {
              var bytes = shr.GetField(ExcelVEOAddIn.SpatialHierarchyRecord.FMD_PROTOBUF_BYTES).ValueBytes;
              var protobuff = DirectoryTable.ParseFrom(bytes);
              Directory directory = new Directory();
              directory.FromProtobuf(protobuff);
              spatialHierarchies[recordId] = directory;
              initLabelsForHierarchy(recordId);
            }
            catch (Exception)
            { }
            records[recordId] = shr;
          }
        }
      };
    }

    public int GetHierarchyDepth(Guid hierarchyId)
    {
      // The depth is the number of levels that got a label, and unknown hierarchies report 0.
      if (this.spatialHierarchyLabels.ContainsKey(hierarchyId))
      {
        return this.spatialHierarchyLabels[hierarchyId].Count;
      }
      return 0;
    }

    /// <summary>
    /// Depth is zero-based; an unknown hierarchy or a depth past the last label yields null.
    /// </summary>
    public String GetLabelForDepth(Guid hierarchyId, int depth)
    {
      if (this.spatialHierarchyLabels.ContainsKey(hierarchyId))
      {
        List<Guid> labelIds = this.spatialHierarchyLabels[hierarchyId];
        if (depth < labelIds.Count)
        {
          return this.spatialHierarchies[hierarchyId].LabelMap[labelIds[depth]];
        }
      }
      return null;
    }

    public List<String> GetLabels(Guid hierarchyId)
    {
      List<string> labels = new List<string>();
      if (this.spatialHierarchyLabels.ContainsKey(hierarchyId))
      {
        List<Guid> labelIds = this.spatialHierarchyLabels[hierarchyId];
        for (int i = 0; i < labelIds.Count; i++)
        {
          labels.Add(this.spatialHierarchies[hierarchyId].LabelMap[labelIds[i]]);
        }
      }
      return labels;
    }

    private void initLabelsForHierarchy(Guid hierarchyId)
    {
      Directory directory = this.spatialHierarchies[hierarchyId];
      List<Guid> labels = new List<Guid>();
      DirNode rootNode = directory.RootNode;
      initLabelsForNode(rootNode, 0, ref labels);
      spatialHierarchyLabels[hierarchyId] = labels;
    }

    /// <summary>
    /// Depth-first walk that appends a label only when labels.Count equals the current depth, so
    /// each level takes the first label of the first labelled child reached at that depth. If no
    /// child at depth 0 has a label, no deeper level can add one and the list stays empty. With
    /// several labels on a node, First() follows HashSet order.
    /// </summary>
    private void initLabelsForNode(DirNode node, int depth, ref List<Guid> labels)
    {
      Directory directory = node.Directory;
      foreach (var childId in node.Children)
      {
        var child = directory.GetNodeById(childId);
        if (labels.Count == depth && child.Labels.Count > 0)
        {
          labels.Add(child.Labels.First());
        }
        initLabelsForNode(child, depth + 1, ref labels);
      }
    }

    public void HandleRecordTableListResponse(Msg_RecordTableListResponse rtlr, Action NotifySpatialHierarchyLoaded = null)
    {
      foreach (var rmd in rtlr.RecordMetadataList)
      {
        Guid tableId = m6pb_cs.Guid.Convert(rmd.Id);
        this.existingTableIdList.Add(tableId);
      }
      fetchSpatialHierarchyTable();
      // The callback runs right after the query is started, before any response has arrived.
      if (NotifySpatialHierarchyLoaded != null) NotifySpatialHierarchyLoaded();
    }

    public Boolean HandleRecordQueryResponse(Msg_RecordQueryResponse rqr)
    {
      // Returns true for every response carrying the spatial hierarchy metadata, even with no
      // matching pending task, so the caller can stop routing it; false means the message is for
      // another handler.
      if (Record.RecordMetadatasEqual(rqr.RecordMetadata, SpatialHierarchyRecord.RecordMetadata))
      {
        Guid tableId = m6pb_cs.Guid.Convert(rqr.TableId);
        Guid requestId = m6pb_cs.Guid.Convert(rqr.RequestId);

        if (this.queryRequestIdToQueryTaskMap.ContainsKey(requestId))
        {
          var task = this.queryRequestIdToQueryTaskMap[requestId];
          task.QueryResponseReceived(tableId, rqr, true, "");
          if (task.IsComplete)
          {
            this.queryRequestIdToQueryTaskMap.Remove(requestId);
          }
        }
        return true;
      }
      return false;
    }

    public Boolean TryGetSpatialHierarchy(Guid hierarchyId, out Directory hierarchy)
    {
      return spatialHierarchies.TryGetValue(hierarchyId, out hierarchy);
    }

    public void SaveSpatialHierarchy(Directory directory, Guid id, string description)
    {
      SpatialHierarchyRecord record = new SpatialHierarchyRecord();
      var field = Field.CreateBuilder();
      field.ValueBytes = directory.ToProtobuf().ToByteString();
      record.SetField(SpatialHierarchyRecord.FMD_PROTOBUF_BYTES, field);
      field = Field.CreateBuilder();
      field.ValueString = "temp";
      record.SetField(SpatialHierarchyRecord.FMD_NAME, field);
      field = Field.CreateBuilder();
      field.ValueString = description;
      record.SetField(SpatialHierarchyRecord.FMD_DESCRIPTION, field);

      var userName = managers.NetworkManager.User.UserName;
      var userId = m6pb_cs.Guid.Convert(managers.NetworkManager.User.UserId);
      var currentTime = DateTime.Now;
      record.SetCreationInfo(userName, userId, currentTime);
      record.InstanceId = id;

      // Whether this is an update depends on records, which only the query handler fills. The
      // directory itself is put into spatialHierarchies at once.
      bool existingRecord = this.records.ContainsKey(id);
      this.spatialHierarchies[id] = directory;

      var recordTableDiff = ProjectDiff_RecordTable.CreateBuilder();
      recordTableDiff.DiffType = existingRecord ? ProjectDiff_RecordTable.Types.RecordTableDiffType.RT_ROW_UPDATE : ProjectDiff_RecordTable.Types.RecordTableDiffType.RT_ROW_ADD;
      recordTableDiff.TableId = m6pb_cs.Guid.Convert(SpatialHierarchyRecord.RecordMetadataId);
      recordTableDiff.TableDefinition = SpatialHierarchyRecord.RecordMetadata;
      var recordBuilder = m6pb_cs.Record.CreateBuilder();
      record.ToRecord(recordBuilder);
      recordTableDiff.AddRow(recordBuilder);
      if (existingRecord)
      {
        // The undo row holds the previously loaded record, so reverting the diff restores that
        // row.
        var oldRecordBuilder = m6pb_cs.Record.CreateBuilder();
        records[id].ToRecord(oldRecordBuilder);
        recordTableDiff.AddUndoRow(oldRecordBuilder);
      }

      var projDiffBuilder = ProjectDiff.CreateBuilder();
      projDiffBuilder.ProjectDiffId = m6pb_cs.Guid.Convert(Guid.NewGuid());
      projDiffBuilder.ProjectDiffRecordTable = recordTableDiff.Build();
      string verb = existingRecord ? "Updated" : "Created";
      projDiffBuilder.SummaryText = verb +" spatial hierarchy \"Default\"";
      projDiffBuilder.VeoCommandCallback = ProjectDiff.Types.VeoCommandCallback.VEOCOMMAND_TABLE_DISPLAY_FROM_DIFF;

      managers.ProjectDiffManager.AddProjectDiff(projDiffBuilder.Build());
    }

    /// <summary>
    /// Walks names from the root for as long as a child matches; outList gets the matched prefix.
    /// nodeId becomes null if nothing matched and stays Guid.Empty if the hierarchy is unknown.
    /// Returns true only when every unmatched entry is null or empty. For example, ["B1","F9",""]
    /// with only B1 present gives outList ["B1"], nodeId = B1's id, and returns false because "F9"
    /// remains.
    /// </summary>
    public Boolean TryGetNodeIdForSpaceList(Guid hierarchyId, List<String> inList, out Guid? nodeId, out List<String> outList)
    {
      List<String> working = new List<string>();
      working.AddRange(inList.ToArray());
      outList = new List<string>();
      nodeId = Guid.Empty;
      Directory directory;
      if (spatialHierarchies.TryGetValue(hierarchyId, out directory))
      {
        DirNode dirNode = directory.RootNode;
        DirNode childDirNode;
        while (working.Count > 0)
        {
          if (dirNode.TryGetChildNodeByName(working[0], out childDirNode) == false)
          {
            break;
          }
          outList.Add(working[0]);
          working.RemoveAt(0);
          dirNode = childDirNode;
        }
        nodeId = dirNode.Id;
        if (dirNode == directory.RootNode) nodeId = null;
      }
      foreach (string str in working)
      {
        if (str != null && str != "") return false;
      }
      return true;
    }

    public List<String> GetSpaceOptions(Guid hierarchyId, List<String> dependentSpaceList)
    {
      List<String> spaceList = new List<string>();
      Directory directory;
      if (this.spatialHierarchies.TryGetValue(hierarchyId, out directory))
      {
        // GetNodeByPath removes entries from the caller's dependentSpaceList as it walks; an
        // unresolvable path leaves the result empty.
        DirNode root = directory.GetNodeByPath(dependentSpaceList, false, false);
        if (root != null)
        foreach (var childId in root.Children)
        {
          var childNode = directory.GetNodeById(childId);
          spaceList.Add(childNode.Name);
        }
        spaceList.Sort();
      }
      return spaceList;
    }

    public List<string> GetPathForNode(Guid spatialHierarchy, Guid spatialNodeLocation)
    {
      List<string> pathList = new List<string>();
      Directory dir;
      if (this.spatialHierarchies.TryGetValue(spatialHierarchy, out dir))
      {
        DirNode node = dir.GetNodeById(spatialNodeLocation);
        // Climbs through parents until it reaches the root, an empty id or an unresolvable parent,
        // inserting at the front. The root's own name is left out, so root → "B1" → "F2" gives
        // ["B1","F2"] for F2.
        while (node != null && !node.Id.Equals(System.Guid.Empty) && node.Equals(dir.RootNode) == false)
        {
          pathList.Insert(0, node.Name);
          node = dir.GetNodeById(node.ParentId);
        }
      }

      return pathList;
    }

    public List<Guid> GetSubSpacesForSpace(Guid nodeId, Guid hierarchyId)
    {
      List<Guid> nodeIdList = new List<Guid>();
      Directory dir;
      DirNode node;
      // Returns an empty list for an unknown hierarchy or node; otherwise nodeId comes first,
      // followed by its descendants in HashSet order.
      if (this.spatialHierarchies.TryGetValue(hierarchyId, out dir) && dir.NodeMap.TryGetValue(nodeId, out node))
      {
        nodeIdList.Add(nodeId);
          var allSubSpacesUnderNode = node.GetDirNodesInSubTree();
          foreach (var subSpace in allSubSpacesUnderNode)
          {
            nodeIdList.Add(subSpace.Id);
          }
        }
         
      return nodeIdList;
    }
  }
}
