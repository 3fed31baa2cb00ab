/*
 * Wraps one IORange as a read-only, childless row of a tree table so that its name, count, data
 * type, index and new-PDO flag can be shown as five columns. GetValue maps each column constant to
 * a field of the wrapped range. The child, parent and editing members report a leaf with nothing
 * editable.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls
{
	internal class IoRangeSelectNode
		: ITreeTableNode
	{
		/// <summary>
		/// GetValue only accepts these five indices (0 to 4); any other column index throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private const int COLUMN_RANGENAME = 0;
		private const int COLUMN_COUNT = 1;
		private const int COLUMN_DATATYPE = 2;
		private const int COLUMN_INDEX = 3;
		private const int COLUMN_NEWPDO = 4;

		private IORange _node;
		private IoRangeSelectModel _model;

		public IORange ItemData
		{
			get { return _node; }
		}

		public IoRangeSelectNode(IORange item, IoRangeSelectModel model)
		{
			_node = item;
			_model = model;
		}

		#region ITreeTableNode Members

		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case COLUMN_RANGENAME:
					return _node.stRangeName;
				case COLUMN_COUNT:
					return _node.nCount;
				case COLUMN_DATATYPE:
					return _node.stDatatype;
				case COLUMN_INDEX:
					// The index is returned as text from the IEC converter in hex display mode,
					// treated as UINT16, rather than as the raw uiIndex number.
					Core.LanguageModel.IConverterToIEC converter = Core.SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, Core.LanguageModel.DisplayMode.HEX);
					return converter.GetInteger(_node.uiIndex, Core.LanguageModel.TypeClass.UINT16);
				case COLUMN_NEWPDO:
					return _node.bForceNewPdo;
				default:
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		public bool HasChildren
		{
			get { return false; }
		}

		public int ChildCount
		{
			get { return 0; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
			// IsEditable returns false for every column, so a caller that checks it first never
			// reaches this exception.
			throw new InvalidOperationException("This cell is read-only.");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return 0;
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{ }

		public ITreeTableNode GetChild(int nIndex)
		{
			return null;
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get { return null; }
		}

		#endregion
	}
}
