/*
 * Exposes combined transition-and-step insertion with the true flag in the focused SFC editor as a
 * standard command, usable from the UI or as the batch command "sfc inserttransstepafter". Enabled
 * asks InsertTransStepEnabled(true) and ExecuteBatch calls InsertTransStep(true), keeping
 * availability and action on the same variant; InsertTransStepCommand passes false to both.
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
	/// Summary description for InsertTransStepAfterCommand.
	/// </summary>
	[AssociatedOnlineHelpTopicAttribute("core.SFCEditor.SFC.chm::/Insert_step-transition_after.htm")]
	[TypeGuid("{351754C0-5B83-4218-80E1-F0E80E657F72}")]
	public class InsertTransStepAfterCommand : BaseSFCCommand, IStandardCommand
	{
		#region IUIBatchExecutableCommand Members

		public string Description
		{
			get { return Strings.GetString("Command.InsertTransStepAfter.Description"); }
		}
		public override string Name
		{
			get { return Strings.GetString("Command.InsertTransStepAfter.Name"); }
		}
		
		/// <summary>
		/// Needs a focused editor; that editor's InsertTransStepEnabled(true) then decides.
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
						return focusedSFCEditor.InsertTransStepEnabled(true);
					}
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			// The command refuses to run when the engine has no frame, and this check comes before
			// the argument checks.
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);

			if (arguments == null)
				throw new ArgumentNullException("arguments");
			// No arguments are allowed; a nonempty array raises BatchTooManyArgumentsException
			// with its length and the allowed 0.
			if (arguments.Length != 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

			// Without a focused SFC editor the call has no effect.
			SFCEditor focusedSFCEditor = Common.FocusedSFCEditor;
			if (focusedSFCEditor != null)
				focusedSFCEditor.InsertTransStep(true);
		}

		public override System.Drawing.Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertTransStepAfter.ico"); }
		}

		public string[] BatchCommand {
			get { return InsertTransStepAfterCommand.BATCH_COMMAND; }
		}
		/// <summary>
		/// Shared static array; BatchCommand hands out this same instance.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] { "sfc", "inserttransstepafter" };
		#endregion
	}
}
