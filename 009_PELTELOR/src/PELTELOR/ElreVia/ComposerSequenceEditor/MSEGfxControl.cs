using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    /// <summary>
    /// The drawing area of the step editor: a cell control holding one cell per sequence step, laid
    /// out on the steps' X and Y, with in-place editing of the text cells and the setting of jump
    /// references by clicking the target step.
    /// </summary>
    public class MSEGfxControl : UserControl, IMSEGfxControl
    {
        GfxEdControl m_GfxControl;
        IModuleStepEditor m_MSE;
        bool m_bPrinting;
        float m_fScale = 1f;
        GfxCell m_RightClickedCell;
        IMSETextCell m_EditedCell;
        Control m_EditBox;
        IMSEJumpRefCell m_RefSetCell;

        public MSEGfxControl()
        {
            m_GfxControl = new GfxEdControl();
            m_GfxControl.Dock = DockStyle.Fill;
            m_GfxControl.MouseDown += OnGfxMouseDown;
            m_GfxControl.MouseDoubleClick += OnGfxMouseDoubleClick;
            m_GfxControl.Paint += OnGfxPaint;
            Controls.Add(m_GfxControl);
        }

        /// <summary>
        /// A control of its own for the editor (printing draws with bPrinting and the scale).
        /// </summary>
        public MSEGfxControl(IModuleStepEditor MSE, bool bPrinting, float fScale)
            : this()
        {
            m_MSE = MSE;
            m_bPrinting = bPrinting;
            m_fScale = fScale;
        }

        /// <summary>
        /// The editor: given at construction, else the step editor holding this control.
        /// </summary>
        IModuleStepEditor MSE
        {
            get { return m_MSE ?? Parent as IModuleStepEditor; }
        }

        public GfxEdControl GfxControl
        {
            get { return m_GfxControl; }
        }

        IEnumerable<IMSECell> StepCells
        {
            get { return m_GfxControl.Cells.OfType<IMSECell>(); }
        }

        public IEnumerable<IMSECell> OnlineActiveCells
        {
            get { return StepCells.Where(c => c.IsOnlineActive).ToList(); }
        }

        public IEnumerable<IMSECell> OnlineBreakpointCells
        {
            get { return StepCells.Where(c => c.OnlineBreakpoint).ToList(); }
        }

        public IEnumerable<IMSECell> OnlineBreakpointActiveCells
        {
            get { return StepCells.Where(c => c.IsOnlineBreakpointActive).ToList(); }
        }

        public GfxCell RightClickedCell
        {
            get { return m_RightClickedCell; }
        }

        public GfxCell HoveredCell
        {
            get { return m_GfxControl.HoveredCell; }
        }

        public GfxCellCollection SelectedCells
        {
            get { return m_GfxControl.SelectedCells; }
        }

        /// <summary>
        /// Replaces the cells with one cell per step: parallels, branches and standard steps, the
        /// steps of the upper rows first because a cell's place depends on the cells above it.
        /// </summary>
        public void FillControlWithSequence(IEnumerable<ISequenceStep> Sequence)
        {
            ResetEditing();
            m_RightClickedCell = null;
            m_GfxControl.BeginUpdate();
            try
            {
                foreach (IMSECell old in StepCells.ToList())
                    old.Dispose(true);
                m_GfxControl.Cells.Clear();
                foreach (ISequenceStep step in Sequence.OrderBy(s => s.Y).ThenBy(s => s.X))
                {
                    MSECell cell;
                    if (MSEH.IsParallel(step.Instance))
                        cell = new MSECellParallel(MSE, step, m_bPrinting, m_fScale);
                    else if (MSEH.IsBranch(step.Instance))
                        cell = new MSECellBranch(MSE, step, m_bPrinting, m_fScale);
                    else
                        cell = new MSECellStandard(MSE, step, m_bPrinting, m_fScale);
                    step.Cell = cell;
                    m_GfxControl.Cells.Add(cell);
                    cell.SetCellSizeAndLocation();
                }
            }
            finally
            {
                m_GfxControl.EndUpdate();
            }
        }

        /// <summary>
        /// The next click on a step sets it as the target of the jump reference.
        /// </summary>
        public void BeginReferenceSet(IMSEJumpRefCell cell)
        {
            m_RefSetCell = cell;
            m_GfxControl.Cursor = Cursors.Cross;
        }

        public bool IsEditing()
        {
            return m_EditBox != null;
        }

        /// <summary>
        /// Closes the edit box without taking its text.
        /// </summary>
        public void ResetEditing()
        {
            Control box = m_EditBox;
            m_EditBox = null;
            m_EditedCell = null;
            if (box != null)
            {
                m_GfxControl.Controls.Remove(box);
                box.Dispose();
            }
        }

        GfxCell CellAt(Point clientPoint)
        {
            GfxCell cell = m_GfxControl.GetCellAt(m_GfxControl.PointToCanvas(clientPoint));
            GfxCell inner = cell;
            // The innermost cell under the point: the text cells lie inside their step cell.
            while (inner != null)
            {
                GfxCell child = inner.Cells.Cast<GfxCell>().FirstOrDefault(c => c.Contains(m_GfxControl.PointToCanvas(clientPoint)));
                if (child == null)
                    break;
                inner = child;
            }
            return inner ?? cell;
        }

        void OnGfxMouseDown(object sender, MouseEventArgs e)
        {
            if (IsEditing())
                CommitEditing();
            GfxCell cell = CellAt(e.Location);
            if (e.Button == MouseButtons.Right)
            {
                m_RightClickedCell = cell;
                return;
            }
            if (m_RefSetCell != null && e.Button == MouseButtons.Left)
            {
                IMSEJumpRefCell refCell = m_RefSetCell;
                m_RefSetCell = null;
                m_GfxControl.Cursor = Cursors.Default;
                IMSECell target = cell as IMSECell ?? (cell is IMSETextCell ? ((IMSETextCell)cell).ParentCell : null);
                if (target != null && MSE != null && refCell.Slot != null)
                {
                    int nProj = Common.PrimaryProject().Handle;
                    IModuleInstanceObject mioRef = OH.Resolve<IModuleInstanceObject>(nProj, target.Sequence.Instance.InstanceGuid);
                    IMetaObjectStub mosSlot = OH.GetStub(nProj, refCell.Slot.MetaObject.ObjectGuid);
                    MSEH.SetRefInstance(mosSlot, refCell.Slot, mioRef, MSE.ModuleInstanceEditor);
                    MSE.ReloadWithOldObject();
                }
            }
        }

        void OnGfxMouseDoubleClick(object sender, MouseEventArgs e)
        {
            IMSETextCell textCell = CellAt(e.Location) as IMSETextCell;
            if (textCell == null || MSE == null || MSE.IsOnline)
                return;
            ResetEditing();
            Control box;
            if (!textCell.InstanciateEditInputBox(out box) || box == null)
                return;
            m_EditedCell = textCell;
            m_EditBox = box;
            box.KeyDown += OnEditKeyDown;
            box.Leave += (s, a) => { if (m_EditBox == s) CommitEditing(); };
            m_GfxControl.Controls.Add(box);
            box.Focus();
        }

        void OnEditKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                ResetEditing();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Enter && !(sender is TextBox && ((TextBox)sender).Multiline && !e.Control))
            {
                CommitEditing();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Writes the edit box's text to the edited cell's instance and closes the box.
        /// </summary>
        void CommitEditing()
        {
            IMSETextCell cell = m_EditedCell;
            string stText = m_EditBox != null ? m_EditBox.Text : null;
            ResetEditing();
            if (cell == null || stText == null || MSE == null)
                return;
            if (cell is IMSEParamCell)
                MSE.SetModuleInstanceData((IMSEParamCell)cell, stText);
            else if (cell is IMSECommentCell)
                MSE.SetModuleInstanceData((IMSECommentCell)cell, stText);
            else if (cell is MSEInstanceTextCell)
                MSE.SetModuleInstanceName(cell, stText);
            MSE.ReloadWithOldObject();
        }

        void OnGfxPaint(object sender, PaintEventArgs e)
        {
            foreach (IMSECell cell in StepCells.ToList())
                cell.OnAdditionalPaint(sender, e);
        }
    }
}
