/*
 * Supplies the cell data and renderer used by the value column of the user parameter tree.
 * UsrPrmNode returns these cell data objects from GetValue. The renderer turns any generic cell
 * data into its ToString text, widens such cells, and lightens the text of read-only parameters.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls.Collections;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceEditorSercos3
{
	/// <summary>
	/// Holds a choice list where some entries are fixed names and some stand for an editable
	/// number; the entries are copied into a new list at construction.
	/// </summary>
	public class FixedChoiceAndValueCellTreeTableViewCellData : GenericCellTreeTableViewCellData
	{
		private int _selection;
		private long _lValue;
		private LList<PossibleValue> _items = new LList<PossibleValue>();

		public FixedChoiceAndValueCellTreeTableViewCellData(int selection, List<PossibleValue> items, long lValue)
		{
			_selection = selection;
			_items.Capacity = items.Count;
			_items.AddRange(items);
			_lValue = lValue;
		}

		public override GenericCellDataType Type
		{
			get { return GenericCellDataType.String; }
		}

		/// <summary>
		/// Shows the number when the selected entry is editable and its name otherwise; a negative
		/// selection gives empty text, and an index past the list is caught and also gives empty
		/// text.
		/// </summary>
		public override string ToString()
		{
			if (_selection < 0)
				return string.Empty;
			try
			{
				if (_items[_selection].bValueEditable)
				{
					return _lValue.ToString();
				}
				else
				{
					return _items[_selection].stEnumString;
				}
			}
			catch
			{
			}
			return string.Empty;
		}

		public long Value
		{
			get { return _lValue; }
			set { _lValue = value; }
		}

		public int Selection
		{
			get { return _selection; }
		}

		public System.Collections.IList Items
		{
			get { return _items; }
		}

		/// <summary>
		/// Ordering is by displayed text, not by the numeric value.
		/// </summary>
		public override int CompareTo(object obj)
		{
			return ToString().CompareTo(obj.ToString());
		}
	}
	public class LabelCellTreeTableViewCellData : GenericCellTreeTableViewCellData
	{
		/// <summary>
		/// Set from the parameter size in bytes passed by UsrPrmNode.
		/// </summary>
		private int _nMaxLength = 80;
		private string _stValue = String.Empty;

		public LabelCellTreeTableViewCellData(string stValue, int nMaxLength)
		{
			_stValue = stValue;
			_nMaxLength = nMaxLength;
		}

		public int MaxLength
		{
			get { return _nMaxLength; }
		}

		public override string ToString()
		{
			return _stValue;
		}
		public override int CompareTo(object obj)
		{
			return ToString().CompareTo(obj.ToString());
		}
		public override GenericCellDataType Type
		{
			get { return GenericCellDataType.String; }
		}

	}

	public class SercosGenericCellTreeTableViewRenderer : LabelTreeTableViewRenderer
	{
		/// <summary>
		/// One shared instance, exposed through Generic and used for the value column.
		/// </summary>
		private static ITreeTableViewRenderer s_generic = new SercosGenericCellTreeTableViewRenderer();

		public SercosGenericCellTreeTableViewRenderer() : base(false) { }

		protected override string ConvertToString(object value)
		{
			GenericCellTreeTableViewCellData generic = value as GenericCellTreeTableViewCellData;
			if (generic != null)
				return generic.ToString();
			if (value is string)
				return value as string;
			return string.Empty;
		}

		public static ITreeTableViewRenderer Generic
		{
			get { return s_generic; }
		}

		/// <summary>
		/// Adds one vertical scroll bar's width to any cell holding generic cell data.
		/// </summary>
		public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
		{
			int width = base.GetPreferredWidth(node, nColumnIndex, g);
			GenericCellTreeTableViewCellData generic = node.CellValues[nColumnIndex] as GenericCellTreeTableViewCellData;
			if (generic != null)
				width += System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
			return width;
		}

		/// <summary>
		/// Parameters with bReadOnly set are drawn in a lightened version of the view's text color,
		/// with a new brush made on each such call.
		/// </summary>
		protected override System.Drawing.Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
		{
			UsrPrmNode cfgNodeData = node.View.GetModelNode(node) as UsrPrmNode;
			if (cfgNodeData != null)
			{
				if (cfgNodeData.SercosParam.bReadOnly == true)
				{
					return new System.Drawing.SolidBrush(System.Windows.Forms.ControlPaint.LightLight(node.View.ForeColor));
				}
			}				
			return base.GetForeColorBrush(node,nColumnIndex);
		}
	}
}
