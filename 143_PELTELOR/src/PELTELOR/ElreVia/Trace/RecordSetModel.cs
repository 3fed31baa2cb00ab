/*
 * Builds a two-level tree table for trace data, with records as root nodes and their signals as
 * leaf nodes. RecordSetModel clears the model and wraps each TraceRec in a RecordNode, gives it
 * one VariableNode per signal, adds it as a root, then selects and expands through the attached
 * TreeTableView. Every node's GetValue returns a TraceTreeData, which the shared
 * TraceTreeTableViewRenderer draws in the single "Name" column: a color swatch plus text for
 * variables, plain text for records. Nodes report inserts, removals and changes through the
 * model's Raise methods, and each node's SaveData uses the dialog stored by its earlier FillData.
 */
namespace PELTELOR.ElreVia.Trace
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Drawing;

	using PELTELOR.ElreVia.Controls.Controls;
	using System.Windows.Forms;

	#region TraceTreeTableViewRenderer
	public class TraceTreeTableViewRenderer : LabelTreeTableViewRenderer
	{
		/// <summary>
		/// One shared instance, handed out by Renderer and registered by RecordSetModel for its
		/// only column.
		/// </summary>
		private static ITreeTableViewRenderer s_renderer = new TraceTreeTableViewRenderer();

		public TraceTreeTableViewRenderer()
			: base(false)
		{
		}

		/// <summary>
		/// Any cell value that is not a TraceTreeData throws, so this renderer only suits columns
		/// filled by RecordNode or VariableNode.
		/// </summary>
		public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			if (g == null)
			{
				throw new ArgumentNullException("g");
			}
			TreeTableView treeTableView = node.View;
			if (treeTableView == null)
			{
				throw new ArgumentException("The node is not associated with a view.");
			}
			TraceTreeData nodeData = node.CellValues[nColumnIndex] as TraceTreeData;
			if (null == nodeData)
				throw new ArgumentException("No node data");

			Rectangle nodeBounds = node.GetBounds(nColumnIndex, CellBoundsPortion.EntireCell);
			// Example with a cell at X=100, width 200, height 20: the swatch covers x 104–120 and
			// y Top+7 to Top+13, and the text starts at 100+20+2=122 with width 178.
			if (nodeData.ShowColor)
			{
				int width = 16;
				int height = 6;
				Pen pen = Pens.Gray;
				using (Brush brush = new SolidBrush(nodeData.GetColor()))
				{
					Rectangle rectColor = new Rectangle(nodeBounds.Left + 4, nodeBounds.Top + nodeBounds.Height / 2 - height / 2, width, height);
					g.FillRectangle(brush, rectColor);
					g.DrawRectangle(pen, rectColor);
				}
				// The text is moved right by the swatch width and its margin, and narrowed to match.
				nodeBounds.X += width + 4;
				nodeBounds.Width -= width + 4;
			}

			string text = nodeData.Text;
			if (text != null)
			{
				// The background is filled after the bounds are shifted, so it covers only the
				// text area and leaves the swatch drawn above untouched.
				StringFormat format = GetStringFormat(treeTableView, nColumnIndex);
				// A 2-pixel gap keeps the text off the left edge or the swatch.
				nodeBounds.X += 2;
				nodeBounds.Width -= 2;
				using (Brush backColorBrush = GetBackColorBrush(node, nColumnIndex))
				{
					g.FillRectangle(backColorBrush, nodeBounds);
				}
				using (Brush foreColorBrush = GetForeColorBrush(node, nColumnIndex))
				{
					using (Font font = new Font(treeTableView.Font, GetFontStyle(node, nColumnIndex)))
					{
						g.DrawString(text, font, foreColorBrush, nodeBounds, format);
					}
				}
			}
		}
		public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			// Adds a fixed 15 pixels to whatever width the base renderer computes for the text.
			return base.GetPreferredWidth(node, nColumnIndex, g) + 15;
		}
		protected override string ConvertToString(object value)
		{
			// A null value passes through as null; any other non-TraceTreeData value throws.
			if (value == null)
			{
				return null;
			}
			TraceTreeData nodeData = value as TraceTreeData;
			if (null == nodeData)
				throw new ArgumentException("No node data");

			return nodeData.Text;
		}
		public override Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			// The whole cell, swatch included, counts as the editable area.
			return node.GetBounds(nColumnIndex, CellBoundsPortion.EntireCell);
		}
		public override string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			string rep = string.Empty;
			// Unlike DrawCell, a cell without TraceTreeData yields an empty string instead of
			// throwing.
			TraceTreeData nodeData = node.CellValues[nColumnIndex] as TraceTreeData;
			if (null != nodeData)
			{
				rep = nodeData.Text;
			}
			return rep;
		}

		public static ITreeTableViewRenderer Renderer
		{
			get
			{
				return TraceTreeTableViewRenderer.s_renderer;
			}
		}
	}
	#endregion
	#region RecordSetModel
	public class RecordSetModel : PELTELOR.ElreVia.Controls.Controls.AbstractTreeTableModel
	{
		/// <summary>
		/// The view whose batching, selection and expansion the Refill and Select methods drive;
		/// the model itself holds only the nodes.
		/// </summary>
		private TreeTableView _treeTableView;

		public RecordSetModel(TreeTableView treeTableView)
		{
			_treeTableView = treeTableView;
			// Column 0 is the only column, so every node's GetValue ignores its column index.
			UnderlyingModel.AddColumn("Name", HorizontalAlignment.Left, TraceTreeTableViewRenderer.Renderer, TextBoxTreeTableViewEditor.TextBox, false);
		}

		/// <summary>
		/// Setzt alle Variablen vorhandenes Record zurück und erzeugt neue auf der Basis eines ausgewählten Records
		/// </summary>
		/// <param name="tr">Ausgewählter Record</param>
		public void Refill(TraceRec tr)
		{
			// BeginUpdate is paired with EndUpdate in the finally block, so the view resumes
			// drawing even if building the tree throws.
			_treeTableView.BeginUpdate();

			try
			{
				Clear();

				RecordNode recordNode = new RecordNode(this, tr);

				// Children are created before the root is added, so the record enters the model
				// already populated.
				RefillRecordNode(recordNode);

				UnderlyingModel.AddRootNode(recordNode);

				// Select Record
				PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode viewNode = _treeTableView.GetViewNode(recordNode);
				viewNode.Selected = true;

				_treeTableView.ExpandAll();
			}
			finally
			{
				_treeTableView.EndUpdate();
			}
		}

		/// <summary>
		/// Setzt alle Variablen vorhandener Records zurück und erzeugt neue auf der Basis ausgewählter Records
		/// </summary>
		/// <param name="trl">Ausgewählte Records</param>
		public void Refill(List<TraceRec> trl)
		{
			_treeTableView.BeginUpdate();

			try
			{
				Clear();

				// An empty list leaves the model cleared with nothing selected; ExpandAll still
				// runs.
				for (int i = 0; i < trl.Count; i++)
				{
					TraceRec tr = trl[i];
					RecordNode recordNode = new RecordNode(this, tr);

					RefillRecordNode(recordNode);

					UnderlyingModel.AddRootNode(recordNode);

					// Select first Record
					if (i == 0)
					{
						PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode viewNode = _treeTableView.GetViewNode(recordNode);
						viewNode.Selected = true;
					}
				}

				_treeTableView.ExpandAll();
			}
			finally
			{
				_treeTableView.EndUpdate();
			}
		}

		/// <summary>
		/// Markiert anhand Guid eine Variable
		/// </summary>
		/// <param name="guidVariable">Guid der Variable</param>
		public void SelectVariable(Guid guidVariable)
		{
			// MultiSelect is off while selecting and set back to true in finally on every exit,
			// including the early return, whatever its value was before.
			_treeTableView.MultiSelect = false;
			
			try
			{
				// Linear search where the first variable with a matching guid wins; if none
				// matches, the selection is left as it was.
				for (int iRec = 0; iRec < Sentinel.ChildCount; iRec++)
				{
					RecordNode recordNode = Sentinel.GetChild(iRec) as RecordNode;
					for (int iVar = 0; iVar < recordNode.ChildCount; iVar++)
					{
						VariableNode variableNode = recordNode.GetChild(iVar) as VariableNode;
						if (variableNode.Signal.guid == guidVariable)
						{
							PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode viewNode = _treeTableView.GetViewNode(variableNode);
							viewNode.Parent.Expand();
							viewNode.Selected = true;
							return;
						}
					}
				}
			}
			finally
			{
				_treeTableView.MultiSelect = true;
			}
		}

		/// <summary>
		/// Selektiert einen Fehler im Dialog
		/// </summary>
		/// <param name="nListEntry">Eintrag in der Fehlerliste</param>
		/// <param name="nControl">Farbanzeige=0, Bild-Range=1, Buffer=2</param>
		public bool SelectError(int nListEntry, int nControl)
		{
			// nListEntry counts nodes in tree order, each record then its variables. With record A
			// (2 variables) and B (1): 0=A, 1=A's first, 2=A's second, 3=B, 4=B's only; 5 or more
			// returns false.
			if (nListEntry < 0)
				return false;

			_treeTableView.MultiSelect = false;
			try
			{
				int i = 0;
				for (int iRec = 0; iRec < Sentinel.ChildCount; iRec++)
				{
					RecordNode recordNode = Sentinel.GetChild(iRec) as RecordNode;
					if (nListEntry == i)
					{
						PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode viewRecordNode = _treeTableView.GetViewNode(recordNode);
						viewRecordNode.Selected = true;
						// Only record entries pass nControl on; variable entries ignore it.
						recordNode.SelectError(nControl);
						return true;
					}
					i++;

					for (int iVar = 0; iVar < recordNode.ChildCount; iVar++)
					{
						VariableNode variableNode = recordNode.GetChild(iVar) as VariableNode;
						if (nListEntry == i)
						{
							PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode viewVariableNode = _treeTableView.GetViewNode(variableNode);
							viewVariableNode.Parent.Expand();
							viewVariableNode.Selected = true;
							return true;
						}
						i++;
					}
				}
			}
			finally
			{
				_treeTableView.MultiSelect = true;
			}
			return false;
		}

		public void Clear()
		{
			// Removes only the roots; the detached RecordNodes keep their own children.
			UnderlyingModel.ClearRootNodes();
		}

		/// <summary>
		/// Setzt evtl. vorhandene Variablen zurück und erzeugt eine Variable bei jeden vorhandenen PlotVariable
		/// </summary>
		/// <param name="recordNode">RecordNode</param>
		public void RefillRecordNode(RecordNode recordNode)
		{
			// Existing children are detached first, then one VariableNode per signal is appended
			// in signal order. AddChild raises no insert events, unlike InsertChild.
			recordNode.Clear();

			foreach (TraceSignal plotVar in recordNode.Record.Signals)
			{
				VariableNode variableNode = new VariableNode(plotVar, recordNode, this);
				recordNode.AddChild(variableNode);
			}
		}

		/// <summary>
		/// Fügt einen Record ein
		/// </summary>
		/// <param name="recordNode">RecordNode</param>
		/// <param name="iIndex">Einfügeposition</param>
		public int AddRecordNode(RecordNode recordNode, int iIndex)
		{
			// A negative index appends and returns the actual position; otherwise the record is
			// inserted at iIndex and that index is returned.
			if (iIndex < 0)
			{
				iIndex = UnderlyingModel.AddRootNode(recordNode);
			}
			else
			{
				UnderlyingModel.InsertRootNode(iIndex, recordNode);
			}
			return iIndex;
		}
		/// <summary>
		/// Fügt einer Variablen hinzu
		/// </summary>
		/// <param name="parentNode">RecordNode</param>
		/// <param name="variableNode">VariableNode</param>
		/// <param name="iIndex">Einfügeposition</param>
		public int AddVariableNode(RecordNode parentNode, VariableNode variableNode, int iIndex)
		{
			// Goes through InsertChild, so the model raises an insert event for the new variable.
			iIndex = parentNode.InsertChild(variableNode, iIndex);
			return iIndex;
		}

		public void RemoveNode(ITraceNode traceNode)
		{
			// Records are removed from the roots; a variable is removed from its parent only if
			// that parent is a RecordNode, otherwise nothing happens.
			if (traceNode.IsRecord())
			{
				UnderlyingModel.RemoveRootNode(traceNode);
			}
			else
			{
				RecordNode recordNode = traceNode.Parent as RecordNode;
				if (recordNode != null)
				{
					recordNode.RemoveChild(traceNode);
				}
			}
		}
	}
	#endregion
	#region RecordNode
	public class RecordNode : ITraceNode, ITreeTableNode
	{
		private const int COLIDX_NAME = 0;

		private RecordSetModel _model;
		/// <summary>
		/// Ordered child list; every entry added through AddChild or InsertChild has this record as
		/// its Parent.
		/// </summary>
		ArrayList _alVariableNodes = new ArrayList();
		TraceRec _tr;
		/// <summary>
		/// Set by FillData and null until then; SaveData and SelectError both use it.
		/// </summary>
		private RecordSettings _dialogRecordSettings;

		public RecordNode(RecordSetModel model, TraceRec tr)
		{
			_model = model;
			_tr = tr;
		}
		/// <summary>
		/// Fügt einen Node am Ende
		/// </summary>
		public int AddChild(VariableNode nodeVariable)
		{
			nodeVariable.Parent = this;
			// ArrayList.Add returns the index of the new entry, which becomes the caller's
			// position.
			return _alVariableNodes.Add(nodeVariable);
		}

		/// <summary>
		/// Fügt einen Variable ein
		/// </summary>
		/// <param name="nodeVariable">Variablen-Node</param>
		/// <param name="iIndex">Einfügeposition</param>
		/// <returns>Position</returns>
		public int InsertChild(VariableNode nodeVariable, int iIndex)
		{
			// Both paths raise RaiseInserted with the final index, so a negative request reports
			// the real append position.
			if (iIndex < 0)
			{
				iIndex = AddChild(nodeVariable);
			}
			else
			{
				nodeVariable.Parent = this;
				_alVariableNodes.Insert(iIndex, nodeVariable);
			}
			_model.RaiseInserted(new PELTELOR.ElreVia.Controls.Controls.TreeTableModelEventArgs(this, iIndex, nodeVariable));
			return iIndex;
		}
		public void RemoveChild(ITraceNode traceNode)
		{
			// The index is taken before removal so the event reports where the node was; a node
			// not in the list causes no change and no event.
			int iIndex = _alVariableNodes.IndexOf(traceNode);
			if (iIndex >= 0)
			{
				_alVariableNodes.Remove(traceNode);
				_model.RaiseRemoved(new PELTELOR.ElreVia.Controls.Controls.TreeTableModelEventArgs(this, iIndex, traceNode));
			}
		}

		public object GetValue(int nColumnIndex)
		{
			// Black text with ShowColor false, so records are drawn without a swatch.
			return new TraceTreeData(Color.Black, _tr.RecordName, false);
		}

		public void SetValue(int nColumnIndex, object value)
		{
			// Values are never written back through the model; every call throws.
			throw new ArgumentOutOfRangeException();
		}

		public PELTELOR.ElreVia.Controls.Controls.ITreeTableNode Parent
		{
			get
			{
				// Records are always top level, so their parent is null.
				return null;
			}
		}

		public bool HasChildren
		{
			get
			{
				return _alVariableNodes.Count > 0;
			}
		}

		public int ChildCount
		{
			get
			{
				return _alVariableNodes.Count;
			}
		}

		public PELTELOR.ElreVia.Controls.Controls.ITreeTableNode GetChild(int nIndex)
		{
			// Entries that are not VariableNode come back as null.
			return _alVariableNodes[nIndex] as VariableNode;
		}

		public int GetIndex(PELTELOR.ElreVia.Controls.Controls.ITreeTableNode node)
		{
			// Matches by reference and returns -1 when the node is not a child.
			for (int i = 0; i < _alVariableNodes.Count; i++)
			{
				if (node == (_alVariableNodes[i] as PELTELOR.ElreVia.Controls.Controls.ITreeTableNode))
				{
					return i;
				}
			}
			return -1;
		}

		public bool IsEditable(int nColumnIndex)
		{
			return true;
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			// Swaps in place without raising a model event; an index out of range throws.
			object swap = _alVariableNodes[nIndex1];
			_alVariableNodes[nIndex1] = _alVariableNodes[nIndex2];
			_alVariableNodes[nIndex2] = swap;
		}

		public TraceRec Record
		{
			get
			{
				return _tr;
			}
		}

		/// <summary>
		/// Löscht alle evtl. vorhandene Variableen
		/// </summary>
		public void Clear()
		{
			// Parents are cleared before the list is emptied, so removed variables no longer point
			// back to this record.
			foreach (VariableNode vn in _alVariableNodes)
				vn.Parent = null;
			_alVariableNodes.Clear();
		}

		public void FillData(UserControl dlg)
		{
			// Controls that are not RecordSettings are ignored and the stored dialog stays as it
			// was.
			if (!(dlg is RecordSettings))
				return;

			_dialogRecordSettings = dlg as RecordSettings;
			_dialogRecordSettings.Fill(this);
		}
		public bool IsRecord()
		{
			return true;
		}
		public void SaveData()
		{
			// Needs an earlier FillData with a RecordSettings control, since it saves through the
			// dialog stored there.
			_dialogRecordSettings.SaveData();
		}

		/// <summary>
		/// Selektiert einen Fehler im Dialog
		/// </summary>
		/// <param name="nControl">Farbanzeige=0, Bild-Range=1, Buffer=2</param>
		public void SelectError(int nControl)
		{
			// Without a dialog from FillData the request is ignored.
			if (_dialogRecordSettings != null)
			{
				_dialogRecordSettings.SelectError(nControl);
			}
		}
	}
	#endregion
	#region VariableNode
	public class VariableNode : ITraceNode, ITreeTableNode
	{
		private TraceSignal _ts;
		private RecordSetModel _model;

		/// <summary>
		/// Set by the constructor, AddChild and InsertChild; RecordNode.Clear resets it to null.
		/// </summary>
		ITreeTableNode _nodeParent;
		private VariableSettings _dialogVarSettings;

		public VariableNode(TraceSignal tv, ITraceNode parentNode, RecordSetModel model)
		{
			Parent = parentNode;
			_ts = tv;
			_model = model;
		}

		public object GetValue(int nColumnIndex)
		{
			// Two leading spaces indent the signal name; nGraphColor is read as an ARGB value, and
			// ShowColor true makes the renderer draw the swatch.
			System.Text.StringBuilder name = new System.Text.StringBuilder();
			name.Append("  ");
			name.Append(PH.DisplayName(_ts));
			return new TraceTreeData(Color.FromArgb((int)_ts.nGraphColor), name.ToString(), true);
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new ArgumentOutOfRangeException();
		}

		public bool HasChildren
		{
			get
			{
				return false;
			}
		}

		public int ChildCount
		{
			get
			{
				return 0;
			}
		}

		public PELTELOR.ElreVia.Controls.Controls.ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException();
		}

		public PELTELOR.ElreVia.Controls.Controls.ITreeTableNode Parent
		{
			get
			{
				return _nodeParent;
			}
			set
			{
				_nodeParent = value;
			}
		}

		public int GetIndex(PELTELOR.ElreVia.Controls.Controls.ITreeTableNode node)
		{
			return -1;
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
		}

		public TraceSignal Signal
		{
			get
			{
				return _ts;
			}
		}

		public void Invalidate()
		{
			// Requires a non-null Parent; the index comes from the parent's GetIndex and is -1 if
			// this node is no longer among its children.
			_model.RaiseChanged(new PELTELOR.ElreVia.Controls.Controls.TreeTableModelEventArgs(Parent, Parent.GetIndex(this), this));
		}

		public void FillData(UserControl dlg)
		{
			if (!(dlg is VariableSettings))
				return;

			_dialogVarSettings = dlg as VariableSettings;
			// The parent is passed as a RecordNode, or as null if the parent is of another type.
			_dialogVarSettings.Fill(this, Parent as RecordNode);
		}
		public void SaveData()
		{
			_dialogVarSettings.SaveData();
		}

		public bool IsRecord()
		{
			return false;
		}

		public ITraceNode Duplicate(bool bUniqueBuffer)
		{
			// The new node wraps a new TraceSignal built from this one and has no parent until it
			// is inserted, for example through AddVariableNode.
			TraceSignal traceSignalNew = new TraceSignal(Signal, bUniqueBuffer);
			ITraceNode nodeNew = new VariableNode(traceSignalNew, null, _model);
			return nodeNew;
		}
	}
	#endregion
}
