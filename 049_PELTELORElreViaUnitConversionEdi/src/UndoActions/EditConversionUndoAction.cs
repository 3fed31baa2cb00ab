using PELTELOR.ElreVia.UnitConversionEditor.ConversionTable;
using PELTELOR.ElreVia.UnitConversionObject;

namespace PELTELOR.ElreVia.UnitConversionEditor
{
	/// <summary>
	/// A change of a conversion in the table (name, type, condition, ...): the object's conversion
	/// takes the row's values; undo gives it its former values back.
	/// </summary>
	public class EditConversionUndoAction : AbstractUndoAction
	{
		private IUnitConversionBase _oldConversion;
		private IUnitConversionBase _newConversion;
		private bool _bInView = true;

		/// <param name="OldName">The name before the change; empty when the name did not change.</param>
		public EditConversionUndoAction(UnitConversionEditor editor, ConversionTableNode node, string OldName)
			: base(editor)
		{
			_newConversion = node.Conversion;
			string stName = string.IsNullOrEmpty(OldName) ? _newConversion.ConversionName : OldName;
			IUnitConversionBase old = editor.GetConversionObject(false).GetConversion(stName);
			_oldConversion = old == null ? null : (IUnitConversionBase)old.Clone();
		}

		protected override object DoRedo()
		{
			object result = Apply(_oldConversion, _newConversion, !_bInView);
			_bInView = false;
			return result;
		}

		protected override object DoUndo()
		{
			return Apply(_newConversion, _oldConversion, true);
		}

		/// <summary>
		/// The conversion named as from takes the values of to (its id stays).
		/// </summary>
		private object Apply(IUnitConversionBase from, IUnitConversionBase to, bool bRefreshView)
		{
			if (from == null || to == null)
				return null;
			IUnitConversionBase conversion = ObjectToModify.GetConversion(from.ConversionName);
			if (conversion == null)
				return null;
			conversion.ConversionName = to.ConversionName;
			conversion.ConversionType = to.ConversionType == null ? null : (IConversionType)to.ConversionType.Clone();
			conversion.ConversionSetting = to.ConversionSetting;
			conversion.ConversionCondition = to.ConversionCondition;
			conversion.ConditionValue = to.ConditionValue;
			if (bRefreshView)
			{
				if (from.ConversionName != to.ConversionName)
					Editor.RefreshNode(from.ConversionName, to.ConversionName);
				Editor.RefreshNode(conversion);
			}
			// The selected conversion's type control and condition setting show the new values; a
			// new kind of conversion gets its own control.
			if (Editor.ConversionEqualNodeSelection(conversion))
			{
				if (conversion.ConversionType != null && (from.ConversionType == null || from.ConversionType.GetType() != conversion.ConversionType.GetType()))
					Editor.ConversionTypeChanged(conversion, -1);
				else
					Editor.ReloadTypeControlValues(conversion);
				Editor.LoadConditionControlIfNeeded();
				Editor.ReloadConditionSettingControlValues(conversion);
			}
			return conversion;
		}
	}
}
