using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor {

  #region Model
  // Model classes for the placeholder resolution in the library manager reference properties.
  // The structure is 3-leveled hierarchic with 1) the main node, which is the sentinel node for
  // the tree table view; 2) group nodes, representing placeholder resolution groups; 3) placeholder
  // nodes are the leaf nodes.

  // The main node, i.e., the root node.
  internal class PlaceholderModel : AbstractTreeTableModel {

    /// <summary>
    /// Builds a two-level tree. Group nodes come from the profile manager's group names, and
    /// placeholders without a group sit at the root.
    /// </summary>
    internal PlaceholderModel(ILibManObject5 lmo) {
      if (lmo == null)
        throw new ArgumentNullException("lmo");

      UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, PlaceholderNodeRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);

      ILibManItem[] allItems = lmo.GetAllLibraries(true);
      Debug.Assert(allItems != null);

      LDictionary<string, PlaceholderNode> nodes = new LDictionary<string, PlaceholderNode>();
      LDictionary<string, PlaceholderGroupNode> groups = new LDictionary<string, PlaceholderGroupNode>();

      ILibraryProfileManager mgr = Common.LibraryProfileMgr;

      // the placeholder nodes and (as necessary) the group nodes
      foreach (ILibManItem item in allItems) {
        IPlaceholderLibManItem4 placeholderItem = item as IPlaceholderLibManItem4;

        // for each placeholder...
        if (placeholderItem != null) {
          PlaceholderGroupNode parent = null;

          // find grouping information from the library profile manager
          if (mgr != null) {
            ILibraryProfileEntry entry = mgr.Resolve(placeholderItem.PlaceholderName);

            if (entry != null && !String.IsNullOrEmpty(entry.GroupName)) {
              groups.TryGetValue(entry.GroupName, out parent);

              // is this the first time we encounter this group name?
              // => create a group
              if (parent == null) {
                // The first placeholder with a new group name creates the group node and adds it
                // at the root; later ones reuse it.
                parent = new PlaceholderGroupNode(this, entry.GroupName);
                groups[entry.GroupName] = parent;
                UnderlyingModel.AddRootNode(parent);
              }
            }
          }

          // If there was no grouping information, we will add to the root (i.e., this node has no parent)
          String current = lmo.PlaceholderRedirection.GetRedirectedPlaceholderResolution(placeholderItem.PlaceholderName);
          PlaceholderNode node = new PlaceholderNode(this, parent, placeholderItem.PlaceholderName, current, placeholderItem.EffectiveResolutionIgnoreRedirection, placeholderItem.ResolutionInfo);
          // nodes only records which placeholder names already have a node, for the second pass
          // below.
          nodes[placeholderItem.PlaceholderName] = node;

          // either add this node to the group (determined above) or to the root
          if (parent != null)
            parent.AddChild(node);
          else
            UnderlyingModel.AddRootNode(node);
        }
      }

      // check if there are groups which contain placeholder nodes which are not in use (i.e., they
      // are not referenced); if so, we add the placeholder nodes anyway so that the user can use
      // the context menu to change them.
      foreach (KeyValuePair<string, PlaceholderGroupNode> pair in groups) {
        // groups is only filled when mgr is non-null, so mgr cannot be null inside this loop.
        foreach (ILibraryProfileEntry entry in mgr.GetEntries()) {
          if (entry.GroupName == pair.Key && !nodes.ContainsKey(entry.PlaceholderName)) {
            String redirect = lmo.PlaceholderRedirection.GetRedirectedPlaceholderResolution(entry.PlaceholderName);
            ILibraryProfileEntry resolution = mgr.Resolve(entry.PlaceholderName);
            // A placeholder that is not in use takes the profile's resolution as its default, or
            // an empty string when the profile has none.
            String effective = (resolution != null) ? resolution.Resolution : String.Empty;
            PlaceholderNode node = new PlaceholderNode(this, pair.Value, entry.PlaceholderName, redirect, effective, Strings.ResolutionInfoNotInUse);
            nodes[entry.PlaceholderName] = node;
            pair.Value.AddChild(node);
          }
        }
      }

      // sort the child nodes
      UnderlyingModel.Sort(null, true, PlaceholderNodeComparer.Singleton);
    }
  }

  // The group nodes, one for each placeholder resolution group (e.g. Simulation, Visualization.., etc.)
  internal class PlaceholderGroupNode : ITreeTableNode {

    private PlaceholderModel _model;
    private String _stName;
    private LList<PlaceholderNode> _children = new LList<PlaceholderNode>();

    internal PlaceholderGroupNode(PlaceholderModel model, String stName) {
      if (model == null)
        throw new ArgumentNullException("model");

      if (stName == null)
        throw new ArgumentNullException("stName");

      _model = model;
      _stName = stName;
    }

    // name of the group; usually something like Simulation, Visualizaton, etc.
    internal String Name { get { return _stName; } }

    // add a new child to the group node
    internal void AddChild(PlaceholderNode node) {
      if (node == null)
        throw new ArgumentNullException("node");

      _children.Add(node);
    }

    public int ChildCount { get { return _children.Count; } }

    public ITreeTableNode GetChild(int nIndex) { return _children[nIndex]; }

    public int GetIndex(ITreeTableNode node) {
      // Returns -1 for anything that is not a PlaceholderNode, including other group nodes.
      return node is PlaceholderNode ? _children.IndexOf((PlaceholderNode)node) : -1;
    }

    public object GetValue(int nColumnIndex) {
      if (nColumnIndex == 0)
        return _stName;

      throw new ArgumentOutOfRangeException("nColumnIndex");
    }

    public bool HasChildren { get { return (_children.Count > 0); } }

    public bool IsEditable(int nColumnIndex) { return false; }

    /// <summary>
    /// Group nodes always sit at the root.
    /// </summary>
    public ITreeTableNode Parent { get { return null; } }

    public void SetValue(int nColumnIndex, object value) {
      throw new InvalidOperationException("This cell is read-only.");
    }

    public void SwapChildren(int nIndex1, int nIndex2) {
      PlaceholderNode tmp = _children[nIndex1];
      _children[nIndex1] = _children[nIndex2];
      _children[nIndex2] = tmp;
    }
  }

  // one node for each actual placeholder
  internal class PlaceholderNode : ITreeTableNode {

    private PlaceholderModel _model;
    private PlaceholderGroupNode _parent;

    private String _stName;                // placeholder name
    private String _stOriginalResolution;  // original resolution reference (i.e., what is stored in the reference)
    private String _stResolution;          // current resolution reference
    private String _stDefaultResolution;   // the resolution it would use if no redirection was set

    private String _stResolutionInfo;      // the reason why it is using the resolved library

    internal PlaceholderNode(PlaceholderModel model, PlaceholderGroupNode parent, String stName, String stResolution, String stDefaultResolution, String stResolutionInfo) {
      if (model == null)
        throw new ArgumentNullException("model");

      if (stName == null)
        throw new ArgumentNullException("stName");

      // Normalized so ResolutionInfo is never null.
      if (stResolutionInfo == null)
        stResolutionInfo = String.Empty;

      _model = model;
      _parent = parent;
      _stName = stName;
      _stOriginalResolution = stResolution;
      _stResolution = stResolution;
      _stDefaultResolution = stDefaultResolution;

      _stResolutionInfo = stResolutionInfo;
    }

    // the name (e.g., PlaceholderStandard, PlaceholderVisVersion, etc.)
    internal String Name { get { return _stName; } }

    // the current resolution reference
    internal String Resolution {
      get {
        return _stResolution;
      }
      set {
        // Changed fires only on a real change. The event names the parent, which is null for nodes
        // at the root.
        if (value != _stResolution) {
          _stResolution = value;
          _model.RaiseChanged(new TreeTableModelEventArgs(_parent, -1, this));
        }
      }
    }

    // has at least one of the references been changed?
    internal bool Changed { get { return (_stOriginalResolution != _stResolution); } }

    // the default resolution, which will be used when nothing has been changed
    internal String DefaultResolution { get { return _stDefaultResolution; } }

    // the reason, why the resolution has been chosen
    internal String ResolutionInfo { get { return _stResolutionInfo; } }

    public int ChildCount { get { return 0; } }

    public ITreeTableNode GetChild(int nIndex) {
      throw new ArgumentOutOfRangeException("nIndex");
    }

    public int GetIndex(ITreeTableNode node) { return -1; }

    public object GetValue(int nColumnIndex) {
      if (nColumnIndex == 0)
        return _stName;

      throw new ArgumentOutOfRangeException("nColumnIndex");
    }

    public bool HasChildren { get { return false; } }

    public bool IsEditable(int nColumnIndex) { return false; }

    public ITreeTableNode Parent { get { return _parent; } }

    public void SetValue(int nColumnIndex, object value) {
      throw new InvalidOperationException("This cell is read-only.");
    }

    public void SwapChildren(int nIndex1, int nIndex2) {
      throw new ArgumentOutOfRangeException("nIndex1");
    }
  }
  #endregion Model

  #region Renderer, for making model nodes appear differently on all levels

  // Singleton renderer for the tree table nodes
  internal class PlaceholderNodeRenderer : LabelTreeTableViewRenderer {

    private PlaceholderNodeRenderer()
      : base(false) {
    }

    protected override FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex) {
      if (node == null)
        throw new ArgumentNullException("node");

      if (node.View == null)
        throw new ArgumentNullException("node.View");

      // we are overriding the base implementation in order to change the style of the nodes

      ITreeTableNode current = node.View.GetModelNode(node);

      FontStyle style = FontStyle.Regular;

      if (current is PlaceholderGroupNode) {
        // group nodes are italic
        style |= FontStyle.Italic;

        // if one of the placeholder references has been changed, it is not just italics any more but bold and italics
        // this helps the user to keep track of the changes
        for (int i = 0; i < current.ChildCount; i++) {
          PlaceholderNode child = current.GetChild(i) as PlaceholderNode;

          // A group turns bold as soon as any one child has a non-null resolution.
          if (child != null && child.Resolution != null) {
            style |= FontStyle.Bold;
          }
        }
      }
      else if (current is PlaceholderNode && ((PlaceholderNode)current).Resolution != null) {
        // this placeholder resolution has been changed; make it bold so that the user notices it easily.
        style |= FontStyle.Bold;
      }

      return style;
    }

    internal static readonly PlaceholderNodeRenderer Singleton = new PlaceholderNodeRenderer();
  }

  // Singleton comparer for the tree table view nodes
  internal class PlaceholderNodeComparer : IComparer {
    public int Compare(object x, object y) {
      ITreeTableNode n1 = (ITreeTableNode)x;
      ITreeTableNode n2 = (ITreeTableNode)y;

      string s1 = n1.GetValue(0) as string;
      string s2 = n2.GetValue(0) as string;
      // Sorts case-insensitively by the column 0 text, that is the placeholder or group name. A
      // null name sorts before any other.
      return String.Compare(s1, s2, true);
    }

    internal static readonly IComparer Singleton = new PlaceholderNodeComparer();
  }

  #endregion Renderer

  #region Dialog
  public class PlaceholderDialog2 : Form {
    /// <summary>
    /// Index of the library column in PlaceholderModel2 (name, library, info). The context menu
    /// opens only for clicks in this column.
    /// </summary>
    private const int _literalResIndex = 1;

    private LibManControl Control { get; set; }
    private PlaceholderModel2 Model { get; set; }

    private bool _lookingForwardForContextMenu = false;
    private bool _inContextMenu = false;
    private ContextMenuStrip _contextMenu;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button _okButton;
    private System.Windows.Forms.Button _cancelButton;
    private PELTELOR.ElreVia.Controls.Controls.TreeTableView _treeTableView;

    internal bool AnythingChanged { get; private set; }

    public PlaceholderDialog2() {
      InitializeComponent();
    }

    internal void Initialize(LibManControl control) {
      if (control == null)
        throw new ArgumentNullException("control");

      Control = control;

      ILibManObject5 lmo = control.GetLibManObject(false) as ILibManObject5;
      Debug.Assert(lmo != null);

      // create the model to populate the dialog controls
      // and fill the tree table view
      Model = new PlaceholderModel2(lmo);
      Model.Changed += OnModelChanged;
      _treeTableView.Model = Model;

      // since the sentinel node is invisible, it has to be done manually
      if (_treeTableView.Nodes.Count > 0) {
        // Selecting and focusing the first visible row gives keyboard users a starting point.
        _treeTableView.Nodes[0].Selected = true;
        _treeTableView.Nodes[0].Focus(0);
      }

      // fit column size to longest entry
      UpdateColumnWidths();
    }

    private void OnModelChanged(object sender, TreeTableModelEventArgs e) {
      // A redirection change alters the cell text, so column widths are refitted after every model
      // change.
      UpdateColumnWidths();
    }

    private void OnOkButtonClick(object sender, EventArgs e) {

      // collect all that has been changed
      AnythingChanged = false;

      // Every changed node is validated before anything is written. One unparsable entry therefore
      // stops the whole save, so some redirections are never applied while others are not.
      foreach (PlaceholderNode2 node in ChangedPlaceholderNodes()) {
        AnythingChanged = true;

        String redirect;
        AbstractVersion version;

        // A null redirection means the redirection is removed, so only non-null values have to
        // parse as a display name.
        if (node.CurrentRedirection != null && !Common.ParseDisplayName(node.CurrentRedirection, out redirect, out version, out redirect)) {
          String message = String.Format(Strings.InvalidPlaceholderResolution, node.Name, node.CurrentRedirection);
          SystemInstances.Engine.MessageService.Error(message);
          // The dialog stays open so the user can correct the entry (the OK button carries no
          // DialogResult: Mono closes a modal form as soon as a button sets it).
          DialogResult = DialogResult.None;
          return;
        }
      }

      // With nothing changed, the dialog closes with OK and AnythingChanged stays false, so the
      // caller has nothing to save.
      if (!AnythingChanged) { DialogResult = DialogResult.OK; return; }

      // apply changes to the underlying library object
      ILibManObject5 lmo = Control.GetLibManObject(true) as ILibManObject5;

      if (lmo == null) {
        // lmo could not be accessed (occurs apparently in some situations when the device tree has not been built)
        DialogResult = DialogResult.None;
        return;
      }

      IPlaceholderRedirection redirection = lmo.PlaceholderRedirection;
      Debug.Assert(redirection != null);

      // The enumeration runs a second time. It yields the same nodes as the validation pass
      // because the model is not touched in between.
      foreach (PlaceholderNode2 node in ChangedPlaceholderNodes()) {
        redirection.SetRedirectedPlaceholderResolution(node.Name, node.CurrentRedirection);
      }
      DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Only direct children of the sentinel are visited. PlaceholderModel2 adds every node at the
    /// root, so this covers all of them.
    /// </summary>
    private IEnumerable<PlaceholderNode2> ChangedPlaceholderNodes() {
      for (int i = 0; i < Model.Sentinel.ChildCount; i++) {
        PlaceholderNode2 node = Model.Sentinel.GetChild(i) as PlaceholderNode2;

        if (node != null && node.Changed) {
          yield return node;
        }
      }
    }

    private void OnTreeTableViewMouseDown(object sender, MouseEventArgs e) {

      // Cleared on every press, so a flag left over from an earlier press can never open a menu.
      _lookingForwardForContextMenu = false;

      if (e.Button != MouseButtons.Left) return;

      // not within a tree table view node; nothing to do.
      int nColumnIndex;
      TreeTableViewNode node = _treeTableView.GetNodeAt(e.X, e.Y, out nColumnIndex);

      if (node == null || nColumnIndex != _literalResIndex)
        return;

      // only a click on an already selected node in the Resolution column opens the context menu
      _lookingForwardForContextMenu = node.Selected;
    }

    private void OnTreeTableViewMouseUp(object sender, MouseEventArgs e) {

      if (e.Button != MouseButtons.Left) return;

      if (!_lookingForwardForContextMenu) return;

      _lookingForwardForContextMenu = false;

      // not within a tree table view node; nothing to do.
      int nColumnIndex;
      TreeTableViewNode node = _treeTableView.GetNodeAt(e.X, e.Y, out nColumnIndex);

      // The release must also land on a selected node in the library column, or no menu is shown.
      if ((node == null || !node.Selected) || nColumnIndex != _literalResIndex)
        return;

      // not a placeholder node? nothing to do
      PlaceholderNode2 model = _treeTableView.GetModelNode(node) as PlaceholderNode2;

      if (model == null) return;

      // try to find out what we could do to this node
      PlaceholderNode2Actions actions = model.GetActions();

      // builder found nothing we can do...
      if (actions == null) return;

      // hm, i thought i showed you where the exit is... (i.e., we've been here already!)
      if (_inContextMenu) return;

      try {
        Font boldItalic = new Font(Font, FontStyle.Bold | FontStyle.Underline);
        {
          _inContextMenu = true;

          ContextMenuStrip menu = new ContextMenuStrip();
          menu.Disposed += (s, ea) => { boldItalic.Dispose(); };
          menu.Closed += (s, ea) => { _inContextMenu = false; };
          if (_contextMenu != null) _contextMenu.Dispose();
          _contextMenu = menu;

          if (actions.Reset != null) {
            ToolStripMenuItem reset = new ToolStripMenuItem();
            reset.Text = String.Format(Strings.ResetToDefault, actions.Reset);
            reset.Click += (s, ea) => { model.ResetRedirection(); };
            menu.Items.Add(reset);

            // separator
            ToolStripSeparator sep1 = new ToolStripSeparator();
            // This separator belongs to the reset entry, so it appears only when a reset is
            // offered.
            menu.Items.Add(sep1);
          }

          if (actions.OtherVersions != null && actions.OtherVersions.Length > 0) {
            ToolStripMenuItem other = new ToolStripMenuItem();
            other.Text = String.Format(Strings.OtherVersionsOf, actions.Title);
            other.Font = boldItalic;
            // Header rows are disabled items that only title the group of entries below them.
            other.Enabled = false;
            menu.Items.Add(other);

            foreach (Version version in actions.OtherVersions) {
              ToolStripMenuItem candidate = new ToolStripMenuItem();
              candidate.Text = version.ToString();
              // The handler reads the version back from Tag rather than from the loop variable.
              // Each item then acts on its own version, whatever the capture rules for foreach
              // variables are.
              candidate.Tag = version;
              candidate.Click += (s, ea) => {
                ToolStripMenuItem item = s as ToolStripMenuItem;
                Version v = (item != null) ? item.Tag as Version : null;

                if (v != null) {
                  String resolution = String.Format("{0}, {1} ({2})", actions.Title, v, actions.Company);
                  model.SetRedirection(resolution);
                }
              };
              menu.Items.Add(candidate);
            }

            // separator
            ToolStripSeparator sep2 = new ToolStripSeparator();
            menu.Items.Add(sep2);
          }

          if (actions.Candidates != null && actions.Candidates.Length > 0) {
            ToolStripMenuItem candidates = new ToolStripMenuItem();
            candidates.Text = String.Format(Strings.PossibleResolutionsFor, model.Name);
            candidates.Font = boldItalic;
            candidates.Enabled = false;
            menu.Items.Add(candidates);

            foreach (String candidate in actions.Candidates) {
              ToolStripMenuItem candidateItem = new ToolStripMenuItem();
              candidateItem.Text = candidate;
              // As with the versions, the candidate string travels in Tag so each item redirects
              // to its own text.
              candidateItem.Tag = candidate;
              candidateItem.Click += (s, ea) => {
                ToolStripMenuItem item = s as ToolStripMenuItem;
                String res = (item != null) ? item.Tag as String : null;

                if (res != null) {
                  model.SetRedirection(res);
                }
              };
              menu.Items.Add(candidateItem);
            }
          }

          {
            // The browse entry is always added, so a menu built for a non-null actions object is
            // never empty.
            ToolStripMenuItem other = new ToolStripMenuItem();
            other.Text = Strings.OtherLibrary;
            other.Click += (s, ea) => {
              using (AddManagedLibraryDialog dlg = new AddManagedLibraryDialog()) {
              dlg.Initialize(Strings.BrowseResolutionCaption, Strings.BrowseResolutionDescription, false, -1, Guid.Empty);

              if (dlg.ShowDialog(this) == DialogResult.OK) {

                // make sure that a user doesn't override e.g., PlaceholderStandard with a library which is a
                // placeholder for PlaceholderVisualizationVersion.
                IManagedLibraryRepository foundIn;
                // Only the first selected library is used.
                IManagedLibrary selected = Common.ManagedLibraryMgr.FindLibrary(dlg.SelectedLibraries[0], out foundIn);

                bool warnPlaceholderMismatch = false;

                if (selected != null && selected.ProjectInfo != null) {
                  string selPlaceholder = selected.ProjectInfo.GetValue("Placeholder") as string;

                  // A library that declares no Placeholder value, or one that cannot be found, is
                  // accepted without a prompt.
                  if (selPlaceholder != null && selPlaceholder != model.Name) {
                    warnPlaceholderMismatch = true;
                  }
                }

                if (warnPlaceholderMismatch) {
                  string message = string.Format(Strings.WarnPlaceholderMismatch, model.Name);

                  // Cancel is both the default answer and the way out; the redirection is left as
                  // it was.
                  if (SystemInstances.Engine.MessageService.Prompt(message, PromptChoice.OKCancel, PromptResult.Cancel) == PromptResult.Cancel) {
                    return;
                  }
                }

                model.SetRedirection(dlg.SelectedLibraries[0]);
              }
              }
            };

            menu.Items.Add(other);
          }

          Rectangle r = node.GetBounds(nColumnIndex, CellBoundsPortion.Full);

          // the professional renderer gives the menu a fancy look&feel; otherwise,
          // the system default setting would be used for rendering, which is not
          // as fancy.
          menu.Renderer = new ProfessionalToolStripRenderer();
          // Shows the menu just below the clicked cell, aligned with its left edge.
          menu.Show(_treeTableView, new Point(r.Left, r.Bottom + 1));
        }
      }
      catch {
        _inContextMenu = false;
        throw;
      }
    }

    private void UpdateColumnWidths() {
      for (int i = (_treeTableView.Columns.Count - 1); i >= 0; i--) {
        _treeTableView.AdjustColumnWidth(i, true);
      }
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      if (disposing && _contextMenu != null) {
        _contextMenu.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlaceholderDialog2));
      this._okButton = new System.Windows.Forms.Button();
      this._cancelButton = new System.Windows.Forms.Button();
      this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
      this.SuspendLayout();
      // 
      // _okButton
      // 
      resources.ApplyResources(this._okButton, "_okButton");
      this._okButton.Name = "_okButton";
      this._okButton.UseVisualStyleBackColor = true;
      this._okButton.Click += new System.EventHandler(this.OnOkButtonClick);
      // 
      // _cancelButton
      // 
      resources.ApplyResources(this._cancelButton, "_cancelButton");
      this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this._cancelButton.Name = "_cancelButton";
      this._cancelButton.UseVisualStyleBackColor = true;
      // 
      // _treeTableView
      // 
      resources.ApplyResources(this._treeTableView, "_treeTableView");
      this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
      this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this._treeTableView.DoNotShrinkColumnsAutomatically = false;
      this._treeTableView.ForceFocusOnClick = false;
      this._treeTableView.GridLines = false;
      this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this._treeTableView.HideSelection = false;
      this._treeTableView.ImmediateEdit = false;
      this._treeTableView.Indent = 20;
      this._treeTableView.KeepColumnWidthsAdjusted = false;
      this._treeTableView.Model = null;
      this._treeTableView.MultiSelect = true;
      this._treeTableView.Name = "_treeTableView";
      this._treeTableView.NoSearchStrings = false;
      this._treeTableView.OpenEditOnDblClk = true;
      this._treeTableView.ReadOnly = false;
      this._treeTableView.Scrollable = true;
      this._treeTableView.ShowLines = false;
      this._treeTableView.ShowPlusMinus = false;
      this._treeTableView.ShowRootLines = false;
      this._treeTableView.ToggleOnDblClk = false;
      this._treeTableView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnTreeTableViewMouseDown);
      this._treeTableView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnTreeTableViewMouseUp);
      // 
      // PlaceholderDialog2
      // 
      this.AcceptButton = this._okButton;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this._cancelButton;
      this.Controls.Add(this._treeTableView);
      this.Controls.Add(this._okButton);
      this.Controls.Add(this._cancelButton);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "PlaceholderDialog2";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.ResumeLayout(false);
    }
  }
  #endregion
}
