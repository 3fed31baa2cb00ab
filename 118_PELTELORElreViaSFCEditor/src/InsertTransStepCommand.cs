/*
 * Exposes combined transition-and-step insertion with the false flag in the focused SFC editor as
 * a standard command, usable from the UI or as the batch command "sfc inserttransstep". Enabled
 * asks InsertTransStepEnabled(false) and ExecuteBatch calls InsertTransStep(false), mirroring
 * InsertTransStepAfterCommand, which passes true.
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
	/// Summary description for InsertTransStepCommand.
	/// </summary>
	[AssociatedOnlineHelpTopicAttribute("core.SFCEditor.SFC.chm::/Insert_step-transition.htm")]
	[TypeGuid("{940B1721-68AB-4786-825A-819566DAA5B3}")]
	public class InsertTransStepCommand : BaseSFCCommand, IStandardCommand
	{

		
		#region IUIBatchExecutableCommand Members

		public string Description
		{
			get { return Strings.GetString("Command.InsertTransStep.Description"); }
		}
		public override string Name
		{
			get { return Strings.GetString("Command.InsertTransStep.Name"); }
		}
		
		/// <summary>
		/// False when no editor has focus; otherwise the focused editor's
		/// InsertTransStepEnabled(false) is the result.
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
						return focusedSFCEditor.InsertTransStepEnabled(false);
					}
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			// Without an engine frame the command throws BatchInteractiveException, before the
			// arguments are validated.
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);

			if (arguments == null)
				throw new ArgumentNullException("arguments");
			// The argument array must be empty; any entries raise BatchTooManyArgumentsException
			// with the count received and the allowed 0.
			if (arguments.Length != 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
		
			// A missing focused editor makes the call a no-op.
			SFCEditor focusedSFCEditor = Common.FocusedSFCEditor;
			if (focusedSFCEditor != null)
				focusedSFCEditor.InsertTransStep(false);
		}

		public override System.Drawing.Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertTransStep.ico"); }
		}

		public string[] BatchCommand {
			get { return InsertTransStepCommand.BATCH_COMMAND; }
		}
		/// <summary>
		/// Static array shared by all reads of BatchCommand.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] { "sfc", "inserttransstep" };
		#endregion
	}
}
