using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PLCopenXML.Properties;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Asks where to import and which objects of the file: the left tree shows the primary
    /// project (the project itself, its folders and objects), the right one the objects of the
    /// file that the chosen target accepts, each with a check box. The command shows the dialog
    /// modeless and waits for OK or Cancel.
    /// </summary>
    public class ImportDialog : Form
    {
        /// <summary>The structured view of the devices navigator (its folders and objects).</summary>
        private static readonly Guid GUID_DEVICESVIEW = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");

        private PLCopenXMLImportObjectsModel _model;
        private readonly TreeView _targetTree = new TreeView();
        private readonly TreeTableView _objectsView = new TreeTableView();
        private readonly Button _okButton = new Button();
        private readonly Button _cancelButton = new Button();

        public ImportDialog()
        {
            Text = Resources.ImportPLCopenXMLCommand_Name.TrimEnd('.');
            ClientSize = new Size(640, 420);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;

            _targetTree.HideSelection = false;
            _targetTree.SetBounds(8, 8, 240, 364);
            _targetTree.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            _targetTree.AfterSelect += OnTargetSelected;

            _objectsView.SetBounds(256, 8, 376, 364);
            _objectsView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _objectsView.HeaderStyle = ColumnHeaderStyle.None;
            _objectsView.BackColor = Color.White;
            _objectsView.MouseDown += OnObjectsMouseDown;

            _okButton.Text = "OK";
            _okButton.SetBounds(476, 384, 75, 26);
            _okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _okButton.Click += delegate { DialogResult = DialogResult.OK; };
            _cancelButton.Text = "Cancel";
            _cancelButton.SetBounds(557, 384, 75, 26);
            _cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _cancelButton.Click += delegate { DialogResult = DialogResult.Cancel; };
            AcceptButton = _okButton;
            CancelButton = _cancelButton;

            Controls.Add(_targetTree);
            Controls.Add(_objectsView);
            Controls.Add(_okButton);
            Controls.Add(_cancelButton);
        }

        /// <summary>Fills both trees for the file; the project itself is the first target.</summary>
        public void Initialize(IPLCopenXMLFile file)
        {
            _model = new PLCopenXMLImportObjectsModel(file);
            _objectsView.Model = _model;

            IProject project = SystemInstances.Engine.Projects.PrimaryProject;
            TreeNode root = new TreeNode(System.IO.Path.GetFileNameWithoutExtension(project.Path));
            IStructuredView view = SystemInstances.ObjectMgr.GetStructuredView(project.Handle, GUID_DEVICESVIEW);
            AddNodes(root.Nodes, view.Children);
            _targetTree.Nodes.Add(root);
            root.Expand();
            _targetTree.SelectedNode = root;
        }

        private static void AddNodes(TreeNodeCollection nodes, ISVNode[] children)
        {
            if (children == null)
                return;
            foreach (ISVNode child in children)
            {
                TreeNode node = new TreeNode(child.Name);
                node.Tag = child;
                AddNodes(node.Nodes, child.Children);
                nodes.Add(node);
            }
        }

        /// <summary>The objects of the file offered are those that the target takes.</summary>
        private void OnTargetSelected(object sender, TreeViewEventArgs e)
        {
            ISVNode node = e.Node != null ? e.Node.Tag as ISVNode : null;
            _model.Refill(node != null ? new ISVNode[] { node } : new ISVNode[0]);
            _objectsView.ExpandAll();
        }

        /// <summary>A click in the check box part of a row (its first 20 pixels) toggles it.</summary>
        private void OnObjectsMouseDown(object sender, MouseEventArgs e)
        {
            TreeTableViewNode viewNode = _objectsView.GetNodeAt(e.X, e.Y);
            PLCopenXMLImportObjectNode node = viewNode != null ? _objectsView.GetModelNode(viewNode) as PLCopenXMLImportObjectNode : null;
            if (node == null)
                return;
            Rectangle bounds = viewNode.GetBounds(0, CellBoundsPortion.Indented);
            if (e.X >= bounds.X && e.X < bounds.X + 20)
            {
                node.Checked = !node.Checked;
                _objectsView.Invalidate();
            }
        }

        /// <summary>The target: the selected folder or object, Guid.Empty for the project.</summary>
        public Guid SelectedTargetObjectGuid
        {
            get
            {
                ISVNode node = _targetTree.SelectedNode != null ? _targetTree.SelectedNode.Tag as ISVNode : null;
                return node != null ? node.ObjectGuid : Guid.Empty;
            }
        }

        public ICollection<IPLCopenXMLImportObject> GetSelectedObjects()
        {
            return _model.GetCheckedObjects();
        }
    }
}
