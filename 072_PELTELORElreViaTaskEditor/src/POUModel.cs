/*
 * Lists one row for each POU call of the task that taskConfigWindow returns from GetTaskToRead,
 * with the POU name and the comment. Only the comment column can be edited. An edit is written
 * into the task that GetTaskToModify returns, where the call is found again by its id. The window
 * field must be set before Refill or SetValue do anything. Nodes are flat rows with no children
 * and no parent.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TaskEditor
{
	/// <summary>
	/// The POU calls of the edited task: one row a call, with the POU's name and the comment.
	/// </summary>
	internal class POUModel : AbstractTreeTableModel
	{
		/// <summary>
		/// Set by the owner. While it is null, Refill leaves the table empty and SetValue ignores
		/// edits.
		/// </summary>
		internal TaskConfigWindow taskConfigWindow;

		public POUModel()
		{
			// Columns are added in order, so this is index 0 and "Comment" is index 1, matching
			// COLUMN_POU and COLUMN_COMMENT in PouNode.
			base.UnderlyingModel.AddColumn("POU",
										   HorizontalAlignment.Left,
										   LabelTreeTableViewRenderer.NormalString,
										   TextBoxTreeTableViewEditor.TextBox,
										   false);
			base.UnderlyingModel.AddColumn("Comment",
										   HorizontalAlignment.Left,
										   LabelTreeTableViewRenderer.NormalString,
										   TextBoxTreeTableViewEditor.TextBox,
										   true);
		}

		/// <summary>
		/// Reads the calls of the task again.
		/// </summary>
		public void Refill()
		{
			// Clearing comes before the null checks, so a missing window or task gives an empty
			// table rather than stale rows.
			base.UnderlyingModel.ClearRootNodes();
			if (taskConfigWindow == null)
			{
				return;
			}
			ITaskObject task = taskConfigWindow.GetTaskToRead();
			if (task == null)
			{
				return;
			}
			for (int i = 0; i < task.POUs.Count; i++)
			{
				base.UnderlyingModel.AddRootNode(new PouNode(this, task.POUs[i]));
			}
		}
	}

	/// <summary>
	/// One POU call of the task.
	/// </summary>
	internal class PouNode : ITreeTableNode
	{
		private const int COLUMN_POU = 0;
		private const int COLUMN_COMMENT = 1;

		private POUModel _model;
		/// <summary>
		/// The id, not the object, links the row to its call, because SetValue writes into the task
		/// to modify rather than the task the row was read from.
		/// </summary>
		private long _lId;
		private string _stPOUName;
		private string _stComment;

		public PouNode(POUModel model, IPouObject pou)
		{
			_model = model;
			_lId = pou.Id;
			_stPOUName = pou.Name;
			_stComment = pou.Comment;
		}

		public long Id
		{
			get { return _lId; }
		}

		public string POUName
		{
			get { return _stPOUName; }
		}

		public int ChildCount
		{
			get { return 0; }
		}

		public bool HasChildren
		{
			get { return false; }
		}

		public ITreeTableNode Parent
		{
			get { return null; }
		}

		/// <summary>
		/// A leaf node, so every index is out of range.
		/// </summary>
		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public object GetValue(int nColumnIndex)
		{
			// Any column other than COLUMN_POU returns the comment.
			return nColumnIndex == COLUMN_POU ? _stPOUName : _stComment;
		}

		public bool IsEditable(int nColumnIndex)
		{
			return nColumnIndex == COLUMN_COMMENT;
		}

		/// <summary>
		/// Writes the comment into the call of the task to modify.
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
			if (nColumnIndex != COLUMN_COMMENT || _model.taskConfigWindow == null)
			{
				return;
			}
			ITaskObject task = _model.taskConfigWindow.GetTaskToModify();
			if (task == null)
			{
				return;
			}
			// A null value is stored as an empty comment.
			string stComment = value == null ? string.Empty : value.ToString();
			// The loop does not stop at the first match, so every call with this id gets the
			// comment.
			for (int i = 0; i < task.POUs.Count; i++)
			{
				if (task.POUs[i].Id == _lId)
				{
					task.POUs[i].Comment = stComment;
				}
			}
			// The cached text is updated even when no call matched, so the row shows what was
			// typed.
			_stComment = stComment;
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new InvalidOperationException();
		}
	}
}
