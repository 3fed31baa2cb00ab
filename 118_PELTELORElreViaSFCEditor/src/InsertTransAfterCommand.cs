/*
 * Exposes transition insertion with the true flag in the focused SFC editor as a standard command,
 * usable from the UI or as the batch command "sfc inserttransafter". Enabled asks
 * InsertTransEnabled(true) and ExecuteBatch calls InsertTrans(true), so availability and action
 * use the same variant; InsertTransCommand uses false for both.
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
	/// Summary description for InsertTransAfterCommand.
	/// </summary>
	[AssociatedOnlineHelpTopicAttribute("core.SFCEditor.SFC.chm::/Insert_transition_after.htm")]
	[TypeGuid("{BBC7BC6A-E9C3-4E40-B88F-BDDB6C9BEFB0}")]
	public class InsertTransAfterCommand : BaseSFCCommand, IStandardCommand
	{
		#region IUIBatchExecutableCommand Members

		public string Description
		{
			get { return Strings.GetString("Command.InsertTransAfter.Description"); }
		}
		public override string Name
		{
			get { return Strings.GetString("Command.InsertTransAfter.Name"); }
		}
		
		/// <summary>
		/// Returns false when no editor has focus; otherwise the focused editor's
		/// InsertTransEnabled(true) gives the answer.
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
						return focusedSFCEditor.InsertTransEnabled(true);
					}
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			// Without an engine frame the command cannot run and raises BatchInteractiveException
			// before any argument check.
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);

			if (arguments == null)
				throw new ArgumentNullException("arguments");
			// Zero arguments are required; anything else raises BatchTooManyArgumentsException
			// carrying the count received and the allowed 0.
			if (arguments.Length != 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

			// No focused editor means nothing happens.
			SFCEditor focusedSFCEditor = Common.FocusedSFCEditor;
			if (focusedSFCEditor != null)
				focusedSFCEditor.InsertTrans(true);
		}

		public override System.Drawing.Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertTransAfter.ico"); }
		}

		public string[] BatchCommand {
			get { return InsertTransAfterCommand.BATCH_COMMAND; }
		}
		/// <summary>
		/// Static and shared: every read of BatchCommand returns this same array.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] { "sfc", "inserttransafter" };
		#endregion
	}
}
