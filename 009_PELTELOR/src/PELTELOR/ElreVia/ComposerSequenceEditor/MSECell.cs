using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    /// <summary>
    /// MSECell is the base GfxCell for a sequence step.
    /// </summary>
    public abstract class MSECell : PELTELOR.ElreVia.Controls.Controls.GfxCell, IMSECell
    {
        //The members
        public ISequenceStep m_Sequence;
        public IModuleStepEditor m_MSE;

        public bool m_bToArrow;
        public bool m_bHovered, m_bSelectable, m_bPrinting;

        public float m_fScale;

        public int m_iCellHeightSum;

        public Bitmap m_IconBitmap;

        public string m_sTileName;
        public int m_iTileNameHeight;
        /// <summary>
        /// Shared by every cell. Each constructor call that finds module metadata replaces it with
        /// a font scaled by its own Scale, so the last such cell sets the text size used by all
        /// cells.
        /// </summary>
        public static Font m_TextFont;

        public IOnlineVarRef2 m_OnlineVarActive, m_OnlineVarBreakpoint, m_OnlineVarBreakpointActive;
        public bool m_bHasOnlineActiveMode, m_bHasOnlineBreakpointMode;
        public string m_sOnlineActExpr, m_sOnlineBrkExpr, m_sOnlineBrkActExpr;

        //Abstract interfaces which RuntimeCells have to implement on their own.
        public abstract void DrawHover(Graphics G);

        public abstract void DrawOnlineActive(Graphics G);
        public abstract void DrawOnlineBreakpoint(Graphics G);
        public abstract void DrawOnlineBreakpointActive(Graphics G);

        public abstract void DrawSelect(Graphics G);
        public abstract void DrawSelect(Graphics G, Point Position);

        public abstract void DrawShadow(Graphics G);

        public abstract bool IsBranch();
        public abstract bool IsParallel();

        // Constructor
        public MSECell(IModuleStepEditor MSE, ISequenceStep mS, Boolean Printing, float Scale)
        {
            m_Sequence = mS;
            m_bHovered = false;
            m_bPrinting = Printing;
            m_fScale = Scale;
            m_MSE = MSE;

            // init online elements:
            m_OnlineVarActive = null;
            m_OnlineVarBreakpoint = null;
            m_OnlineVarBreakpointActive = null;

            //init icon:
            IModuleInstanceObject mio = OH.Resolve<IModuleInstanceObject>(Common.PrimaryProject().Handle, m_Sequence.Instance.InstanceGuid);
            IModule md = mio.MetaData;
            if (md != null)                        //A valid tilebody
            {
                m_IconBitmap = (mio as IModuleInstanceObject).MetaData.MetaData.SmallIcon.ToBitmap();
                // White pixels become transparent so the tile face shows through the icon.
                m_IconBitmap.MakeTransparent(System.Drawing.Color.White);

                if (m_TextFont != null)
                    m_TextFont.Dispose();
                m_TextFont = new Font(MSECellConstants.FontText.FontFamily, MSECellConstants.FontText.Size * Scale, MSECellConstants.FontText.Style, GraphicsUnit.Pixel);

                IModuleStepDecl mD = (IModuleStepDecl)md.GetExtensionDecl(ModuleStepDeclCreator.ID);
                if (mD != null)
                {
                    // get OnlineActive and OnlineBreakpoint informaiton from declaration:
                    m_sOnlineActExpr = mD.OnlineActiveExpr;
                    m_sOnlineBrkExpr = mD.OnlineBreakpointExpr;
                    m_sOnlineBrkActExpr = mD.OnlineBreakpointActiveExpr;

                    // An empty expression means the step declares no active state.
                    if (m_sOnlineActExpr == string.Empty)
                        m_bHasOnlineActiveMode = false;
                    else
                        m_bHasOnlineActiveMode = true;

                    // Breakpoint mode needs both the breakpoint and the breakpoint-active
                    // expression. Active mode needs only its own. With no step declaration both
                    // flags keep their default of false.
                    if ((m_sOnlineBrkExpr == string.Empty) || (m_sOnlineBrkActExpr == string.Empty))
                        m_bHasOnlineBreakpointMode = false;
                    else
                        m_bHasOnlineBreakpointMode = true;

                    // color connection lines for parallel conditions
                    if (m_Sequence.ConnectionLineColor == MSECellConstants.ColorConnectionLine)     //If this node has no color assigned yet
                    {
                        if (m_Sequence.Parents.Count == 1)                                          //If the node has only one parent
                            m_Sequence.ConnectionLineColor = m_Sequence.Parents[0].ConnectionLineColor;             

                        if (m_Sequence.Childs.Count > 1)                                            //If we have more than one child
                        {
                            foreach (ISequenceStep ChildStep in m_Sequence.Childs)                              //For each child
                            {
                                IModuleInstanceObject ChildMIO = OH.Resolve<IModuleInstanceObject>(Common.PrimaryProject().Handle, ChildStep.Instance.InstanceGuid);
                                if (mD.AConnectionColor.Contains((ChildMIO.ParentSlotObject as ISlotInstance).SlotId))          //connected to A (Parallel opening or branching 1)
                                    ChildStep.ConnectionLineColor = MSECellConstants.ColorAConnectionLine;
                                else if (mD.BConnectionColor.Contains((ChildMIO.ParentSlotObject as ISlotInstance).SlotId))     //connected to B (Jump or branching 2)
                                    ChildStep.ConnectionLineColor = MSECellConstants.ColorBConnectionLine;
                                else
                                    ChildStep.ConnectionLineColor = MSECellConstants.ColorConnectionLine;
                            }
                        }
                    }
                }
            }
            else          //An invalid tilebody
            {
                // The fallback icon is used when the instance has no metadata. The online flags
                // then stay false.
                m_IconBitmap = MiscHelpers.LoadIcon("OptionsEditorSmall.ico").ToBitmap();
                m_IconBitmap.MakeTransparent(System.Drawing.Color.White);
            }

            Attributes = new Controls.Controls.GfxCellAttributes();
        }

        // dispose the icon bitmap
        public virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_IconBitmap != null)
                    m_IconBitmap.Dispose();
                if (m_TextFont != null)
                    m_TextFont.Dispose();
            }
        }

        #region GfxCellOverloads
        /// <summary>
        /// Preferred size has to be overwritten (returns current Size)
        /// </summary>
        public override Size PreferredSize
        {
            get
            {
                // Returns the current size, so layout keeps the size set in
                // SetCellSizeAndLocation.
                return Size;
            }
        }

        /// <summary>
        /// Movable cell
        /// </summary>
        public override bool UserCanMove
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Cell not resizable
        /// </summary>
        public override bool UserCanResize
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Tile selectable only when offline
        /// </summary>
        public override bool UserCanSelect
        {
            get
            {
                // Selection needs both the selectable flag and offline mode. Online, clicks never
                // select a tile.
                return m_bSelectable && !m_MSE.IsOnline;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The corresponding sequence step instance
        /// </summary>
        public ISequenceStep Sequence
        {
            get
            {
                return m_Sequence;
            }
            set
            {
                m_Sequence = value;
            }
        }

        /// <summary>
        /// Indicates wether the parent branch ends with a jump step or not.
        /// </summary>
        public bool ToArrow
        {
            get
            {
                return m_bToArrow;
            }
        }

        /// <summary>
        /// The start points of all the lines going from the parent cell to this cell.
        /// </summary>
        public virtual Point[] PFrom
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The end points of all the lines going frome this cell to it's child cells.
        /// </summary>
        public virtual Point[] PTo
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Flag toggled only when the cell gets printed
        /// </summary>
        public bool Printing
        {
            get
            {
                return m_bPrinting;
            }
        }

        /// <summary>
        /// The scaling factor used to reflect zoom in/out.
        /// </summary>
        public float Scale
        {
            get
            {
                return m_fScale;
            }
        }

        /// <summary>
        /// The modul step editor
        /// </summary>
        public IModuleStepEditor ModuleStepEditor
        {
            get
            {
                return m_MSE;
            }
        }

        #endregion

        #region online section

        //OnlineValues
        public bool IsOnlineActive
        {
            get
            {
                return (m_OnlineVarActive != null) && IsOnlineVar(m_OnlineVarActive);
            }
        }

        public bool OnlineBreakpoint
        {
            get
            {
                return (m_OnlineVarBreakpoint != null) && IsOnlineVar(m_OnlineVarBreakpoint);
            }
            // Has no effect while no breakpoint watch exists, for example before the first online
            // paint or after creation failed.
            set
            {
                if (m_OnlineVarBreakpoint != null)
                    SetOnlineVar(m_OnlineVarBreakpoint, value);
            }
        }

        public bool IsOnlineBreakpointActive
        {
            get
            {
                return (m_OnlineVarBreakpointActive != null) && IsOnlineVar(m_OnlineVarBreakpointActive);
            }
        }

        /// <summary>
        /// returns the MSEGfxControl that is the parent of the cell's control
        /// </summary>
        public MSEGfxControl MSEGfxControl
        {
            get
            {
                // Null when the parent control is not an MSEGfxControl.
                return this.Control.Parent as MSEGfxControl;
            }
        }

        /// <summary>
        /// shows whether the cell has OnlineActive mode or not.
        /// </summary>
        public bool HasOnlineActiveMode
        {
            get
            {
                return m_bHasOnlineActiveMode;
            }
        }
        /// <summary>
        /// shows whether the cell has OnlineBreakpoint modes or not.
        /// </summary>
        public bool HasOnlineBreakpointMode
        {
            get
            {
                return m_bHasOnlineBreakpointMode;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// tile is drawn below the arrows/lines from parent or to child
        /// </summary>
        /// <param name="e">graphics for drawing</param>
        protected override void OnPaintBelowCellLayer(PaintEventArgs e)
        {
            base.OnPaintBelowCellLayer(e);
        }

        /// <summary>
        /// tile is drawn above the arrows/lines from parent or to child
        /// </summary>
        /// <param name="e">graphics for drawing PaintEventArgs</param>
        protected override void OnPaintAboveCellLayer(PaintEventArgs e)
        {
            base.OnPaintAboveCellLayer(e);

            // draw online or offline visual appearance:
            if (m_MSE.IsOnline == false)
            {
                // offline visual appearance:
                if (Selected && m_bSelectable)
                    DrawSelect(e.Graphics);
            }
            else
            {
                // online visual appearance:
                // depending on priorities draw online active or online breakpoint:
                if (IsOnlineVar(m_OnlineVarActive))
                    DrawOnlineActive(e.Graphics);
                else if (IsOnlineVar(m_OnlineVarBreakpointActive))
                    DrawOnlineBreakpointActive(e.Graphics);

                if (IsOnlineVar(m_OnlineVarBreakpoint))
                    DrawOnlineBreakpoint(e.Graphics);
            }
            // always draw mouse hover if hovered
            if (m_bHovered)
                DrawHover(e.Graphics);
        }


        /// <summary>
        /// Mouse enters the cell, the tile gets highlighted
        /// </summary>
        /// <param name="e">event arguments </param>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            m_bHovered = true;
            Refresh();
        }


        /// <summary>
        /// Mouse leaves the cell, the tile isn't highlighted anymore.
        /// </summary>
        /// <param name="e">event arguments</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            m_bHovered = false;
            Refresh();
        }


        /// <summary>
        /// Variable was updated refresh display.
        /// </summary>
        /// <param name="varRef">not used</param>
        public void OnOnlineVarChange(IOnlineVarRef varRef)
        {
            // The argument is ignored. Any watch change repaints the whole cell.
            Refresh();
        }

        /// <summary>
        /// Called from the MSEGfxControl to check the online state of the cell independent of selection
        /// and mouse hover.
        /// </summary>
        public virtual void OnAdditionalPaint(object sender, PaintEventArgs e)
        {
            // Online watches are created and released during painting, so visibility-based watches
            // follow scrolling.
            CheckForOnlineState(e.Graphics);
        }

        /// <summary>
        /// Scroll the viewport that the middle of the cell is in the middle of the visible area.
        /// </summary>
        public void CenterViewToCell()
        {
            Point CellPoint = m_MSE.MSEGfxControl.GfxControl.PointToControl(Location);

            // AutoScrollPosition reads back as negative offsets but is set with positive ones, so
            // subtracting it turns the view-relative point into a content coordinate. For example,
            // scrolled 200 down with the cell at 50 in view gives 50 - (-200) = 250.
            m_MSE.MSEGfxControl.GfxControl.AutoScrollPosition =
                new Point(CellPoint.X - m_MSE.MSEGfxControl.GfxControl.AutoScrollPosition.X -
                    m_MSE.MSEGfxControl.GfxControl.ClientSize.Width / 2,
                    CellPoint.Y - m_MSE.MSEGfxControl.GfxControl.AutoScrollPosition.Y -
                    m_MSE.MSEGfxControl.GfxControl.ClientSize.Height / 2);
        }

        /// <summary>
        /// Scale a Point according to the zoom level.
        /// </summary>
        /// <param name="p">Point to scale.</param>
        /// <returns>The scaled Point.</returns>
        public Point Scaled(Point p)
        {
            // Coordinates are truncated toward zero. For example, 7 at Scale 1.5 gives 10.
            return new Point((int)(p.X * m_fScale), (int)(p.Y * m_fScale));
        }

        /// <summary>
        /// Scale a Rectangle according to the zoom level.
        /// </summary>
        /// <param name="r">Rectangle to scale.</param>
        /// <returns>The scaled Rectangle.</returns>
        public Rectangle Scaled(Rectangle r)
        {
            // Each field is scaled on its own, so the right edge can differ by one from a scaled X
            // + Width. For example, X 1 and Width 1 at 1.5 give a right edge of 2 instead of 3.
            return new Rectangle((int)(r.X * m_fScale), (int)(r.Y * m_fScale),
                (int)(r.Width * m_fScale), (int)(r.Height * m_fScale));
        }

        /// <summary>
        /// Scale an int value according to the zoom level.
        /// </summary>
        /// <param name="i">int to scale.</param>
        /// <returns>The scaled value.</returns>
        public int Scaled(int i)
        {
            return (int)(i * m_fScale);
        }

        /// <summary>
        /// Scale a Size according to the zoom level.
        /// </summary>
        /// <param name="s">Size to scale.</param>
        /// <returns>The scaled Size.</returns>
        public Size Scaled(Size s)
        {
            return new Size((int)(s.Width * m_fScale), (int)(s.Height * m_fScale));
        }

        /// <summary>
        /// calculated the effective value
        /// </summary>
        /// <param name="onlineVar"></param>
        /// <returns></returns>
        public bool IsOnlineVar(IOnlineVarRef2 onlineVar)
        {
            // True only when online, the watch exists, its state is Ok, its type is Bool and its
            // value is true. The type test comes before the cast, so the unboxing cast never sees
            // a non-bool value.
            return (m_MSE.IsOnline && onlineVar != null && onlineVar.State == VarRefState.Ok &&
                onlineVar.Expression.Type.Class == PELTELOR.ElreVia.Core.LanguageModel.TypeClass.Bool &&
                (bool)onlineVar.Value);
        }

        /// <summary>
        /// Sets the variables value to val
        /// </summary>
        /// <param name="onlineVar"></param>
        /// <param name="val"></param>
        public void SetOnlineVar(IOnlineVarRef2 onlineVar, bool val)
        {
            // Writes are skipped silently when offline, when no watch exists, when its state is
            // not Ok, or when the type is not Bool.
            if (m_MSE.IsOnline && onlineVar != null && onlineVar.State == VarRefState.Ok &&
                    onlineVar.Expression.Type.Class == PELTELOR.ElreVia.Core.LanguageModel.TypeClass.Bool)
            {
                // The value is staged in PreparedValue first and then sent as a one-element write
                // to the application of the current online state.
                onlineVar.PreparedValue = val;
                IOnlineApplication application = PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.GetApplication(m_MSE.OnlineState.OnlineApplication);
                application.WriteVariables(Fun.ToArr<IOnlineVarRef>(Fun.Tuple<IOnlineVarRef>(onlineVar)));
            }
        }

        /// <summary>
        /// Determines if the cell is currently visible, i.e. if it has to be refreshed or not
        /// </summary>
        /// <returns>true when visible</returns>
        public bool PaintVisible()
        {
            // The absolute bounds are converted into the control's coordinates and tested against
            // its client area, which starts at 0,0.
            Rectangle cellRec = Control.RectangleToControl(AbsoluteBounds);
            Rectangle MSERec = new Rectangle(0, 0, Control.Bounds.Width, Control.Bounds.Height);
            if (cellRec.IntersectsWith(MSERec) && Visible)
                return true;
            else
                return false;
        }

        /// <summary>
        /// checks a cell for online state change
        /// </summary>
        /// <param name="G">Graphics</param>
        public void CheckForOnlineState(Graphics G)
        {
            if (m_MSE == null)
                return;

            // The active watch exists only while the cell is on screen and is released when it
            // scrolls out. The breakpoint watches are created once and kept regardless of
            // visibility, so breakpoint state is known for cells out of view. Nothing is created
            // while the editor is offline.
            if (m_MSE.IsOnline)
            {
                // check the cell in online mode :
                // check for available m_OnlineVars:
                if (m_bHasOnlineActiveMode)
                    CheckForOnlineVar(G, true, m_sOnlineActExpr, ref m_OnlineVarActive, ref m_bHasOnlineActiveMode);

                if (m_bHasOnlineBreakpointMode)
                {
                    // first breakpoint active:
                    CheckForOnlineVar(G, false, m_sOnlineBrkActExpr, ref m_OnlineVarBreakpointActive, ref m_bHasOnlineBreakpointMode);
                    // then the breakpoint:   
                    CheckForOnlineVar(G, false, m_sOnlineBrkExpr, ref m_OnlineVarBreakpoint, ref m_bHasOnlineBreakpointMode);
                }
            }
        }

        /// <summary>
        /// With hasToBeVisible false an existing watch is kept. With true, an off-screen cell
        /// releases its watch and drops the reference, so the next visible paint creates a new one.
        /// </summary>
        public void CheckForOnlineVar(Graphics G, bool hasToBeVisible, string onlineVarExpr, ref IOnlineVarRef2 onlineVar, ref bool hasOnlineVar)
        {
            if (!hasToBeVisible)
            {
                // no need to be visible:
                // if there is no onlinevar then try to create one
                // otherwise do nothing
                if (onlineVar == null)
                    TryToCreateOnlineVar(onlineVarExpr, ref onlineVar, ref hasOnlineVar);
            }
            else
            {
                // has to be visible:
                if (PaintVisible())
                {
                    // is visible:
                    // if there is no OnlineVar then try to create one:
                    if (onlineVar == null)
                        TryToCreateOnlineVar(onlineVarExpr, ref onlineVar, ref hasOnlineVar);
                }
                else
                {
                    // isn't visible:
                    // if there is an OnlineVar then release it:
                    if (onlineVar != null)
                    {
                        onlineVar.Release();
                        onlineVar = null;
                    }
                }
            }
        }


        /// <summary>
        /// Any exception from CreateOnlineVar is swallowed and clears the mode flag, so later
        /// paints never retry this expression. The two breakpoint watches share one flag, so a
        /// failure of either turns off breakpoint mode for the cell.
        /// </summary>
        public void TryToCreateOnlineVar(string onlineVarExpr, ref IOnlineVarRef2 onlineVar, ref bool hasOnlineVar)
        {
            try
            {
                onlineVar = CreateOnlineVar(onlineVarExpr);
            }
            catch
            {
                onlineVar = null;
                hasOnlineVar = false;
            }
        }

        /// <summary>
        /// Builds the watch path as "&lt;InstancePath&gt;.&lt;GVL name&gt;.&lt;instance FB
        /// path&gt;.&lt;expression&gt;". Each failed step throws a plain Exception, which
        /// TryToCreateOnlineVar catches.
        /// </summary>
        public IOnlineVarRef2 CreateOnlineVar(string stExpr)
        {
            IOnlineVarRef2 onlineVar = null;

            //The extension for GVL in the InstPath
            IModuleInstance TopLevelMI = GenH.GetToplevelInst(m_Sequence.Instance);
            IModuleInstanceObject hil = OH.Resolve<IModuleInstanceObject>(Common.PrimaryProject().Handle, TopLevelMI.InstanceGuid);
            string strGVLName = GenH.GetGVLName(hil.MetaData, TopLevelMI);

            //InstPath for the Expression
            string varRef = ModuleStepExtension.ComposerH.GeneratorHelpers.GetInstFBPath(ModuleStepExtension.ComposerH.ModuleHelpers.GetModuleRepository(), m_Sequence.Instance, false);
            if (varRef != null)
                varRef = m_MSE.OnlineState.InstancePath + "." + strGVLName + "." + varRef + "." + stExpr;
            else
                throw new Exception();

            IVarRef m_VarRef = null;

            m_VarRef = SystemInstances.LanguageModelMgr.GetVarReference(varRef);
            if (m_VarRef == null)
                throw new Exception();

            onlineVar = SystemInstances.OnlineMgr.CreateWatch(m_VarRef) as IOnlineVarRef2;
            if (onlineVar == null)
                throw new Exception();

            // Every value change of the watch triggers a repaint through OnOnlineVarChange.
            onlineVar.Changed += OnOnlineVarChange;

            return onlineVar;
        }

        /// <summary>
        /// Sets Height, Location and Size of a Cell.
        /// </summary>
        public virtual void SetCellSizeAndLocation()
        {
            // The column index is placed on a grid of tile width plus 10 with a left margin of 5,
            // in unscaled units. The point is then scaled.
            this.Location = Scaled(new Point(
                this.m_Sequence.X * (MSECellConstants.iTilesWidth + 10) + 5,
                (int)Math.Floor(MSEH.GetSummedCellHeightAfterParent(this.m_Sequence, Scale) + MSECellConstants.iTileVSpace * 1.0)));

            // Stored in unscaled units. For example, 90 pixels at Scale 1.5 gives 60.
            m_iCellHeightSum = (int)(InitTitleParameters() / Scale);

            // Read after InitTitleParameters has added the sub-cells.
            this.Size = new Size(DisplayRectangle.Width, DisplayRectangle.Height);
        }

        /// <summary>
        /// Fetches the Tile Name for the Module from the repository.
        /// </summary>
        /// <param name="md">The module to read the name from.</param>
        /// <returns>The module name.</returns>
        public string GetTileName(IModule md)
        {
            return md.ModuleName;
        }

        public virtual int InitTitleParameters()
        {
            int iCellHeight;

            IModuleInstanceObject mio = OH.Resolve<IModuleInstanceObject>(Common.PrimaryProject().Handle, m_Sequence.Instance.InstanceGuid);
            IModule md = mio.MetaData;

            if (md != null)
            {
                IModuleStepDecl mD = (IModuleStepDecl)md.GetExtensionDecl(ModuleStepDeclCreator.ID);

                //<<Save ModuleName>>
                m_sTileName = GetTileName(md);
                System.Drawing.Size NeededSize;
                // Width is the tile width less 3 on each side, scaled. Height is capped at 2.4
                // times the already scaled font size. For example, a 12 px font gives 28 (28.8
                // truncated).
                MSEH.FitString(m_sTileName, Scaled(MSECellConstants.iTilesWidth - 2 * 3),
                           (int)(((float)m_TextFont.Size) * 2.4f), m_TextFont, out NeededSize, m_bPrinting);
                m_iTileNameHeight = NeededSize.Height;

                // 23 is the space above the name. The icon is drawn at y 6 with height 16 and ends
                // at 22, and the name starts at 23.
                iCellHeight = Scaled(23) + m_iTileNameHeight;

                //<<Save Parameters, Inst-/OutRefs, IO-Mappings, GeneratorVarNames>>
                iCellHeight = this.AddParamsRefsIOsCommentVars(iCellHeight, mio, md, mD) + Scaled(3);

                // The result is never below Scaled(20).
                if (iCellHeight > Scaled(20)) return iCellHeight;
                else return Scaled(20);
            }
            else
            {
                m_sTileName = "Unknown Module";
                System.Drawing.Size NeededSize;
                MSEH.FitString(m_sTileName, Scaled(MSECellConstants.iTilesWidth - 2 * 3),
                           (int)(((float)m_TextFont.Size) * 2.4f), m_TextFont, out NeededSize, m_bPrinting);
                m_iTileNameHeight = NeededSize.Height;

                // Unknown modules get no sub-cells, only the icon area, the name and a 3 px bottom
                // gap.
                iCellHeight = Scaled(23) + m_iTileNameHeight + Scaled(3);

                return iCellHeight;
            }
        }

        /// <summary>
        /// Sub-cells are stacked in a fixed order: instance name, parameters, references, IO
        /// mappings, watch variables, comment. Each starts at the bottom of the previous one.
        /// Returns the bottom of the last one, or OldHeight if none was added.
        /// </summary>
        public int AddParamsRefsIOsCommentVars(int OldHeight, IModuleInstanceObject mio, IModule md, IModuleStepDecl eD)
        {
            int CurrentHeight = OldHeight; //Initial-Offset
            // Insert a cell for instance name:
            if (MSECellConstants.bShowInstName == true)
            {
                MSEInstanceTextCell InstanceNameCell = new MSEInstanceTextCell(
                    m_Sequence.Instance.InstanceName,
                    m_Sequence, this,
                    new Point(0, CurrentHeight), true);

                Cells.Add(InstanceNameCell);

                // Only the instance-name cell sits at x 0 and is followed by an extra 3 px gap.
                CurrentHeight = InstanceNameCell.Size.Height + InstanceNameCell.Location.Y + Scaled(3);
            }

            // Without a step declaration only the instance name is shown.
            if (eD == null)
                return CurrentHeight;

            //Insert a cell for each parameter:
            if (MSECellConstants.bShowParameters)
            {
                foreach (IModuleParamDecl iPD in md.Params)
                {
                    if (eD.VisibleParams.Contains(iPD.Id))
                    {
                        MSEParamCell PC = new MSEParamCell(iPD, m_Sequence, this,
                            new Point(Scaled(3), CurrentHeight));
                        Cells.Add(PC);
                        CurrentHeight = (PC.Size.Height + PC.Location.Y);
                    }
                }
            }

            //Insert a ComplexRefCell for each inst- and outref:
            if (MSECellConstants.bShowReferences || MSEH.AllRefsVisible)
            {
                foreach (IModuleSlotObject refI in m_Sequence.References)
                {
                    //<<<NormalRefs>>>
                    if (eD.VisibleRefs.Contains(refI.SlotId) || (MSEH.AllRefsVisible && !eD.VisibleJumpRefs.Contains(refI.SlotId)))
                    {
                        //create a "constant reference"-cell                         
                        if (refI.Declaration.MaxConnections > 1 || refI.NumConnections < 1)
                        {
                            MSERefCell inRC = new MSERefCell(null, refI, m_Sequence, this, new Point(Scaled(3), CurrentHeight));
                            Cells.Add(inRC);
                            CurrentHeight = (inRC.Size.Height + inRC.Location.Y);
                        }

                        //create a cell for every reference
                        foreach (IModuleConnection rMod in refI.Modules)
                        {
                            MSERefCell tmpRC = new MSERefCell(rMod as IModuleReferenceObject, refI, m_Sequence, this,
                                new Point(Scaled(3), CurrentHeight));
                            Cells.Add(tmpRC);
                            CurrentHeight = (tmpRC.Size.Height + tmpRC.Location.Y);
                        }
                    }

                    //<<<JumpRefs>>>
                    if (eD.VisibleJumpRefs.Contains(refI.SlotId))
                    {
                        //create a "constant reference"-cell                         
                        if (refI.Declaration.MaxConnections > 1 || refI.NumConnections < 1)
                        {
                            MSEJumpRefCell outRC = new MSEJumpRefCell(null, refI, m_Sequence, this, new Point(Scaled(3), CurrentHeight));
                            Cells.Add(outRC);
                            CurrentHeight = (outRC.Size.Height + outRC.Location.Y);
                        }

                        //create a cell for every reference
                        foreach (IModuleConnection rMod in refI.Modules)
                        {
                            MSEJumpRefCell tmpRC = new MSEJumpRefCell(rMod as IModuleReferenceObject, refI, m_Sequence, this,
                                new Point(Scaled(3), CurrentHeight));
                            Cells.Add(tmpRC);
                            CurrentHeight = (tmpRC.Size.Height + tmpRC.Location.Y);
                        }
                    }
                }
            }

            //Insert a cell for each IO-Mapping:
            if (MSECellConstants.bShowIOMapping)
                foreach (IModuleIoDecl IOD in md.Ios)
                {
                    if (eD.VisibleIOs.Contains(IOD.Id))
                    {
                        MSEIOCell IOC = new MSEIOCell(IOD, m_Sequence, this,
                            new Point(Scaled(3), CurrentHeight));
                        Cells.Add(IOC);
                        CurrentHeight = (IOC.Size.Height + IOC.Location.Y);
                    }
                }

            //Insert a cell for each GeneratorVar:
            if (MSECellConstants.bShowOnlineWatchVars)
                foreach (string iOWV in eD.OnlineWatchVariables)
                {
                    MSEOnlineWatchVarCell OVC = new MSEOnlineWatchVarCell(iOWV, m_Sequence, this,
                        new Point(Scaled(3), CurrentHeight));
                    Cells.Add(OVC);
                    CurrentHeight = (OVC.Size.Height + OVC.Location.Y);
                }

            {
                //Insert a cell for the current comment:
                if ((MSECellConstants.bShowComment) && (MSEH.GetCurrentComment(mio) != ""))
                {
                    MSECommentCell CommCell = new MSECommentCell(m_Sequence, this,
                        new Point(Scaled(3), CurrentHeight));
                    Cells.Add(CommCell);
                    CurrentHeight = CommCell.Size.Height + CommCell.Location.Y;
                }

                return CurrentHeight;
            }
        }

        /// <summary>
        /// Draws elements common to all modules, e.g. the Picture and the Tile Name.
        /// </summary>
        /// <param name="G"></param>
        /// <param name="Rect"></param>
        public void DrawCommonTileRectangle(System.Drawing.Graphics G, System.Drawing.Rectangle Rect)
        {
            //paint tile face
            int iMaxSize = Rect.Height / 2 + 1;
            // Draws concentric rounded rectangles that step 2 px inward with a 3 px pen. Each ring
            // is lighter toward the center. For height 60, iMaxSize is 31: i=2 adds 30 - 26 = 4,
            // and i=30 adds 30. Math.Min keeps each channel at or below 255. The steps here are
            // not scaled.
            for (int i = 2; i < iMaxSize; i += 2)
            {
                int iColAdd = 30 - (int)((float)((iMaxSize - i) * (iMaxSize - i)) / (float)(iMaxSize * iMaxSize) * 30);
                using (Pen SlowFace = new Pen(Color.FromArgb(MSECellConstants.ColorFace.A,
                    Math.Min(255, MSECellConstants.ColorFace.R + iColAdd),
                    Math.Min(255, MSECellConstants.ColorFace.G + iColAdd),
                    Math.Min(255, MSECellConstants.ColorFace.B + iColAdd)), 3))
                    MSEDrawHelpers.DrawRoundRect(G, SlowFace, Rect.X + i, Rect.Y + i,
                        Rect.Width - 2 * i, Rect.Height - 2 * i, 5);
            }

            using (System.Drawing.Pen m_Pen = new System.Drawing.Pen(MSECellConstants.ColorFore, Scaled(1)))
                //paint tile edges
                MSEDrawHelpers.DrawRoundRect(G, m_Pen, Rect.X + Scaled(2), Rect.Y + Scaled(2), Rect.Width - Scaled(2 * 2), Rect.Height - Scaled(2 * 2), 5);

            //draw bitmap at center
            G.DrawImageUnscaledAndClipped(m_IconBitmap, new Rectangle(
                Scaled(MSECellConstants.iTilesWidth / 2 - 8) + Rect.X, Scaled(6 + 0) + Rect.Y, Scaled(16), Scaled(16)));

            //draw tile name
            System.Drawing.StringFormat SF = new System.Drawing.StringFormat();
            SF.Alignment = System.Drawing.StringAlignment.Center;

            using (System.Drawing.Brush Br = new System.Drawing.SolidBrush(MSECellConstants.ColorText))
                try
                {
                    G.DrawString(m_sTileName, m_TextFont, Br,
                        new System.Drawing.Rectangle(Scaled(0 + 3) + Rect.X, Scaled(0 + 23) + Rect.Y,
                            Scaled(MSECellConstants.iTilesWidth - 3), m_iTileNameHeight), SF);
                }
                catch (ArgumentException) { }
            SF.Dispose();
        }

        /// <summary>
        /// Draws a shadow which isn't constant in width (for doing this we have to do a bunch of draw calls)
        /// </summary>
        /// <param name="G"></param>
        /// <param name="Rect"></param>
        public void DrawCommonTileShadow(System.Drawing.Graphics G, System.Drawing.Rectangle Rect)
        {

            for (int i = 1; i < 5; i++)
            {
                // The value is truncated before multiplying. i=1 gives 20*3 = 60, i=2 gives 20*1 =
                // 20, and i=3 and i=4 give 0. So only the two outer rings are lightened. Each ring
                // is shifted right and down by i+2 while shrinking by 2i.
                int iColSub = 20 * (int)(((5 - i) * (5 - i)) / 5.0);
                using (Pen SlowShadow = new Pen(Color.FromArgb(MSECellConstants.ColorShadow.A,
                                                              Math.Min(255, MSECellConstants.ColorShadow.R + iColSub),
                                                              Math.Min(255, MSECellConstants.ColorShadow.G + iColSub),
                                                              Math.Min(255, MSECellConstants.ColorShadow.B + iColSub)), 3))
                    MSEDrawHelpers.DrawRoundRect(G, SlowShadow,
                        Rect.X + Scaled(i + 2), Rect.Y + Scaled(i + 2),
                        Rect.Width - Scaled(2 * i), Rect.Height - Scaled(2 * i), 5);
            }
        }


        /// <summary>
        /// Fills the gfx control with the yellowish (default) hover color 
        /// </summary>
        /// <param name="G"></param>
        /// <param name="Rect"></param>
        public void DrawCommonTileHover(System.Drawing.Graphics G, System.Drawing.Rectangle Rect)
        {
            // The inset of 2 and radius 5 are not scaled, unlike the tile edge.
            using (System.Drawing.Brush m_Brush2 = new System.Drawing.SolidBrush(MSECellConstants.ColorHover))
                MSEDrawHelpers.FillRoundRect(G, m_Brush2, Rect.X + 2, Rect.Y + 2, Rect.Width - 4, Rect.Height - 4, 5);
        }

        /// <summary>
        /// Fills the cell with the specified selection color (default is blue)
        /// </summary>
        /// <param name="G"></param>
        /// <param name="Rect"></param>
        public void DrawCommonTileSelect(System.Drawing.Graphics G, System.Drawing.Rectangle Rect)
        {
            using (System.Drawing.Brush m_Brush = new System.Drawing.SolidBrush(MSECellConstants.ColorSelect))
                MSEDrawHelpers.FillRoundRect(G, m_Brush, Rect.X + 2, Rect.Y + 2, Rect.Width - 4, Rect.Height - 4, 5);
        }

        /// <summary>
        /// onlinevariable =TRUE the tile gets another color
        /// </summary>
        /// <param name="G"></param>
        /// <param name="Rect"></param>
        public void DrawCommonTileOnlineActive(System.Drawing.Graphics G, System.Drawing.Rectangle Rect)
        {
            using (System.Drawing.Brush m_Brush = new System.Drawing.SolidBrush(MSECellConstants.ColorOnlineActive))
                MSEDrawHelpers.FillRoundRect(G, m_Brush, Rect.X + 2, Rect.Y + 2, Rect.Width - 4, Rect.Height - 4, 5);
        }

        /// <summary>
        /// OnlineBreakcpointActive=TRUE then the tile is painted with a rectangle with another backgroundcolor
        /// </summary>
        /// <param name="G"></param>
        /// <param name="Rect"></param>
        public void DrawCommonTileOnlineBreakpointActive(System.Drawing.Graphics G, System.Drawing.Rectangle Rect)
        {
            using (System.Drawing.Brush m_Brush = new System.Drawing.SolidBrush(MSECellConstants.ColorOnlineBreakpointActive))
                MSEDrawHelpers.FillRoundRect(G, m_Brush, Rect.X + 2, Rect.Y + 2, Rect.Width - 4, Rect.Height - 4, 5);
        }

        /// <summary>
        /// OnlineBreakpoint=TRUe then the breakpoint will be painted with a rect
        /// </summary>
        /// <param name="G"></param>
        /// <param name="Rect"></param>
        public void DrawCommonTileOnlineBreakpoint(System.Drawing.Graphics G, System.Drawing.Rectangle Rect)
        {
            // Drawn as an outline rather than a fill, so the active and breakpoint-active fills
            // stay visible beneath it.
            using (System.Drawing.Pen m_Pen = new System.Drawing.Pen(MSECellConstants.ColorOnlineBreakpoint, 3))
                MSEDrawHelpers.DrawRoundRect(G, m_Pen, Rect.X + 2, Rect.Y + 2, Rect.Width - 4, Rect.Height - 4, 5);
        }

        #endregion
        #region IMSECell Members

        /// <summary>
        /// Explicit implementations forward to GfxCell, so IMSECell callers reach the base members.
        /// </summary>
        Point IMSECell.Location
        {
            get
            {
                return base.Location;
            }
            set
            {
                base.Location = value;
            }
        }

        Size IMSECell.Size
        {
            get
            {
                return base.Size;
            }
            set
            {
                base.Size = value;
            }
        }

        Rectangle IMSECell.AbsoluteBounds
        {
            get { return base.AbsoluteBounds; }
        }

        Controls.Controls.GfxCellCollection IMSECell.Cells
        {
            get { return base.Cells; }
        }

        #endregion
    }
}
