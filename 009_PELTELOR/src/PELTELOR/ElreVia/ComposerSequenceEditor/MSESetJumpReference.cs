/*
 * Offline sequence-editor command for a right-clicked jump-reference cell. Enabled caches the cell
 * when the clicked cell is a jump-reference cell. ExecuteBatch checks again that an editor is
 * active and offline, then passes the cached cell to the graphics control's BeginReferenceSet.
 */
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Composer;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    /// <summary>
    /// Sets the reference location of a jump cell
    /// </summary>
    [TypeGuid("{4DF7182D-B5A8-46AA-9452-E43F8838EA3F}")]
    class MSESetJumpReference : MSEStandardCommand, IStandardCommand
    {
        /// <summary>
        /// Written only by Enabled, so ExecuteBatch uses the cell from the last successful Enabled
        /// check.
        /// </summary>
        private IMSEJumpRefCell m_LastSelectedCell = null;

        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        public string Name
        {
            get { return MSEStrings.Cmd_SetJumpRef; }
        }
        public string Description
        {
            get { return MSEStrings.Cmd_SetJumpRef_Desc; }
        }
        public string ToolTipText
        {
            get { return MSEStrings.Cmd_SetJumpRef_Desc; }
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
                if (mse_ed.IsOnline) return false;
                // Only jump-reference cells enable the command. Other cell types leave the
                // previously cached cell unchanged.
                if(mse_ed.RightClickedCell is IMSEJumpRefCell)
                {
                    m_LastSelectedCell = mse_ed.RightClickedCell as IMSEJumpRefCell;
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
            IModuleStepEditor mse_ed = null;
            IModuleInstanceEditor existing_ME = MIEActiveViewEditor(out mse_ed);
            if (existing_ME == null) return;
            if (mse_ed == null) return;
            if (mse_ed.IsOnline) return;
            if (m_LastSelectedCell != null)
            {
                // Nothing here sets the reference itself; the cell is handed to BeginReferenceSet
                // on the editor's graphics control.
                mse_ed.MSEGfxControl.BeginReferenceSet(m_LastSelectedCell);
            }
        }
    }
}
