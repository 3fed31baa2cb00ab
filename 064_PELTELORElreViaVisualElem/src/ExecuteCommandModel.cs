/*
 * Table model behind the command editor, with one root row per command and columns for the command
 * and its two parameters. Load clears the rows and rebuilds them from an ExecuteCommandList inside
 * a BeginUpdate/EndUpdate pair. Rows report edits through RaiseValueChanged, which forwards
 * CommandValueChanged only while no update is open.
 */
using System;
using System.ComponentModel;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.VisualElem
{
	#region class ExecuteCommandModel

	internal class ExecuteCommandModel : AbstractTreeTableModel
	{
		public ExecuteCommandModel()
		{
			// Columns are added in the order command, first parameter, second parameter;
			// ExecuteCommandNode reads them by the indexes 0, 1 and 2.
			UnderlyingModel.AddColumn(Strings.CommandColumn_Title, System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true);
			UnderlyingModel.AddColumn(Strings.FirstParam_Title, System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true);
			UnderlyingModel.AddColumn(Strings.SecondParam_Title, System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true);
		}

		public bool ReadOnly
		{
			get
			{
				return _bReadOnly;
			}
			set
			{
				_bReadOnly = value;
			}
		}

		public void RaiseValueChanged(TreeTableModelEventArgs e)
		{
			OnCommandValueChanged(e);
		}

		public void BeginUpdate()
		{
			_nUpdateCount++;
		}

		public void EndUpdate()
		{
			// Clamped at zero, so an unmatched EndUpdate cannot push the counter negative and
			// block every later event.
			_nUpdateCount = Math.Max(0, _nUpdateCount - 1);
		}

		#region Member Functions

		public ExecuteCommandNode Insert(int index, string stCommand, string stParam1, string stParam2)
		{
			ExecuteCommandNode node = new ExecuteCommandNode(this, stCommand, stParam1, stParam2);
			this.UnderlyingModel.InsertRootNode(index, node);
			return node;
		}

		public void Remove(int nIndex)
		{
			this.UnderlyingModel.RemoveRootNode(nIndex);
		}

		public void Remove(ExecuteCommandNode node)
		{
			this.UnderlyingModel.RemoveRootNode(node);
		}

		/// <summary>
		/// Called to save the command list.
		/// </summary>
		public string Save()
		{
			return string.Empty;
		}

		public void Load(ExecuteCommandList eco)
		{
			try
			{
				BeginUpdate();
				// A null list leaves the existing rows in place; otherwise the first row is
				// removed until none remain.
				if (eco != null)
				{
					while (Sentinel.ChildCount > 0)
					{
						Remove(0);
					}

					for (int n = 0; n < eco.Count; n++)
					{
						var command = eco[n];
						// Appending at the current row count keeps the list order.
						Insert(Sentinel.ChildCount, command.Command, command.Parameter1, command.Parameter2);
					}
				}
			}
			finally
			{
				EndUpdate();
			}
		}

		#endregion

		#region Events

		public event EventHandler CommandValueChanged;

		protected void OnCommandValueChanged(EventArgs e)
		{
			// Events are suppressed while any BeginUpdate is still open.
			if ((_nUpdateCount == 0) && (null != CommandValueChanged))
			{
				CommandValueChanged(this, e);
			}
		}

		#endregion

		#region Member Variables

		int _nUpdateCount = 0;
		
		bool _bReadOnly = false;

		#endregion
	}

	#endregion
}
