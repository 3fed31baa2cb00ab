/*
 * Opens page setup by showing the workspace editor for the primary project with its page-setup
 * page selected. The editor is created through the component manager from a GUID, bound to the
 * project, reloaded, registered with the editor manager and shown modally. Afterwards it is saved
 * only when the user confirmed with OK, and it is closed in every case.
 */
using System;
using System.Diagnostics;
using System.Drawing; // Icon
using System.Windows.Forms; // DialogResult

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects; // IEditor
using PELTELOR.ElreVia.Core.OnlineHelp;

using PELTELOR.ElreVia.WorkspaceEditor;

namespace PELTELOR.ElreVia.PrintEngine
{
	[TypeGuid("{85E0C017-3844-4550-9668-09CC4BAF5611}")]
	[AssociatedOnlineHelpTopicAttribute("core.PrintEngine.Print.chm::/Page_Setup....htm")]
	[AssociatedOnlineHelpTopicAttribute("elrevia.chm::/Page_Setup.htm")]
	public class PageSetupCommand : IStandardCommand
	{
		private static readonly string[] BATCH_COMMAND = new string[] {"print", "pagesetup"};
		
		/// <summary>
		/// GUIDs identifying, in order, the workspace object type bound to the editor, the
		/// workspace editor component to create, and the page inside that editor to select.
		/// </summary>
		private static readonly Guid GUID_WORKSPACEOBJECT = new Guid("{6470A90F-B7CB-43ac-9AE5-94B2338B4573}");
		private static readonly Guid GUID_WORKSPACEEDITOR = new Guid("{0282A8A6-5D3E-40d4-A720-4182BB04C3D2}");
		private static readonly Guid GUID_PAGESETUPEDITOR = new Guid("{0C30F12B-D458-4d81-9934-FF6943CC8F14}");

		#region Interface

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		public string ToolTipText
		{
			get { return Name; }
		}
		public bool IsVisible(bool bContextMenu)
		{
			return !bContextMenu;
		}

		public Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		public string Description 
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PageSetupCommandDescription");
			}
		}

		public string Name
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PageSetupCommandName");
			}
		}

		public bool Enabled
		{
			get { return SystemInstances.Engine.Projects.PrimaryProject != null; }
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if(arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

			if(SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);

			// Enabled only allows the command while a primary project exists. The assert checks
			// this in debug builds, and without a project the Handle read below would throw
			// NullReferenceException.
			Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null);
			int project = SystemInstances.Engine.Projects.PrimaryProject.Handle;

			IWorkspaceEditor editor = (IWorkspaceEditor)ComponentManager.Singleton.CreateInstance(GUID_WORKSPACEEDITOR);
			editor.Editor.SetObject(project, GUID_WORKSPACEOBJECT);

			// Reload follows SetObject so it acts on the project just bound, and the page-setup
			// page is selected only after that.
			editor.Editor.Reload();
			editor.InitializeSelection(GUID_PAGESETUPEDITOR);

			// The editor is registered before it is shown, and the same instance is later passed
			// to SaveEditor and CloseEditor.
			SystemInstances.Engine.EditorManager.AddEditor(editor);

			DialogResult result = editor.Form.ShowDialog(SystemInstances.FrameForm);

			// The bool tells SaveEditor whether the dialog ended with OK; CloseEditor then runs
			// whatever the result was.
			SystemInstances.Engine.EditorManager.SaveEditor(editor, (result == DialogResult.OK));
			SystemInstances.Engine.EditorManager.CloseEditor(editor);
		}

		public void AddedToUI()
		{
		}

		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.PrintEngine.Resources.PageSetupSmall.ico");
			}
		}

		public void RemovedFromUI()
		{
		}

		#endregion

		#region ICommand Member

		public Guid Category
		{
			get { return PrintCommandsCategory.TypeGuid; }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		#endregion
	}
}
