/*
 * Hosts one visualization object of a project and edits it through the mouse, the keyboard, the
 * clipboard, tool box drops and the property view. The object comes from the object manager and is
 * cached: reading loads it once, a change swaps in the object to modify, and Save or Reload drops
 * the cache, so elements are found again by identification rather than held. The selection is a
 * list of identifications. Changes run through undoable actions recorded by the editor's own undo
 * manager, followed by a repaint and a refresh of the property view, and values changed in the
 * property view come back through the same actions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository.VisuToolbox;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualPaintCommands;

namespace PELTELOR.ElreVia.VisualEditor
{
	/// <summary>
	/// The editor of a visualization: draws its background and elements (each element through the
	/// element painter, as offline paint commands), selects elements by click, moves them by drag and
	/// resizes them at their modify point, with an undo history of its own; the commands of this part
	/// work on the editor that is the active view. The tool box offers the installed elements: one
	/// dropped on the editor is created there.
	/// </summary>
	public class VisualEditor : UserControl, IEditorView, IVisualEditor2, IOfflineEditorRenderer2, IPropertyViewModelProvider, IHasToolBoxItems
	{
		/// <summary>The edge that AlignSelection lines the selected elements up at.</summary>
		public enum AlignEdge
		{
			Left,
			Right
		}

		/// <summary>
		/// The element painter is created for each paint from this guid; the command factory turns
		/// the bytes that the painter writes back into paint commands.
		/// </summary>
		private static readonly Guid GUID_ELEMENT_PAINTER = new Guid("{417E3EB5-BBB3-410a-82BD-3FB019091184}");
		private static readonly Guid GUID_OFFLINE_COMMAND_FACTORY = new Guid("{906C5EBD-1B6B-41DB-A24A-380CE6CB62B1}");
		private static readonly Guid GUID_EDITOR_UNDO_MANAGER = new Guid("{80B00ACE-B8B1-454a-83F8-F96F29308EC6}");
		private static readonly Guid GUID_CMD_UNDO = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
		private static readonly Guid GUID_CMD_REDO = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");
		private static readonly Guid GUID_CMD_CUT = new Guid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");
		private static readonly Guid GUID_CMD_COPY = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
		private static readonly Guid GUID_CMD_PASTE = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
		private static readonly Guid GUID_CMD_DELETE = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");
		/// <summary>
		/// The archive writer and reader carry copied elements through the clipboard as bytes.
		/// </summary>
		private static readonly Guid GUID_BINARYARCHIVEWRITER = new Guid("{09F6E846-4A4C-42b7-A18A-FC6B591081D8}");
		private static readonly Guid GUID_BINARYARCHIVEREADER = new Guid("{FC219EFA-AD09-425e-9F61-DD7D291245D0}");
		/// <summary>The clipboard format of copied elements: an element list (064), archived.</summary>
		private const string CLIPBOARD_VISUALELEMENTS = "VisualElements";
		private static readonly Guid GUID_PROPERTYVIEWFACTORY = new Guid("{458169A4-3ABD-4340-AB70-8B75496D76AA}");
		private static readonly Guid GUID_ELEMENT_CREATOR_FACTORY = new Guid("{C089B9CC-F170-4570-8EC0-F6ACF1116D4C}");

		/// <summary>
		/// -1 means no object has been set, and GetObjectToRead then loads nothing.
		/// </summary>
		private int _nProjectHandle = -1;
		private Guid _objectGuid = Guid.Empty;
		/// <summary>
		/// Cache of the visualization: the object to read, replaced by the object to modify once
		/// one is requested, and cleared by SetObject, Save and Reload.
		/// </summary>
		private IMetaObject _metaObject;
		private string _stVisualizationName;
		/// <summary>The identifications of the selected elements, in the order they were selected.</summary>
		private readonly List<Guid> _selection = new List<Guid>();
		/// <summary>
		/// Each editor has its own undo history, separate from those of other open editors.
		/// </summary>
		private readonly IUndoManager _undoManager = (IUndoManager)ComponentManager.Singleton.CreateInstance(GUID_EDITOR_UNDO_MANAGER);
		private readonly VisuStateImpl _visuState = new VisuStateImpl();

		/// <summary>
		/// Where the left button went down; the drag offset is measured from this point at mouse
		/// up.
		/// </summary>
		private Point _ptMouseDown;
		private bool _bMouseDown;
		/// <summary>
		/// Set when the press hit a modify point of a selected element; mouse up then resizes that
		/// element instead of moving the selection.
		/// </summary>
		private IVisualElem _elemToResize;

		private IPropertyView _propertyView;
		private PropertyViewModelEventHandler _ehChangedProperties;
		/// <summary>The root node of each selected element's properties, as last given to the property view.</summary>
		private readonly Dictionary<IPropertyViewNode, Guid> _propertyRoots = new Dictionary<IPropertyViewNode, Guid>();

		public VisualEditor()
		{
			// Double buffering avoids flicker while each element is repainted; AllowDrop lets tool
			// box drags reach OnDragEnter.
			this.DoubleBuffered = true;
			this.BackColor = Color.White;
			this.AutoScroll = true;
			this.AllowDrop = true;
		}

		#region the visualization

		/// <summary>The visualization as the editor holds it (the object to modify, once it was asked for).</summary>
		public IVisualObject CurrentVisualObject
		{
			get
			{
				// Goes through GetObjectToRead, which returns the cached object, so after a change
				// this is the object to modify.
				IMetaObject mo = GetObjectToRead();
				return mo == null ? null : (IVisualObject)mo.Object;
			}
		}

		private IVisualElemList Elements
		{
			get
			{
				IVisualObject visualObject = CurrentVisualObject;
				return visualObject == null ? null : visualObject.VisualElemList;
			}
		}

		/// <summary>The element of the identification in the visualization the editor holds now.</summary>
		internal IVisualElem FindElement(Guid identification)
		{
			// Linear search by identification in the object held now; null if the element was
			// removed or no object is loaded.
			IVisualElemList list = Elements;
			if (list != null)
				foreach (IVisualElem elem in list)
					if (elem.Identification == identification)
						return elem;
			return null;
		}

		/// <summary>The selected elements, in the order they were selected.</summary>
		public IVisualElem[] SelectedElements
		{
			get
			{
				List<IVisualElem> elems = new List<IVisualElem>();
				// Identifications whose element is gone are skipped, so the array can be shorter
				// than the selection list.
				foreach (Guid guid in _selection)
				{
					IVisualElem elem = FindElement(guid);
					if (elem != null)
						elems.Add(elem);
				}
				return elems.ToArray();
			}
		}

		#endregion

		#region selection, alignment, undo

		/// <summary>True selects every element (in list order), false clears the selection.</summary>
		public void SelectAll(bool bSelect)
		{
			_selection.Clear();
			IVisualElemList list = Elements;
			// Selecting all appends in list order, so the first element of the list becomes the
			// edge for alignment.
			if (bSelect && list != null)
				foreach (IVisualElem elem in list)
					_selection.Add(elem.Identification);
			Invalidate();
			UpdatePropertyView();
		}

		/// <summary>Selects the element alone, or adds it to the selection (removes it if it is selected).</summary>
		public void Select(IVisualElem elem, bool bAdd)
		{
			if (!bAdd)
				_selection.Clear();
			// With bAdd, a selected element is removed and an unselected one appended; without it,
			// the cleared selection gets just this element, and null simply leaves it empty.
			if (elem != null)
			{
				if (bAdd && _selection.Contains(elem.Identification))
					_selection.Remove(elem.Identification);
				else if (!_selection.Contains(elem.Identification))
					_selection.Add(elem.Identification);
			}
			Invalidate();
			UpdatePropertyView();
		}

		/// <summary>
		/// Moves the selected elements so that their left (right) edges line up with the left (right)
		/// edge of the first selected element, as one undoable step.
		/// </summary>
		public void AlignSelection(AlignEdge edge)
		{
			IVisualElem[] elems = SelectedElements;
			if (elems.Length < 2)
				return;
			// The first selected element stays in place, and every other one moves horizontally by
			// its gap. Example: the first left edge is at 100 and another at 130, so dx = -30;
			// elements already at 100 get no action.
			int nEdge = Edge(elems[0], edge);
			List<IUndoableAction> actions = new List<IUndoableAction>();
			for (int i = 1; i < elems.Length; i++)
			{
				int dx = nEdge - Edge(elems[i], edge);
				if (dx != 0)
					actions.Add(new MoveElementsAction(this, new Guid[] { elems[i].Identification }, dx, 0, Strings.AlignElements_Description));
			}
			// All the moves form one compound step named by the align description, so a single
			// undo restores every element.
			if (actions.Count > 0)
				PerformUndoActions(actions.ToArray(), true);
		}

		private static int Edge(IVisualElem elem, AlignEdge edge)
		{
			Rectangle rect = Rectangle.Empty;
			elem.GetRect(ref rect, true, true);
			return edge == AlignEdge.Left ? rect.Left : rect.Right;
		}

		/// <summary>Does the actions (their Redo); with bCreateUndoableAction they are one step of the undo history.</summary>
		public void PerformUndoActions(IUndoableAction[] actions, bool bCreateUndoableAction)
		{
			// The compound step is named after the first action; EndCompoundAction runs in
			// finally, so an exception from an action doesn't leave the compound open.
			if (bCreateUndoableAction)
				_undoManager.BeginCompoundAction(actions.Length > 0 ? actions[0].Description : string.Empty);
			try
			{
				foreach (IUndoableAction action in actions)
				{
					// Without an undo step, Redo is called directly and nothing is recorded.
					if (bCreateUndoableAction)
						_undoManager.DoAction(action);
					else
						action.Redo();
				}
			}
			finally
			{
				if (bCreateUndoableAction)
					_undoManager.EndCompoundAction();
			}
			Invalidate();
		}

		public void Undo()
		{
			// A repaint and a property refresh follow, since undone actions change elements
			// without notifying either.
			_undoManager.Undo();
			Invalidate();
			UpdatePropertyView();
		}

		public void Redo()
		{
			_undoManager.Redo();
			Invalidate();
			UpdatePropertyView();
		}

		#endregion

		#region painting

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			IVisualObject visualObject = CurrentVisualObject;
			if (visualObject == null)
				return;
			IVisualElemList3 list3 = visualObject.VisualElemList as IVisualElemList3;
			// The background colour fills the whole client area before any element is drawn.
			if (list3 != null && list3.Background.UseBackgroundColor)
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(list3.Background.BackgroundColor)))
					e.Graphics.FillRectangle(brush, this.ClientRectangle);
			// The painter and the command factory are created anew for each paint.
			IVisualElementPainter3 painter = (IVisualElementPainter3)ComponentManager.Singleton.CreateInstance(GUID_ELEMENT_PAINTER);
			IVisualPaintCommandFactoryEx factory = (IVisualPaintCommandFactoryEx)ComponentManager.Singleton.CreateInstance(GUID_OFFLINE_COMMAND_FACTORY);
			painter.Initialize(_nProjectHandle, _objectGuid);
			foreach (IVisualElem elem in visualObject.VisualElemList)
			{
				// Each element gets its own buffer, and its commands run right after it is drawn,
				// so later elements paint over earlier ones.
				StaticElementBuffer buffer = new StaticElementBuffer();
				bool bContinue = true;
				// Intel byte order is asked for; ReadCommands reads the length DWords with
				// BitConverter, which uses the machine's byte order.
				painter.DrawElement(elem, false, buffer, ByteOrder.Intel, ref bContinue);
				foreach (IVisualPaintCommand command in ReadCommands(factory, buffer))
					command.Execute(e.Graphics, this);
				// The element's Selected flag is set from the editor's selection on every paint,
				// before its selection frame is drawn.
				elem.Selected = _selection.Contains(elem.Identification);
				if (elem.Selected)
					elem.PaintSelection(e.Graphics);
			}
		}

		/// <summary>The commands of a buffer: each a length DWord (counting itself) and the command.</summary>
		private static IEnumerable<IVisualPaintCommand> ReadCommands(IVisualPaintCommandFactoryEx factory, IStaticElementBuffer buffer)
		{
			byte[] data = buffer.ByteArray;
			int nIndex = 0;
			// Reading stops at the buffer's command count or when fewer than four bytes remain.
			for (int i = 0; i < buffer.CommandCount && nIndex + 4 <= data.Length; i++)
			{
				uint dwLen = BitConverter.ToUInt32(data, nIndex);
				// A length below four, or one running past the data, ends the reading instead of
				// copying out of range. Example: 24 bytes holding the lengths 12 and 12 give two
				// eight-byte commands and end at index 24.
				if (dwLen < 4 || dwLen > data.Length - nIndex)
					yield break;
				byte[] command = new byte[dwLen - 4];
				Array.Copy(data, nIndex + 4, command, 0, command.Length);
				// The factory receives the command without its length prefix, together with the
				// full record length.
				yield return factory.CreateCommand(command, true, dwLen);
				nIndex += (int)dwLen;
			}
		}

		#endregion

		#region mouse

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			if (e.Button != MouseButtons.Left)
				return;
			_ptMouseDown = e.Location;
			_bMouseDown = true;
			// Each press starts with no resize; a hit on a modify point of a selected element
			// takes precedence over selecting.
			_elemToResize = null;
			foreach (IVisualElem selected in SelectedElements)
				if (selected.IsClickedToModify(e.X, e.Y))
				{
					_elemToResize = selected;
					return;
				}
			IVisualElem elem = ElementAt(e.X, e.Y);
			// Ctrl or Shift toggles the clicked element. A plain click on an element that is
			// already selected keeps the selection, so a drag moves all selected elements. A plain
			// click on empty space clears the selection.
			bool bAdd = (Control.ModifierKeys & (Keys.Control | Keys.Shift)) != 0;
			if (elem == null || bAdd || !_selection.Contains(elem.Identification))
				Select(elem, bAdd);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (!_bMouseDown)
				return;
			_bMouseDown = false;
			int dx = e.X - _ptMouseDown.X;
			int dy = e.Y - _ptMouseDown.Y;
			// A click without movement changes nothing.
			if (dx == 0 && dy == 0)
				return;
			if (_elemToResize != null)
			{
				Rectangle rect = Rectangle.Empty;
				_elemToResize.GetRect(ref rect, true, true);
				// The width and height grow by the drag, to at least 1 each. Example: a 50 by 20
				// rectangle dragged by (-60, 5) becomes 1 by 25.
				PerformUndoActions(new IUndoableAction[] { new ResizeElementAction(this, _elemToResize.Identification, rect,
					new Rectangle(rect.X, rect.Y, Math.Max(1, rect.Width + dx), Math.Max(1, rect.Height + dy))) }, true);
				_elemToResize = null;
			}
			else if (_selection.Count > 0)
				PerformUndoActions(new IUndoableAction[] { new MoveElementsAction(this, _selection.ToArray(), dx, dy, Strings.MoveElements_Description) }, true);
			// Refreshes the property view, since positions and sizes may have changed.
			UpdatePropertyView();
		}

		/// <summary>The Delete key deletes the selected elements, as Edit > Delete does.</summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// Uses the same check and execution as the Delete command, so nothing happens without
			// a selection.
			if (e.KeyCode == Keys.Delete && CanExecuteStandardCommand(GUID_CMD_DELETE))
				ExecuteStandardCommand(GUID_CMD_DELETE);
		}

		/// <summary>The topmost element at the point.</summary>
		private IVisualElem ElementAt(int x, int y)
		{
			IVisualElemList list = Elements;
			if (list == null)
				return null;
			// Searches from the end of the list, because later elements are painted over earlier
			// ones.
			for (int i = list.Count - 1; i >= 0; i--)
				if (list[i].IsClicked(x, y))
					return list[i];
			return null;
		}

		#endregion

		#region tool box: the installed elements, dropped into the visualization

		public IToolBoxItem[] ToolBoxItems
		{
			get { return VisualElementToolBoxItem.GetInstalledElementItems(); }
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			base.OnDragEnter(e);
			// Only tool box element items are accepted, and only as a copy.
			e.Effect = e.Data.GetData(typeof(VisualElementToolBoxItem)) is VisualElementToolBoxItem ? DragDropEffects.Copy : DragDropEffects.None;
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);
			e.Effect = e.Data.GetData(typeof(VisualElementToolBoxItem)) is VisualElementToolBoxItem ? DragDropEffects.Copy : DragDropEffects.None;
		}

		/// <summary>An element of the dropped item's type, its top left corner at the drop point, selected.</summary>
		protected override void OnDragDrop(DragEventArgs e)
		{
			base.OnDragDrop(e);
			VisualElementToolBoxItem item = e.Data.GetData(typeof(VisualElementToolBoxItem)) as VisualElementToolBoxItem;
			// Without an item or an object to modify, the drop is ignored.
			IMetaObject mo = item == null ? null : GetObjectToModify();
			if (mo == null)
				return;
			IVisualElemList list = ((IVisualObject)mo.Object).VisualElemList;
			string stName = item.Identification.TypeName;
			// The instance name is the type name, or else the type name with the first free
			// suffix, compared ignoring case. Example: with "Rectangle" and "rectangle_1" taken,
			// the new element is named "Rectangle_2".
			for (int i = 1; FindByName(list, stName); i++)
				stName = item.Identification.TypeName + "_" + i;
			IVisualElemCreator creator = ((IVisualElemCreatorFactory)ComponentManager.Singleton.CreateInstance(GUID_ELEMENT_CREATOR_FACTORY)).CreateInstance(item.Identification.TypeName);
			IVisualElem elem = creator.CreateVisualElement(stName);
			// Owned by this visualization, so a text set in its properties goes into the global text list.
			elem.OwningObjectGuid = _objectGuid;
			// Drop coordinates are screen coordinates; the element is shifted so that its top left
			// corner sits at the client point.
			Point pt = PointToClient(new Point(e.X, e.Y));
			Rectangle rect = Rectangle.Empty;
			elem.GetRect(ref rect, false, false);
			elem.Offset(pt.X - rect.X, pt.Y - rect.Y);
			// One step of the undo history, as a paste is.
			PerformUndoActions(new IUndoableAction[] { new InsertElementsAction(this, new[] { elem }, new[] { list.Count }, false, Strings.DropElement_Description) }, true);
			// The new element, inserted at the end of the list and so topmost, becomes the only
			// selection.
			Select(elem, false);
		}

		private static bool FindByName(IVisualElemList list, string stName)
		{
			// Names are compared ignoring case.
			foreach (IVisualElem elem in list)
				if (string.Equals(elem.InstanceName, stName, StringComparison.OrdinalIgnoreCase))
					return true;
			return false;
		}

		#endregion

		#region IEditor

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		public int ProjectHandle
		{
			get { return _nProjectHandle; }
		}

		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			// A new object drops the cache, and the next read loads it.
			_metaObject = null;
		}

		/// <summary>Loaded once and kept (it is the object to modify once that was asked for).</summary>
		public IMetaObject GetObjectToRead()
		{
			// Loads only after a project handle was set; afterwards it returns the cached object,
			// whichever kind it is.
			if (_metaObject == null && _nProjectHandle != -1)
				_metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
			return _metaObject;
		}

		/// <summary>The object to modify, kept until Save; null where it can't be modified.</summary>
		public IMetaObject GetObjectToModify()
		{
			// An object that is already the one to modify is reused, so repeated calls by actions
			// don't request it again.
			if (_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
				return _metaObject;
			try
			{
				_metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
			}
			catch (Exception)
			{
				// Any failure to get the object to modify yields null, which callers take as
				// nothing to change; the cached object is left as it was.
				return null;
			}
			return _metaObject;
		}

		public void Save(bool bCommit)
		{
			if (_metaObject != null && _metaObject.IsToModify)
			{
				// Hands the changed object to the object manager and drops it, so the next read
				// loads it anew.
				SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, this);
				_metaObject = null;
			}
		}

		public void Reload()
		{
			_metaObject = null;
			IMetaObject mo = GetObjectToRead();
			// The caption comes from the name of the freshly loaded object.
			_stVisualizationName = mo == null ? null : mo.Name;
			Invalidate();
		}

		#endregion

		#region IEditorView

		public IEditor Editor
		{
			get { return this; }
		}

		public Control Control
		{
			get { return this; }
		}

		/// <summary>
		/// The editor itself is its only pane.
		/// </summary>
		public Control[] Panes
		{
			get { return new Control[] { this }; }
		}

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.VisualEditor.Resources.VisualEditor.ico"); }
		}

		public Icon LargeIcon
		{
			get { return this.SmallIcon; }
		}

		public string Caption
		{
			get { return _stVisualizationName; }
		}

		public string Description
		{
			get { return Strings.VisualEditorFactory_Description; }
		}

		public DockingPosition DefaultDockingPosition
		{
			get { return DockingPosition.Document; }
		}

		public DockingPosition PossibleDockingPositions
		{
			get { return DockingPosition.Document; }
		}

		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			if (commandGuid == GUID_CMD_UNDO)
				return _undoManager.CanUndo;
			if (commandGuid == GUID_CMD_REDO)
				return _undoManager.CanRedo;
			// Cut, copy and delete need a selection, and paste needs data in the clipboard format;
			// other commands are not offered.
			if (commandGuid == GUID_CMD_CUT || commandGuid == GUID_CMD_COPY || commandGuid == GUID_CMD_DELETE)
				return SelectedElements.Length > 0;
			if (commandGuid == GUID_CMD_PASTE)
				return Clipboard.ContainsData(CLIPBOARD_VISUALELEMENTS);
			return false;
		}

		public void ExecuteStandardCommand(Guid commandGuid)
		{
			if (commandGuid == GUID_CMD_UNDO)
				Undo();
			else if (commandGuid == GUID_CMD_REDO)
				Redo();
			else if (commandGuid == GUID_CMD_PASTE)
				Paste();
			// Cut is Copy followed by Delete; the copy must come first, because Delete clears the
			// selection.
			if (commandGuid == GUID_CMD_CUT || commandGuid == GUID_CMD_COPY)
				Copy();
			if (commandGuid == GUID_CMD_CUT || commandGuid == GUID_CMD_DELETE)
				Delete();
		}

		/// <summary>The selected elements to the clipboard, as an element list in an archive.</summary>
		private void Copy()
		{
			// A new element list collects the selected elements only so that they can be archived.
			VisualElemList list = new VisualElemList();
			foreach (IVisualElem elem in SelectedElements)
				list.Add(elem);
			MemoryStream stream = new MemoryStream();
			IArchiveWriter writer = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(GUID_BINARYARCHIVEWRITER);
			writer.Initialize(stream, Encoding.Unicode);
			writer.Save(list);
			// The true flag keeps the data on the clipboard after the application exits.
			Clipboard.SetDataObject(new DataObject(CLIPBOARD_VISUALELEMENTS, stream.ToArray()), true);
		}

		/// <summary>Removes the selected elements, as one undoable step.</summary>
		private void Delete()
		{
			IVisualElemList list = GetObjectToModify() == null ? null : Elements;
			if (list == null)
				return;
			List<IVisualElem> elems = new List<IVisualElem>();
			List<int> indices = new List<int>();
			// Elements and indices are collected in list order, so the indices ascend, as the
			// insert action needs for its undo.
			for (int i = 0; i < list.Count; i++)
				if (_selection.Contains(list[i].Identification))
				{
					elems.Add(list[i]);
					indices.Add(i);
				}
			// The selection is cleared before the removal, so no removed identification stays
			// selected.
			_selection.Clear();
			PerformUndoActions(new IUndoableAction[] { new InsertElementsAction(this, elems.ToArray(), indices.ToArray(), true, Strings.DeleteElements_Description) }, true);
			UpdatePropertyView();
		}

		/// <summary>The clipboard's elements added to the visualization (new identifications, names not yet used), selected.</summary>
		private void Paste()
		{
			byte[] data = Clipboard.GetData(CLIPBOARD_VISUALELEMENTS) as byte[];
			IVisualElemList list = data == null || GetObjectToModify() == null ? null : Elements;
			if (list == null)
				return;
			IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(GUID_BINARYARCHIVEREADER);
			reader.Initialize(new MemoryStream(data));
			List<IVisualElem> elems = new List<IVisualElem>();
			List<int> indices = new List<int>();
			foreach (IVisualElem elem in (IVisualElemList)reader.Load())
			{
				// Fresh identifications keep the pasted copies distinct from their originals,
				// which FindElement would otherwise find first.
				elem.Identification = Guid.NewGuid();
				elem.OwningObjectGuid = _objectGuid;
				// A name must be free both in the visualization and among the elements pasted
				// earlier in this paste; a clash renames the element to its type name with a
				// suffix.
				for (int i = 1; FindByName(list, elem.InstanceName) || elems.Exists(e => string.Equals(e.InstanceName, elem.InstanceName, StringComparison.OrdinalIgnoreCase)); i++)
					elem.InstanceName = elem.TypeName + "_" + i;
				// Each index points past the current end, so pasted elements are appended in
				// clipboard order.
				indices.Add(list.Count + elems.Count);
				elems.Add(elem);
			}
			PerformUndoActions(new IUndoableAction[] { new InsertElementsAction(this, elems.ToArray(), indices.ToArray(), false, Strings.PasteElements_Description) }, true);
			_selection.Clear();
			// The pasted elements become the selection.
			_selection.AddRange(elems.ConvertAll(e => e.Identification));
			UpdatePropertyView();
		}

		/// <summary>Positions are no text positions here: nothing to select or mark by them.</summary>
		public void Select(long nPosition, int nLength)
		{
		}

		public void Mark(long nPosition, int nLength, object tag)
		{
		}

		public void UnmarkAll(object tag)
		{
		}

		public void GetSelection(out long nPosition, out int nLength)
		{
			// There is no text selection: the position is -1 and the length 0.
			nPosition = -1;
			nLength = 0;
		}

		public int ComparePositions(long nPosition1, long nPosition2)
		{
			return nPosition1.CompareTo(nPosition2);
		}

		#endregion

		#region IPropertyViewModelProvider: the properties of the selected elements

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// Opened when the handle is created, unless one is already held; OnHandleDestroyed
			// drops it, so a recreated handle opens it again.
			if (_propertyView == null)
			{
				_propertyView = (IPropertyView)SystemInstances.Engine.Frame.OpenView(GUID_PROPERTYVIEWFACTORY, null);
				((IPropertyViewEx2)_propertyView).ChangedViewProperties += new PropertyViewModelEventHandler(OnPropertiesChanged);
			}
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);
			if (_propertyView != null)
			{
				((IPropertyViewEx2)_propertyView).ChangedViewProperties -= new PropertyViewModelEventHandler(OnPropertiesChanged);
				IPropertyView pv = _propertyView;
				// Dropped before UpdateModel, so PropertyRootNodes gives no nodes and the view
				// stops showing this editor's elements.
				_propertyView = null;
				pv.UpdateModel();
			}
		}

		/// <summary>The properties are given lazily by PropertyRootNodes.</summary>
		public IPropertyViewNode GetPropertyRootNode()
		{
			return null;
		}

		public string ProviderName
		{
			get { return string.Empty; }
		}

		/// <summary>The property root node of each selected element (in the order they were selected).</summary>
		public IPropertyViewNode[] PropertyRootNodes
		{
			get
			{
				// The map is rebuilt on each request, so OnPropertiesChanged matches nodes against
				// what the view received last.
				_propertyRoots.Clear();
				List<IPropertyViewNode> result = new List<IPropertyViewNode>();
				if (_propertyView == null)
					return result.ToArray();
				foreach (IVisualElem elem in SelectedElements)
				{
					IVisualElem2 elem2 = elem as IVisualElem2;
					IPropertyViewNode node = elem2 == null ? null : elem2.GetPropertyRootNode() as IPropertyViewNode;
					// An element without a property tree is left out, and a root node already
					// listed is taken only once.
					if (node != null && !_propertyRoots.ContainsKey(node))
					{
						_propertyRoots.Add(node, elem.Identification);
						result.Add(node);
					}
				}
				return result.ToArray();
			}
		}

		public IPropertyViewComparer PropertyComparer
		{
			get { return null; }
		}

		public IPropertyViewFilter PropertyFilter
		{
			get { return null; }
		}

		public event PropertyViewModelEventHandler ChangedProperties
		{
			add { _ehChangedProperties += value; }
			remove { _ehChangedProperties -= value; }
		}

		public IPropertyView PropertyView
		{
			get { return _propertyView; }
		}

		private void UpdatePropertyView()
		{
			if (_propertyView != null)
				_propertyView.UpdateModel();
		}

		/// <summary>
		/// The values set in the property view go to the elements whose property trees hold the nodes (in the
		/// visualization to modify); the editor repaints them.
		/// </summary>
		private void OnPropertiesChanged(object sender, PropertyViewModelEventArgs e)
		{
			// Only the editor in front applies the values.
			if (this != SystemInstances.Engine.Frame.EditorViewInFront)
				return;
			if (GetObjectToModify() == null)
			{
				// Where the object can't be modified, the view is refreshed so that it shows the
				// elements' unchanged values again.
				UpdatePropertyView();
				return;
			}
			Dictionary<Guid, List<int>> changes = new Dictionary<Guid, List<int>>();
			for (int i = 0; i < e.Nodes.Length; i++)
			{
				IPropertyViewNode root = e.Nodes[i];
				// Each changed node is traced up to its root to find the element it belongs to;
				// nodes under no known root are skipped.
				while (root.ParentNode != null)
					root = root.ParentNode;
				Guid identification;
				if (!_propertyRoots.TryGetValue(root, out identification))
					continue;
				if (!changes.ContainsKey(identification))
					changes.Add(identification, new List<int>());
				// Indices into the parallel Nodes and Values arrays are grouped per element.
				// Example: nodes 0 and 2 under element A and node 1 under B give A [0, 2] and B
				// [1].
				changes[identification].Add(i);
			}
			List<IUndoableAction> actions = new List<IUndoableAction>();
			foreach (KeyValuePair<Guid, List<int>> change in changes)
			{
				IVisualElem2 elem = FindElement(change.Key) as IVisualElem2;
				if (elem == null)
					continue;
				System.Collections.ArrayList values = new System.Collections.ArrayList();
				List<object> nodes = new List<object>();
				foreach (int i in change.Value)
				{
					nodes.Add(e.Nodes[i]);
					values.Add(e.Values[i]);
				}
				// One action per element, holding its nodes and their new values.
				actions.Add(new ElementPropertiesAction(this, change.Key, nodes.ToArray(), values));
			}
			// One step of the undo history, as a move is.
			PerformUndoActions(actions.ToArray(), true);
			// Listeners of the editor's own ChangedProperties then receive the same event.
			if (_ehChangedProperties != null)
				_ehChangedProperties(this, e);
			Invalidate();
		}

		#endregion

		#region IVisualEditor2, the renderer

		public string VisualizationName
		{
			get { return _stVisualizationName; }
			set { _stVisualizationName = value; }
		}

		public IVisuState VisuState
		{
			get { return _visuState; }
		}

		public IVisuStateData Data { get; set; }

		public void AddInvalidRect(Rectangle rect)
		{
			// Lets paint commands ask for an area to be repainted.
			Invalidate(rect);
		}

		public int TopLevelProjectHandle
		{
			get { return _nProjectHandle; }
		}

		public Guid TopLevelObjectGuid
		{
			get { return _objectGuid; }
		}

		/// <summary>The drawing state that the paint commands set and draw with.</summary>
		private class VisuStateImpl : IVisuState
		{
			/// <summary>
			/// These hold their defaults until a paint command sets them: a white fill and a black
			/// line, while the font and the font brush start null.
			/// </summary>
			public Brush FillState { get; set; } = Brushes.White;

			public Pen LineState { get; set; } = Pens.Black;

			public Font FontState { get; set; }

			public Brush FontBrush { get; set; }
		}

		#endregion
	}
}
