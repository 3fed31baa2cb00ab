/*
 * Exposes step insertion in the focused SFC editor as a standard command, usable from the UI or as
 * the batch command "sfc insertstep". Enabled and ExecuteBatch both go through
 * Common.FocusedSFCEditor and pass the same false flag, to InsertStepEnabled and to InsertStep, so
 * what is offered matches what runs.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.SFCObject;

using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// Summary description for InsertStepCommand.
	/// </summary>
	[AssociatedOnlineHelpTopicAttribute("core.SFCEditor.SFC.chm::/Insert_step.htm")]
	[TypeGuid("{59F1042A-27FB-453D-893B-A88E39A18C51}")]
	public class InsertStepCommand : BaseSFCCommand, IStandardCommand
	{
		#region IUIBatchExecutableCommand Members

		public string Description
		{
			get { return Strings.GetString("Command.InsertStep.Description"); }
		}
		public override string Name
		{
			get { return Strings.GetString("Command.InsertStep.Name"); }
		}
		
		/// <summary>
		/// False without a focused editor; otherwise the editor's InsertStepEnabled(false) decides.
		/// </summary>
		public override bool Enabled
		{
			get
			{
				if (base.Enabled)
				{
					SFCEditor focusedSFCEditor = Common.FocusedSFCEditor;
					if (focusedSFCEditor != null)
					{					
						return focusedSFCEditor.InsertStepEnabled(false);
					}
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			// Refuses to run when the engine has no frame, before the arguments are checked.
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);

			if (arguments == null)
				throw new ArgumentNullException("arguments");
			// The command takes no arguments; any other count raises
			// BatchTooManyArgumentsException with the actual count and the allowed 0.
			if (arguments.Length != 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

			// With no focused editor the call does nothing instead of throwing.
			SFCEditor focusedSFCEditor = Common.FocusedSFCEditor;
			if (focusedSFCEditor != null)
				focusedSFCEditor.InsertStep(false);
		}

		public override System.Drawing.Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertStep.ico"); }
		}

		public string[] BatchCommand {
			get { return InsertStepCommand.BATCH_COMMAND; }
		}
		/// <summary>
		/// One static array is shared; BatchCommand returns this same instance on every call.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] { "sfc", "insertstep" };
		#endregion
	}
}
