/*
 * Offline sequence-editor command that puts a placeholder comment on the step behind a
 * right-clicked sequence cell, as one undoable edit. Enabled resolves the module instance object
 * for that cell and caches it in m_LastSelectedMIO. ExecuteBatch then acts on that cached object,
 * not on the current click. So Enabled must run before ExecuteBatch. ExecuteBatch wraps the change
 * in a GenericObjAction, applies it and registers it with the editor's undo manager.
 */
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Composer;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    /// <summary>
    ///Add comment text to a step
    /// </summary>
    [TypeGuid("{09B025B6-2BD0-4153-8F5B-AFFA3EDA88FB}")]
    class MSECmdAddComment : MSEStandardCommand, IStandardCommand
    {
        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        public string Name
        {
            get { return MSEStrings.Cmd_AddComment; }
        }
        public string Description
        {
            get { return MSEStrings.Cmd_AddComment_Desc; }
        }
        public string ToolTipText
        {
            get { return MSEStrings.Cmd_AddComment_Desc; }
        }
        public Icon SmallIcon
        {
            get { return null; }
        }
        public Icon LargeIcon
        {
            get { return null; }
        }
        /// <summary>
        /// Written only by Enabled and read by ExecuteBatch. It keeps its last value when a later
        /// Enabled check returns false before reaching the assignment.
        /// </summary>
        private IModuleInstanceObject m_LastSelectedMIO = null;
        public bool Enabled
        {
            get
            {
               
                IModuleStepEditor mse_ed = null;
                IModuleInstanceEditor existing_ME = MIEActiveViewEditor(out mse_ed);
                if (existing_ME == null) return false;
                if (mse_ed == null) return false;
                if (mse_ed.IsOnline) return false;
                
                // Only sequence cells qualify. The instance is looked up by the GUID of the cell's
                // sequence instance in the primary project.
                if (mse_ed.RightClickedCell is IMSECell)
                {
                    IModuleInstanceObject mO = OH.Resolve<IModuleInstanceObject>(Common.PrimaryProject().Handle, ((IMSECell)(mse_ed.RightClickedCell)).Sequence.Instance.InstanceGuid);
                    if (mO != null)
                    {
                        m_LastSelectedMIO = mO;
                        // Offered only when the step has no comment yet (current comment equals
                        // "") and the ShowComment option is on. A step that already has text
                        // therefore never shows this command.
                        return (MSEH.GetCurrentComment(mO) == "") && MSEConstantOptions.ShowComment;
                    }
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
            // A null cache means Enabled never resolved an instance, so nothing is done.
            if (m_LastSelectedMIO != null)
            {
                // The do delegate writes the placeholder comment into the instance's step data and
                // the undo delegate writes "" back. Undo therefore restores exactly the empty
                // state that Enabled required.
                GenericObjAction<IModuleInstanceObject> doComment = new GenericObjAction<IModuleInstanceObject>(mse_ed, Common.PrimaryProject().Handle, m_LastSelectedMIO.InstanceGuid,
                    (mIOW) =>
                    {
                        ((mIOW).GetInstanceData(ModuleStepExtension.SPrefix, MSEInstanceDataFactory.m_sDataID) as IMSEInstanceData).SequenceStepComment = MSEStrings.Cmd_AddComment_NewComment;
                    },
                    (mIOW) =>
                    {
                        ((mIOW).GetInstanceData(ModuleStepExtension.SPrefix, MSEInstanceDataFactory.m_sDataID) as IMSEInstanceData).SequenceStepComment = "";
                    },
                    "Change Parameter", "Undo Change Parameter");


                // The change is applied here with Redo before the action is handed to the undo
                // manager, so the comment is in place as soon as the action is registered.
                doComment.Redo();
                mse_ed.UndoManager.AddAction(doComment);
            }
        }
    }
}
