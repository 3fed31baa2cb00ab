using PELTELOR.ElreVia.UnitConversionEditor.ConversionTable;
using PELTELOR.ElreVia.UnitConversionObject;

namespace PELTELOR.ElreVia.UnitConversionEditor
{
	/// <summary>
	/// Adds a conversion to the object: one named in the table's empty row (the table already shows
	/// it), or one pasted (added to the table too). The object gives the new conversion its id.
	/// </summary>
	public class AddConversionUndoAction : AbstractUndoAction
	{
		private IUnitConversionBase _conversion;
		private int _iIndex;
		private bool _bInView;

		public AddConversionUndoAction(UnitConversionEditor editor, ConversionTableNode node)
			: base(editor)
		{
			_conversion = node.Conversion;
			_iIndex = node.GetIndex(node);
			_bInView = true;
		}

		/// <param name="bAddToView">true: the conversion is not in the table yet.</param>
		/// <param name="iInsertIndex">The position in the table and the list; -1 appends.</param>
		public AddConversionUndoAction(UnitConversionEditor editor, bool bAddToView, IUnitConversionBase conversion, int iInsertIndex)
			: base(editor)
		{
			_conversion = (IUnitConversionBase)conversion.Clone();
			_iIndex = iInsertIndex;
			_bInView = !bAddToView;
		}

		protected override object DoRedo()
		{
			IUnitConversionObject obj = ObjectToModify;
			IUnitConversionBase created = obj.CreateConversion(_conversion.ConversionName, _conversion.ConversionType, _conversion.ConversionSetting, _conversion.ConversionCondition, _conversion.ConditionValue);
			int iIndex = (_iIndex >= 0 && _iIndex <= obj.ConversionList.Count) ? _iIndex : obj.ConversionList.Count;
			IUnitConversionBase added = obj.InsertConversionAt(iIndex, created);
			if (_bInView)
				Editor.RefreshNode(added);
			else
				Editor.AddConversionNodeToView(added, iIndex);
			// Undo takes the row away, so a later redo adds it to the table again.
			_bInView = false;
			return added;
		}

		protected override object DoUndo()
		{
			ObjectToModify.RemoveConversion(_conversion.ConversionName);
			Editor.RemoveConversionNodeFromView(_conversion.ConversionName);
			return null;
		}
	}
}
