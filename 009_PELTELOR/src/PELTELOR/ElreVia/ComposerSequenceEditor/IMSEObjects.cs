using System.Collections.Generic;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.OnlineUI;

namespace PELTELOR.ElreVia.ComposerSequenceEditor {
    /// <summary>
    /// global analyzer check Callback 
    /// </summary>
    /// <param name="args">analyzer args</param>
    /// <param name="mdcl">shortend decl to check</param>
    /// <param name="mdclFull">fully parsed decl to check</param>
    /// <returns>true if check ends with success</returns>
    delegate bool CheckDecl(IAnalyzerArgs args, IMDecl mdcl, IMDecl mdclFull);

    /// <summary>
    /// The ModuleStepEditor Interface
    /// </summary>
    public interface IModuleStepEditor : IModuleInstanceSubeditor, IPrintableEx
    {
        /// <summary>
        /// The ModuleStepEditor.ModuleInstanceEditor getter returns the ModuleInstanceEditor containing this IModuleStepEditor.
        /// </summary>
        IModuleInstanceEditor ModuleInstanceEditor { get; }

        /// <summary>
        /// The ModuleStepEditor.RightClickedCell getter returns the last cell, the mouse was hovering before the last right click.
        /// When the user right-clicked, something else than a MSE ControlEx, this method returns null.
        /// </summary>
        GfxCell RightClickedCell { get; }

        /// <summary>
        /// The ModuleStepEditor.SelectedCells getter returns the list of all currently selected cells.
        /// </summary>
        GfxCellCollection SelectedCells { get; }

        /// <summary>
        /// The ModuleStepEditor.Edit setter/getter sets/gets the flag determining whether the current instance object is currently being modified or not.
        /// </summary>
        bool MSEEdit { get;set; }

        MSEGfxControl MSEGfxControl { get; }

        /// <summary>
        /// Undo history for this editor; build a CompoundUndoAction from it to turn several edits
        /// into one undo step.
        /// </summary>
        IUndoManager UndoManager { get; }

        void ReloadWithOldObject();
        void ReloadWithObject(IModuleInstance mI);

        /// <summary>
        /// Overloads are chosen by the cell's interface type at compile time: a parameter cell and
        /// a comment cell both pass a string but reach different members, and an I/O cell passes a
        /// connection instead.
        /// </summary>
        void SetModuleInstanceName(IMSETextCell cell, string Name);
        void SetModuleInstanceData(IMSEParamCell cell, string Value);
        void SetModuleInstanceData(IMSECommentCell cell, string Value);
        void SetModuleInstanceData(IMSEIOCell cell, IIoConnection newCon);         
        ISequenceStep GetSequenceStep(IModuleInstance mi);
        bool CopySelectionToPasteStream(IList<GfxCell> SelCells);
        ISVNode GetTargetNodeFromSelection(IStructuredView sv, IMSECell msecell);
        bool PasteStreamToNode(ISVNode ndtarget, IStructuredView sv);
        bool RemoveCells(IList<GfxCell> cells);

        /// <summary>
        /// MSE is online if parent module instance editor is online
        /// Saves some typing...
        /// </summary>
        bool IsOnline { get; }

        /// <summary>
        /// returns the current online state for the MSE
        /// </summary>
        OnlineState OnlineState { get; }
    }

    #region SubElements of ModuleStepEditor

    public interface ISequenceStep
    {
        IModuleStepEditor ParentMSE { get; set; }
        IMSECell Cell { get; set; }
        IModuleInstance Instance { get; set; }
        IList<ISequenceStep> Parents { get; set; }
        IList<ISequenceStep> Childs { get; set; }
        IList<IModuleSlotObject> References { get; set; }
        int X { get; set; }
        int Y { get; set; }
        System.Drawing.Color ConnectionLineColor { get; set; }

        int SequenceWidthAfter(IModuleInstance mIParent);

        int SequenceHeightAfter();
    }

    public interface IMSETextCell
    {
        bool InstanciateEditInputBox(out System.Windows.Forms.Control InputBox);
        IModuleInstanceObject ModuleInstanceObject { get; }
        IMSECell ParentCell { get; }
        string ToolTipText { get; }
    }


    public interface IMSECell
    {
        IModuleStepEditor ModuleStepEditor { get; }
        MSEGfxControl MSEGfxControl { get; }

        /// <summary>
        /// The absolute point coordinates of the left upper corner this cell is drawn at.
        /// </summary>
        System.Drawing.Point Location { get; set; }

        /// <summary>
        /// The absolute size (width and height) this cell is drawn with.
        /// </summary>
        System.Drawing.Size Size { get; set; }

        /// <summary>
        /// The absolute bounds of this cell in the ModuleStepEditor.
        /// </summary>
        System.Drawing.Rectangle AbsoluteBounds { get; }

        /// <summary>
        /// Returns the owned cells
        /// </summary>
        GfxCellCollection Cells { get; }
        ISequenceStep Sequence { get; set; }

        System.Drawing.Point[] PFrom { get; }

        System.Drawing.Point[] PTo { get; }

        bool ToArrow { get; }

        bool Printing{ get;}

        bool IsBranch();
        bool IsParallel();
        void DrawSelect(System.Drawing.Graphics G, System.Drawing.Point Position);
        void DrawShadow(System.Drawing.Graphics G);
        bool PaintVisible();
        void CenterViewToCell();

        bool IsOnlineActive { get; }
        bool IsOnlineBreakpointActive { get; }
        bool OnlineBreakpoint { get; set; }
        bool HasOnlineActiveMode { get; }
        bool HasOnlineBreakpointMode { get; }

        void OnAdditionalPaint(object sender, System.Windows.Forms.PaintEventArgs e);

        IOnlineVarRef2 CreateOnlineVar(string stExpr);

        float Scale { get; }
        System.Drawing.Point Scaled(System.Drawing.Point p);
        System.Drawing.Rectangle Scaled(System.Drawing.Rectangle r);
        int Scaled(int i);
        System.Drawing.Size Scaled(System.Drawing.Size s);

        /// <summary>
        /// Follows the dispose pattern: disposing is true for an explicit dispose, when managed
        /// members may also be released.
        /// </summary>
        void Dispose(bool disposing);
    }

    #endregion

    #region Cells

    public interface IMSEGfxControl
    {
        IEnumerable<IMSECell> OnlineActiveCells { get; }
        IEnumerable<IMSECell> OnlineBreakpointCells { get; }
        IEnumerable<IMSECell> OnlineBreakpointActiveCells { get; }
        void FillControlWithSequence(IEnumerable<ISequenceStep> Sequence);
        void BeginReferenceSet(IMSEJumpRefCell cell);
        void ResetEditing();
        bool IsEditing();
        GfxCell RightClickedCell{ get; }
        GfxCell HoveredCell{ get; }
        GfxCellCollection SelectedCells { get; }

        /// <summary>
        /// Returns the gfx control object this msegfxcontrol object belongs to
        /// </summary>
        GfxEdControl GfxControl { get; }
    }

    public interface IMSECommentCell : IMSETextCell
    {
        string GetComment();
        void SetComment(string str);
    }

    public interface IMSEParamCell : IMSETextCell
    {
        IModuleParamDecl Parameter { get; }

        string GetCurrentParamValue();
        void SetCurrentParamValue(string Value, IModuleInstanceObject mIOW);
    }

    public interface IMSEIOCell : IMSETextCell
    {
        IModuleIoDecl IoDecl { get; }

        string CurrentIoMapping();
    }

    public interface IMSERefCell : IMSETextCell
    {
        IModuleSlotObject Slot { get; }
        IModuleReferenceObject Reference { get; }
    }

    public interface IMSEJumpRefCell : IMSETextCell
    {
        IModuleSlotObject Slot { get; }
        IModuleReferenceObject ModuleReferenceObject { get; }
        ISequenceStep ReferenceStep { get; }
    }

    public interface IMSEOnlineWatchVarCell : IMSETextCell
    {
        string Expression { get; }
    }

    #endregion

    #region Declaration

    public interface IModuleStepDecl : IExtensionDecl
    {
        bool IsBranch { get; }

        bool IsParallel { get; }

        bool IsStep { get; }

        bool IsRoot { get; }

        IList<string> VisibleParams { get; }

        IList<string> VisibleRefs { get; }

        IList<string> VisibleIOs { get; }

        IList<string> VisibleJumpRefs { get; }

        IList<string> AConnectionColor { get; }

        IList<string> BConnectionColor { get; }

        string OnlineActiveExpr { get; }
        string OnlineBreakpointExpr { get; }
        string OnlineBreakpointActiveExpr { get; }
        IList<string> OnlineWatchVariables { get; }
    }

    #endregion

    #region Instance Data

    /// <summary>
    /// Editor data stored with each instance: the step comment and the cell position.
    /// </summary>
    public interface IMSEInstanceData : IInstanceData
    {
        string SequenceStepComment { get; set; }
        int XCellPosition { get; set; }
        int YCellPosition { get; set; }
    }

    #endregion

    #region Actions

    /// <summary>
    /// ReverseDescription names the opposite action. When RemoveModuleAction builds a reversed
    /// GenericAction it swaps undo with redo and the two descriptions, so each text still matches
    /// what Redo and Undo do.
    /// </summary>
    public interface IReversableUndoableAction : IUndoableAction
    {
        string ReverseDescription { get; }
    }
    #endregion
}
