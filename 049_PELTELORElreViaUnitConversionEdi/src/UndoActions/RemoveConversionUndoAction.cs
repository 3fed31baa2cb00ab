using System.Collections.Generic;
using PELTELOR.ElreVia.UnitConversionObject;

namespace PELTELOR.ElreVia.UnitConversionEditor
{
	/// <summary>
	/// Removes conversions from the object and the table; undo puts them back at their positions,
	/// with their ids.
	/// </summary>
	public class RemoveConversionUndoAction : AbstractUndoAction
	{
		private ConversionNodeNameAndIndex[] _names;
		private readonly List<KeyValuePair<int, IUnitConversionBase>> _removed = new List<KeyValuePair<int, IUnitConversionBase>>();

		public RemoveConversionUndoAction(UnitConversionEditor editor, ConversionNodeNameAndIndex[] names)
			: base(editor)
		{
			_names = names;
		}

		protected override object DoRedo()
		{
			IUnitConversionObject obj = ObjectToModify;
			_removed.Clear();
			foreach (ConversionNodeNameAndIndex name in _names)
			{
				int iIndex = IndexOf(obj, name.Name);
				if (iIndex < 0)
					continue;
				_removed.Add(new KeyValuePair<int, IUnitConversionBase>(iIndex, (IUnitConversionBase)obj.ConversionList[iIndex].Clone()));
				obj.RemoveConversion(name.Name);
				Editor.RemoveConversionNodeFromView(name.Name);
			}
			return null;
		}

		protected override object DoUndo()
		{
			IUnitConversionObject obj = ObjectToModify;
			// In the reverse order of removal, so that each comes back at its former position.
			for (int i = _removed.Count - 1; i >= 0; i--)
			{
				int iIndex = System.Math.Min(_removed[i].Key, obj.ConversionList.Count);
				IUnitConversionBase added = obj.InsertConversionAt(iIndex, _removed[i].Value);
				Editor.AddConversionNodeToView(added, iIndex);
			}
			return null;
		}
	}
}
