/*
 * Represents one parameter record as a root row of the tree table, holding the GSD description and
 * the configured record it shows. Its children are the record's parameter nodes, added through
 * AddChild. The row itself shows only the record's name in the parameter column, is never editable
 * and reports no parent.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.ProfinetIO.GSDML;
using PELTELOR.ElreVia.ProfinetIO.Data;

namespace PELTELOR.ElreVia.ProfinetIO.RecordDataEditor
{
	internal class UsrPrmGroupNode : ITreeTableNode
	{
		/// <summary>
		/// Kept in step with _children by AddChild.
		/// </summary>
		protected int _childCount;

		private PNIOUsrPrmTreeModel model;

		private ISO15745Profile gsd;
		private GsdRecordData gsdRecordData;
		private RecordData recordData;

		internal RecordData RecordData
		{
			get { return recordData; }
			private set { recordData = value; }
		}

		protected List<ITreeTableNode> _children = new List<ITreeTableNode>();
		
		private string _value = string.Empty;
		
		public UsrPrmGroupNode(PNIOUsrPrmTreeModel model, ISO15745Profile gsd, GsdRecordData gsdRecordData, RecordData recordData)
        {
            this.model = model;

			this.gsd = gsd;
			this.gsdRecordData = gsdRecordData;
			this.recordData = recordData;
        }

		internal void SetDefaultValue()
		{
			// Resetting to defaults replaces the configured record's data with the bytes built
			// from the GSD description.
			this.recordData.data = this.gsdRecordData.data;
		}
		
		public void AddChild(ITreeTableNode node)
		{
			this._children.Add(node);
			this._childCount++;
		}

		public int ChildCount
		{
			get { return this._childCount; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			return this._children[nIndex];
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == PNIOUsrPrmTreeModel.COLIDX_PARAMETER)
			{
				// The name is looked up in the profile's external texts by the record's TextId.
				string name = this.gsd.GetExternalText(gsdRecordData.recordDataItem.Name.TextId);
				return name;
			}
			
			return string.Empty;
		}

		public bool HasChildren
		{
			get { return this._childCount > 0; }
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get { return null; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
		}
	}
}
