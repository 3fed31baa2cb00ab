/*
 * Exposes the input assistant as a command that runs from the UI or as the batch keyword
 * "inputassistant" with no arguments. Visibility, enablement and execution all locate the target
 * the same way: the first focused control that implements IInputAssistantTarget. On execution the
 * project handle comes from the primary project when that target is a watch list, otherwise from
 * the editor view in front. The object guid comes from the target itself when it supplies one,
 * else from that editor. The dialog is then shown modally over the frame form.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using System.Diagnostics;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.WatchList;

namespace PELTELOR.ElreVia.InputAssistant
{
	/// <summary>
	/// Command for invoking the input assistant dialog
	/// </summary>
    [TypeGuid("{1C74F00C-6A9B-47b9-99BE-E74B1D767545}")]
    [AssociatedOnlineHelpTopic("core.InputAssistant.SmartCoding.chm::/Input_Assistant.htm")]
	public class InputAssistantCommand : IStandardCommand, ICommand
	{
		/// <summary>
		/// Fixed category id returned by Category.
		/// </summary>
		private static readonly Guid GUID_SMARTCODINGCOMMANDCATEGORY = new Guid("{EF2C3A50-5BA7-4f7d-A0E1-E702DF97C610}");

        public string[] CreateBatchArguments()
        {
            // Produces no arguments, matching ExecuteBatch, which rejects any argument.
            return new string[] { };
        }

        public string ToolTipText
		{
            get { return Name; }
		}

		public bool IsVisible(bool bContextMenu)
		{
            // Outside a context menu the command is always visible; inside one, only while a
            // focused control is an input assistant target.
            return !bContextMenu || Target != null;
		}

		public Icon LargeIcon
		{
            // There is no separate large icon, so the small icon is reused.
            get { return this.SmallIcon; }
		}

		public string Description
		{
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InputAssistant_Description"); }
		}

		public string Name
		{
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InputAssistant_Name"); }
		}

		public bool Enabled
		{
			get 
			{
                // Read once into a local, because each read of Target scans the focused controls
                // again.
                IInputAssistantTarget target = Target;
                return SystemInstances.Engine.Frame != null 
                    && (target != null && target.IsEnabled) 
                    && SystemInstances.Engine.Projects.PrimaryProject != null; 
			}
		}

        /// <summary>
        /// Keyword returned by BatchCommand and passed to the too-many-arguments exception.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = { "inputassistant" };
		public void ExecuteBatch(string[] arguments)
		{
			if(arguments == null)
			{
				throw new ArgumentNullException("arguments");
			}
			// Exactly zero arguments are accepted. For example, one argument throws with the
			// counts 1 and 0.
			if(arguments.Length != 0)
			{
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
			}
			IFrame frame = SystemInstances.Engine.Frame;
			IInputAssistantTarget target = Target;
			int projectHandle = InputAssistantCommand.ProjectHandle;
			// The conditions are checked again here rather than relying on Enabled. A handle of -1
			// means neither a watch list with a primary project nor an editor view in front was
			// found.
			if(frame != null && target != null && target.IsEnabled && projectHandle > -1)
			{
				Guid objGuid = Guid.Empty;
				IInputAssistantTarget2 target2;
				// Prefer the target's own guid. A target without IInputAssistantTarget2, or one
				// returning an empty guid, falls back to the editor's object guid, which is itself
				// empty for a watch list.
				if(target is IInputAssistantTarget2)
				{
					target2 = target as IInputAssistantTarget2;
					objGuid = target2.InputAssistantGuid;
				}
				if(objGuid == Guid.Empty)
				{
					objGuid = InputAssistantCommand.ObjectGuid;
				}
				InputAssistantDialog dialog = new InputAssistantDialog();
				dialog.Initialize(target, projectHandle, objGuid);
				// ShowDialog blocks until the dialog closes.
				dialog.ShowDialog(SystemInstances.FrameForm);
				// A form shown with ShowDialog is hidden, not disposed, when it closes, so it is
				// released explicitly here.
				dialog.Dispose();
			}
		}

		public void AddedToUI()
		{
		}

		public Icon SmallIcon
		{
			get
			{
                return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.InputAssistant.Resources.InputAssistantSmall.ico");
			}
		}

        public Guid Category
		{
			get
			{
				return InputAssistantCommand.GUID_SMARTCODINGCOMMANDCATEGORY;
			}
		}

		public string[] BatchCommand
		{
			get
			{
				return InputAssistantCommand.BATCH_COMMAND;
			}
		}

		public void RemovedFromUI()
		{
		}

        #region internals

		private static IInputAssistantTarget Target
		{
			get
			{
                // Returns the first match in the order GetFocusedControls yields the controls, or
                // null if none matches.
                Control[] acFocused = UIHelper.GetFocusedControls();
                Debug.Assert(acFocused != null);

                foreach (Control c in acFocused)
                {
                    if (c is IInputAssistantTarget) return (IInputAssistantTarget)c;
                }
                return null;
			}
		}

		private static int ProjectHandle
		{
			get
			{
				// Callers need an open frame. The assert fires only in debug builds, and Frame is
				// dereferenced below without a check.
				Debug.Assert(SystemInstances.Engine.Frame != null);
				if(InputAssistantCommand.Target is IWatchListView && SystemInstances.Engine.Projects.PrimaryProject != null)
				{
					return SystemInstances.Engine.Projects.PrimaryProject.Handle;
				}
				// Not a watch list, or no primary project: the handle comes from the front editor,
				// or is -1 when there is none.
				IEditorView editorViewInFront = SystemInstances.Engine.Frame.EditorViewInFront;
				if(editorViewInFront == null)
				{
					return -1;
				}
				return editorViewInFront.Editor.ProjectHandle;
			}
		}

		private static Guid ObjectGuid
		{
			get
			{
				Debug.Assert(SystemInstances.Engine.Frame != null);
				// Watch lists have no object of their own, so an empty guid is returned and
				// ExecuteBatch keeps it.
				if(InputAssistantCommand.Target is IWatchListView)
				{
					return Guid.Empty;
				}
				IEditorView editorViewInFront = SystemInstances.Engine.Frame.EditorViewInFront;
				if(editorViewInFront == null)
				{
					return Guid.Empty;
				}
				return editorViewInFront.Editor.ObjectGuid;
			}
		}

        #endregion
    }
}
