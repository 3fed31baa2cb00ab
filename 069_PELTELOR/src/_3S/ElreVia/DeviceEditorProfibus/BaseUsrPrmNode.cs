/*
 * Abstract leaf row for the user-parameter tables. Subclasses supply per-column editability,
 * reading and writing, while every structural member reports a node with no children. The model
 * reference is kept so that subclasses can read the container's data image and raise change
 * notifications after a write.
 */
namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	using System;

	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Controls.Controls;

	/// <summary>
	/// Defines properties and methods, which are used by DPSlaveUsrPrmTreeModel
	/// </summary>
	abstract class BaseUsrPrmNode : ITreeTableNode
	{
		protected BaseDPUsrPrmTreeModel _model;

		public abstract bool IsEditable(int nColumnIndex);

		public abstract object GetValue(int nColumnIndex);
		public abstract void SetValue(int nColumnIndex, Object value);

		public BaseUsrPrmNode(BaseDPUsrPrmTreeModel model)
		{
			_model = model;
		}

		#region ITreeTableNode Members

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

		public ITreeTableNode GetChild(int nIndex)
		{
			throw new InvalidOperationException("No childs are defined for this kind of node");
		}

		/// <summary>
		/// Parent is always null, so the model's RaiseChanged finds this row's index through the
		/// sentinel of the underlying model instead.
		/// </summary>
		public ITreeTableNode Parent
		{
			get
			{
				return null;
			}
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new InvalidOperationException("No childs are defined for this kind of node");
		}

		#endregion
	}
}
