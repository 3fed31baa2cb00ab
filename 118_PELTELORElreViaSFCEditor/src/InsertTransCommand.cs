/*
 * Exposes transition insertion with the false flag in the focused SFC editor as a standard
 * command, usable from the UI or as the batch command "sfc inserttrans". Enabled asks
 * InsertTransEnabled(false) and ExecuteBatch calls InsertTrans(false), the counterpart of
 * InsertTransAfterCommand, which passes true to both.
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
	/// Summary description for InsertTransCommand.
	/// </summary>
	[AssociatedOnlineHelpTopicAttribute("core.SFCEditor.SFC.chm::/Insert_transition.htm")]
	[TypeGuid("{5BD1AB71-27DC-403E-9C56-2E9579AE5FC2}")]
	public class InsertTransCommand : BaseSFCCommand, IStandardCommand
	{
		#region IUIBatchExecutableCommand Members

		public string Description
		{
			get { return Strings.GetString("Command.InsertTrans.Description"); }
		}
		public override string Name
		{
			get { return Strings.GetString("Command.InsertTrans.Name"); }
		}
		
		/// <summary>
		/// No focused editor gives false; otherwise the editor's InsertTransEnabled(false) is
		/// returned.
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
						return focusedSFCEditor.InsertTransEnabled(false);
					}
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			// A missing engine frame raises BatchInteractiveException before the arguments are
			// looked at.
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);

			if (arguments == null)
				throw new ArgumentNullException("arguments");
			// Only an empty argument array is accepted; otherwise BatchTooManyArgumentsException
			// reports the count received against 0.
			if (arguments.Length != 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

			// Silently does nothing if no SFC editor has focus.
			SFCEditor focusedSFCEditor = Common.FocusedSFCEditor;
			if (focusedSFCEditor != null)
				focusedSFCEditor.InsertTrans(false);
		}

		public override System.Drawing.Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertTrans.ico"); }
		}

		public string[] BatchCommand {
			get { return InsertTransCommand.BATCH_COMMAND; }
		}
		/// <summary>
		/// One shared static array, returned as-is by BatchCommand.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] { "sfc", "inserttrans" };
		#endregion
	}
}
