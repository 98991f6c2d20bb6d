using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq;
using System.Reflection;
using m6pb_cs;
using Guid = System.Guid;

using log4net;

namespace Scaffold_CSharp
{
    /// <summary>
    /// Progress of a publish split into segments, counting the payloads and diffs sent and tracking
    /// the next sequence numbers to use.
    /// </summary>
    public class PublishInProgress
    {
        public Guid projectId;
        public Guid publishId;
        public int currentSegment;
        public int totalPayloadCount;
        public int nextPayloadSeqNum;
        public int totalDiffCount;
        public int nextDiffSeqNum;
        public bool isLast;
        public Guid currentRequestId;
    }

    /// <summary>
    /// This class is used to synchronize a tree of DirNode objects with a DirectoryDiff
    /// </summary>
    public class Directory
    {
        /// <summary>
        /// A list of all DirNodes (folders and items) mapped by id.
        /// </summary>
        private Dictionary<Guid, DirNode> _nodeMap;

        /// <summary>
        /// A list of all docIds (Items) mapped by id
        /// </summary>
        private Dictionary<Guid, Guid> _docNodeMap;

        /// <summary>
        /// A map of all labels
        /// </summary>
        private Dictionary<Guid, string> _labelMap;

        /// <summary>
        /// Used to recombine nodes that become split by DirectoryDiffs. MergedIds is a mapping between the highest level dirnode and the items beneath it in the hierarchy.
        /// </summary>
        private Dictionary<Guid, List<Guid>> _mergedIds;

        /// <summary>
        /// A list of pending diffs that need to be output to a ProjectDiff as a DirNodeAddedEvent type of diff.
        /// </summary>
        private List<DirectoryDiff> _pendingDiffs;

        /// <summary>
        /// This is a list of diffs deferred for application when initialization completes.
        /// </summary>
        private List<DirectoryDiff> _diffsDeferredAtStartup;

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool _isInitialBuildOfArchiveDirectoryComplete;

        /// <summary>
        /// Get a list of all DirNodes mapped by id
        /// </summary>
        public Dictionary<Guid, DirNode> NodeMap
        {
            get { return _nodeMap; }
        }

        /// <summary>
        /// Get a list of all docIds (Items) mapped by id
        /// </summary>
        public Dictionary<Guid, Guid> DocNodeMap
        {
            get { return _docNodeMap; }
        }

        /// <summary>
        /// Get the label map
        /// </summary>
        public Dictionary<Guid, string> LabelMap
        {
            get { return _labelMap; }
        }

        /// <summary>
        /// Get the merged ids map
        /// </summary>
        public Dictionary<Guid, List<Guid>> MergedIds
        {
            get { return _mergedIds; }
        }

        /// <summary>
        /// Get the pending diffs list
        /// </summary>
        public List<DirectoryDiff> PendingDiffs
        {
            get { return _pendingDiffs; }
        }

        public List<DirectoryDiff> DiffsDeferredAtStartup
        {
            get { return _diffsDeferredAtStartup; }
        }

        public bool IsInitialBuildOfArchiveDirectoryComplete
        {
            get { return _isInitialBuildOfArchiveDirectoryComplete; }
        }

        /// <summary>
        /// Get/Set the root node
        /// </summary>
        public DirNode RootNode { get; set; }


        /// <summary>
        /// Create a new Directory
        /// </summary>
        public Directory()
        {
            _pendingDiffs = new List<DirectoryDiff>();
            _diffsDeferredAtStartup = new List<DirectoryDiff>();
            Reset();
        }

        /// <summary>
        /// Resets the Directory back to a default state
        /// </summary>
        public void Reset()
        {
            // The root is the only entry after a reset. Any diffs still held back from startup are
            // dropped, and new diffs are deferred again until the next FromProtobuf.
            RootNode = new DirNode();
            RootNode.Directory = this;

            _nodeMap = new Dictionary<Guid, DirNode>();
            _docNodeMap = new Dictionary<Guid, Guid>();
            _labelMap = new Dictionary<Guid, string>();
            _mergedIds = new Dictionary<Guid, List<Guid>>();

            _nodeMap.Add(RootNode.Id, RootNode);

            _diffsDeferredAtStartup.Clear();
            _isInitialBuildOfArchiveDirectoryComplete = false;
        }


        /// <summary>
        /// Create a protocol buffer version of the Directory table.
        /// </summary>
        /// <returns>The Directory Table message</returns>
        public DirectoryTable ToProtobuf()
        {
            DirectoryTable.Builder dirTable = new DirectoryTable.Builder();
            DirectoryTableEntry.Builder entry;

            // One table entry is written per key, alias keys included. This is what lets
            // FromProtobuf rebuild the merge aliases.
            foreach (var key in _nodeMap.Keys)
            {
                entry = new DirectoryTableEntry.Builder();
                var node = _nodeMap[key];
                entry.SetNode(node.ToProtobuf());
                entry.SetKey(m6pb_cs.Guid.Convert(key));
                dirTable.AddEntry(entry);
            }

            //Build labels
            foreach (var label in _labelMap)
            {
                var labelEntry = new LabelTableEntry.Builder();
                labelEntry.LabelId = m6pb_cs.Guid.Convert(label.Key);
                labelEntry.Label = label.Value;

                dirTable.AddLabelEntry(labelEntry.Build());
            }

            return dirTable.Build();
        }

        /// <summary>
        /// Build the Directory from a Directory Table message
        /// </summary>
        /// <param name="directoryTable_pb">The Directory Table message</param>
        public void FromProtobuf(DirectoryTable directoryTable_pb)
        {
            // Only the node map is cleared here. The doc map, label map and merged-id map keep
            // what they held, so a second load without Reset() throws on a repeated label id, and
            // any doc id already mapped keeps its earlier node.
            _nodeMap.Clear();

            //build labels
            foreach (var entry in directoryTable_pb.LabelEntryList)
            {
                _labelMap.Add(m6pb_cs.Guid.Convert(entry.LabelId), entry.Label);
            }

            for (int i = 0; i < directoryTable_pb.EntryCount; i++)
            {
                var entry = directoryTable_pb.GetEntry(i);
                var node = new DirNode();
                node.FromProtobuf(entry.Node);
                node.Directory = this;

                // The root is the node whose Id is Guid.Empty. The placeholder root created by
                // Reset() was removed when the node map was cleared.
                if (node.Id == Guid.Empty)
                {
                    this.RootNode = node;
                }

                Guid key = m6pb_cs.Guid.Convert(entry.Key);
                _nodeMap.Add(key, node);

                //populate the docNodeMap
                foreach (Guid docId in node.Documents)
                {
                    //only the first instance
                    if (!_docNodeMap.ContainsKey(docId))
                    {
                        _docNodeMap.Add(docId, node.Id);
                    }
                }
            }

            //go through the nodemap and see if any nodes need to be merged
            foreach (Guid key in _nodeMap.Keys.ToList())
            {
                var node = _nodeMap[key];

                //if the key doesn't match the node id, then
                //it implies that this node was added post merge
                if (node.Id != key)
                {
                    DirNode mergeNode;

                    //if the node it maps to exists in the _nodemap
                    //point this entry to the node it should
                    //merge into
                    if (_nodeMap.TryGetValue(node.Id, out mergeNode))
                    {
                        _nodeMap[key] = mergeNode;
                    }

                    List<Guid> mergeIds;
                    // The alias list is only created when none exists for the target yet; every
                    // alias is added to it, so DeleteNode removes each key.
                    if (!_mergedIds.TryGetValue(node.Id, out mergeIds))
                    {
                        mergeIds = new List<Guid>();
                        _mergedIds[node.Id] = mergeIds;
                    }
                    mergeIds.Add(key); //okay, the diff was added after merging occurred.
                }
            }

            // The flag must be set before the deferred diffs are replayed. ApplyDiffList does not
            // check it, but the flag marks the tree as loaded from here on, so ApplyDiffs stops
            // deferring.
            _isInitialBuildOfArchiveDirectoryComplete = true;

            if (_diffsDeferredAtStartup.Count > 0)
            {
                // ApplyDiffList is called directly, without the MergeNodes() step that ApplyDiffs
                // performs after applying.
                ApplyDiffList(_diffsDeferredAtStartup);
                _diffsDeferredAtStartup.Clear();
            }
        }

        /// <summary>
        /// Get a DirNode by id
        /// </summary>
        /// <param name="id">The id of the node</param>
        /// <returns>DirNode</returns>
        public DirNode GetNodeById(Guid id)
        {
            DirNode node;
            // Returns null when the id is missing, after logging a warning.
            if (!_nodeMap.TryGetValue(id, out node))
            {
                logger.WarnFormat("GetNodeById failed to find a DirNode with id: {0}", id);
            }
            return node;
        }

        /// <summary>
        /// Get a list of all nodes with the specified name
        /// </summary>
        /// <param name="name">The name of the node</param>
        /// <returns>List[DirNode]</returns>
        public List<DirNode> GetNodesByName(string name)
        {
            var nodeList = new List<DirNode>();
            foreach (var node in _nodeMap.Values)
            {
                if (node.Name == name)
                    nodeList.Add(node);
            }
            return nodeList;
        }

        public DirNode GetNodeByPath(string path, bool createNode, bool createDiff)
        {
            var pathParts = GetPathParts(path);

            return GetNodeByPath(pathParts, createNode, createDiff);
        }

        public DirNode GetNodeByPath(List<string> pathParts, bool createNode, bool createDiff)
        {
            return RootNode.GetNodeByPath(pathParts, createNode, createDiff);
        }

        public DirNode GetNodeContainingFileInfo(Guid docId)
        {

            // This is a linear scan and returns the first node in map order. An aliased node can
            // be reached under several keys, but it is still the same instance.
            foreach (var node in _nodeMap.Values)
            {
                if (node.Documents.Contains(docId))
                {
                    return node;
                }
            }

            return null;
        }

        public void RemoveNodeByPath(string path)
        {

            var node = GetNodeByPath(path, false, false);

            if (node != null)
            {
                RemoveNode(node);
            }
        }

        public void RemoveNode(DirNode node)
        {
            Guid nodeId = node.Id;

            // Each recursive call removes the child from this node's Children through the parent
            // lookup. A child id missing from the node map is removed from Children directly.
            while (node.Children.Count > 0)
            {
                var child = node.Children.ElementAt(0);

                DirNode childNode;
                if (_nodeMap.TryGetValue(child, out childNode))
                {
                    RemoveNode(childNode);
                }
                else
                {
                    node.RemoveChild(child);
                }
            }

            var docNodes = node.Documents;

            //notify the directory
            foreach (var docNode in docNodes)
            {
                DocRemovedFromNode(docNode);
            }

            DirNode parent;
            if (_nodeMap.TryGetValue(node.ParentId, out parent))
            {
                parent.RemoveChild(nodeId);
            }
            else
            {
                logger.Warn("RemoveNode unable to find a parent node for node to be removed.");
            }

            // The parent is unlinked first and the map entry removed last, because the parent
            // lookup above needs this node's ParentId to still resolve.
            DeleteNode(nodeId);
        }

        public void DeleteNode(Guid nodeId)
        {
            // Merged aliases are only dropped when the node itself was still in the map. Removing
            // an id that is already gone leaves its alias keys behind.
            if (_nodeMap.Remove(nodeId))
            {
                List<Guid> mergeIds;
                if (_mergedIds.TryGetValue(nodeId, out mergeIds))
                {
                    foreach (var id in mergeIds)
                    {
                        _nodeMap.Remove(id);
                    }

                    _mergedIds.Remove(nodeId);
                }
            }
        }

        /// <summary>
        /// The alias list is kept under node.Id. The new key is
        /// registered as an alias of the node it now points at. The map Add throws if nodeId is
        /// already a key.
        /// </summary>
        public void SetMergeNode(Guid nodeId, DirNode node)
        {
            _nodeMap.Add(nodeId, node);
            List<Guid> mergeIds;
            // Each alias is appended to the list kept under node.Id, which is created on first use.
            if (_mergedIds.TryGetValue(node.Id, out mergeIds) == false)
            {
                mergeIds = new List<Guid>();
                _mergedIds.Add(node.Id, mergeIds);
            }
            mergeIds.Add(nodeId);
        }

        /// <summary>
        /// Add a label to the directory.
        /// </summary>
        /// <param name="labelId">A unique id for the label.</param>
        /// <param name="labelText">Text describing the label.</param>
        public void AddLabel(Guid labelId, string labelText)
        {
            LabelMap.Add(labelId, labelText);
        }

        /// <summary>
        /// Remove a label from the directory.
        /// </summary>
        /// <param name="labelId">The Id of the label to remove.</param>
        public void RemoveLabel(Guid labelId)
        {
            LabelMap.Remove(labelId);
        }

        /// <summary>
        /// Add a Dir node to the Directory. The node is added as a child of the parent
        /// node specified by the ParentId property of the node. 
        /// Because this method adds the node to the directory, it also generates DirectoryDiffs
        /// that can be propagated to other Directories for synchronization.
        /// The DirectoryDiffs are stored pending until the Project Diff is created. When the
        /// Project diff is created, a DirectoryDiff is created with all of the pending changes
        /// and added to the ProjectDiff.
        /// </summary>
        /// <param name="node">The node to add to the directory.</param>
        /// <param name="createDiff">Boolean indicating if the node has been added to the directory and
        /// DirectoryDiffs need to be generated.</param>
        public void AddNode(DirNode node, bool createDiff)
        {
            char directorySeparatorChar = System.IO.Path.DirectorySeparatorChar;

            var nodeId = node.Id;
            var parentId = node.ParentId;

            // With no parent in the map, the node is not added, and no diff is queued even when
            // createDiff is set.
            var parent = GetNodeById(parentId);
            if (parent == null)
            {
                logger.Error("AddNode failed, unable to find parentId in _nodeMap");
                return;
            }

            //since this will be merged in, fix up the directory
            node.Directory = this;
            // The child link and map entry are written before any diff is built, so GetPath() and
            // ToProtobuf() below see the node already in the tree. The indexer overwrites an
            // existing entry with the same id instead of throwing.
            parent.AddChild(nodeId);
            _nodeMap[nodeId] = node;

            if (createDiff)
            {
                //compute the files path string for the dirdiff event
                string path = parent.GetPath();
                // When the parent is the root, its path is empty and is shown as a lone separator.
                // For example, this gives "Add directory X to \" on Windows.
                if (path.Equals(""))
                {
                    path = directorySeparatorChar + "";
                }

                string summary = "Add directory " + node.Name + " to " + path;

                //create protoBug structure that will eventually contain any of the updates
                var diff_pb = new DirectoryDiff.Builder();
                diff_pb.SetType(DirectoryDiff.Types.DirectoryDiffType.DDIFF_NODE_ADD);
                diff_pb.SetSummaryText(summary);
                diff_pb.SetNode(node.ToProtobuf());

                _pendingDiffs.Add(diff_pb.Build());
            }
        }

        /// <summary>
        /// Indicates if the directory contains a node for the full path specified.
        /// </summary>
        /// <param name="path">The full path of the node.</param>
        /// <returns>True if the node is found in the directory, false otherwise.</returns>
        public bool ContainsNode(string path)
        {
            var parts = GetPathParts(path);

            // Split always returns at least one part, so this branch is not reached through
            // GetPathParts.
            if (parts.Count() == 0)
            {
                return true;
            }

            return ContainsNode(RootNode, parts.ToList());
        }

        /// <summary>
        /// Recursive worker function for ContainsNode function above.
        /// </summary>
        public bool ContainsNode(DirNode parent, List<string> parts)
        {
            if (parts.Count() == 0)
            {
                return true;
            }

            var currentName = parts.First();
            // The caller's list is consumed in place. ContainsNode(string) passes a copy from
            // ToList() for that reason.
            parts.RemoveAt(0);

            DirNode match = null;
            foreach (var childId in parent.Children)
            {
                DirNode child;
                if (_nodeMap.TryGetValue(childId, out child))
                {
                    if (currentName.Equals(child.Name))
                    {
                        match = child;
                        break;
                    }
                }
            }

            if (match == null)
            {
                return false;
            }

            return ContainsNode(match, parts);
        }

        /// <summary>
        /// Returns the number of nodes in the directory.
        /// </summary>
        /// <returns>The count of nodes.</returns>
        public int Size()
        {
            return this._nodeMap.Count;
        }

        /// <summary>
        /// Merge two nodes that were previously set to be merged when diffs aren't currently able
        /// to be applied. This function is safe to call at any time during the update process
        /// and will only merge nodes if it detects that the state of the archive node has changed
        /// and can now be merged. If the node doesn't need to be merged, then no action occurs.
        /// </summary>
        public void MergeNodes()
        {
            RootNode.MergeChildren();
        }

        /// <summary>
        /// Add a doc id to the specified folder
        /// </summary>
        /// <param name="docId">Id of the doc to add to the node.</param>
        /// <param name="nodeId">The node the doc is being added to </param>
        /// <param name="createDiff">Flag indicating if the node has been added to the directory and
        /// DirectoryDiffs need to be generated.</param>
        public void DocAddedToNode(Guid docId, Guid nodeId, bool createDiff)
        {
            DirNode node;
            if (_nodeMap.TryGetValue(nodeId, out node))
            {
                Guid oldNodeId;
                // A doc already mapped to another node is a move: it is taken out of the old node
                // and recorded as DDIFF_NODE_MOVE_LEAF with both parents. An unmapped doc is a
                // plain DDIFF_LEAF_ADD.
                if (_docNodeMap.TryGetValue(docId, out oldNodeId))
                {
                    DirNode oldNode;

                    if (_nodeMap.TryGetValue(oldNodeId, out oldNode))
                    {
                        oldNode.RemoveDoc(docId);

                        if (createDiff)
                        {
                            string summary = "Add doc from " + oldNode.GetPath() + " to " + node.GetPath();

                            DirectoryDiff.Builder diff = new DirectoryDiff.Builder();
                            diff.SetType(DirectoryDiff.Types.DirectoryDiffType.DDIFF_NODE_MOVE_LEAF);
                            diff.SetSummaryText(summary);
                            diff.SetNewParentNodeId(m6pb_cs.Guid.Convert(nodeId));
                            diff.SetOldParentNodeId(m6pb_cs.Guid.Convert(oldNodeId));
                            diff.SetLeafId(m6pb_cs.Guid.Convert(docId));
                            diff.SetNode(node.ToProtobuf());
                            _pendingDiffs.Add(diff.Build());
                        }
                    }
                    else
                    {
                        logger.ErrorFormat("DocAddedToNode was unable to find specified parent node - {0}", oldNodeId);
                    }
                }
                else
                {
                    //Add doc
                    
                    if(createDiff)
                    {
                        string summary = "Add doc to " + node.GetPath();

                        DirectoryDiff.Builder diff = new DirectoryDiff.Builder();
                        diff.SetType(DirectoryDiff.Types.DirectoryDiffType.DDIFF_LEAF_ADD);
                        diff.SetSummaryText(summary);
                        diff.SetNodeId(m6pb_cs.Guid.Convert(nodeId));
                        diff.SetLeafId(m6pb_cs.Guid.Convert(docId));
                        diff.SetNode(node.ToProtobuf());
                        _pendingDiffs.Add(diff.Build());
                    }

                }

                // Dictionary.Add throws here when docId was already mapped, because the move
                // branch above never removes the old mapping. The mapping is also skipped entirely
                // when the old node cannot be found.
                _docNodeMap.Add(docId, nodeId);

                return;
            }

            logger.ErrorFormat("DocAddedToNode was unable to find specified node - {0}", nodeId);
        }

        public void DocRemovedFromNode(Guid docId)
        {
            _docNodeMap.Remove(docId);
        }

        public Guid GetParentNodeForDoc(Guid docId)
        {
            return GetParentNodeForDoc(RootNode, docId);
        }
        /// <summary>
        /// This is a depth-first search from the given node. Guid.Empty serves as "not found", so
        /// every branch that misses logs a warning, not just the outermost call.
        /// </summary>
        public Guid GetParentNodeForDoc(DirNode node, Guid docId)
        {
            if (node.Documents.Contains(docId))
            {
                return node.Id;
            }
            else
            {
                foreach (var childId in node.Children)
                {
                    DirNode child;
                    if (_nodeMap.TryGetValue(childId, out child))
                    {
                        var parent = GetParentNodeForDoc(child, docId);
                        // Empty from a subtree means that subtree missed, so the search moves on
                        // to the next child.
                        if (parent.Equals(Guid.Empty) == false)
                        {
                            return parent;
                        }
                    }
                }
            }

            logger.WarnFormat("GetParentNodeForDoc unable to find parent node for doc: {0}", docId);
            return Guid.Empty;
        }

        /// <summary>
        /// Update the directory according to the specified diffs. This function is used when setting
        /// the directory to some predefined state and relays on the target state being contained in
        /// the specified list of diffs so that the final listing of diffs becomes empty. This function
        /// does not check for document loading which means that diffs such as DDIFF_NODE_REMOVE will
        /// be deleted regardless of the contents of the node. (merge scenarios will be handled the same.)
        /// </summary>
        /// <param name="diffList">A list of DirectoryDiff objects</param>
        public void ApplyDiffs(List<DirectoryDiff> diffList)
        {
            if (_isInitialBuildOfArchiveDirectoryComplete == false)
            {
                // Before the first load the diffs are queued. A later call made before
                // FromProtobuf runs adds to the earlier batch.
                _diffsDeferredAtStartup.AddRange(diffList);
                return;
            }

            ApplyDiffList(diffList);

            MergeNodes();
        }

        /// <summary>
        /// Undo a list of DirectoryDiffs that were previously applied
        /// </summary>
        /// <param name="diffList">A list of DirectoryDiff objects</param>
        public void UnapplyDiffs(List<DirectoryDiff> diffList)
        {
            // Unlike ApplyDiffs, this does not wait for the initial load.
            UnapplyDiffList(diffList);

            MergeNodes();
        }

        /// <summary>
        /// Add a DirectoryDiff to the list of pending diffs
        /// </summary>
        /// <param name="nodeId">Id of the node to set the name on</param>
        /// <param name="oldName">The old name</param>
        /// <param name="newName">The new name</param>
        public void AddSetNameDiff(Guid nodeId, string oldName, string newName)
        {
            string summary = "Rename " + oldName + " to " + newName;

            DirectoryDiff.Builder diff = new DirectoryDiff.Builder();
            diff.SetType(DirectoryDiff.Types.DirectoryDiffType.DDIFF_NODE_SETNAME);
            diff.SetNodeId(m6pb_cs.Guid.Convert(nodeId));
            diff.SetOldName(oldName);
            diff.SetNewName(newName);
            diff.SetSummaryText(summary);
            _pendingDiffs.Add(diff.Build());
        }


        /// <summary>
        /// Wrap an accumulated list of DirectoryDiffs in a Project Diff
        /// </summary>
        /// <param name="diff">The resulting project diff</param>
        /// <returns>True if a ProjectDiff should be created, false otherwise.</returns>
        public bool CreateDirNodeDiffs(ref ProjectDiff diff)
        {
            // With nothing pending, the ref argument is left untouched and no ProjectDiff is made.
            if (_pendingDiffs.Count == 0)
            {
                return false;
            }

            //create the project document diff
            ProjectDiff_Document.Builder pd = new ProjectDiff_Document.Builder();
            pd.SetDocumentDiffType(ProjectDiff_Document.Types.DocumentDiffType.PDOC_DOC_DIRECTORY);

            for (int i = 0; i < _pendingDiffs.Count(); i++)
            {
                pd.AddDirectoryDiff(_pendingDiffs[i]);
            }

            string summary = "Archive: ";
            // The summary names only the most recent change and counts the rest. For example,
            // three pending diffs give "Archive: <last summary> and 2 other Directory changes".
            if (_pendingDiffs.Count != 0)
            {
                summary = summary + _pendingDiffs.Last().SummaryText;

                if (_pendingDiffs.Count > 1)
                {
                    summary = summary + " and " + (_pendingDiffs.Count - 1) + " other Directory changes";
                }
            }

            //update the header
            ProjectDiff.Builder newDiff = new ProjectDiff.Builder();
            newDiff.SetProjectDiffId(m6pb_cs.Guid.Convert(System.Guid.NewGuid()));
            newDiff.SetVeoCommandCallback(ProjectDiff.Types.VeoCommandCallback.PDIFF_CBCMD_DIRECTORY);
            newDiff.SetProjectDiffDocument(pd.Build());
            newDiff.SetSummaryText(summary);

            diff = newDiff.Build();

            // Pending diffs are cleared only after the ProjectDiff has been built, so each change
            // goes out in exactly one ProjectDiff.
            _pendingDiffs.Clear();

            return true;
        }

        /// <summary>
        /// Used to break up a path on the directory separator character
        /// </summary>
        /// <param name="path">The full path to split into constituent parts</param>
        /// <returns>List[string]</returns>
        private List<string> GetPathParts(string path)
        {
            // The path is split on the platform separator without dropping empty entries. A
            // leading or trailing separator or an empty string yields "" parts, which are matched
            // as names.
            var pathParts = path.Split(System.IO.Path.DirectorySeparatorChar).ToList();
            return pathParts;
        }

        /// <summary>
        /// Update the directory according to the specified diffs
        /// </summary>
        /// <param name="diffList">A list of DirectoryDiff objects</param>
        private void ApplyDiffList(List<DirectoryDiff> diffList)
        {
            // Diffs are applied in list order, and a DDIFF_CLEAR_ALL resets the tree partway, so
            // diffs after it apply to an empty tree.
            for (int i = 0; i < diffList.Count; i++)
            {
                DirectoryDiff diff = diffList.ElementAt(i);

                switch (diff.Type)
                {
                    case DirectoryDiff.Types.DirectoryDiffType.DDIFF_NODE_ADD:
                        DirNode addNode = new DirNode();
                        addNode.FromProtobuf(diff.Node);
                        DiffAddNode(addNode);
                        break;

                    case DirectoryDiff.Types.DirectoryDiffType.DDIFF_NODE_REMOVE:
                        DirNode removeNode = new DirNode();
                        removeNode.FromProtobuf(diff.Node);
                        DiffRemoveNode(removeNode);
                        break;

                    case DirectoryDiff.Types.DirectoryDiffType.DDIFF_NODE_SETNAME:
                        Guid nodeId = m6pb_cs.Guid.Convert(diff.NodeId);
                        string newName = diff.NewName;
                        DiffSetNodeName(nodeId, newName);
                        break;

                    case DirectoryDiff.Types.DirectoryDiffType.DDIFF_NODE_MOVE:
                        Guid nodeId2 = m6pb_cs.Guid.Convert(diff.NodeId);
                        Guid newParentId = m6pb_cs.Guid.Convert(diff.NewParentNodeId);
                        DiffSetNodeParent(nodeId2, newParentId);
                        break;

                    case DirectoryDiff.Types.DirectoryDiffType.DDIFF_LEAF_ADD:
                        Guid addnodeId = m6pb_cs.Guid.Convert(diff.NodeId);
                        Guid docId = m6pb_cs.Guid.Convert(diff.LeafId);
                        DiffAddDocToNode(docId, addnodeId);
                        break;

                    case DirectoryDiff.Types.DirectoryDiffType.DDIFF_NODE_MOVE_LEAF:

                        // Only the new parent is used. The old parent's doc list is left for
                        // AddDoc to handle.
                        Guid moveId2 = m6pb_cs.Guid.Convert(diff.NewParentNodeId);
                        Guid moveDocId2 = m6pb_cs.Guid.Convert(diff.LeafId);
                        DiffAddDocToNode(moveDocId2, moveId2);
                        break;

                    case DirectoryDiff.Types.DirectoryDiffType.DDIFF_LEAF_REMOVE:
                        Guid remnodeId = m6pb_cs.Guid.Convert(diff.NodeId);
                        Guid remdocId = m6pb_cs.Guid.Convert(diff.LeafId);
                        DiffRemoveDocFromNode(remdocId, remnodeId);
                        break;

                    case DirectoryDiff.Types.DirectoryDiffType.DDIFF_CLEAR_ALL:
                        //clear the directory
                        var deferredDiffs = _diffsDeferredAtStartup;
                        bool wasLoaded = _isInitialBuildOfArchiveDirectoryComplete;
                        _diffsDeferredAtStartup = new List<DirectoryDiff>();
                        Reset();
                        _diffsDeferredAtStartup = deferredDiffs;
                        _isInitialBuildOfArchiveDirectoryComplete = wasLoaded;
                        break;

                    default:
                        logger.ErrorFormat("ApplyDiffList doesn't support the given diff type: {0}", diff.Type);
                        break;
                }
            }
        }

        /// <summary>
        /// Undo a list of DirectoryDiffs that were previously applied
        /// </summary>
        /// <param name="diffList">A list of DirectoryDiff objects</param>
        private void UnapplyDiffList(List<DirectoryDiff> diffList)
        {
            // Undo runs from last to first so that each diff is reversed against the state it
            // produced.
            for (int i = diffList.Count - 1; i >= 0; i--)
            {
                DirectoryDiff diff = diffList.ElementAt(i);

                switch (diff.Type)
                {
                    case DirectoryDiff.Types.DirectoryDiffType.DDIFF_NODE_ADD:
                        DirNode removeNode = new DirNode();
                        removeNode.FromProtobuf(diff.Node);
                        DiffRemoveNode(removeNode);
                        break;

                    case DirectoryDiff.Types.DirectoryDiffType.DDIFF_NODE_REMOVE:
                        DirNode addNode = new DirNode();
                        addNode.FromProtobuf(diff.Node);
                        DiffAddNode(addNode);
                        break;

                    case DirectoryDiff.Types.DirectoryDiffType.DDIFF_NODE_SETNAME:
                        // Undo reads ids through GuidHelper.NewDeserializeGuid while apply uses
                        // m6pb_cs.Guid.Convert. Both must decode the same wire form for a round
                        // trip to land on the same node.
                        Guid nodeId = GuidHelper.NewDeserializeGuid(diff.NodeId);
                        string newName = diff.OldName;
                        DiffSetNodeName(nodeId, newName);
                        break;

                    case DirectoryDiff.Types.DirectoryDiffType.DDIFF_NODE_MOVE:
                        Guid nodeId2 = GuidHelper.NewDeserializeGuid(diff.NodeId);
                        Guid newParentId = GuidHelper.NewDeserializeGuid(diff.OldParentNodeId);
                        DiffSetNodeParent(nodeId2, newParentId);
                        break;

                    case DirectoryDiff.Types.DirectoryDiffType.DDIFF_LEAF_ADD:
                        Guid addnodeId = GuidHelper.NewDeserializeGuid(diff.NodeId);
                        Guid docId = GuidHelper.NewDeserializeGuid(diff.LeafId);
                        DiffRemoveDocFromNode(docId, addnodeId);
                        break;

                    case DirectoryDiff.Types.DirectoryDiffType.DDIFF_NODE_MOVE_LEAF:
                        // A moved doc is put back under its old parent.
                        Guid newParentId2 = GuidHelper.NewDeserializeGuid(diff.OldParentNodeId);
                        Guid docId2 = GuidHelper.NewDeserializeGuid(diff.LeafId);
                        DiffAddDocToNode(docId2, newParentId2);
                        break;

                    case DirectoryDiff.Types.DirectoryDiffType.DDIFF_LEAF_REMOVE:
                        Guid remnodeId = GuidHelper.NewDeserializeGuid(diff.NodeId);
                        Guid remdocId = GuidHelper.NewDeserializeGuid(diff.LeafId);
                        DiffAddDocToNode(remdocId, remnodeId);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Add a DirNode to the Directory.  This function should not
        /// generate any DirectoryDiffs because it is designed to respond
        /// to DirectoryDiffs.
        /// </summary>
        /// <param name="node">The DirNode to insert</param>
        private void DiffAddNode(DirNode node)
        {
            // A node that already exists is ignored, so replaying the same add twice is harmless.
            if(_nodeMap.ContainsKey(node.Id))
            {
                return;
            }

            AddNode(node, false);
        }

        private void DiffRemoveNode(DirNode node)
        {
            RemoveNode(node);
        }

        /// <summary>
        /// Set the name of the specified node.
        /// </summary>
        /// <param name="nodeId">Id of the node.</param>
        /// <param name="name">New name.</param>
        private void DiffSetNodeName(Guid nodeId, string name)
        {
            DirNode node;

            if (_nodeMap.TryGetValue(nodeId, out node))
            {
                // The name is set with false, so applying a remote rename does not queue a rename
                // diff of its own.
                node.SetName(name, false);
            }
        }

        /// <summary>
        /// Set the parent node of the specified node.
        /// </summary>
        /// <param name="nodeId">Id of the child node.</param>
        /// <param name="parentId">Id of the new parent node.</param>
        private void DiffSetNodeParent(Guid nodeId, Guid parentId)
        {
            DirNode node;
            DirNode parent;
            DirNode newParent;

            //validate old/new nodes exist and if so, for now just assume diff is correct
            if(_nodeMap.TryGetValue(nodeId, out node) && _nodeMap.TryGetValue(node.ParentId, out parent) && _nodeMap.TryGetValue(parentId, out newParent))
            {
                node.ParentId = parentId;
            }
        }

        /// <summary>
        /// Add a doc id to the specified node.
        /// </summary>
        /// <param name="docId">DocId to add.</param>
        /// <param name="nodeId">Node Id to add.</param>
        private void DiffAddDocToNode(Guid docId, Guid nodeId)
        {
            DirNode node;
            if (_nodeMap.TryGetValue(nodeId, out node))
            {
                Guid oldNodeId;
                if (_docNodeMap.TryGetValue(docId, out oldNodeId))
                {
                    // A doc already under this node is not added again. A doc mapped elsewhere is
                    // passed to AddDoc with createDiff false, so no new diff is queued.
                    if (oldNodeId.Equals(nodeId) == false)
                    {
                        node.AddDoc(docId, false);
                    }
                }
                else
                {
                    node.AddDoc(docId, false);
                }
            }
        }

        /// <summary>
        /// Remove a doc id from the specified node.
        /// </summary>
        /// <param name="docId">DocId to remove.</param>
        /// <param name="nodeId">Node Id to remove the doc from.</param>
        private void DiffRemoveDocFromNode(Guid docId, Guid nodeId)
        {
            DirNode node;
            if (_nodeMap.TryGetValue(nodeId, out node))
            {
                node.RemoveDoc(docId);
            }
        }
    }
}
