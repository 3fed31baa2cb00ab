/*
 * Exposes the SFC editor's insert, zoom, branch-mode, init-step and entry-action operations as
 * commands that can run from the interactive UI or from a two-word batch path such as "sfc
 * insertjump". Every class follows one pattern. Enabled first asks BaseSFCCommand, then looks up
 * Common.FocusedSFCEditor and defers to that editor's matching query. ExecuteBatch checks the
 * engine frame and the argument array before calling the matching editor method. The classes keep
 * no state of their own: everything they act on is read from the focused editor (and, for zooming
 * out of a macro, the focused SFC viewer) at the moment of the call. Most commands come in pairs
 * that pass opposite boolean flags to one editor method.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Core.Commands;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.SFCEditor
{
	#region InsertStepAfterCommand class
	/// <summary>
	/// SFC insert step after command class.
	/// Inserts a step after the current selected element.
	/// </summary>
	[TypeGuid("{65C3FACA-EF86-4694-A171-3D9F28DC8B6F}")]
	[AssociatedOnlineHelpTopic("core.SFCEditor.SFC.chm::/Insert_step_after.htm")]
	public class InsertStepAfterCommand : BaseSFCCommand, IStandardCommand
	{ 
		/// <summary>
		/// Two-word batch path under which this command is invoked. BatchCommand returns it, and
		/// ExecuteBatch hands it to the batch exceptions so they can identify which command failed.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "sfc", "insertstepafter" };
		public string Description
		{
			get { return Strings.GetString("Command.InsertStepAfter.Description"); }
		}	

		public override string Name
		{
			get { return Strings.GetString("Command.InsertStepAfter.Name"); }				
		}

		/// <summary>
		/// Enabled only when the base command allows it and an SFC editor has focus. The true flag
		/// here is the same one ExecuteBatch passes to InsertStep, so the query and the action
		/// always refer to the same variant. Without a focused editor the result is false, not an
		/// exception.
		/// </summary>
		public override bool  Enabled
		{
			get
			{
				if (base.Enabled)
				{
                    SFCEditor t = Common.FocusedSFCEditor;
					if (t != null)
						return t.InsertStepEnabled(true);
				}
				return false;
			}
		}

		/// <summary>
		/// Runs the command from a batch call. It takes no arguments, so only an empty array gets
		/// past the checks.
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			// The frame check comes first. With no engine frame the command throws
			// BatchInteractiveException, and because of this order a null argument array in that
			// state yields this exception rather than ArgumentNullException.
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			// The expected count passed is 0. For example, a one-element array leads to
			// BatchTooManyArgumentsException(BatchCommand, 1, 0).
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            // With no focused SFC editor the method returns without doing anything and without an
            // error, so a batch run carries on silently in that case.
            SFCEditor t = Common.FocusedSFCEditor;
			if (t != null)
				t.InsertStep(true);
		}


		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertStepAfter.ico"); }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}
	}
	#endregion
	
	#region InsertDivergenceCommand class
	/// <summary>
	/// SFC insert divergence command class.
	/// Inserts a divergence after the current selected element.
	/// </summary>
	[TypeGuid("{85936005-4D28-49ff-95C2-41E58BD3945D}")]
	[AssociatedOnlineHelpTopic("core.SFCEditor.SFC.chm::/Insert_branch.htm")]
	public class InsertDivergenceCommand : BaseSFCCommand, IStandardCommand
	{ 
		/// <summary>
		/// The batch word is "insertbranch", although the class and resource keys speak of a
		/// divergence. Scripts must use the batch word.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "sfc", "insertbranch" };
		public string Description
		{
			get { return Strings.GetString("Command.InsertDivergence.Description"); }
		}	

		public override string Name
		{
			get { return Strings.GetString("Command.InsertDivergence.Name"); }				
		}

		/// <summary>
		/// The false flag selects the plain divergence. InsertDivergenceRightCommand asks the same
		/// InsertBranchEnabled method with true, and ExecuteBatch below passes the same false to
		/// InsertBranch.
		/// </summary>
		public override bool  Enabled
		{
			get
			{
				if (base.Enabled)
				{
                    SFCEditor t = Common.FocusedSFCEditor;
					if (t != null)
						return t.InsertBranchEnabled(false);
				}
				return false;
			}
		}

		/// <summary>
		/// Same order as every other command here: frame, null arguments, argument count, then a
		/// silent no-op when no SFC editor has focus.
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            SFCEditor t = Common.FocusedSFCEditor;
			if (t != null)
				t.InsertBranch(false);
		}


		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertDivergence.ico"); }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}
	}
	#endregion
	
	#region InsertDivergenceRightCommand class
	/// <summary>
	/// SFC insert divergence right command class.
	/// Inserts a divergence at the right side after the current selected element.
	/// </summary>
	[TypeGuid("{DD65DD13-00B0-45ed-91B8-64211859E1F5}")]
	[AssociatedOnlineHelpTopic("core.SFCEditor.SFC.chm::/insert_branch_right.htm")]
	public class InsertDivergenceRightCommand : BaseSFCCommand, IStandardCommand
	{ 
		/// <summary>
		/// Batch word for the right-hand variant. It shares the "sfc" prefix with every command in
		/// this group.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "sfc", "insertbranchright" };
		public string Description
		{
			get { return Strings.GetString("Command.InsertDivergenceRight.Description"); }
		}	

		public override string Name
		{
			get { return Strings.GetString("Command.InsertDivergenceRight.Name"); }				
		}

		/// <summary>
		/// True selects the right-hand divergence, matching InsertBranch(true) in ExecuteBatch. The
		/// left and right commands therefore differ only in this one flag.
		/// </summary>
		public override bool  Enabled
		{
			get
			{
				if (base.Enabled)
				{
                    SFCEditor t = Common.FocusedSFCEditor;
					if (t != null)
						return t.InsertBranchEnabled(true);
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            SFCEditor t = Common.FocusedSFCEditor;
			if (t != null)
				t.InsertBranch(true);
		}


		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertDivergenceRight.ico"); }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}
	}
	#endregion
	
	#region InsertJumpCommand class
	/// <summary>
	/// SFC insert jump command class.
	/// Inserts a jump before the current selected element.
	/// </summary>
	[TypeGuid("{05BADF67-3260-4987-B35D-7E91E65405D1}")]
	[AssociatedOnlineHelpTopic("core.SFCEditor.SFC.chm::/Insert_jump.htm")]
	public class InsertJumpCommand : BaseSFCCommand, IStandardCommand
	{ 
		/// <summary>
		/// Batch word for inserting a jump before the selection. The "after" variant adds the
		/// suffix "after".
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "sfc", "insertjump" };
		public string Description
		{
			get { return Strings.GetString("Command.InsertJump.Description"); }
		}	

		public override string Name
		{
			get { return Strings.GetString("Command.InsertJump.Name"); }				
		}

		/// <summary>
		/// False selects the jump before the selection. InsertJumpAfterCommand passes true to both
		/// InsertJumpEnabled and InsertJump, so the pair shares one query and one action.
		/// </summary>
		public override bool  Enabled
		{
			get
			{
				if (base.Enabled)
				{
                    SFCEditor t = Common.FocusedSFCEditor;
					if (t != null)
						return t.InsertJumpEnabled(false);
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            SFCEditor t = Common.FocusedSFCEditor;
			if (t != null)
				t.InsertJump(false);
		}


		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertJump.ico"); }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}
	}
	#endregion
	
	#region InsertJumpAfterCommand class
	/// <summary>
	/// SFC insert jump after command class.
	/// Inserts a jump after the current selected element.
	/// </summary>
	[TypeGuid("{BB80384B-5F04-4f43-A475-AEE2D3D45B1E}")]
	[AssociatedOnlineHelpTopic("core.SFCEditor.SFC.chm::/Insert_jump_after.htm")]
	public class InsertJumpAfterCommand : BaseSFCCommand, IStandardCommand
	{ 
		/// <summary>
		/// Batch word for the jump placed after the selection.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "sfc", "insertjumpafter" };
		public string Description
		{
			get { return Strings.GetString("Command.InsertJumpAfter.Description"); }
		}	

		public override string Name
		{
			get { return Strings.GetString("Command.InsertJumpAfter.Name"); }				
		}

		/// <summary>
		/// True selects the "after" variant. The flag must stay in step with the InsertJump(true)
		/// call in ExecuteBatch, or the menu state and the action would disagree.
		/// </summary>
		public override bool  Enabled
		{
			get
			{
				if (base.Enabled)
				{
                    SFCEditor t = Common.FocusedSFCEditor;
					if (t != null)
						return t.InsertJumpEnabled(true);
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            SFCEditor t = Common.FocusedSFCEditor;
			if (t != null)
				t.InsertJump(true);
		}


		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertJumpAfter.ico"); }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}
	}
	#endregion
	
	#region InsertMacroCommand class
	/// <summary>
	/// SFC insert macro command class.
	/// Inserts a macro before the current selected element.
	/// </summary>
	[TypeGuid("{059BD758-BF2B-4bd8-8EAF-6043F98CCB49}")]
	[AssociatedOnlineHelpTopic("core.SFCEditor.SFC.chm::/Insert_macro.htm")]
	public class InsertMacroCommand : BaseSFCCommand, IStandardCommand
	{ 
		/// <summary>
		/// Batch word for inserting a macro before the selection.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "sfc", "insertmacro" };
		public string Description
		{
			get { return Strings.GetString("Command.InsertMacro.Description"); }
		}	

		public override string Name
		{
			get { return Strings.GetString("Command.InsertMacro.Name"); }				
		}

		/// <summary>
		/// False selects the macro before the selection. The same flag is passed to InsertMacro in
		/// ExecuteBatch.
		/// </summary>
		public override bool  Enabled
		{
			get
			{
				if (base.Enabled)
				{
                    SFCEditor t = Common.FocusedSFCEditor;
					if (t != null)
						return t.InsertMacroEnabled(false);
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            SFCEditor t = Common.FocusedSFCEditor;
			if (t != null)
				t.InsertMacro(false);
		}


		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertMacro.ico"); }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}
	}
	#endregion
	
	#region InsertMacroAfterCommand class
	/// <summary>
	/// SFC insert macro after command class.
	/// Inserts a macro after the current selected element.
	/// </summary>
	[TypeGuid("{12B42AF1-741B-416d-A24C-0C643592F72F}")]
	[AssociatedOnlineHelpTopic("core.SFCEditor.SFC.chm::/Insert_macro_after.htm")]
	public class InsertMacroAfterCommand : BaseSFCCommand, IStandardCommand
	{ 
		/// <summary>
		/// Batch word for the macro placed after the selection.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "sfc", "insertmacroafter" };
		public string Description
		{
			get { return Strings.GetString("Command.InsertMacroAfter.Description"); }
		}	

		public override string Name
		{
			get { return Strings.GetString("Command.InsertMacroAfter.Name"); }				
		}

		/// <summary>
		/// True selects the "after" variant of the shared InsertMacroEnabled query, matching
		/// InsertMacro(true) below.
		/// </summary>
		public override bool  Enabled
		{
			get
			{
				if (base.Enabled)
				{
                    SFCEditor t = Common.FocusedSFCEditor;
					if (t != null)
						return t.InsertMacroEnabled(true);
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            SFCEditor t = Common.FocusedSFCEditor;
			if (t != null)
				t.InsertMacro(true);
		}


		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertMacroAfter.ico"); }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}
	}
	#endregion
	
	#region InsertActionAssociationCommand class
	/// <summary>
	/// SFC insert action association command class.
	/// Inserts an action association before the current selected step.
	/// </summary>
	[TypeGuid("{2A4FA2C6-C583-4de4-89E6-9932798859C6}")]
	[AssociatedOnlineHelpTopic("core.SFCEditor.SFC.chm::/Insert_action_association.htm")]
	public class InsertActionAssociationCommand : BaseSFCCommand, IStandardCommand
	{ 
		/// <summary>
		/// Batch word for inserting an action association before the selected step.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "sfc", "insertactionassociation" };
		public string Description
		{
			get { return Strings.GetString("Command.InsertActionAssociation.Description"); }
		}	

		public override string Name
		{
			get { return Strings.GetString("Command.InsertActionAssociation.Name"); }				
		}

		/// <summary>
		/// False selects the association before the selected step.
		/// InsertActionAssociationAfterCommand uses true with the same query and action methods.
		/// </summary>
		public override bool  Enabled
		{
			get
			{
				if (base.Enabled)
				{
                    SFCEditor t = Common.FocusedSFCEditor;
					if (t != null)
						return t.InsertActionAssociationEnabled(false);
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            SFCEditor t = Common.FocusedSFCEditor;
			if (t != null)
				t.InsertActionAssociation(false);
		}


		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertActionAssociation.ico"); }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}
	}
	#endregion
	
	#region InsertActionAssociationAfterCommand class
	/// <summary>
	/// SFC insert action association after command class.
	/// Inserts an action association after the current selected step.
	/// </summary>
	[TypeGuid("{F0830A30-CC43-4de5-AC6A-2E0462076FAA}")]
	[AssociatedOnlineHelpTopic("core.SFCEditor.SFC.chm::/Insert_action_association_after.htm")]
	public class InsertActionAssociationAfterCommand : BaseSFCCommand, IStandardCommand
	{ 
		/// <summary>
		/// Batch word for the action association placed after the selected step.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "sfc", "insertactionassociationafter" };
		public string Description
		{
			get { return Strings.GetString("Command.InsertActionAssociationAfter.Description"); }
		}	

		public override string Name
		{
			get { return Strings.GetString("Command.InsertActionAssociationAfter.Name"); }				
		}

		/// <summary>
		/// True selects the "after" variant, the same flag ExecuteBatch passes to
		/// InsertActionAssociation.
		/// </summary>
		public override bool  Enabled
		{
			get
			{
				if (base.Enabled)
				{
                    SFCEditor t = Common.FocusedSFCEditor;
					if (t != null)
						return t.InsertActionAssociationEnabled(true);
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            SFCEditor t = Common.FocusedSFCEditor;
			if (t != null)
				t.InsertActionAssociation(true);
		}


		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertActionAssociationAfter.ico"); }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}
	}
	#endregion
	
	#region ZoomMacroCommand class
	/// <summary>
	/// SFC zoom macro into command class.
	/// Zooms into a macro.
	/// </summary>
	[TypeGuid("{1360E7E6-4106-42ad-8635-9B46FDFC20AC}")]
	[AssociatedOnlineHelpTopic("core.SFCEditor.SFC.chm::/Zoom_into_macro.htm")]
	public class ZoomMacroCommand : BaseSFCCommand, IStandardCommand
	{ 
		
		/// <summary>
		/// Batch word for zooming into a macro. ZoomMacroOutCommand reaches the same editor method
		/// with "zoommacroout" and the opposite flag.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "sfc", "zoommacroin" };
		public string Description
		{
			get { return Strings.GetString("Command.ZoomMacro.Description"); }
		}	

		public override string Name
		{
			get { return Strings.GetString("Command.ZoomMacro.Name"); }				
		}

		/// <summary>
		/// False selects zooming in. Unlike the zoom-out command, there is no viewer fallback here,
		/// so the command is disabled whenever no SFC editor has focus.
		/// </summary>
		public override bool  Enabled
		{
			get
			{
				if (base.Enabled)
				{
                    SFCEditor t = Common.FocusedSFCEditor;
					if (t != null)
						return t.ZoomMacroEnabled(false);
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            SFCEditor t = Common.FocusedSFCEditor;
			if (t != null)
				t.ZoomMacro(false);
		}


		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("ZoomMacro.ico"); }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}
	}
	#endregion
	
	#region ZoomOutMacroCommand class
	/// <summary>
	/// SFC zoom out of macro command class.
	/// Zooms out of a macro to its macro call.
	/// </summary>
	[TypeGuid("{2C92DD9C-CE1A-4e30-A1C1-A7E44F512CAD}")]
	[AssociatedOnlineHelpTopic("core.SFCEditor.SFC.chm::/Zoom_out_of_macro.htm")]
	public class ZoomMacroOutCommand : BaseSFCCommand, IStandardCommand
	{ 
		/// <summary>
		/// The class is named ZoomMacroOutCommand, while its region and resource keys say
		/// ZoomOutMacro. The resource lookups below must use the ZoomOutMacro spelling.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "sfc", "zoommacroout" };
		public string Description
		{
			get { return Strings.GetString("Command.ZoomOutMacro.Description"); }
		}	

		public override string Name
		{
			get { return Strings.GetString("Command.ZoomOutMacro.Name"); }				
		}
		/// <summary>
		/// Two separate routes lead to true. When the base allows the command, only a focused
		/// editor counts, and its ZoomMacroEnabled(true) decides. When the base refuses, a focused
		/// SFC viewer alone is enough. Trace: base enabled, no editor, viewer focused — the first
		/// branch does not return and the else branch is skipped, so the result is false.
		/// </summary>
		public override bool Enabled
		{
			get
			{
				if (base.Enabled)
				{
                    SFCEditor t = Common.FocusedSFCEditor;
					if (t != null)
						return t.ZoomMacroEnabled(true);
				}
                else
                {
                    // Reached only when the base command is disabled. Any focused SFC viewer
                    // enables zooming out, without asking the viewer whether a macro is open.
                    SFCViewer v = Common.FocusedSFCViewer;
                    if (v != null)
                        return true;
                }
				// Also reached when the base allows the command but no SFC editor has focus.
				return false;
			}
		}

        /// <summary>
        /// Visibility depends on where the command is shown. In a context menu it appears whenever
        /// an SFC editor or viewer has focus. Elsewhere it appears only while
        /// Common.IsEditingSFCObject holds.
        /// </summary>
        public override bool IsVisible(bool bContextMenu)
        {
            if(bContextMenu)
                return (Common.FocusedSFCEditor != null || Common.FocusedSFCViewer != null);
            else
                return Common.IsEditingSFCObject;
        }

		public void ExecuteBatch(string[] arguments)
		{
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            // The editor takes precedence, and the viewer is used only when no editor has focus.
            // With neither focused, the call does nothing and raises no error.
            SFCEditor t = Common.FocusedSFCEditor;
			if (t != null)
				t.ZoomMacro(true);
            else
            {
                SFCViewer v = Common.FocusedSFCViewer;
                if (v != null)
                    v.ZoomMacro(true);
            }
		}


		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("ZoomOutMacro.ico"); }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}
	}
	#endregion
	
	#region ToggleSimultaneousCommand class
	/// <summary>
	/// SFC toggle simultaneous command class.
	/// Toggles between simultaneous and alternative divergence.
	/// </summary>
	[TypeGuid("{D62DAF72-21C9-4c8d-AD23-6B70CCD4BEE1}")]
	[AssociatedOnlineHelpTopic("core.SFCEditor.SFC.chm::/Parallel.htm")]
	public class ToggleSimultaneousCommand : BaseSFCCommand, IToggleCommand
	{ 
		/// <summary>
		/// Batch word "parallel" selects the simultaneous branch mode. ToggleAlternativeCommand
		/// uses "alternative" for the other mode.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "sfc", "parallel"};
		public string Description
		{
			get { return Strings.GetString("Command.ToggleSimultaneous.Description"); }
		}	

		public override string Name
		{
			get { return Strings.GetString("Command.ToggleSimultaneous.Name"); }				
		}
		public bool RadioCheck
		{
			get { return false; }
		}
		/// <summary>
		/// False when no editor has focus. Otherwise BranchModeChecked(true) decides, while
		/// ToggleAlternativeCommand asks the same method with false, so the two commands show the
		/// two modes of one setting.
		/// </summary>
		public bool Checked
		{
			get
			{
                SFCEditor t = Common.FocusedSFCEditor;
				return t != null && t.BranchModeChecked(true);
			}
		}

		/// <summary>
		/// Both branch-mode commands call BranchModeEnabled() with no flag, so they are always
		/// enabled or disabled together.
		/// </summary>
		public override bool  Enabled
		{
			get
			{
				if (base.Enabled)
				{
                    SFCEditor t = Common.FocusedSFCEditor;
					if (t != null)
						return t.BranchModeEnabled();
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            // Passes true to SetBranchMode. ToggleAlternativeCommand passes false to the same
            // method, so the two commands choose opposite modes through one editor call.
            SFCEditor t = Common.FocusedSFCEditor;
			if (t != null)
				t.SetBranchMode(true);
		}


		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("ToggleSimultaneous.ico"); }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}
	}
	#endregion
	
	#region ToggleAlternativeCommand class
	/// <summary>
	/// SFC toggle alternative command class.
	/// Toggles between alternative and simultaneous divergence.
	/// </summary>
	[TypeGuid("{DB8A975D-3AA8-432c-92F8-069D3395A48B}")]
	[AssociatedOnlineHelpTopic("core.SFCEditor.SFC.chm::/Alternative.htm")]
	public class ToggleAlternativeCommand : BaseSFCCommand, IToggleCommand
	{ 
		/// <summary>
		/// Batch word for the alternative branch mode, the counterpart of "parallel".
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "sfc", "alternative"};
		public string Description
		{
			get { return Strings.GetString("Command.ToggleAlternative.Description"); }
		}	

		public override string Name
		{
			get { return Strings.GetString("Command.ToggleAlternative.Name"); }				
		}
		public bool RadioCheck
		{
			get { return false; }
		}
		/// <summary>
		/// Asks BranchModeChecked with false, the opposite flag to ToggleSimultaneousCommand. The
		/// short-circuit on a null editor keeps the command unchecked when no SFC editor has focus.
		/// </summary>
		public bool Checked
		{
			get
			{
                SFCEditor t = Common.FocusedSFCEditor;
				return t != null && t.BranchModeChecked(false);
			}
		}

		/// <summary>
		/// Same shared BranchModeEnabled() query as the simultaneous command. Any change to it
		/// affects both commands at once.
		/// </summary>
		public override bool  Enabled
		{
			get
			{
				if (base.Enabled)
				{
                    SFCEditor t = Common.FocusedSFCEditor;
					if (t != null)
						return t.BranchModeEnabled();
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            // SetBranchMode(false) here mirrors SetBranchMode(true) in ToggleSimultaneousCommand.
            // Running it with no focused editor does nothing.
            SFCEditor t = Common.FocusedSFCEditor;
			if (t != null)
				t.SetBranchMode(false);
		}


		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("ToggleAlternative.ico"); }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}
	}
	#endregion
	
	#region SetInitStepCommand class
	/// <summary>
	/// SFC set init step command class.
	/// Makes the current step the init step; checked if it already is.
	/// </summary>
	[TypeGuid("{ACEF1039-3CAA-49e0-B712-7194FD005368}")]
	[AssociatedOnlineHelpTopic("core.SFCEditor.SFC.chm::/Init_step.htm")]
	public class SetInitStepCommand : BaseSFCCommand, IToggleCommand
	{ 
		/// <summary>
		/// Batch word for making the current step the init step.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "sfc", "setinitstep" };
		public string Description
		{
			get { return Strings.GetString("Command.SetInitStep.Description"); }
		}	

		public override string Name
		{
			get { return Strings.GetString("Command.SetInitStep.Name"); }				
		}
		public bool RadioCheck
		{
			get { return false; }
		}
		/// <summary>
		/// Shown as checked when the focused editor reports, through InitStepChecked, that the
		/// current step is already the init step. It is unchecked when no editor has focus.
		/// </summary>
		public bool Checked
		{
			get
			{
                SFCEditor t = Common.FocusedSFCEditor;
				return t != null && t.InitStepChecked();
			}
		}

		/// <summary>
		/// Unlike the insert commands, this query takes no flag, because there is only one variant
		/// of setting the init step.
		/// </summary>
		public override bool  Enabled
		{
			get
			{
				if (base.Enabled)
				{
                    SFCEditor t = Common.FocusedSFCEditor;
					if (t != null)
						return t.SetInitStepEnabled();
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            // SetInitStep is called without arguments. With no focused editor nothing happens and
            // no exception is raised.
            SFCEditor t = Common.FocusedSFCEditor;
			if (t != null)
				t.SetInitStep();
		}


		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("SetInitStep.ico"); }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}
	}
	#endregion
	
	#region AddEntryActionCommand class
	/// <summary>
	/// SFC add entry action command class.
	/// Inserts an entry action.
	/// </summary>
	[TypeGuid("{376046E4-F3B0-4824-AA09-0359E558C665}")]
	public class AddEntryActionCommand : BaseSFCCommand, IStandardCommand
	{ 
		/// <summary>
		/// Batch word for adding an entry action to the selection.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "sfc", "addentryaction" };
		public string Description
		{
			get { return Strings.GetString("Command.AddEntryAction.Description"); }
		}	

		public override string Name
		{
			get { return Strings.GetString("Command.AddEntryAction.Name"); }				
		}

		/// <summary>
		/// Calls the shared entry/exit query with false, the same flag ExecuteBatch passes to
		/// AddEntryExitAction. This keeps availability and the action on the same variant.
		/// </summary>
		public override bool  Enabled
		{
			get
			{
				if (base.Enabled)
				{
                    SFCEditor t = Common.FocusedSFCEditor;
					if (t != null)
						return t.AddEntryExitActionEnabled(false);
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            // As in every command here, the focused editor is read once and the action is skipped
            // without error when it is null.
            SFCEditor t = Common.FocusedSFCEditor;
			if (t != null)
				t.AddEntryExitAction(false);
		}


		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("AddEntryAction.ico"); }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}
	}
	#endregion
}
