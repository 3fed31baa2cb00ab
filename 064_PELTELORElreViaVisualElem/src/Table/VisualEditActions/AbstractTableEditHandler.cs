namespace PELTELOR.ElreVia.VisualElem.Table.VisualEditActions {
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Text;
    using System.Windows.Forms;

    using PELTELOR.ElreVia.Core.Objects;

    using PELTELOR.ElreVia.VisualElem.VisualEditActions;

    internal abstract class AbstractTableEditHandler: IVisualElemEditHandler {

        GenericVisualElem _owner;

        protected GenericVisualElem.VisualTableElem _visualTableElem;

        /// <summary>
        /// Shared by all handlers; callers of GetDottedLinePen must not dispose or change it.
        /// </summary>
        private static readonly Pen LINE_PEN;

        static AbstractTableEditHandler() {
            LINE_PEN = new Pen(Color.Black);
            LINE_PEN.DashStyle = DashStyle.Dot;
        }

        internal AbstractTableEditHandler(GenericVisualElem owner, GenericVisualElem.VisualTableElem visualTableElem) {
            _owner = owner;
            _visualTableElem = visualTableElem;
        }

        #region IVisualElemEditHandler Members
        /// <summary>
        /// Wird aufgerufen, wenn die Position maskiert werden soll 
        /// </summary>
        public abstract bool IsClickedToModify(int x, int y);

        /// <summary>
        /// Wird aufgerufen, wenn der Cursor maskiert werden soll 
        /// </summary>
        public abstract System.Windows.Forms.Cursor GetCursor(int x, int y, ref CursorState csState);

        /// <summary>
        /// Wird aufgerufen bei jedem MouseDown
        /// </summary>
        public abstract IUndoableAction[] HandleMouseDown(int x, int y, ref bool bProcessed);

        /// <summary>
        /// Wird aufgerufen bei jedem MouseMove
        /// </summary>
        public abstract IUndoableAction[] HandleMouseMove(int x, int y, ref bool bProcessed);

        /// <summary>
        /// Wird aufgerufen bei jedem MouseUp
        /// </summary>
        public abstract IUndoableAction[] HandleMouseUp(int x, int y, ref bool bProcessed);

        /// <summary>
        /// Wird aufgerufen, wenn Taste gedrückt wurde 
        /// </summary>
        public abstract bool HandleKeyDown(Keys key, Keys modifiers, int iMouseX, int iMouseY);
        
        /// <summary>
        /// Wird aufgerufen, wenn Taste losgelassen wurde 
        /// </summary>
        public abstract bool HandleKeyUp(Keys key, Keys modifiers, int iMouseX, int iMouseY);

        /// <summary>
        /// Wird aufgerufen, wenn das aktuelle Element das eigene ist, und gerade gezeichnet wird.
        /// </summary>
        public abstract void DoAdditionalPainting(System.Drawing.Graphics graphics);
        #endregion
        
        protected Rectangle GetRect() {
            return _visualTableElem.GetRect();
        }

        protected GenericVisualElem GetOwner() {
            return _owner;
        }

        /// <summary>
        /// Accepts a boxed int or short. A null member, a null value or any other type returns
        /// iDefaultValue.
        /// </summary>
        protected int GetIntValue(IVisualElemMember vem, int iDefaultValue) {
            int iRetVal = iDefaultValue;
            if(vem != null && vem.Value != null) {
                if(vem.Value is int) {
                    iRetVal = (int)vem.Value;
                } else if(vem.Value is short) {
                    iRetVal = (short)vem.Value; //#8655 Default type for variables in this context is INT
                }
            }
            return iRetVal;
        }

        /// <summary>
        /// E.g. 2 gives "Columns.Column.[2].Width".
        /// </summary>
        protected string GetColumnWidthPath(int iColIndex) {
            StringBuilder colWidthPathBuilder = new StringBuilder();
            colWidthPathBuilder.Append("Columns.Column.[").Append(iColIndex).Append("].Width");
            return colWidthPathBuilder.ToString();
        }

        protected Pen GetDottedLinePen() {
            return LINE_PEN;
        }

        /// <summary>
        /// Does nothing when the application has no active form.
        /// </summary>
        protected void ShowWaitCursor(bool bShow) {
            if(Form.ActiveForm != null) {
                if (bShow) {
                    Form.ActiveForm.Cursor = Cursors.WaitCursor;
				} else {
					Form.ActiveForm.Cursor = Cursors.Default;
				}
			}
		}

		/// <summary>
        ///	Note: draw/visual width of row header, not column width!
        /// </summary>
        protected int RowHeaderWidth { get
        {
            // Stays zero unless the show-row-header member is a true bool and a width path is set.
            // A width that is neither int nor short also yields zero.
            int result = 0;
            string stPathRowHeader = _visualTableElem.PathShowRowHeader;
            if (!string.IsNullOrEmpty(stPathRowHeader)) {
                IVisualElemMember vemShowRowHeader = _owner.GetVisualElemMember(stPathRowHeader);
                if (vemShowRowHeader != null && vemShowRowHeader.Value != null
                    && vemShowRowHeader.Value is bool &&
                    (bool)vemShowRowHeader.Value) {
                    string stPathRowHWidth = _visualTableElem.PathRowHeaderWidth;
                    if (!string.IsNullOrEmpty(stPathRowHWidth)) {
                        vemShowRowHeader = _owner.GetVisualElemMember(stPathRowHWidth);
                        result = GetIntValue(vemShowRowHeader, result);
                    }
                }
            }
            return result;
        } }
    }
}
