/*
 * Provides the undoable steps of the visual editor: moving, resizing, changing properties of, and
 * inserting or removing elements. Each step keeps element identifications or the elements
 * themselves and finds them again in the editor's visualization when it is done or undone. A step
 * acts only when the editor can give the object to modify, and it returns the editor's object
 * guid, or null where it couldn't act. No step merges with another.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualEditor
{
	/// <summary>Moves elements of the editor's visualization by an offset (undo moves them back).</summary>
	internal class MoveElementsAction : IUndoableAction
	{
		private readonly VisualEditor _editor;
		/// <summary>
		/// Identifications rather than element references, so the step finds the elements in
		/// whichever object instance the editor holds at the time.
		/// </summary>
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
			// Undo is the same move with the offset negated: a move by (5, -3) is undone by (-5,
			// 3).
			return Move(-_dx, -_dy);
		}

		public object Redo()
		{
			return Move(_dx, _dy);
		}

		private object Move(int dx, int dy)
		{
			// Without an object to modify nothing moves and null is returned.
			if (_editor.GetObjectToModify() == null)
				return null;
			foreach (Guid guid in _elements)
			{
				IVisualElem elem = _editor.FindElement(guid);
				// Elements no longer in the visualization are skipped.
				if (elem != null)
					elem.Offset(dx, dy);
			}
			return _editor.ObjectGuid;
		}

		public bool Merge(IUndoableAction action)
		{
			// Steps are never merged, so each drag stays a separate undo entry.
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
			// Only a GenericVisualElem takes a rectangle; any other element leaves the step
			// without effect, though the guid is still returned.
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

	/// <summary>Sets values of an element's properties (nodes of its property tree); undo sets back the values they replaced.</summary>
	internal class ElementPropertiesAction : IUndoableAction
	{
		private readonly VisualEditor _editor;
		private readonly Guid _element;
		private readonly object[] _nodes;
		/// <summary>
		/// Not readonly: each Swap replaces it with the values the element gives back.
		/// </summary>
		private System.Collections.ArrayList _values;

		public ElementPropertiesAction(VisualEditor editor, Guid element, object[] nodes, System.Collections.ArrayList values)
		{
			_editor = editor;
			_element = element;
			_nodes = nodes;
			_values = values;
		}

		public string Description
		{
			get { return Strings.ChangeProperties_Description; }
		}

		public object Undo()
		{
			return Swap();
		}

		public object Redo()
		{
			return Swap();
		}

		/// <summary>Sets the values kept; the element gives the old ones, which the other direction sets.</summary>
		private object Swap()
		{
			// Undo and Redo are the same call: PropertiesChanged sets the kept values and returns
			// those they replaced, which are kept for the next call.
			IVisualElem2 elem = _editor.GetObjectToModify() == null ? null : _editor.FindElement(_element) as IVisualElem2;
			if (elem != null)
				_values = elem.PropertiesChanged(_nodes, _values);
			return _editor.ObjectGuid;
		}

		public bool Merge(IUndoableAction action)
		{
			return false;
		}
	}

	/// <summary>Inserts elements into the editor's visualization at their indices (ascending), or with bRemove takes them
	/// out; undo does the other.</summary>
	internal class InsertElementsAction : IUndoableAction
	{
		private readonly VisualEditor _editor;
		private readonly IVisualElem[] _elements;
		private readonly int[] _indices;
		private readonly bool _bRemove;
		private readonly string _stDescription;

		public InsertElementsAction(VisualEditor editor, IVisualElem[] elements, int[] indices, bool bRemove, string stDescription)
		{
			_editor = editor;
			_elements = elements;
			_indices = indices;
			_bRemove = bRemove;
			_stDescription = stDescription;
		}

		public string Description
		{
			get { return _stDescription; }
		}

		public object Undo()
		{
			return Apply(!_bRemove);
		}

		public object Redo()
		{
			return Apply(_bRemove);
		}

		/// <summary>
		/// Undoing an insert removes, and undoing a removal inserts, by flipping the flag.
		/// </summary>
		private object Apply(bool bRemove)
		{
			IMetaObject mo = _editor.GetObjectToModify();
			if (mo == null)
				return null;
			IVisualElemList list = ((IVisualObject)mo.Object).VisualElemList;
			for (int i = 0; i < _elements.Length; i++)
			{
				// Each element is looked up by identification, so removing one already gone or
				// inserting one already present does nothing.
				IVisualElem elem = _editor.FindElement(_elements[i].Identification);
				// Insertion clamps the index to the list length; with ascending indices the
				// elements land at their old places. Example: removing the elements at 1 and 3
				// from five leaves three; inserting at 1 gives four, then inserting at 3 restores
				// the original order.
				if (bRemove && elem != null)
					list.Remove(elem);
				else if (!bRemove && elem == null)
					list.Insert(Math.Min(_indices[i], list.Count), _elements[i]);
			}
			// Repaints the editor to show the changed list.
			_editor.Invalidate();
			return _editor.ObjectGuid;
		}

		public bool Merge(IUndoableAction action)
		{
			return false;
		}
	}
}
