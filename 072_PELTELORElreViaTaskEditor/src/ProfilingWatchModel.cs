/*
 * Tree-table model that lists profiling nodes with timing or coverage enabled as flat top-level
 * rows. The constructor adds fixed columns plus a last column whose header depends on which modes
 * occur in the node tree. It also starts an online watch on the global call counter; when that
 * counter drops to 1 or less, the stored maximum times are reset. Refill rebuilds the rows from
 * the root node and uses each node's Mark flag to avoid duplicate rows. ReleaseWatches detaches
 * and releases the model's watch and every row's watches.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.TaskEditor
{
	internal class ProfilingWatchModel : AbstractTreeTableModel
	{
		// count: variable handle for number of calls
		private const int VARREF_COUNT = 0;
		/// <summary>
		/// Size of the watch arrays; only the call-count slot exists, so the loops run once.
		/// </summary>
		private const int NUM_VARREF = 1;

		private ProfilingInfoNode _root;
		private Guid _appGuid;

		private IOnlineVarRef[] _ovr;	// online watch for every variable reference
		private IVarRef[] _varRef;		// variable references to watch

		// watch values ...
		private UInt32 _count;
		/// <summary>
		/// Zeroed whenever the watched call count is 0 or 1; otherwise changed only through the
		/// public setters.
		/// </summary>
		private UInt32 _maxTime;
		private UInt32 _maxAvgTime;

		/// <summary>
		/// Passed to the comparer by SortColumn and then flipped, so repeated sorts on a column
		/// alternate direction.
		/// </summary>
		private bool _sortOrderDsc;

		public Guid AppGuid
		{
			get { return _appGuid; }
		}

		public ProfilingWatchModel(ProfilingInfoNode node, Guid appGuid)
		{
			_root = node;
			_appGuid = appGuid;

			_ovr = new IOnlineVarRef[NUM_VARREF];
			_varRef = new IVarRef[NUM_VARREF];
			_count = 0;
			_maxTime = 0;
			_maxAvgTime = 0;
			_sortOrderDsc = true;

			// PR(10678)
			bool bCoverage = false;
			bool bTiming = false;

			// Modes are only scanned for a real node; with null, both flags stay false and the
			// default header is used.
			if (node != null)
			{
				GetProfilingMode(node, ref bCoverage, ref bTiming);
			}

			// PR (10425)
			// Diese SPalten gibt es immer
			UnderlyingModel.AddColumn("POU", System.Windows.Forms.HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, IconTextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(I18N("ColumnMinTime"), System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(I18N("ColumnMaxTime"), System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(I18N("ColumnAvgTime"), System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(I18N("ColumnVarTime"), System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(I18N("ColumnNumCalls"), System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(I18N("ColumnMinAvgMax"), System.Windows.Forms.HorizontalAlignment.Left, ValueBarTreeTableViewRenderer.ValueBar, TextBoxTreeTableViewEditor.TextBox, false);

			// PR(10678, 12389, 12390)
			string gap = I18N("ColumnAvgTotTime"); // Default
			// Both modes give the combined header, coverage alone gives the not-executed header,
			// and timing alone or neither keeps the default.
			if (bCoverage == true && bTiming == true)
				gap = I18N("ColumnAvgTotTimeOrStatements");
			else if (bCoverage == true)
				gap = I18N("ColumnStatementsNotExecuted");
			UnderlyingModel.AddColumn(gap, System.Windows.Forms.HorizontalAlignment.Left, ValueBarTreeTableViewRenderer.ValueBar, TextBoxTreeTableViewEditor.TextBox, false);

			// With no node the columns exist but no watch is created, and Refill adds no rows.
			if (node == null)
			{
				return;
			}

			// A failed lookup is swallowed and leaves the slot null, so the loop below skips it.
			try
			{
				_varRef[VARREF_COUNT] = SystemInstances.LanguageModelMgr.GetVarReference(_appGuid, "__PRF_COUNT");
			}
			catch { }
			for (int i = 0; i < NUM_VARREF; i++)
			{
				if (_varRef[i] != null)
				{
					// A failing watch creation or subscription is swallowed; that slot never
					// updates _count.
					try
					{
						_ovr[i] = SystemInstances.OnlineMgr.CreateWatch(_varRef[i]);
						_ovr[i].Changed += new OnlineVarRefEventHandler(OnOvrChanged);
					}
					catch { }
				}
			}
		}

		public void RefreshAll()
		{
			for (int i = 0; i < UnderlyingModel.Sentinel.ChildCount; i++)
			{
				ProfilingWatchNode watchNode = UnderlyingModel.Sentinel.GetChild(i) as ProfilingWatchNode;
				// Raises a change event for each top-level row so the view redraws it.
				RaiseChanged(new PELTELOR.ElreVia.Controls.Controls.TreeTableModelEventArgs(null, -1, watchNode));
			}
		}

		public void ReleaseWatches()
		{
			for (int i = 0; i < NUM_VARREF; i++)
			{
				if (_ovr[i] != null)
				{
					// help the GC
					_ovr[i].Changed -= new OnlineVarRefEventHandler(OnOvrChanged);
					_ovr[i].Release();
					_ovr[i] = null;
				}
			}
			for (int i = 0; i < UnderlyingModel.Sentinel.ChildCount; i++)
			{
				// ReleaseWatches is called on the result of an as-cast, so every top-level row is
				// expected to be a ProfilingWatchNode.
				ProfilingWatchNode watchNode = UnderlyingModel.Sentinel.GetChild(i) as ProfilingWatchNode;
				watchNode.ReleaseWatches();
			}
		}

		private void OnOvrChanged(IOnlineVarRef varRef)
		{
			// Events from other references, or from a watch whose state is not Valid, are ignored.
			if (varRef == _ovr[VARREF_COUNT] && _ovr[VARREF_COUNT].State == VarRefState.Valid)
			{
				try
				{
					// If the value cannot be cast to UInt32, the exception is swallowed and the
					// previous count and maxima stay.
					_count = (UInt32)_ovr[VARREF_COUNT].Value;
					// Reset old values for count value <= 1, (bug 5097)
					if (_count <= 1)
					{
						_maxTime = 0;
						_maxAvgTime = 0;
					}
				}
				catch { }
			}
		}

		// initialize the list of nodes ...
		public void Refill(bool bActive)
		{
			// Rows are cleared before the checks, so Refill(false) or a null root leaves the view
			// empty.
			UnderlyingModel.ClearRootNodes();

			if (!bActive || _root == null)
			{
				return;
			}

			// jetzt einfügen ...
			RecursiveFill(_root, this);
		}

		// einfügen der node in die Liste ...
		private void RecursiveFill(ProfilingInfoNode node, ProfilingWatchModel model)
		{
			// A node is shown when timing or coverage is on; Mark keeps a node reached twice from
			// adding a second row. Children are visited whether or not their parent is shown.
			if (node.Active || node.Coverage) // PR10678
			{
				if (!node.Mark)
				{
					UnderlyingModel.AddRootNode(new ProfilingWatchNode(node, model));
					node.Mark = true;
				}
			}
			foreach (ProfilingInfoNode childNode in node.Children)
			{
				RecursiveFill(childNode, model);
			}
		}

		// Ist die Markierung in den Untenodes enthalten?
		private void GetProfilingMode(ProfilingInfoNode node, ref bool bCoverage, ref bool bTiming)
		{
			// Nodes already marked by RecursiveFill do not count toward either mode.
			if (node.Coverage && !node.Mark)
			{
				bCoverage = true;
			}
			if (node.Active && !node.Mark)
			{
				bTiming = true;
			}

			foreach (ProfilingInfoNode childNode in node.Children)
			{
				GetProfilingMode(childNode, ref bCoverage, ref bTiming);
			}
		}

		public void SortColumn(int column)
		{
			ProfilerNodeComparer comp = new ProfilerNodeComparer(column, _sortOrderDsc);
			Sort(null, false, comp);
			if (_sortOrderDsc)
				_sortOrderDsc = false;
			else
				_sortOrderDsc = true;
		}

		public UInt32 MaxTime
		{
			get { return _maxTime; }
			set { _maxTime = value; }
		}

		public UInt32 MaxAvgTime
		{
			get { return _maxAvgTime; }
			set { _maxAvgTime = value; }
		}


		private string I18N(string st)
		{
			// Looks up the localized text for the key in the Strings resource.
			return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), st);
		}
	}

	internal class ProfilerNodeComparer : IComparer
	{
		private int _column;
		private bool _order;

		public ProfilerNodeComparer(int column, bool order)
		{
			_column = column;
			_order = order;
		}

		public int Compare(Object x, Object y)
		{
			int value = 0;
			// If either object is not a watch node, the result stays 0 and the pair is treated as
			// equal.
			if (x is ProfilingWatchNode && y is ProfilingWatchNode)
			{
				ProfilingWatchNode watchNodeX = x as ProfilingWatchNode;
				ProfilingWatchNode watchNodeY = y as ProfilingWatchNode;

				value = watchNodeX.GetSortValue(_column).CompareTo(watchNodeY.GetSortValue(_column));
			}

			// A false order negates the result: for example, x before y gives -1 and becomes 1,
			// which reverses the sort.
			if (!_order)
				value *= -1;

			return value;
		}
	}
}
