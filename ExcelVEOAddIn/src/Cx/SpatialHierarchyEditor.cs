using System;
using System.Windows.Forms;
using Scaffold_CSharp;
using Guid = System.Guid;

namespace ExcelVEOAddIn.Cx
{
    /// <summary>
    /// Edits the project's spatial hierarchy (campus, building, level, room ...) as a tree: add a
    /// node under the selected one, rename or remove the selected one; Save queues the tree as a
    /// pending change through SpatialHierarchyManager.SaveSpatialHierarchy. The hierarchy is the
    /// one the manager keeps under the empty id, the id its saved records carry. Edits go to a copy
    /// until Save.
    /// </summary>
    public class SpatialHierarchyEditor : Form
    {
        private readonly SpatialHierarchyManager spatialHierarchyManager;
        private readonly Directory directory = new Directory();
        private readonly TreeView treeView = new TreeView { Left = 10, Top = 10, Width = 300, Height = 300, HideSelection = false };
        private readonly TextBox textBoxName = new TextBox { Left = 10, Top = 320, Width = 300 };

        public SpatialHierarchyEditor(SpatialHierarchyManager spatialHierarchyManager)
        {
            this.spatialHierarchyManager = spatialHierarchyManager;
            Directory saved;
            if (spatialHierarchyManager.TryGetSpatialHierarchy(Guid.Empty, out saved))
            {
                directory.FromProtobuf(saved.ToProtobuf());
            }
            else
            {
                // A new tree's root has no name, which its protobuf form can't hold.
                directory.RootNode.Name = "";
            }

            Text = "Spatial Hierarchy";
            Width = 440;
            Height = 400;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(treeView);
            Controls.Add(textBoxName);
            addButton("Add", 10, buttonAdd_Click);
            addButton("Rename", 40, buttonRename_Click);
            addButton("Remove", 70, buttonRemove_Click);
            addButton("Save", 290, buttonSave_Click);
            addButton("Cancel", 320, (s, e) => Close());
            fillTree(treeView.Nodes, directory.RootNode);
        }

        private void addButton(string text, int top, EventHandler click)
        {
            Button button = new Button { Text = text, Left = 320, Top = top, Width = 95 };
            button.Click += click;
            Controls.Add(button);
        }

        /// <summary>One tree node per child of the hierarchy node, each tagged with its DirNode.</summary>
        private void fillTree(TreeNodeCollection treeNodes, DirNode node)
        {
            foreach (Guid childId in node.Children)
            {
                DirNode child = directory.GetNodeById(childId);
                TreeNode treeNode = treeNodes.Add(child.Name);
                treeNode.Tag = child;
                fillTree(treeNode.Nodes, child);
            }
        }

        /// <summary>The name typed in, or null with a message when there is none.</summary>
        private string typedName()
        {
            string name = textBoxName.Text.Trim();
            if (name.Length == 0)
            {
                MessageBox.Show("Type the node's name first.", Text);
                return null;
            }
            return name;
        }

        /// <summary>Adds the typed name under the selected node, or at the top when none is selected.</summary>
        private void buttonAdd_Click(object sender, EventArgs e)
        {
            string name = typedName();
            if (name == null)
            {
                return;
            }
            TreeNode selected = treeView.SelectedNode;
            DirNode parent = selected == null ? directory.RootNode : (DirNode)selected.Tag;
            DirNode node = new DirNode { Id = Guid.NewGuid(), Name = name, ParentId = parent.Id };
            directory.AddNode(node, false);
            TreeNode treeNode = (selected == null ? treeView.Nodes : selected.Nodes).Add(name);
            treeNode.Tag = node;
            treeView.SelectedNode = treeNode;
        }

        private void buttonRename_Click(object sender, EventArgs e)
        {
            string name = treeView.SelectedNode == null ? null : typedName();
            if (name == null)
            {
                return;
            }
            ((DirNode)treeView.SelectedNode.Tag).SetName(name, false);
            treeView.SelectedNode.Text = name;
        }

        /// <summary>Removes the selected node with the nodes below it.</summary>
        private void buttonRemove_Click(object sender, EventArgs e)
        {
            TreeNode selected = treeView.SelectedNode;
            if (selected == null)
            {
                return;
            }
            directory.RemoveNode((DirNode)selected.Tag);
            selected.Remove();
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            spatialHierarchyManager.SaveSpatialHierarchy(directory, Guid.Empty, "Default");
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
