using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualEditor
{
	/// <summary>Moves elements of the editor's visualization by an offset (undo moves them back).</summary>
	internal class MoveElementsAction : IUndoableAction
	{
		private readonly VisualEditor _editor;
		private readonly Guid[] _elements;
		private readonly int _dx;
		private readonly int _dy;
		private readonly string _stDescription;

		public MoveElementsAction(VisualEditor editor, Guid[] elements, int dx, int dy, string stDescription)
		{
			_editor = editor;
			_elements = elements;
			_dx = dx;
			_dy = dy;
			_stDescription = stDescription;
		}

		public string Description
		{
			get { return _stDescription; }
		}

		public object Undo()
		{
			return Move(-_dx, -_dy);
		}

		public object Redo()
		{
			return Move(_dx, _dy);
		}

		private object Move(int dx, int dy)
		{
			if (_editor.GetObjectToModify() == null)
				return null;
			foreach (Guid guid in _elements)
			{
				IVisualElem elem = _editor.FindElement(guid);
				if (elem != null)
					elem.Offset(dx, dy);
			}
			return _editor.ObjectGuid;
		}

		public bool Merge(IUndoableAction action)
		{
			return false;
		}
	}

	/// <summary>Gives an element of the editor's visualization a new rectangle (undo gives it the old one).</summary>
	internal class ResizeElementAction : IUndoableAction
	{
		private readonly VisualEditor _editor;
		private readonly Guid _element;
		private readonly Rectangle _rectOld;
		private readonly Rectangle _rectNew;

		public ResizeElementAction(VisualEditor editor, Guid element, Rectangle rectOld, Rectangle rectNew)
		{
			_editor = editor;
			_element = element;
			_rectOld = rectOld;
			_rectNew = rectNew;
		}

		public string Description
		{
			get { return Strings.ResizeElement_Description; }
		}

		public object Undo()
		{
			return SetRect(_rectOld);
		}

		public object Redo()
		{
			return SetRect(_rectNew);
		}

		private object SetRect(Rectangle rect)
		{
			if (_editor.GetObjectToModify() == null)
				return null;
			GenericVisualElem elem = _editor.FindElement(_element) as GenericVisualElem;
			if (elem != null)
				elem.SetRect(rect.X, rect.Y, rect.Width, rect.Height);
			return _editor.ObjectGuid;
		}

		public bool Merge(IUndoableAction action)
		{
			return false;
		}
	}
}
