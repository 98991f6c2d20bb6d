/*
 * Models one folder in a tree whose parent, child, document and label links are Guids, resolved to
 * nodes through the owning Directory's GetNodeById. GetNodeByPath and TryGetChildNodeByName walk
 * the tree by child name, and GetNodeByPath can create missing levels through Directory.AddNode.
 * ToProtobuf and FromProtobuf convert a node to and from the m6pb_cs message. MergeChildren folds
 * same-named siblings into the one with the smaller Guid, recursing down the tree. AddDoc,
 * RemoveDoc and SetName report their changes to the Directory so it can record them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using m6pb_cs;
using System.Reflection;
using log4net;
using Guid = System.Guid;

namespace Scaffold_CSharp
{
  public class DirNode
  {
    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    public string Name { get; set; }
    public Guid Id { get; set; }
    public Guid ParentId { get; set; }
    public HashSet<Guid> Labels { get; set; }
    public HashSet<Guid> Children { get; set; }
    public HashSet<Guid> Documents { get; set; }
    /// <summary>
    /// Owning container used for every id lookup and change notification; the parameterless
    /// constructor leaves it null, so it must be set before any method that resolves ids is called.
    /// </summary>
    public Directory Directory { get; set; }

    public DirNode()
    {
      Id = Guid.Empty;
      Children = new HashSet<Guid>();
      Documents = new HashSet<Guid>();
      Labels = new HashSet<Guid>();
      Directory = null;
    }

    public DirNode(Directory directory)
    {
      Id = Guid.Empty;
      Children = new HashSet<Guid>();
      Documents = new HashSet<Guid>();
      Labels = new HashSet<Guid>();
      Directory = directory;
    }

    /// <summary>
    /// Consumes the caller's list: each level removes its head with RemoveAt, so on return the list
    /// is empty or holds the names after the first missing one. For example, ["A","B"] finds child
    /// A, then calls A with ["B"]. An empty list returns this node.
    /// </summary>
    public DirNode GetNodeByPath(List<string> parts, bool createNode, bool createDiff)
    {
      if (parts.Count == 0)
      {
        return this;
      }

      var head = parts[0];
      parts.RemoveAt(0);

      DirNode nextNode = null;
      // When several children share a name, which one matches depends on HashSet enumeration
      // order.
      if (!TryGetChildNodeByName(head, out nextNode))
      {
        if (createNode)
        {
          nextNode = new DirNode();
          nextNode.Id = Guid.NewGuid();
          nextNode.Name = head;
          // The new node gets a fresh Guid and points back to this node; registering it and
          // linking it as a child are left to Directory.AddNode.
          nextNode.ParentId = this.Id;
          this.Directory.AddNode(nextNode, createDiff);
        }
        else
        {
          // The lookup stops at the first missing name, and null propagates back up through every
          // recursive call.
          DirNode.logger.WarnFormat("WARNING: Unable to find a DirNode with name: {0}", head);
          return null;
        }
      }

      if (parts.Count == 0)
      {
        return nextNode;
      }

      return nextNode.GetNodeByPath(parts, createNode, createDiff);
    }

    public void AddDoc(Guid docId, bool createDiff)
    {
      // Duplicate ids are ignored, so the Directory is notified at most once per document per
      // node.
      if (!Documents.Contains(docId))
      {
        // Notification is skipped while the directory is still being built, and it happens before
        // the id is added to Documents.
        if (Directory.IsInitialBuildOfArchiveDirectoryComplete)
        {
          Directory.DocAddedToNode(docId, this.Id, createDiff);
        }
        Documents.Add(docId);
      }
    }

    public m6pb_cs.DirNode ToProtobuf()
    {
      var builder = new m6pb_cs.DirNode.Builder();

      builder.SetName(Name);
      builder.SetId(m6pb_cs.Guid.Convert(Id));
      builder.SetParent(m6pb_cs.Guid.Convert(ParentId));

      foreach (var labelId in this.Labels)
      {
        builder.AddLabel(m6pb_cs.Guid.Convert(labelId));
      }
      foreach (var childId in this.Children)
      {
        builder.AddChild(m6pb_cs.Guid.Convert(childId));
      }
      foreach (var docId in this.Documents)
      {
        // Documents are written as the message's leaf list, and FromProtobuf reads them back from
        // that list.
        builder.AddLeaf(m6pb_cs.Guid.Convert(docId));
      }

      return builder.Build();
    }

    /// <summary>
    /// Adds into the existing sets without clearing them, so loading into a node that already has
    /// links yields the union of both.
    /// </summary>
    public void FromProtobuf(m6pb_cs.DirNode node)
    {
      this.Name = node.Name;
      this.Id = m6pb_cs.Guid.Convert(node.Id);
      this.ParentId = m6pb_cs.Guid.Convert(node.Parent);
      foreach (var labelGuid in node.LabelList)
      {
        Labels.Add(m6pb_cs.Guid.Convert(labelGuid));
      }
      foreach (var childGuid in node.ChildList)
      {
        Children.Add(m6pb_cs.Guid.Convert(childGuid));
      }
      foreach (var docGuid in node.LeafList)
      {
        Documents.Add(m6pb_cs.Guid.Convert(docGuid));
      }
    }

    public bool TryGetChildNodeByName(string childName, out DirNode childNode)
    {
      foreach (var childId in this.Children)
      {
        // Children whose id doesn't resolve are skipped rather than treated as errors.
        var child = this.Directory.GetNodeById(childId);
        if (child != null && child.Name == childName)
        {
          childNode = child;
          return true;
        }
      }
      childNode = null;
      return false;
    }

    /// <summary>
    /// Searches this node and its subtree for the node whose Documents contain the docId.
    /// </summary>
    public DirNode GetNodeContainingFileInfo(Guid docId)
    {
      // The subtree excludes this node, so it is added explicitly; HashSet order means that if
      // several nodes hold docId, which one is returned is unspecified.
      var nodes = GetDirNodesInSubTree();
      nodes.Add(this);

      foreach (var node in nodes)
      {
        if (node.Documents.Contains(docId))
        {
          return node;
        }
      }
      DirNode.logger.WarnFormat("GetNodeContainingFileInfo unable to find node with docId - {0}", docId);
      return null;
    }

    /// <summary>
    /// Recursive depth-first collection of all descendants, excluding this node. Each child id is
    /// dereferenced directly, so every id must resolve in Directory.
    /// </summary>
    public HashSet<DirNode> GetDirNodesInSubTree()
    {
      HashSet<DirNode> results = new HashSet<DirNode>();

      foreach (var childId in Children)
      {
        var childNode = Directory.GetNodeById(childId);
        results.Add(childNode);
        results.UnionWith(childNode.GetDirNodesInSubTree());
      }
      return results;
    }

    public void RemoveChild(Guid childId)
    {
      this.Children.Remove(childId);
    }

    public void AddChild(Guid childId)
    {
      this.Children.Add(childId);
    }

    public string GetPath()
    {
      var separator = Path.DirectorySeparatorChar;
      // A node with an empty Id counts as the root and contributes nothing to the path.
      if (Id == Guid.Empty)
      {
        return "";
      }
      var parentNode = Directory.GetNodeById(ParentId);
      if (parentNode == null)
      {
        DirNode.logger.WarnFormat("GetPath failed because parent is null");
        // A node whose parent can't be found yields just the separator, which then prefixes the
        // names of its descendants.
        return separator + "";
      }

      // Each level appends its name and a separator, so root → "A" → "B" gives "A/B/" on a system
      // whose separator is '/'.
      return parentNode.GetPath() + Name + separator;
    }

    public void Merge(DirNode otherNode)
    {
      // Child ids are unioned as they are, without changing each child's ParentId.
      Children.UnionWith(otherNode.Children);

      // Iterates over a copy so that any change to otherNode.Documents made during AddDoc can't
      // disturb the loop; createDiff is false, though AddDoc may still notify the Directory.
      var otherDocs = new HashSet<Guid>(otherNode.Documents);
      foreach (var docId in otherDocs)
      {
        AddDoc(docId, false);
      }
    }

    public void MergeChildren()
    {
      Dictionary<String, DirNode> childrenMapByName = new Dictionary<string, DirNode>();
      // Loops over a copy of Children because the merges below may change the child sets while the
      // loop runs.
      foreach (var child in new HashSet<Guid>(this.Children))
      {
        DirNode childNode = this.Directory.GetNodeById(child);
        if (childNode != null)
        {
          var childId = childNode.Id;
          var childName = childNode.Name;
          DirNode existingNode = null;
          if (childrenMapByName.TryGetValue(childName, out existingNode))
          {
            var existingId = existingNode.Id;
            // The survivor is the node with the smaller Guid. If the existing entry is smaller, it
            // absorbs the current child; otherwise the current child absorbs it and replaces it in
            // the map. The loser is emptied, removed from the Directory, and its id mapped to the
            // survivor through SetMergeNode.
            if (existingId.CompareTo(childId) < 0)
            {
              existingNode.Merge(childNode);
              childNode.Children.Clear();
              childNode.Documents.Clear();
              this.Directory.RemoveNode(childNode);
              this.Directory.SetMergeNode(childId, existingNode);
            }
            else
            {
              childNode.Merge(existingNode);
              childrenMapByName[childName] = childNode;
              existingNode.Children.Clear();
              existingNode.Documents.Clear();
              this.Directory.RemoveNode(existingNode);
              this.Directory.SetMergeNode(existingId, childNode);
            }
          }
          else
          {
            childrenMapByName[childName] = childNode;
          }
        }
      }

      // Recursion runs only after this level is deduplicated, so merged grandchildren are merged
      // in turn.
      foreach (DirNode node in childrenMapByName.Values.ToList())
      {
        node.MergeChildren();
      }

      // Children is rebuilt from the surviving nodes only, so ids that resolved to no node are
      // dropped as well.
      Children.Clear();
      foreach (DirNode node in childrenMapByName.Values.ToList())
      {
        Children.Add(node.Id);
      }
    }

    public void RemoveDoc(Guid docId)
    {
      // The Directory is told only when the document was actually present; removing an absent id
      // changes nothing.
      if (Documents.Contains(docId))
      {
        Directory.DocRemovedFromNode(docId);
      }
      Documents.Remove(docId);
    }

    public void SetName(String name, Boolean createDiff)
    {
      if (createDiff)
      {
        // The diff is recorded before Name is overwritten so that it can capture both the old and
        // the new name.
        Directory.AddSetNameDiff(Id, this.Name, name);
      }
      this.Name = name;
    }
  }
}
