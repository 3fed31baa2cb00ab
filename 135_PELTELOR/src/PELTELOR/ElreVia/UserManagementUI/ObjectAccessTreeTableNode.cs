/*
 * Represents one group as a single row of the object access table: the group name with an icon,
 * then one permission cell per verb. Cell reads and writes go to the owning model, which works out
 * and stores the permission state for the edited object. After each write the node asks the model
 * to raise a change event for its own row. Rows are leaves with no parent.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.UserManagement;


namespace PELTELOR.ElreVia.UserManagementUI
{
	/// <summary>
	/// ObjectAccessTreeTableNode.
	/// </summary>
	internal class ObjectAccessTreeTableNode : ITreeTableNode
	{
		/// <summary>
		/// These indices follow the order in which the model constructor adds its columns (Group,
		/// View, Modify, Remove, AddRemoveChildren), so reordering either side changes which verb a
		/// cell reads and writes.
		/// </summary>
		private const int COLIDX_GROUP					= 0;
		private const int COLIDX_VIEW					= 1;
		private const int COLIDX_MODIFY					= 2;
		private const int COLIDX_REMOVE					= 3;
		private const int COLIDX_ADDREMOVECHILDREN		= 4;

		/// <summary>
		/// Built once by the static constructor and shared by every node.
		/// </summary>
		private static Image IMAGE_GROUP;
		
		private ObjectAccessTreeTableModel	_model;
		private IGroup						_group;
		
		public ObjectAccessTreeTableNode(ObjectAccessTreeTableModel model, IGroup group)
		{
			if(model == null)
				throw new ArgumentNullException("model");
			if(group == null)
				throw new ArgumentNullException("group");

			_model = model;
			_group = group;
		}

		static ObjectAccessTreeTableNode()
		{
			System.Drawing.Icon icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(UserTreeTableNode), "PELTELOR.ElreVia.UserManagementUI.Resources.UsersAndGroupsSmall.ico");
			IMAGE_GROUP = Bitmap.FromHicon(icon.Handle);
		}
		
		#region class ObjectAccessTreeTableNode implementation of ITreeTableNode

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

		/// <summary>
		/// Column 0 yields icon-and-name cell data. Columns 1 to 4 yield the model's integer code:
		/// -1 when user management is unavailable, otherwise 0 to 3. Any other index throws.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			switch(nColumnIndex)
			{
				case COLIDX_GROUP:
					return new IconLabelTreeTableViewCellData(IMAGE_GROUP, _group.Name);
				case COLIDX_VIEW:
					return _model.GetViewPermission(_group);
				case COLIDX_MODIFY:
					return _model.GetModifyPermission(_group);
				case COLIDX_REMOVE:
					return _model.GetRemovePermission(_group);
				case COLIDX_ADDREMOVECHILDREN:
					return _model.GetAddRemoveChildrenPermission(_group);
				default:
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		/// <summary>
		/// The value must be a boxed Int32 or the cast throws. Once the model has stored the state,
		/// the change event carries this node's index within the model's Sentinel.
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
			switch(nColumnIndex)
			{
				case COLIDX_GROUP:
					throw new InvalidOperationException("This cell is not editable.");

				case COLIDX_VIEW:
					_model.SetViewPermission(_group, (Int32)value);
					_model.RaiseChanged(new TreeTableModelEventArgs(null, _model.Sentinel.GetIndex(this), this));
					break;
				case COLIDX_MODIFY:
					_model.SetModifyPermission(_group, (Int32)value);
					_model.RaiseChanged(new TreeTableModelEventArgs(null, _model.Sentinel.GetIndex(this), this));
					break;
				case COLIDX_REMOVE:
					_model.SetRemovePermission(_group, (Int32)value);
					_model.RaiseChanged(new TreeTableModelEventArgs(null, _model.Sentinel.GetIndex(this), this));
					break;
				case COLIDX_ADDREMOVECHILDREN:
					_model.SetAddRemoveChildrenPermission(_group, (Int32)value);
					_model.RaiseChanged(new TreeTableModelEventArgs(null, _model.Sentinel.GetIndex(this), this));
					break;

				default:
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			return;
		}


		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}
		
		/// <summary>
		/// Matches SetValue: only the four permission columns accept edits, and SetValue throws for
		/// the group column.
		/// </summary>
		public bool IsEditable(int nColumnIndex)
		{
			return (nColumnIndex == COLIDX_VIEW || nColumnIndex == COLIDX_MODIFY
				 || nColumnIndex == COLIDX_REMOVE || nColumnIndex == COLIDX_ADDREMOVECHILDREN);
		}

		public ITreeTableNode Parent
		{
			get
			{
				return null;
			}
		}
		#endregion

	}
}
