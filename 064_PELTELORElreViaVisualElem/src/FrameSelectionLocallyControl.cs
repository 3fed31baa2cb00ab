using System;
using System.Diagnostics;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using Forms = System.Windows.Forms;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Control to select the current visualization of frames
	/// </summary>
	public class FrameSelectionLocallyControl : System.Windows.Forms.UserControl
	{
		#region Controls
		private PELTELOR.ElreVia.Controls.Controls.TreeViewEx _tvFrames;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox _tbSelVisu;
		private System.Windows.Forms.LinkLabel _btnAssign;
		private System.Windows.Forms.TextBox _tbSelFrame;

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrameSelectionLocallyControl));
			this._tvFrames = new PELTELOR.ElreVia.Controls.Controls.TreeViewEx();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this._tbSelVisu = new System.Windows.Forms.TextBox();
			this._tbSelFrame = new System.Windows.Forms.TextBox();
			this._btnAssign = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// _tvFrames
			// 
			this._tvFrames.AnchorNode = null;
            this._tvFrames.CaretNode = null;
            this._tvFrames.HideSelection = false;
            resources.ApplyResources(this._tvFrames, "_tvFrames");
			this._tvFrames.Name = "_tvFrames";
			this._tvFrames.PathSeparator = ".";
			this._tvFrames.SelectedNodes = new System.Windows.Forms.TreeNode[0];
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// _tbSelVisu
			// 
			resources.ApplyResources(this._tbSelVisu, "_tbSelVisu");
			this._tbSelVisu.Name = "_tbSelVisu";
			// 
			// _tbSelFrame
			// 
			resources.ApplyResources(this._tbSelFrame, "_tbSelFrame");
			this._tbSelFrame.Name = "_tbSelFrame";
			// 
			// _btnAssign
			// 
			resources.ApplyResources(this._btnAssign, "_btnAssign");
			this._btnAssign.Name = "_btnAssign";
			this._btnAssign.TabStop = true;
			this._btnAssign.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._btnAssign_LinkClicked);
			// 
			// FrameSelectionLocallyControl
			// 
			this.Controls.Add(this._btnAssign);
			this.Controls.Add(this._tbSelFrame);
			this.Controls.Add(this._tbSelVisu);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this._tvFrames);
			this.Name = "FrameSelectionLocallyControl";
            resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region TagInfo Class
		/// <summary>
		/// Tag of each visualization node: the frame element that owns it and the visualization's
		/// position in that frame's ContainedVisualizations.
		/// </summary>
		private class TagInfo
		{
			public IVisualElem	elemFrame = null;
			public int			iSelection = 0;
		}
		#endregion

		#region members
		private SelectedFrameInfo _selection = new SelectedFrameInfo();
		#endregion

		#region Constructor
		/// <summary>
		/// Default constructor creating and initializing all controls
		/// </summary>
		public FrameSelectionLocallyControl()
		{
			InitializeComponent();
		}
		#endregion

		/// <summary>
		/// Set a list of frame elements to build the control tree
		/// </summary>
		public IVisualElem[] FrameElements
		{
			set
			{
				// the tree control should show a tree of all available frames with their visualizations
				// we map the visualization to the selection index
				// furthermore we want to be able to jump directly from the selection index back to the tree node

				// so we set two information in the tree node object:
				// the elem beeing the frame and the selection index itself
				_tvFrames.Nodes.Clear();
				// A null array throws in the foreach. Elements that are not frames get no node.
				foreach (IVisualElem elem in value)
				{
					if (!elem.IsFrame) continue;
					IVisualFrameInfo fi = elem.FrameInformation; Debug.Assert(fi != null);

					// every element is represented by one node
					TreeNode node = new TreeNode(elem.InstanceName);

					// query all visualizations
					int iSelection = 0;
					// Repeated names are compared without regard to case and get a running suffix,
					// so "Main", "main", "Main" show as "Main", "main (1)", "Main (2)".
					Hashtable htVisu = new CaseInsensitiveHashtable();
					foreach (string strVisu0 in fi.ContainedVisualizations)
					{
						string strVisu = strVisu0;
						if (htVisu.ContainsKey(strVisu))
						{
							int iVisu = (int)htVisu[strVisu];
							strVisu = string.Format("{0} ({1})", strVisu, iVisu);
							// The count is stored under the unsuffixed name so the next repeat
							// continues from it.
							htVisu[strVisu0] = iVisu + 1;
						}
						else
							htVisu[strVisu] = 1;

						TreeNode nodeVisu = new TreeNode(strVisu);
						TagInfo ti = new TagInfo();
						ti.elemFrame = elem;
						// iSelection counts every visualization, duplicates included, so it always
						// equals the child node's Index.
						ti.iSelection = iSelection;
						nodeVisu.Tag = ti;

						node.Nodes.Add(nodeVisu);
						iSelection ++;
					}
					_tvFrames.Nodes.Add(node);
				}
			}
		}

		/// <summary>
		/// Gets or sets the selection info to assign to the control
		/// </summary>
		internal SelectedFrameInfo Selection
		{
			get
			{
				return _selection;
			}
			set
			{
				// Null keeps the current object and only invalidates it. A non-null value is kept
				// by reference, so the assign button later writes into the caller's object.
				if (value == null) _selection.Invalidate();
				else _selection = value;

				// now highlight the selected node
				_tvFrames.ExpandAll();

				AssignSelection();
			}
		}

		/// <summary>
		/// Select the right visualizatoion in the tree
		/// </summary>
		private void AssignSelection()
		{
			if (!_selection.Valid)
				this.SetSelection(null);
			else
			{
				foreach (TreeNode node in _tvFrames.Nodes)
					this.AssignSelection(node);
			}
		}

		private void AssignSelection(TreeNode tn)
		{
			if (_selection.Valid && tn.Parent != null)
			{
				TagInfo ti = (TagInfo)tn.Tag;
				// A visualization node matches by frame identification and by its child index,
				// which equals the stored selection index.
				if (ti.elemFrame.Identification == _selection.guidFrameElement && tn.Index == _selection.selectedindex)
				{
					this.SetSelection(tn);
					return;
				}
			}
			else
			{
				foreach (TreeNode tnChild in tn.Nodes)
					this.AssignSelection(tnChild);
			}
		}

		private void _btnAssign_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			TreeNode[] nodes = _tvFrames.SelectedNodes;
			// Only a single visualization node can be assigned. None, several or a frame node
			// invalidate the selection and clear both text boxes.
			if (nodes.Length == 1 && nodes[0].Parent != null)
			{
				TagInfo ti = (TagInfo)nodes[0].Tag;
				_selection.selectedindex = ti.iSelection;
				_selection.guidFrameElement = ti.elemFrame.Identification;
			
				this.SetSelection(nodes[0]);
			}
			else
			{
				_selection.Invalidate();
				this.AssignSelection(); //to erase 'nodes'
			}
		}

		private void SetSelection(TreeNode tn)
		{
			// Null or a frame node clears both text boxes without touching the tree selection.
			if (tn != null && tn.Parent != null)
			{
				_tbSelVisu.Text = tn.Text;
				_tbSelFrame.Text = tn.Parent.Text;
				_tvFrames.SelectedNode = tn;
			}
			else
			{
				_tbSelFrame.Text =
				_tbSelVisu.Text = string.Empty;
			}
		}
	}
}
