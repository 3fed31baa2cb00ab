
/*
 * Registers a step-sequence subeditor for module instance editors, prints a step sequence, and
 * supplies the context-menu and toolbar commands that edit that sequence. The factory decides for
 * each module instance whether the subeditor appears, and it creates the editor with or without
 * its host editor. Each command first finds the active module instance editor showing this
 * subeditor through the shared MIEActiveViewEditor helper, and does nothing when that editor is
 * online. The list commands work in three calls. Reading Subcommands rebuilds and sorts a
 * candidate list from the right-clicked cell. CreateBatchArguments stores the chosen index into
 * that sorted list. ExecuteBatch then acts on the stored index and the captured cell or step.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;


using System.Drawing;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;




namespace PELTELOR.ElreVia.ComposerSequenceEditor {
    /// <summary>
    /// Plugs the step editor into the module instance editor: the host asks it whether to offer the
    /// subeditor for an instance, what to call it, and to build editor instances.
    /// </summary>
    public class ModuleStepEditorFactory : IModuleInstanceSubeditorFactory2 {
        /// <summary>
        /// Identity of this subeditor. A new Guid is parsed from the same fixed text on each read,
        /// so every read compares equal.
        /// </summary>
        public static Guid TheGuid {
            get { return new Guid("{5762785A-E63E-4CEF-BECA-B0007CFBC99E}"); }
        }

        #region IModuleInstanceSubeditorFactory Members

        public Guid SubeditorGuid
        {
            get { return TheGuid; }
        }

        public string GetDisplayName(IModuleInstanceObject mio) {
            return MSEStrings.SubEd_MSE_DisplayName;
        }

        /// <summary>
        /// Offers the subeditor only when the instance has module metadata and that metadata
        /// carries a step declaration flagged as root. An instance with no metadata or no such
        /// declaration gets false.
        /// </summary>
        public bool IsVisible(IModuleInstanceObject mio) {
            IModule module = mio.MetaData;
            if (module == null)
                return false;

            IModuleStepDecl sed =  (IModuleStepDecl) module.GetExtensionDecl(ModuleStepDeclCreator.ID);
            return (sed != null && sed.IsRoot);
        }

        /// <summary>
        /// Builds an editor with no host; the overload from the second factory interface passes the
        /// host editor in.
        /// </summary>
        public IModuleInstanceSubeditor Create() {
            return new ModuleStepEditor();
        }

        /// <summary>
        /// The position argument is not used: every position gets the same text as the display
        /// name.
        /// </summary>
        public string GetPositionText(IModuleInstanceObject mio, uint uiPosition) {
            return GetDisplayName(mio);
        }

        /// <summary>
        /// Positions order as plain unsigned numbers. For example, 3 against 5 gives a negative
        /// result, so position 3 sorts first.
        /// </summary>
        public int ComparePositions(uint uiPosition1, uint uiPosition2) {
            return uiPosition1.CompareTo(uiPosition2);
        }

        #endregion

        #region IModuleInstanceSubeditorFactory2 Members

        public IModuleInstanceSubeditor Create(IModuleInstanceEditor MIE) {
			return new ModuleStepEditor(MIE);
		}

		#endregion
	}

    /// <summary>
    /// Prints a step sequence by drawing it into its own graphics control and paging that control
    /// out through a GfxEdPrint.
    /// </summary>
    public class MSEPrinter : PELTELOR.ElreVia.Core.Printing.IPrintPainterEx
    {
        /// <summary>
        /// The print-only control is built and filled here, once, so every later page request draws
        /// from that single laid-out control.
        /// </summary>
        public MSEPrinter(IEnumerable<ISequenceStep> Sequence, IModuleStepEditor MSE)
        {
            m_Sequence = Sequence;
            m_MSE = MSE;
            m_MSEControl = new MSEGfxControl(m_MSE, true, 2);
            m_MSEControl.FillControlWithSequence(m_Sequence);
            m_GfxPrinter = new PELTELOR.ElreVia.Controls.Controls.GfxEdPrint(m_MSEControl.GfxControl);
        }

        #region IPrintPainterEx Members

        /// <summary>
        /// Returns true while more pages remain. nConsumedHeight comes from the graphics printer,
        /// or is -1 when there is no printer, which tells the caller to stop.
        /// </summary>
        public bool PrintPage(PELTELOR.ElreVia.Core.Printing.IPrintContext ctx, out int nConsumedHeight)
        {
            int iPageCnt;
            int iExtPageCnt;

            if (m_GfxPrinter != null)
            {
                m_GfxPrinter.GetPageCount(ctx.ThisPageRect, ctx.FullPageRect, out iPageCnt, out iExtPageCnt);
                if (m_GfxPrinter.PrintPage(ctx.Graphics, ctx.ThisPageRect, out nConsumedHeight) == true)
                {
                    return true;
                }
                else
                {
                    // Once the graphics printer reports no further page, the editor is reloaded
                    // with its previous object before the end of printing is reported.
                    m_MSE.ReloadWithOldObject();
                    return false;
                }
            }

            nConsumedHeight = -1; //Stop printing
            return false;
        }

        #endregion

        private IEnumerable<ISequenceStep> m_Sequence;
        private IModuleStepEditor m_MSE;
        private MSEGfxControl m_MSEControl;
        private PELTELOR.ElreVia.Controls.Controls.GfxEdPrint m_GfxPrinter;
    }

    #region Commands

    /// <summary>
    /// Shared base of the composer commands: holds the active-view checks and the ICommand members
    /// that are the same for every command here.
    /// </summary>
    class MSEStandardCommand
    {
        #region Supporting methods

        /// <summary>
        /// True only when the active view hosts this subeditor with a step editor and that editor
        /// is offline; any missing piece yields false.
        /// </summary>
        public bool IsMSEOfflineActiveView()
        {
            IModuleStepEditor MSE;
            IModuleInstanceEditor MIE = MIEActiveViewEditor(out MSE);
            if (MIE == null)
                return false;
            if (MSE == null)
                return false;
            return (MSE.IsOnline == false);
        }

        /// <summary>
        /// Only requires the active view to be a module instance editor showing this subeditor for
        /// a visible instance; the step editor itself may be absent.
        /// </summary>
        public virtual bool IsMIEActiveView()
        {
            IModuleStepEditor MSE;
            IModuleInstanceEditor MIE = MIEActiveViewEditor(out MSE);
            if (MIE == null)
                return false;
            return true;
        }


        /// <summary>
        /// Active view must be a MIE with MSE subeditor showing a MIO whose MIO factory says IsVisible
        /// </summary>
        /// <returns></returns>
        public static IModuleInstanceEditor MIEActiveViewEditor(out IModuleStepEditor MSE)
        {
            IModuleInstanceEditor MIE = MSEH.GetActiveModuleInstanceEditor();
            if (MIE != null)
            {
                IModuleInstanceObject mio = MIE.GetObjectToRead().Object as IModuleInstanceObject;
                if (mio != null)
                {
                    // IsVisible is only asked when the factory guid matches, because && stops at
                    // the first false operand.
                    if (MIE.SelectedEditorFactory.SubeditorGuid == MSEH.GUID_MSESUBEDITOR &&
                        MIE.SelectedEditorFactory.IsVisible(mio))
                    {
                        // The 'as' cast leaves MSE null when the selected editor does not
                        // implement the step editor interface, while MIE is still returned, so
                        // callers test both results.
                        MSE = MIE.SelectedEditor as IModuleStepEditor;
                        return MIE;
                    }
                }
            }
            // Every failed check ends here with both results null.
            MSE = null;
            return null;
        }

        #endregion

        #region ICommand Members

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        /// <summary>
        /// All commands derived from this class report the same composer command category.
        /// </summary>
        public Guid Category
        {
            get { return CategoryGuid(); }
        }

        public static Guid CategoryGuid()
        {
            return MSEH.GUID_COMPOSER_CMD_CATEGORY;
        }

        /// <summary>
        /// No batch command text: an empty array rather than null.
        /// </summary>
        public string[] BatchCommand
        {
            get { return new string[] { }; }
        }

        #endregion
    }

    /// <summary>
    /// Adds the opposite check for commands that only apply while the step editor is online.
    /// </summary>
    class MSEOnlineCommand : MSEStandardCommand
    {
        public bool IsMSEOnlineActiveView()
        {
			IModuleStepEditor MSE;
			IModuleInstanceEditor MIE = MSEStandardCommand.MIEActiveViewEditor(out MSE);
			if (MIE == null)
				return false;
			if (MSE == null)
                return false;
            return MSE.IsOnline;
        }
    }

	/// <summary>
	/// Command that adds a module after the right-clicked step.
	/// Inside a branch or parallel, or on a root, branch or parallel step, the new
	/// module is inserted as the first child of a compatible slot of the step;
	/// otherwise it is inserted after the step in its parent slot.
	/// </summary>
    [TypeGuid("{1A10A0D9-DEEE-4A5B-9460-8E7B8534BD44}")]
    class MSECmdAddStepAfter : MSEStandardCommand, IListCommand
	{
		#region Supporting methods
		/// <summary>
		/// Candidate modules paired with their display names. After Subcommands sorts it in place,
		/// positions match the displayed subcommand list, which is what the stored index points
		/// into.
		/// </summary>
		private IList<Pair<IModule, string>> m_ModuleList = new List<Pair<IModule, string>>();
		/// <summary>
		/// -1 means no subcommand has been chosen yet; ExecuteBatch does nothing until
		/// CreateBatchArguments stores an index.
		/// </summary>
		private int m_iSelectedModuleIndex = -1;
		/// <summary>
		/// Step instance of the right-clicked cell, captured when the subcommands were built.
		/// ExecuteBatch resolves it again by its guid instead of using the cell.
		/// </summary>
		private IModuleInstance m_LastSelectedInstance = null;

		// A list command runs through its subcommands; the command itself takes no arguments.
		string[] ICommand.CreateBatchArguments() { return null; }

		/// <summary>
		/// Receives the position of the chosen subcommand and keeps it for ExecuteBatch. This must
		/// run after Subcommands has built the list and before ExecuteBatch.
		/// </summary>
		public string[] CreateBatchArguments(int nIndex)
		{
			m_iSelectedModuleIndex = nIndex;
			return new string[] { };
		}

		#endregion

		#region ICommand Members

		public string Name
		{
			get { return MSEStrings.Cmd_AddAfter; }
		}

		public string Description
		{
			get { return MSEStrings.Cmd_AddAfter_Desc; }
		}

		public string ToolTipText
		{
			get { return MSEStrings.Cmd_AddAfter_Desc; }
		}

		public System.Drawing.Icon SmallIcon
		{
			get
			{
                return null;
			}
		}

        public System.Drawing.Icon LargeIcon
        {
            get
            {
                return null;
            }
        }

		/// <summary>
		/// The list is created with the object and only cleared afterwards, so this reads as
		/// enabled; hiding the command is left to IsVisible.
		/// </summary>
		public bool Enabled
		{
            get { return m_ModuleList != null; }
        }

		/// <summary>
		/// Shown only in the context menu, and only when the right-clicked cell yields at least one
		/// compatible module. Reading Subcommands here also refreshes the list and the captured
		/// step.
		/// </summary>
		public bool IsVisible(bool bContextMenu)
		{
			return bContextMenu && this.Subcommands.Length > 0;
        }

		public void ExecuteBatch(string[] arguments)
		{
			// The guards mirror Subcommands: an index must be stored, the active view must still
			// be an offline step editor, and a step must have been captured.
			if (m_iSelectedModuleIndex < 0 || m_ModuleList == null)
            {
				return;
            }
			IModuleStepEditor MSE;
			IModuleInstanceEditor MIE = MSEStandardCommand.MIEActiveViewEditor(out MSE);
			if (MIE == null)
                return;
			if (MSE == null)
                return;
            if (MSE.IsOnline)
                return;

			if (m_LastSelectedInstance == null)
			{
				return;
			}
			IModuleInstanceObject mio = null;
			// The captured instance is resolved to its object in the primary project; a null
			// result skips the insert.
			mio = OH.Resolve<IModuleInstanceObject>(Common.PrimaryProject().Handle, m_LastSelectedInstance.InstanceGuid);

			if (mio != null)
			{
				Guid g = Guid.Empty;
				// The insertion runs inside an MSEEditWrapper scope, which is disposed even when
				// AddSubModule throws.
				using (new MSEEditWrapper(MSE))
				{
					g = AddSubModule(mio);
				}
				// An empty guid from AddSubModule means no module was added, so no undo entry is
				// recorded.
				if (g != Guid.Empty)
				{
					// The undo entry is a RemoveModuleAction for the new module's guid, pushed
					// after the edit scope has closed. The view is then centred on the
					// right-clicked step, not on the new module.
					IUndoableAction A = RemoveModuleAction.GenAction(g, MSE, true);
					MSE.UndoManager.AddAction(A);
					ISequenceStep step = MSE.GetSequenceStep(mio);
					step.Cell.CenterViewToCell();
				}

			}

        }

        /// <summary>
        /// Returns the guid produced by AddSubModuleAtIndex. Both branches take the module at the
        /// stored index, so CreateBatchArguments must have run first.
        /// </summary>
        public Guid AddSubModule(IModuleInstanceObject mio)
        {
            IModule s_module;
            IModuleSlotObject2 s_slot;
            IMetaObjectStub s_parentStub;

            if (MSEH.IsBranch(mio.Parent) || MSEH.IsParallel(mio.Parent) ||
                MSEH.IsParallel(mio) || MSEH.IsBranch(mio) || MSEH.IsRoot(mio))
            {
                s_module = m_ModuleList[m_iSelectedModuleIndex].first;
                // The compatible slot is looked up among the step's own slots, then resolved by
                // its instance guid to a slot object of the primary project.
                s_slot = OH.Resolve<IModuleSlotObject2>(Common.PrimaryProject().Handle,
                         (MSEH.GetCompatibleSlot(s_module, mio.Slots)as ISlotInstance2).InstanceGuid);
                // The step itself becomes the parent, and index 0 puts the new module before any
                // existing children of that slot.
                s_parentStub =  OH.OM.GetMetaObjectStub(Common.PrimaryProject().Handle, mio.InstanceGuid);
                return ModuleStepExtension.ComposerH.ModuleHelpers.AddSubModuleAtIndex(s_module.ModuleName, s_module, 0,
                    s_slot, s_parentStub);

            }
            else
            {
                IModule module = m_ModuleList[m_iSelectedModuleIndex].first;
                IModuleSlotObject slot = mio.ParentSlotObject;
                IMetaObjectStub parent = null;
                // A step without a parent gets a null parent stub.
                if (mio.Parent != null)
                {
                    parent = OH.OM.GetMetaObjectStub(Common.PrimaryProject().Handle, mio.Parent.InstanceGuid);
                }
                // Example: a step at index 2 of its parent slot gives index 3, so the new module
                // lands directly after it.
                int iNewIndex = slot.GetChildIndex(mio.InstanceGuid);
                return ModuleStepExtension.ComposerH.ModuleHelpers.AddSubModuleAtIndex(module.ModuleName, module, iNewIndex + 1, slot, parent);
            }


        }

		public string[] Subcommands
		{
			get
			{
                IModuleStepEditor MSE;
                IModuleInstanceEditor MIE = MSEStandardCommand.MIEActiveViewEditor(out MSE);
                if (MIE == null)
                    return new string[] { };
                if (MSE == null)
                    return new string[] { };
                if (MSE.IsOnline == true)
                    return new string[] { };

                // Only a step cell produces candidates; any other cell, or none, gives an empty
                // subcommand list.
                if (MSE.RightClickedCell != null && MSE.RightClickedCell is IMSECell)
                {
                    // The list is rebuilt on every read that finds a step cell, so it reflects the
                    // cell right-clicked most recently.
                    m_ModuleList.Clear();
                    foreach (IModule v in MSEH.GetCompatibleModules((MSE.RightClickedCell as IMSECell).Sequence.Instance, MIE, true))
                    {
                        m_ModuleList.Add(new Pair<IModule, string>(v, v.ModuleName));
                    }
                    if (m_ModuleList.Count == 0)
                    {
                        return new string[] { };
                    }
                    // The step is captured only when at least one candidate exists.
                    m_LastSelectedInstance = (MSE.RightClickedCell as IMSECell).Sequence.Instance;
                }
                else
                {
                    return new string[] { };
                }

                // StableSort orders the list in place by module name, using the culture-aware
                // string comparison. Sorting in place keeps the later chosen index pointing at the
                // same entry that was displayed.
                Fun.StableSort(new Comparison<Pair<IModule, string>>(
                    delegate(Pair<IModule, string> a, Pair<IModule, string> b) 
                    { 
                        return a.second.CompareTo(b.second); 
                    }),m_ModuleList);
                
				string[] subcommands = new string[m_ModuleList.Count];

				for (int i = 0; i < m_ModuleList.Count; ++i)
				{
					subcommands[i] = m_ModuleList[i].second;
				}
				return subcommands;
			}
		}

		#endregion
	}

	/// <summary>
    /// Command that resets a MSERefCell
	/// Select the cell 
	/// Subcommands are created when referring to a pe.
    /// 
    /// Returns a command for each possible target that is visible to the refering
    /// instance.  The target must reside in the same toplevel object as the
    /// refering instance
	/// </summary>
    [TypeGuid("{9732EA69-46EC-47A9-807E-C952D98426F6}")]
    class MSECmdSetRef : MSEStandardCommand, IListCommand
	{
		#region Supporting methods
		/// <summary>
		/// Candidate source instances paired with their qualified paths. The path text is the
		/// displayed subcommand, and the sorted order is what the stored index refers to.
		/// </summary>
		private IList<Pair<IModuleInstance, DPath>> m_ModuleInstanceList = new List<Pair<IModuleInstance, DPath>>();
		private int m_iSelectedModuleInstanceIndex = -1;
		/// <summary>
		/// Right-clicked reference cell captured while building the subcommands. It supplies the
		/// owning instance, the target slot and the current reference for ExecuteBatch.
		/// </summary>
		private IMSERefCell m_LastSelectedRefCell = null;

		// A list command runs through its subcommands; the command itself takes no arguments.
		string[] ICommand.CreateBatchArguments() { return null; }

		public string[] CreateBatchArguments(int nIndex)
		{
			m_iSelectedModuleInstanceIndex = nIndex;
			return new string[] { };
		}

		#endregion

		#region ICommand Members

		public string Name
		{
			get { return MSEStrings.Cmd_SetRef; }
		}

		public string Description
		{
			get { return MSEStrings.Cmd_SetRef_Desc; }
		}

		public string ToolTipText
		{
			get { return MSEStrings.Cmd_SetRef_Desc; }
		}

		public System.Drawing.Icon SmallIcon
		{
			get
			{
                return null;
			}
		}

        public System.Drawing.Icon LargeIcon
        {
            get
            {
                return null;
            }
        }

		public bool Enabled
		{
            get { return m_ModuleInstanceList != null; }
        }

		public bool IsVisible(bool bContextMenu)
		{
			return bContextMenu && this.Subcommands.Length > 0;
		}

		public void ExecuteBatch(string[] arguments)
		{
			// Same guards as the add commands: an index must be stored, the view must be an
			// offline step editor, and a reference cell must have been captured.
			if (m_iSelectedModuleInstanceIndex < 0 || m_ModuleInstanceList == null)
            {
				return;
            }
			IModuleStepEditor MSE;
			IModuleInstanceEditor MIE = MSEStandardCommand.MIEActiveViewEditor(out MSE);
			if (MIE == null)
                return;
			if (MSE == null)
                return;
            if (MSE.IsOnline)
                return;

			if (m_LastSelectedRefCell == null)
			{
				return;
			}
            IMetaObjectStub mosModuleInstanceObject = null;
            IModuleInstanceObject mioSourceMIO = null;
            IModuleSlotObject mosTargetSlot = null;
            IModuleReferenceObject mrSourceReference = null;
            // Four inputs are gathered for MSEH.SetReference: a stub for the instance that owns
            // the reference cell, the cell's slot resolved by its instance guid, the chosen source
            // instance resolved from the sorted list, and the reference the cell currently holds.
            mosModuleInstanceObject = OH.OM.GetMetaObjectStub(Common.PrimaryProject().Handle,m_LastSelectedRefCell.ModuleInstanceObject.InstanceGuid);
            mosTargetSlot = OH.Resolve<IModuleSlotObject>(Common.PrimaryProject().Handle,
                (m_LastSelectedRefCell.Slot as ISlotInstance2).InstanceGuid);
            mioSourceMIO = OH.Resolve<IModuleInstanceObject>(Common.PrimaryProject().Handle,
                m_ModuleInstanceList[m_iSelectedModuleInstanceIndex].first.InstanceGuid);
            mrSourceReference = m_LastSelectedRefCell.Reference;
            MSEH.SetReference(mosModuleInstanceObject, mosTargetSlot, mioSourceMIO,mrSourceReference,MIE,MSE);
        }

		public string[] Subcommands
		{
			get
			{
                IModuleStepEditor MSE;
                IModuleInstanceEditor MIE = MSEStandardCommand.MIEActiveViewEditor(out MSE);
                if (MIE == null)
                    return new string[] { };
                if (MSE == null)
                    return new string[] { };
                if (MSE.IsOnline == true)
                    return new string[] { };

                // Only a reference cell produces candidates. They are the instances
                // MSEH.GetCompatibleModuleInstances returns for the cell's slot.
                if (MSE.RightClickedCell != null && MSE.RightClickedCell is IMSERefCell)
                {
                    m_ModuleInstanceList.Clear();
                    foreach (IModuleInstance v in MSEH.GetCompatibleModuleInstances(
                        (MSE.RightClickedCell as IMSERefCell).Slot, MIE))
                    {
                        m_ModuleInstanceList.Add(new Pair<IModuleInstance, DPath>(v,
                            MSEH.GetQualifiedModuleInstancePath(v)));
                    }
                    if (m_ModuleInstanceList.Count == 0)
                    {
                        return new string[] { };
                    }
                    m_LastSelectedRefCell = (MSE.RightClickedCell as IMSERefCell);
                    // Top-level parent of the instance owning the cell, and that instance's
                    // qualified path, are computed once and used by every comparison below.
                    Guid gdTop = MSEH.GetToplevelParent(MIE.ProjectHandle,
                        (MSE.RightClickedCell as IMSERefCell).ModuleInstanceObject.MetaObject.ObjectGuid);
                    DPath pathMIO = MSEH.GetQualifiedModuleInstancePath(
                        (MSE.RightClickedCell as IMSERefCell).ModuleInstanceObject);
                    Fun.StableSort(new Comparison<Pair<IModuleInstance, DPath>>(
                        delegate(Pair<IModuleInstance, DPath> x, Pair<IModuleInstance, DPath> y)
                        { //make the current top level the first in the list
                            Guid gdTopX = MSEH.GetToplevelParent(MIE.ProjectHandle,
                                x.first.InstanceGuid);
                            Guid gdTopY = MSEH.GetToplevelParent(MIE.ProjectHandle,
                                y.first.InstanceGuid);
                            // First tier: an instance under the same top-level object as the cell
                            // comes before one under another top-level object.
                            if ((gdTopX == gdTop) && (gdTopY != gdTop))
                                return -1;
                            else if ((gdTopX != gdTop) && (gdTopY == gdTop))
                                return 1;

                            //reverse sorting. 
                            int num_parents_x = pathMIO.NumComponents - x.second.NumComponents;
                            int num_parents_y = pathMIO.NumComponents - y.second.NumComponents;
                            // Second tier: pathMIO cancels out of the difference, so the result
                            // equals x's component count minus y's. With paths of 2 and 3
                            // components, for example, the 2-component path sorts first, so
                            // shorter paths come first.
                            if (num_parents_x - num_parents_y != 0)
                                return num_parents_y - num_parents_x;

                            // Third tier: equal-length paths are compared component by component,
                            // case-insensitively with the invariant culture. The first differing
                            // component decides, and identical paths return 0.
                            for (int i = 0; i < (x.second.NumComponents 
                                < y.second.NumComponents 
                                ? x.second.NumComponents
                                : y.second.NumComponents); ++i)
                            {
                                int result
                                    = string.Compare(x.second.Components[i], y.second.Components[i],
                                        StringComparison.InvariantCultureIgnoreCase);
                                if (result != 0)
                                    return result;
                            }
                            return 0;
                        }), m_ModuleInstanceList);
                }
                else
                {
                    return new string[] { };
                }

				string[] subcommands = new string[m_ModuleInstanceList.Count];

				for (int i = 0; i < m_ModuleInstanceList.Count; ++i)
				{
					// The displayed text of each subcommand is the path's ToString, in sorted
					// order.
					subcommands[i] = m_ModuleInstanceList[i].second.ToString();
				}
				return subcommands;
			}
		}

		#endregion
	}

	/// <summary>
    /// Command to set all references visible or invisible
	/// Enable non-context command
    /// flip the bool
	/// </summary>
    [TypeGuid("{55F525EB-FA9B-402D-BBFB-47CE9394C46B}")]
    class MSECmdAllRefsVisible : MSEStandardCommand,
		IToggleCommand
	{
		#region ICommand Members

		public string Name
		{
			get { return MSEStrings.Cmd_ShowAllRef; }
		}

		public string Description
		{
			get { return MSEStrings.Cmd_ShowAllRef_Desc; }
		}

		public string ToolTipText
		{
			get { return MSEStrings.Cmd_ShowAllRef_Desc; }
		}

		public System.Drawing.Icon SmallIcon
		{
            get
			{
                return null;
			}
		}

        public System.Drawing.Icon LargeIcon
        {
            get
            {
                return null;
            }
        }

		public bool Enabled
		{
			// Enabled only while an offline step editor is the active view.
			get { return IsMSEOfflineActiveView(); }
		}

		public bool IsVisible(bool bContextMenu)
		{
			// Appears only when not being asked for the context menu.
			return !bContextMenu;
		}

		#endregion

		#region IToggleCommand Members

		public bool RadioCheck
		{
			get { return false; }
		}

		public bool Checked
		{
			// Reflects the shared MSEH.AllRefsVisible flag, so the checked state is the same for
			// every editor.
			get { return MSEH.AllRefsVisible; }
		}

		public string[] CreateBatchArguments()
		{
			return new string[] { };
		}

		public void ExecuteBatch(string[] arguments)
		{
			// The flag is flipped even when no step editor is active; only the reload below
			// depends on the active view.
			MSEH.AllRefsVisible = !MSEH.AllRefsVisible;

            IModuleStepEditor MSE;
            IModuleInstanceEditor MIE = MSEStandardCommand.MIEActiveViewEditor(out MSE);
			// The host editor is reloaded only when it currently shows this subeditor with a step
			// editor.
			if ((MIE != null) && (MSE != null) && MIE.SelectedEditorFactory.SubeditorGuid == MSEH.GUID_MSESUBEDITOR)
			{
				MIE.Reload();
			}
        }

		#endregion
	}

	/// <summary>
    /// Command that inserts a pair of branches onto a branch cell.
	/// e.g. a command for a parallel module inserting a branch pair onto a main branch
	/// will split the main branch into 2 main branches with a blank parallel branch inbetween.
	/// This gives the ability to add a module "after close" and make the original step a 1-parallel
	/// </summary>
	[TypeGuid("{AD75E779-432D-442F-92C5-43077C17C7D6}")]
	class MSECmdAddStepAfterClosed : MSEStandardCommand, IListCommand
	{
		#region Supporting methods
		/// <summary>
		/// Same list, index and step fields as MSECmdAddStepAfter. Subcommands fills them only for
		/// steps nested in a branch or parallel.
		/// </summary>
		private IList<Pair<IModule, string>> m_ModuleList = new List<Pair<IModule, string>>();
		private int m_iSelectedModuleIndex = -1;
		private IModuleInstance m_LastSelectedInstance = null;

		// A list command runs through its subcommands; the command itself takes no arguments.
		string[] ICommand.CreateBatchArguments() { return null; }

		public string[] CreateBatchArguments(int nIndex)
		{
			m_iSelectedModuleIndex = nIndex;
			return new string[] { };
		}

		#endregion

		#region ICommand Members

		public string Name
		{
			get { return MSEStrings.Cmd_AddAfterClose; }
		}

		public string Description
		{
			get { return MSEStrings.Cmd_AddAfterClose_Desc;
			}
		}

		public string ToolTipText
		{
			get { return MSEStrings.Cmd_AddAfterClose_Desc; }
		}

		public System.Drawing.Icon SmallIcon
		{
			get
			{
                return null;
			}
		}

        public System.Drawing.Icon LargeIcon
        {
            get
            {
                return null;
            }
        }

		public bool Enabled
		{
			get { return m_ModuleList != null; }
        }

		public bool IsVisible(bool bContextMenu)
		{
			return bContextMenu && this.Subcommands.Length > 0;
        }

		public void ExecuteBatch(string[] arguments)
		{
			if (m_iSelectedModuleIndex < 0 || m_ModuleList == null)
            {
				return;
            }
			IModuleStepEditor MSE;
			IModuleInstanceEditor MIE = MSEStandardCommand.MIEActiveViewEditor(out MSE);
			if (MIE == null)
                return;
			if (MSE == null)
                return;
            if (MSE.IsOnline)
                return;

			if (m_LastSelectedInstance == null)
			{
				return;
			}
			IModuleInstanceObject mio = null;
			// Parent.Parent is the branch or parallel instance that Subcommands checked. The new
			// module is inserted relative to that instance, not to the clicked step.
			mio = OH.Resolve<IModuleInstanceObject>(Common.PrimaryProject().Handle, m_LastSelectedInstance.Parent.Parent.InstanceGuid);

			if (mio != null)
			{
				Guid g = Guid.Empty;
                using (new MSEEditWrapper(MSE))
                {
                    g = AddSubModule(mio);
                }
				if (g != Guid.Empty)
				{
					IUndoableAction A = RemoveModuleAction.GenAction(g, MSE, true);
					MSE.UndoManager.AddAction(A);
					// The view is centred on the step of that enclosing instance.
					ISequenceStep step = MSE.GetSequenceStep(mio);
					step.Cell.CenterViewToCell();
				}

			}

        }

        /// <summary>
        /// Inserts directly after the given instance in its parent slot. For example, a parallel at
        /// index 1 of its parent slot gets the new module at index 2.
        /// </summary>
        public Guid AddSubModule(IModuleInstanceObject mio)
        {
            IModule module = m_ModuleList[m_iSelectedModuleIndex].first;
            IModuleSlotObject slot = mio.ParentSlotObject;
            IMetaObjectStub parent = null;
			if (mio.Parent != null)
			{
                parent = OH.OM.GetMetaObjectStub(Common.PrimaryProject().Handle,mio.Parent.InstanceGuid);
			}
			int iNewIndex = slot.GetChildIndex(mio.InstanceGuid); // insert after the current one.
            return ModuleStepExtension.ComposerH.ModuleHelpers.AddSubModuleAtIndex(module.ModuleName, module, iNewIndex+1, slot, parent);
        }

		public string[] Subcommands
		{
			get
			{
                IModuleStepEditor MSE;
                IModuleInstanceEditor MIE = MSEStandardCommand.MIEActiveViewEditor(out MSE);
                if (MIE == null)
                    return new string[] { };
                if (MSE == null)
                    return new string[] { };
                if (MSE.IsOnline == true)
                    return new string[] { };

                if (MSE.RightClickedCell != null && MSE.RightClickedCell is IMSECell)
                {
					IModuleInstance step = (MSE.RightClickedCell as IMSECell).Sequence.Instance;
                    m_ModuleList.Clear();
					// Parent is tested for null before Parent.Parent is read. Steps not inside a
					// branch or parallel leave the list empty and so produce no subcommands.
					if (step.Parent != null && (MSEH.IsParallel(step.Parent.Parent) || MSEH.IsBranch(step.Parent.Parent)))
					{
						foreach (IModule v in MSEH.GetCompatibleModules(step, MIE, false))
						{
							m_ModuleList.Add(new Pair<IModule, string>(v, v.ModuleName));
						}
						if (m_ModuleList.Count == 0)
						{
							return new string[] { };
						}
						m_LastSelectedInstance = step;
					}
                }
                else
                {
                    return new string[] { };
                }

                // Sorted in place by name, as in MSECmdAddStepAfter, so the stored index matches
                // the displayed order.
                Fun.StableSort(new Comparison<Pair<IModule, string>>(
                    delegate(Pair<IModule, string> a, Pair<IModule, string> b)
                    {
                        return a.second.CompareTo(b.second);
                    }), m_ModuleList);

				string[] subcommands = new string[m_ModuleList.Count];

				for (int i = 0; i < m_ModuleList.Count; ++i)
				{
					subcommands[i] = m_ModuleList[i].second;
				}
				return subcommands;
			}
		}

		#endregion
	}


    #endregion
}
