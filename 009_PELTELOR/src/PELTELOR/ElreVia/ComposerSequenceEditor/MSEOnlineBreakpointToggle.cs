/*
 * Three online-mode sequence-editor commands for breakpoints. The first toggles the breakpoint on
 * a right-clicked cell. The second moves every active breakpoint on to the next breakpoint-capable
 * steps, found through child steps and jump references. The third centres the view on the active
 * breakpoints one after another. Each Enabled requires the editor to be online. The toggle and
 * move commands cache what Enabled found in fields, and their ExecuteBatch works on that cached
 * state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Composer;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    /// <summary>
    /// Toggles the online breakpoint of a step
    /// </summary>
    [TypeGuid("{4BE620F9-7ED8-4B72-96A8-AA252C4C07A5}")]
    class MSECmdOnlineSetBreakpoint : MSEOnlineCommand, IToggleCommand
    {
        /// <summary>
        /// Set by Enabled and used by ExecuteBatch and Checked, so the toggle and its check mark
        /// refer to the same cell.
        /// </summary>
        private IMSECell m_LastSelectedOnlineCell = null;
        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        public string Name
        {
            get { return MSEStrings.Cmd_Online_SetBrk; }
        }
        public string Description
        {
            get { return MSEStrings.Cmd_Online_SetBrk_Desc; }
        }
        public string ToolTipText
        {
            get { return MSEStrings.Cmd_Online_SetBrk_Desc; }
        }
        public Icon SmallIcon
        {
            get { return null; }
        }
        public Icon LargeIcon
        {
            get { return null; }
        }
        public bool Enabled
        {
            get
            {
                IModuleStepEditor mse_ed = null;
                IModuleInstanceEditor existing_ME = MIEActiveViewEditor(out mse_ed);
                if (existing_ME == null) return false;
                if (mse_ed == null) return false;
                if (!mse_ed.IsOnline) return false;

                if (mse_ed.RightClickedCell is IMSECell)
                {
                    // Assigned before the remaining checks, so the cell stays cached even when a
                    // later check makes Enabled return false.
                    m_LastSelectedOnlineCell = mse_ed.RightClickedCell as IMSECell;
                    if (m_LastSelectedOnlineCell == null) return false;
                    IModuleInstanceObject mO = OH.Resolve<IModuleInstanceObject>(Common.PrimaryProject().Handle, m_LastSelectedOnlineCell.Sequence.Instance.InstanceGuid);
                    if (mO == null) return false;
                    IModule m = mO.MetaData;
                    if (m == null) return false;
                    // The module's step extension declaration decides availability: the toggle is
                    // enabled only when its OnlineBreakpointExpr is not string.Empty.
                    IModuleStepDecl mSD = (IModuleStepDecl)m.GetExtensionDecl(ModuleStepDeclCreator.ID);
                    if (mSD == null) return false;
                    if (mSD.OnlineBreakpointExpr != string.Empty)
                        return true;
                }
                return false;
            }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return bContextMenu && this.Enabled;
        }
        public void ExecuteBatch(string[] arguments)
        {
            // Flips the flag on the cached cell. Checked reads the same flag, so the menu state
            // follows the toggle.
            if (m_LastSelectedOnlineCell != null)
                m_LastSelectedOnlineCell.OnlineBreakpoint = !m_LastSelectedOnlineCell.OnlineBreakpoint;
        }
        public bool RadioCheck
        {
            get { return false; }
        }
        public bool Checked
        {
            get { return (m_LastSelectedOnlineCell != null && m_LastSelectedOnlineCell.OnlineBreakpoint); }
        }

    }
    
    /// <summary>
    /// Sets the Breakpoints to the next step
    /// </summary>
    [TypeGuid("{511263BB-D091-40AA-B85D-3E97D17E84B6}")]
    class MSECmdOnlineBreakpointToNextStep : MSEOnlineCommand, IStandardCommand
    {
        /// <summary>
        /// Cells whose breakpoint the previous ExecuteBatch set. The next run clears them before
        /// placing new ones.
        /// </summary>
        private IList<IMSECell> m_OldBreakpoints = new List<IMSECell>();
        /// <summary>
        /// Captured by Enabled and enumerated twice by ExecuteBatch. While it is null, ExecuteBatch
        /// does nothing.
        /// </summary>
        private IEnumerable<IMSECell> m_BreakpointActiveCells = null;

        public string[] CreateBatchArguments()
        {
            return new string[0];
        }
        public string Name
        {
            get { return MSEStrings.Cmd_Online_MoveBrk; }
        }
        public string Description
        {
            get { return MSEStrings.Cmd_Online_MoveBrk_Desc; }
        }
        public string ToolTipText
        {
            get { return MSEStrings.Cmd_Online_MoveBrk_Desc; }
        }
        public Icon SmallIcon
        {
            get { return null; }
        }
        public Icon LargeIcon
        {
            get { return null; }
        }
        public bool Enabled
        {
            get
            {
                IModuleStepEditor mse_ed = null;
                IModuleInstanceEditor existing_ME = MIEActiveViewEditor(out mse_ed);
                if (existing_ME == null) return false;
                if (mse_ed == null) return false;
                if (!mse_ed.IsOnline) return false;
                m_BreakpointActiveCells = mse_ed.MSEGfxControl.OnlineBreakpointActiveCells;
                // Availability only needs at least one active cell, so a single MoveNext is
                // checked instead of a full count.
                IEnumerator<IMSECell> enumer = m_BreakpointActiveCells.GetEnumerator();
                if (enumer.MoveNext()) return true;
                return false;
            }
        }

        public bool IsVisible(bool bContextMenu)
        {
            // Shown only outside the context menu, the reverse of the toggle command.
            return !bContextMenu && this.Enabled;
        }

        public void SearchNextBreakpointAbles(ISequenceStep mS, ref IList<ISequenceStep> sList)
        {
            // Each public search starts with a fresh visited set, so steps seen in an earlier
            // search are expanded again.
            SearchNextBreakpointAbles(mS, ref sList, new HashSet<ISequenceStep>());
        }

        private void SearchNextBreakpointAbles(ISequenceStep mS, ref IList<ISequenceStep> sList, HashSet<ISequenceStep> visited)
        {
            // HashSet.Add returns false for a step already expanded. This stops loops such as step
            // A jumping to B and B jumping back to A.
            if (!visited.Add(mS)) return;
            // The foreach casts every cell to IMSETextCell, so all cells of a step must implement
            // it. Only jump-reference cells with a target step are followed.
            foreach(IMSETextCell mCell in mS.Cell.Cells)
            {
                IMSEJumpRefCell jmpCell = mCell as IMSEJumpRefCell;

                if(jmpCell !=null&&jmpCell.ReferenceStep!=null)
                {
                    ISequenceStep refStep = jmpCell.ReferenceStep;
                    // The search stops at the first step that has a breakpoint mode and otherwise
                    // looks past it. For example, in A → B (no mode) → C (mode), C is collected
                    // and B is not.
                    if (refStep.Cell.HasOnlineBreakpointMode)
                        sList.Add(refStep);
                    else
                        SearchNextBreakpointAbles(refStep, ref sList, visited);
                }
            }

            // Child steps follow the same rule as jump targets. Collected steps are not marked
            // visited, so one step reached by two paths can be added twice.
            foreach(ISequenceStep mSubS in mS.Childs)
            {
                if (mSubS.Cell.HasOnlineBreakpointMode)
                    sList.Add(mSubS);
                else
                    SearchNextBreakpointAbles(mSubS, ref sList, visited);
            }
        }
        public void ExecuteBatch(string[] arguments)
        {
            if (m_BreakpointActiveCells == null) return;
            //Reset old Breakpoints
            foreach (IMSECell oldBP in m_OldBreakpoints)
            {
                // Breakpoints placed by the last move are cleared unless that cell is the one
                // currently hit, which is cleared at the end with the other active cells.
                if (!oldBP.IsOnlineBreakpointActive && oldBP.OnlineBreakpoint)
                    oldBP.OnlineBreakpoint = false;
            }
            m_OldBreakpoints.Clear();
          
            
            foreach (IMSECell mSC in m_BreakpointActiveCells)
            {
                IList<ISequenceStep> nextBreakpointCells = new List<ISequenceStep>();
               
                // Searches from the step that owns each active cell, so several hit breakpoints
                // each spread to their own successors.
                SearchNextBreakpointAbles(mSC.Sequence, ref nextBreakpointCells);
                foreach (ISequenceStep seqStep in nextBreakpointCells)
                {
                    seqStep.Cell.OnlineBreakpoint = true;
                    m_OldBreakpoints.Add(seqStep.Cell);
                }
            }
            // Clearing the active cells comes after the new breakpoints are set. A cell that is
            // both active and found as a successor of another active cell ends up cleared.
            foreach (IMSECell mSC in m_BreakpointActiveCells)
                mSC.OnlineBreakpoint = false;
        }
    }

    /// <summary>
    /// Centers the view on the next active breakpoint in sequence editor
    /// </summary>
    [TypeGuid("{E4A50F87-08D7-45E5-BA05-D9B0800AE85E}")]
    class MSECmdOnlineJumpToBreakpoint : MSEOnlineCommand, IStandardCommand
    {
        /// <summary>
        /// Position in the active-cell list, kept between calls so repeated execution visits each
        /// breakpoint in turn.
        /// </summary>
        private int m_iListIndex = 0;

        public string[] CreateBatchArguments()
        {
            return new string[0];
        }
        public string Name
        {
            get { return MSEStrings.Cmd_Online_JumpToBrk; }
        }
        public string Description
        {
            get { return MSEStrings.Cmd_Online_JumpToBrk_Desc; }
        }
        public string ToolTipText
        {
            get { return MSEStrings.Cmd_Online_JumpToBrk_Desc; }
        }
        public Icon SmallIcon
        {
            get { return null; }
        }
        public Icon LargeIcon
        {
            get { return null; }
        }
        public bool Enabled
        {
            get
            {
                IModuleStepEditor mse_ed = null;
                IModuleInstanceEditor existing_ME = MIEActiveViewEditor(out mse_ed);
                if (existing_ME == null) return false;
                if (mse_ed == null) return false;
                if (!mse_ed.IsOnline) return false;

                IEnumerator<IMSECell> enum1 = mse_ed.MSEGfxControl.OnlineBreakpointActiveCells.GetEnumerator();
                if (enum1.MoveNext()) return true;
                return false;
            }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu && this.Enabled;
        }
        public void ExecuteBatch(string[] arguments)
        {
            IModuleStepEditor mse_ed = null;
            IModuleInstanceEditor existing_ME = MIEActiveViewEditor(out mse_ed);
            if (existing_ME == null) return;
            if (mse_ed == null) return;
            if (!mse_ed.IsOnline) return;

            // Copied into a list to allow indexing and counting.
            IList<IMSECell> activeCells = new List<IMSECell>(mse_ed.MSEGfxControl.OnlineBreakpointActiveCells);
            if (activeCells.Count < 1) return;
            // Wraps when the list has shrunk or the end was passed. With 3 active cells, calls
            // centre indexes 0, 1 and 2; on the fourth call the index is 3 ≥ 3, so it resets to 0.
            if (activeCells.Count <= m_iListIndex) m_iListIndex = 0;
            activeCells[m_iListIndex].CenterViewToCell();
            m_iListIndex++;
        }
    }
}
