using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.UnitConversionObject;

namespace PELTELOR.ElreVia.UnitConversionEditor
{
	/// <summary>
	/// Base of the editor's undoable changes of the conversion table. Redo and Undo change the
	/// object held for modification and then the table.
	/// </summary>
	public abstract class AbstractUndoAction : IUndoableAction
	{
		private UnitConversionEditor _editor;

		protected abstract object DoUndo();

		protected abstract object DoRedo();

		protected AbstractUndoAction(UnitConversionEditor editor)
		{
			if (editor == null)
				throw new ArgumentNullException("editor");
			_editor = editor;
		}

		public virtual string Description
		{
			get { return "NoDescription"; }
		}

		public virtual object Undo()
		{
			return this.DoUndo();
		}

		public virtual object Redo()
		{
			return this.DoRedo();
		}

		public virtual bool Merge(IUndoableAction action)
		{
			return false;
		}

		protected UnitConversionEditor Editor
		{
			get { return _editor; }
		}

		/// <summary>
		/// The object held for modification; throws when the editor can't get it.
		/// </summary>
		protected IUnitConversionObject ObjectToModify
		{
			get
			{
				IUnitConversionObject obj = _editor.GetConversionObject(true);
				if (obj == null)
					throw new InvalidOperationException("The unit conversion object can't be modified.");
				return obj;
			}
		}

		/// <summary>
		/// The position of the conversion of the name in the object's list; -1 for none.
		/// </summary>
		protected static int IndexOf(IUnitConversionObject obj, string name)
		{
			return obj.ConversionList.FindIndex(delegate(IUnitConversionBase conv) { return conv.ConversionName == name; });
		}
	}
}
