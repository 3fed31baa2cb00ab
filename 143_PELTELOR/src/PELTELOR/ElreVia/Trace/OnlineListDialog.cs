/*
 * Lists the trace packets known to the trace manager in a tree table and lets the user delete one
 * or, for device traces, upload it. Refill loads each listed packet, wraps it in a TraceRec and
 * hands the list to RecordSetModel. For non-device traces, only packets whose name starts with the
 * editor's application prefix are kept. The selection handler decides which links are enabled, and
 * the link handlers act on the first selected node.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.Trace
{
	[AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/online_list.htm")]
	public class OnlineListDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button Finish;
		private List<TraceRec> _recordList = new List<TraceRec>();
		private ITraceEditor _editor;
		private RecordSetModel _model;
		private TreeTableView _treeTableView;
		private LinkLabel _linkDeleteOnline;
		private LinkLabel _linkLabelUpload;
		private bool _bDeviceTrace;

		public OnlineListDialog(ITraceEditor editor)
		{
			_editor = editor;

			InitializeComponent();

			// Cached once, and it decides whether the upload link is shown at all.
			_bDeviceTrace = _editor.IsDeviceTrace();
			_linkLabelUpload.Visible = _bDeviceTrace;

			_model = new RecordSetModel(_treeTableView);
			_treeTableView.Model = _model;

			Refill();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OnlineListDialog));
			this.Finish = new System.Windows.Forms.Button();
			this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._linkDeleteOnline = new System.Windows.Forms.LinkLabel();
			this._linkLabelUpload = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// Finish
			// 
			resources.ApplyResources(this.Finish, "Finish");
			this.Finish.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Finish.Name = "Finish";
			this.Finish.Click += new System.EventHandler(this.OnOKClick);
			// 
			// _treeTableView
			// 
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._treeTableView.DoNotShrinkColumnsAutomatically = false;
			this._treeTableView.GridLines = false;
			this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._treeTableView.HideSelection = false;
			this._treeTableView.ImmediateEdit = false;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = true;
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = false;
			this._treeTableView.Name = "_treeTableView";
			this._treeTableView.OpenEditOnDblClk = false;
			this._treeTableView.ReadOnly = false;
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = true;
			this._treeTableView.ShowPlusMinus = true;
			this._treeTableView.ShowRootLines = true;
			this._treeTableView.SelectionChanged += new System.EventHandler(this.OnTableViewSelectionChanged);
			// 
			// _linkDeleteOnline
			// 
			resources.ApplyResources(this._linkDeleteOnline, "_linkDeleteOnline");
			this._linkDeleteOnline.Name = "_linkDeleteOnline";
			this._linkDeleteOnline.TabStop = true;
			this._linkDeleteOnline.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnLinkDelete_LinkClicked);
			// 
			// _linkLabelUpload
			// 
			resources.ApplyResources(this._linkLabelUpload, "_linkLabelUpload");
			this._linkLabelUpload.Name = "_linkLabelUpload";
			this._linkLabelUpload.TabStop = true;
			this._linkLabelUpload.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnLinkLabelUpload_LinkClicked);
			// 
			// OnlineListDialog
			// 
			this.AcceptButton = this.Finish;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.Finish;
			this.Controls.Add(this._linkLabelUpload);
			this.Controls.Add(this._linkDeleteOnline);
			this.Controls.Add(this._treeTableView);
			this.Controls.Add(this.Finish);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OnlineListDialog";
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.OnLoad);
			this.ResumeLayout(false);

		}
		private System.ComponentModel.IContainer components;

		private RecordSetModel GetModel() { return _model; }
		private TraceManager Manager { get { return _editor.Manager; } }
		private TreeTableView TreeView { get { return _treeTableView; } }

		private void Refill()
		{
			_recordList.Clear();
			// Device traces read the unfiltered list, so the prefix stays empty.
			string appPrefix = String.Empty;
			if (!_editor.IsDeviceTrace())
			{
				appPrefix = _editor.ApplicationPrefix;
			}
			// A null list leaves the table empty. Names whose upload returns null are skipped.
			List<string> records = Manager.ReadRecordList(appPrefix);
			if (records != null)
			{
				foreach(string s in records)
				{
					ITraceRecord ir = Manager.UploadRecord(s);
					if (ir != null)
					{
						TraceRec tr = new TraceRec((ITraceRecord5)ir, (ITraceSettings2)_editor.TraceSettings);
						// Non-device records must also start with the application prefix.
						if (_editor.IsDeviceTrace() || tr.PacketName.StartsWith(_editor.ApplicationPrefix))
						{
							tr.RecordName = tr.PacketName;
							_recordList.Add(tr);
						}
					}	
				}
			}
			_model.Refill(_recordList);
			// Called with null arguments only to recompute the link enable states for the new
			// contents.
			OnTableViewSelectionChanged(null, null);
		}

		/// <summary>
		/// Only record nodes can be deleted.
		/// </summary>
		private void OnLinkDelete_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			ITraceNode node = GetSelectedNode();
			if (node == null || !node.IsRecord()) return;

			TreeTableViewNode viewNode = _treeTableView.GetViewNode(node);
			// The node to select afterwards is taken before removal: the next sibling, else the
			// previous one, else the parent. The view node cannot be queried once it has been
			// removed.
			TreeTableViewNode select = viewNode.NextNode;
			if (select == null)
			{
				select = viewNode.PrevNode;
				if (select == null && node.Parent != null)
					select = _treeTableView.GetViewNode(node.Parent);
			}

			RecordNode recordNode = node as RecordNode;
			TraceRec tr = recordNode.Record;
			// The model is changed only when the manager reports the packet deleted.
			if (Manager.DeletePacket(tr.PacketName))
			{
				_model.RemoveNode(node);

				if (select != null)
					select.Selected = true;
			}
		}

		private void OnLinkLabelUpload_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Rechecked here even though the link is disabled in these cases.
			if (!_bDeviceTrace || !_editor.IsOnline()) 
				return;

			ITraceNode node = GetSelectedNode();
			if (node == null || !node.IsRecord()) return;

			RecordNode recordNode = node as RecordNode;
			TraceRec tr = recordNode.Record;
			_editor.UploadToDeviceTrace(tr);
		}

		/// <summary>
		/// Device traces: delete is enabled, and upload is enabled only while online. Other traces:
		/// delete only for packets with the application prefix, and never upload. Non-record nodes
		/// and an empty selection disable both links.
		/// </summary>
		private void OnTableViewSelectionChanged(object sender, EventArgs e)
		{
			ITraceNode node = GetSelectedNode();
			if (node != null)
			{
				if ( node.IsRecord() )
				{
					if (_editor.IsDeviceTrace())
					{
						_linkDeleteOnline.Enabled = true;
						if ( _editor.IsOnline() )
						{
							_linkLabelUpload.Enabled = true;
						}
						else
						{
							_linkLabelUpload.Enabled = false;
						}
					}
					else
					{
						RecordNode recordNode = node as RecordNode;
						TraceRec tr = recordNode.Record;
						if ( tr.PacketName.StartsWith(_editor.ApplicationPrefix))
							_linkDeleteOnline.Enabled =true;
						else
							_linkDeleteOnline.Enabled = false;
						_linkLabelUpload.Enabled = false;
					}
				}
				else
				{
					_linkDeleteOnline.Enabled = false;
					_linkLabelUpload.Enabled = false;
				}
			}
			else
			{
				_linkDeleteOnline.Enabled = false;
				_linkLabelUpload.Enabled = false;
			}
		}

		private void OnLoad(object sender, System.EventArgs e)
		{

		}

		private void OnOKClick(object sender, System.EventArgs e)
		{
			// Finish is both the accept and the cancel button, so closing this way reports OK.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// Returns null when nothing is selected or the model node is not an ITraceNode.
		/// </summary>
		private ITraceNode GetSelectedNode()
		{
			if (_treeTableView.SelectedNodes.Count == 0) return null;
			TreeTableViewNode viewNode = _treeTableView.SelectedNodes[0];
			return _treeTableView.GetModelNode(viewNode) as ITraceNode;
		}
	}
}
