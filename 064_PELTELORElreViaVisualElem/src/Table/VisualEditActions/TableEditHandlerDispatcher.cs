namespace PELTELOR.ElreVia.VisualElem.Table.VisualEditActions {
    using System.Collections.Generic;
    using System.Windows.Forms;

    using PELTELOR.ElreVia.Core.Objects;

    using PELTELOR.ElreVia.VisualElem.VisualEditActions;

    /// <summary>
    /// Hands the table element's edit events to its table edit handlers (the class was missing from
    /// the source). A mouse down that a handler processes makes it the active one until the mouse
    /// is released; moves and the release go to it alone. Without an active handler each handler
    /// is asked in turn until one processes the event. The source holds no concrete handler (only
    /// AbstractTableEditHandler), so the list starts empty and the table is edited as a rectangle.
    /// </summary>
    internal sealed class TableEditHandlerDispatcher : IVisualElemEditHandler {

        private readonly List<IVisualElemEditHandler> _handlers = new List<IVisualElemEditHandler>();

        private IVisualElemEditHandler _activeHandler;

        internal TableEditHandlerDispatcher(GenericVisualElem owner, GenericVisualElem.VisualTableElem visualTableElem) {
        }

        public bool IsClickedToModify(int x, int y) {
            foreach (IVisualElemEditHandler handler in _handlers) {
                if (handler.IsClickedToModify(x, y))
                    return true;
            }
            return false;
        }

        public Cursor GetCursor(int x, int y, ref CursorState csState) {
            IVisualElemEditHandler[] handlers = _activeHandler != null ? new IVisualElemEditHandler[] { _activeHandler } : _handlers.ToArray();
            foreach (IVisualElemEditHandler handler in handlers) {
                Cursor cursor = handler.GetCursor(x, y, ref csState);
                if (cursor != null)
                    return cursor;
            }
            return null;
        }

        public IUndoableAction[] HandleMouseDown(int x, int y, ref bool bProcessed) {
            _activeHandler = null;
            foreach (IVisualElemEditHandler handler in _handlers) {
                IUndoableAction[] actions = handler.HandleMouseDown(x, y, ref bProcessed);
                if (bProcessed) {
                    _activeHandler = handler;
                    return actions;
                }
            }
            return null;
        }

        public IUndoableAction[] HandleMouseMove(int x, int y, ref bool bProcessed) {
            if (_activeHandler != null)
                return _activeHandler.HandleMouseMove(x, y, ref bProcessed);
            foreach (IVisualElemEditHandler handler in _handlers) {
                IUndoableAction[] actions = handler.HandleMouseMove(x, y, ref bProcessed);
                if (bProcessed)
                    return actions;
            }
            return null;
        }

        public IUndoableAction[] HandleMouseUp(int x, int y, ref bool bProcessed) {
            IVisualElemEditHandler activeHandler = _activeHandler;
            _activeHandler = null;
            if (activeHandler != null)
                return activeHandler.HandleMouseUp(x, y, ref bProcessed);
            foreach (IVisualElemEditHandler handler in _handlers) {
                IUndoableAction[] actions = handler.HandleMouseUp(x, y, ref bProcessed);
                if (bProcessed)
                    return actions;
            }
            return null;
        }

        public bool HandleKeyDown(Keys key, Keys modifiers, int iMouseX, int iMouseY) {
            foreach (IVisualElemEditHandler handler in _handlers) {
                if (handler.HandleKeyDown(key, modifiers, iMouseX, iMouseY))
                    return true;
            }
            return false;
        }

        public bool HandleKeyUp(Keys key, Keys modifiers, int iMouseX, int iMouseY) {
            foreach (IVisualElemEditHandler handler in _handlers) {
                if (handler.HandleKeyUp(key, modifiers, iMouseX, iMouseY))
                    return true;
            }
            return false;
        }

        public void DoAdditionalPainting(System.Drawing.Graphics graphics) {
            foreach (IVisualElemEditHandler handler in _handlers)
                handler.DoAdditionalPainting(graphics);
        }
    }
}
