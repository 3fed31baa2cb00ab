/*
 * Toggles an access-rights cell between read-only and read-write on a single click, without
 * showing an editor control. BeginEdit returns a zero-size text box whose Tag holds the cell's
 * current rights and whether the item may be written, and it marks the edit as finished at once.
 * AcceptEdit then reads that Tag and returns the next value. The shared instance is exposed
 * through CheckBox.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DataSourceObject;


namespace PELTELOR.ElreVia.DataSourceEditor
{
	public class AccessRightTreeTableViewEditor : ITreeTableViewEditor
	{
		private static ITreeTableViewEditor s_checkBox = new AccessRightTreeTableViewEditor();

		public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			TextBox textBox = new TextBox();
			textBox.Bounds = Rectangle.Empty;// hide control
			ITreeTableNode model = node.View.GetModelNode(node);
			// The model node must be a DataSourceItemNode, or this cast throws.
			DataSourceItemNode item = (DataSourceItemNode)model;
			bool bWritable = true;

			// An item counts as writable unless its Writable attribute equals "false" in any
			// letter case. A missing attribute or any other value keeps it writable.
			if (item.Item.HasAttribute("Writable") && (String.Compare(item.Item.GetAttributeValue("Writable"), "false", StringComparison.OrdinalIgnoreCase) == 0))
			{
				bWritable = false;
			}

			// The cell value must unbox to DataSourceAccessRights.
			textBox.Tag = new AccessRightsData((DataSourceAccessRights)node.CellValues[nColumnIndex], bWritable);			
			bEditComplete = true;
			return textBox;

		}

		public object AcceptEdit(TreeTableViewNode node, Control control)
		{
			if (control.Tag is AccessRightsData)
			{
				AccessRightsData info = (AccessRightsData)control.Tag;
				DataSourceAccessRights eAccessRights = info.CurrentRights;
				// Only ReadOnly on a writable item becomes ReadWrite. Every other value yields
				// ReadOnly, including ReadOnly on a non-writable item, so such a row can never
				// reach ReadWrite.
				if (eAccessRights == DataSourceAccessRights.ReadOnly && info.Writable)
				{
					return DataSourceAccessRights.ReadWrite;
				}
				else
				{
					return DataSourceAccessRights.ReadOnly;
				}
			}

			// A control whose Tag is not AccessRightsData yields null.
			return null;
		}

		public virtual bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
		{
			return true;
		}

		public static ITreeTableViewEditor CheckBox
		{
			get
			{
				return s_checkBox;
			}
		}

		#region AccessRightsData helper class

        private class AccessRightsData
        {
            private DataSourceAccessRights _currentValue;
            private bool _bWritable;

            public AccessRightsData(DataSourceAccessRights curVal, bool bWritable)
            {
				_bWritable = bWritable;
                _currentValue = curVal;
            }

            public DataSourceAccessRights CurrentRights
            {
                get
                {
                    return _currentValue;
                }
            }

			public bool Writable
			{
				get
				{
					return _bWritable;
				}
			}
        }
        #endregion
	}
}
