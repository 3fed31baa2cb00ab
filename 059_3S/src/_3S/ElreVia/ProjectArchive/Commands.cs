/*
 * Provides two file-menu commands for project archives, and both refuse to run without an
 * interactive frame. SaveSendArchiveCommand asks ProjectArchiveService what to archive and writes
 * the archive either to the chosen path or to a temporary .projectarchive file. When sending, it
 * attaches that temporary file to a MAPI mail dialog and deletes it afterwards.
 * ExtractArchiveCommand gets the archive path from a file dialog and reads the archive once to
 * fill the selection dialog. It then closes the current project, reads the archive a second time
 * to extract it, and opens the extracted project. NotifyHandler turns the service's overwrite and
 * error callbacks into message-service prompts.
 */
namespace PELTELOR.ElreVia.ProjectArchive
{
	using System;
	using System.Drawing;
	using System.IO;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;

	using PInvoke;

	using PELTELOR.ElreVia.Controls.Common;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Commands;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.OnlineHelp;

	using Properties;

	[TypeGuid("{8184767E-1AE4-4071-A04D-A7E9D5A678F1}")]
	[AssociatedOnlineHelpTopic("core.FileCommands.File.chm::/Project_Archive_Save_Send_Archive.htm")]
	public class SaveSendArchiveCommand : IStandardCommand
	{
		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		public void AddedToUI()
		{
      /* no actions to do here */
		}

		public void RemovedFromUI()
		{
      /* no actions to do here */
		}

		public Guid Category
		{
			get
			{
				return Common.GUID_FILECOMMANDCATEGORY;
			}
		}

		public string Name
		{
			get
			{
				return Resources.SaveSendArchiveCommandName;
			}
		}

		public string Description
		{
			get
			{
				return Resources.SaveSendArchiveCommandDescription;
			}
		}
				
		public string ToolTipText
		{
			get
			{
				return Name;
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return null;
			}
		}

		public Icon LargeIcon
		{
			get
			{
				return SmallIcon;
			}
		}

		public bool Enabled
		{
			get
			{
				// Disabled when no primary project exists, because ExecuteBatch reads
				// PrimaryProject.Handle directly.
				return SystemInstances.Engine.Projects.PrimaryProject != null;
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			// Offered in menus and toolbars only, never in context menus.
			return !bContextMenu;
		}

		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
			{
				throw new ArgumentNullException("arguments");
			}

			// The command takes no batch arguments; all choices come from the dialog.
			if (arguments.Length > 0)
			{
				throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);
			}

			// The dialog needs a frame window, so running without one, such as from a pure batch
			// run, is rejected.
			if (SystemInstances.Engine.Frame == null)
			{
				throw new BatchInteractiveException(this.BatchCommand);
			}

			ProjectArchiveService service = new ProjectArchiveService();
			int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

			bool bArchiveLibs;
      System.Collections.Generic.IEnumerable<IProjectArchiveItem> collectedFiles;
      System.Collections.Generic.IEnumerable<string> files;
			string stComment, stPath;
			bool bSendArchive;
			// Shows the selection dialog and returns the user's choices through the out
			// parameters; stPath is only used when bSendArchive is false, since sending builds its
			// own temporary path below.
			DialogResult result = service.SelectArchiveContentsToSave(SystemInstances.FrameForm, nProjectHandle, Common.GUID_PERSISTENCE, out bArchiveLibs, out collectedFiles, out files, out stComment, out stPath, out bSendArchive);

			if (DialogResult.OK != result)
			{
				return;
			}

			bool bCreatedSuccessfully = false;
			try
			{
				if (bSendArchive)
				{
					IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(nProjectHandle);
					// For a project at C:\work\Pump.proj this yields Pump.projectarchive in the
					// temp folder; a missing project falls back to UNTITLED.projectarchive.
					string stProjectName = project != null ? System.IO.Path.GetFileNameWithoutExtension(project.Path) : "UNTITLED";
					stProjectName = stProjectName + ".projectarchive";

					stPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), stProjectName);
				}
				else
				{
					System.Diagnostics.Debug.Assert(stPath != null);
				}

				// The stream is closed before any mailing, so MAPI can read the finished file.
				using (var file = System.IO.File.Create(stPath))
				{
					bCreatedSuccessfully = service.CreateArchiveFile(nProjectHandle, bArchiveLibs, collectedFiles, files, stComment, file);
				}
			}
			catch (Exception e)
			{
				// Any failure is reported as a message, and bCreatedSuccessfully stays false so
				// the partial file is removed next.
				SystemInstances.Engine.MessageService.Error(e.Message);
			}

			if (!bCreatedSuccessfully)
			{
				//Create archive file failed, delete IncompleteArchive
				File.Delete(stPath);
				return;
			}

			if (bSendArchive)
			{
				// Now call MAPI.
				bool bMapiInitialized = false;
				IntPtr pOriginator = IntPtr.Zero;
				IntPtr pAttachment = IntPtr.Zero;
				IntPtr pMessage = IntPtr.Zero;
				try
				{
					uint u32Result = 0;
					// From here the temp archive file exists; the finally block deletes it however
					// the mail step ends.
					u32Result = Mapi32.MAPIInitialize(IntPtr.Zero);

					if (u32Result != Mapi32.SUCCESS_SUCCESS)
					{
						throw new ApplicationException(String.Format("Could not initialize the MAPI subsystem. (Reason: {0})", u32Result));
					}

					bMapiInitialized = true;

					// Create the message record.
					MapiRecipDesc recipOriginator = new MapiRecipDesc();
					recipOriginator.ulRecipClass = Mapi32.MAPI_ORIG;
					// Each structure is copied into unmanaged memory because MapiMessage refers to
					// the originator and the attachment by pointer.
					pOriginator = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MapiRecipDesc)));
					Marshal.StructureToPtr(recipOriginator, pOriginator, false);

					// Attach our file.
					MapiFileDesc fileAttachment = new MapiFileDesc();
					fileAttachment.nPosition = 0xFFFFFFFF;
					fileAttachment.lpszFileName = Path.GetFileName(stPath);
					fileAttachment.lpszPathName = stPath;

					pAttachment = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MapiFileDesc)));
					Marshal.StructureToPtr(fileAttachment, pAttachment, false);

					// Create the message.
					MapiMessage message = new MapiMessage();

					message.lpszSubject = System.String.Empty;
					message.lpszNoteText = System.String.Empty;
					message.lpOriginator = pOriginator;
					message.nFileCount = 1;
					message.lpFiles = pAttachment;

					pMessage = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MapiMessage)));
					Marshal.StructureToPtr(message, pMessage, false);

					// Send the mail.
					u32Result = Mapi32.MAPISendMail(0, 0, pMessage, Mapi32.MAPI_LOGON_UI | Mapi32.MAPI_DIALOG, 0);

					// A user abort of the compose window is not treated as an error.
					if (u32Result != Mapi32.SUCCESS_SUCCESS && u32Result != Mapi32.MAPI_USER_ABORT)
					{
						throw new ApplicationException(String.Format("Could not send the mail using MAPI. (Reason: {0})", u32Result));
					}
				}
				finally
				{
					// DestroyStructure releases the strings marshaled inside each structure before
					// FreeHGlobal frees the block itself; a zero pointer means that step was never
					// reached.
					if (pAttachment != IntPtr.Zero)
					{
						Marshal.DestroyStructure(pAttachment, typeof(MapiFileDesc));
						Marshal.FreeHGlobal(pAttachment);
					}

					if (pOriginator != IntPtr.Zero)
					{
						Marshal.DestroyStructure(pOriginator, typeof(MapiRecipDesc));
						Marshal.FreeHGlobal(pOriginator);
					}

					if (pMessage != IntPtr.Zero)
					{
						Marshal.DestroyStructure(pMessage, typeof(MapiMessage));
						Marshal.FreeHGlobal(pMessage);
					}

					// Uninitialize is paired only with a successful MAPIInitialize.
					if (bMapiInitialized)
					{
						Mapi32.MAPIUninitialize();
					}

					// Only the temporary file is deleted here; an archive saved to a user path is
					// kept.
					if (File.Exists(stPath))
						File.Delete(stPath);//delete tempory project archive file
				}
			}
		}

		/// <summary>
		/// Batch tokens that name this command, such as "file archive save".
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "file", "archive", "save" };
	}

	[AssociatedOnlineHelpTopic("core.FileCommands.File.chm::/Project_Archive_Extract_Archive.htm")]
	[TypeGuid("{82CFEC92-88B8-4c43-803D-839D2905E589}")]
	public class ExtractArchiveCommand : IStandardCommand
	{
		/// <summary>
		/// Returns the chosen archive as the single batch argument, or null when the user cancels
		/// the dialog.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.DefaultExt = "projectarchive";
			dialog.Filter = Resources.OpenFileDialogFilter;
			dialog.Title = Resources.OpenFileDialogTitle;

			// Key under which the dialog's folder and settings are restored and stored between
			// uses.
			Guid guidDialogStateGuid = new Guid("{A189C50A-382B-4890-AA45-84D6C19623FF}");

			FileDialogHelper.RestoreState(dialog, guidDialogStateGuid);

			if (dialog.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
			{
				FileDialogHelper.StoreState(dialog, guidDialogStateGuid);
				return new string[] { dialog.FileName };
			}
			else
			{
				return null;
			}
		}

		public void AddedToUI()
		{
      /* no actions to do here */
		}

		public void RemovedFromUI()
		{
      /* no actions to do here */
		}

		public Guid Category
		{
			get
			{
				return Common.GUID_FILECOMMANDCATEGORY;
			}
		}

		public string Name
		{
			get
			{
				return Resources.ExtractArchiveCommandName;
			}
		}

		public string Description
		{
			get
			{
				return Resources.ExtractArchiveCommandDescription;
			}
		}

		public string ToolTipText
		{
			get
			{
				return Name;
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return null;
			}
		}

		public Icon LargeIcon
		{
			get
			{
				return SmallIcon;
			}
		}

		public bool Enabled
		{
			get
			{
				return true;
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			return !bContextMenu;
		}

		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
			{
				throw new ArgumentNullException("arguments");
			}

			// Exactly one argument, the archive path, is required.
			if (arguments.Length < 1)
			{
				throw new BatchTooFewArgumentsException(this.BatchCommand, arguments.Length, 1);
			}
			else if (arguments.Length > 1)
			{
				throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 1);
			}

			if (SystemInstances.Engine.Frame == null)
			{
				throw new BatchInteractiveException(this.BatchCommand);
			}

			ProjectArchiveService service = new ProjectArchiveService();

			try
			{
				string stComment;
        System.Collections.Generic.IEnumerable<IProjectArchiveItem> collectedFiles;
        System.Collections.Generic.IEnumerable<string> files;
				string stOriginalPath;

				string stExtractPath;
				string stExtractDirectory;
        System.Collections.Generic.IEnumerable<IProjectArchiveItem> selectedFiles;
        System.Collections.Generic.IDictionary<string, string> files2locations;

				// First read only gathers the comment, item list, file list and original path for
				// the selection dialog.
				using(var file = File.OpenRead(arguments[0]))
				{
					service.LoadArchiveFile(file, out stComment, out collectedFiles, out files, out stOriginalPath);
				}

				// stOriginalPath is passed in and overwritten by the dialog's result, which the
				// extraction then uses.
				DialogResult result = service.SelectArchiveContentsToExtract(SystemInstances.FrameForm, arguments[0], stComment, collectedFiles, files, stOriginalPath, out stExtractPath, out stOriginalPath, out stExtractDirectory, out selectedFiles, out files2locations);

				if (DialogResult.OK != result)
				{
					return;
				}

				// Now close any project currently loaded.
				if (SystemInstances.Engine.Projects.PrimaryProject != null && SystemInstances.Engine.CommandManager is ICommandManager2)
				{
					((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_FILECLOSECOMMAND, new string[0]);
					// If the close command left a project open, extraction is abandoned so that no
					// project is replaced.
					if (SystemInstances.Engine.Projects.PrimaryProject != null)
					{
						return;
					}
				}

				// Do okay then extract the files.
				bool bSuccess;
				// The archive is opened again because the first stream was closed after loading.
				using (var file = File.OpenRead(arguments[0]))
				{
					bSuccess = service.ExtractArchiveFile(file, stExtractPath, stOriginalPath, stExtractDirectory, selectedFiles, files2locations, new NotifyHandler());
				}

				// If the project was successfully extracted and located (not just an archived library), load it.
				if (bSuccess && stExtractPath != null && SystemInstances.Engine.CommandManager is ICommandManager2)
				{
					((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_FILEOPENCOMMAND, new string[] { stExtractPath });
				}
			}
			catch (Exception e)
			{
				// Any exception from loading, the dialog or extraction is reported as a message
				// rather than propagated.
				SystemInstances.Engine.MessageService.Error(e.Message);
			}
		}

		private static readonly string[] BATCH_COMMAND = new string[] { "file", "archive", "extract" };

		private static readonly Guid GUID_FILEOPENCOMMAND = new Guid("{9D09E965-6254-46fd-9C21-B27FD2E97B52}");
		private static readonly Guid GUID_FILECLOSECOMMAND = new Guid("{7B7D5056-5CD3-4132-9E49-D64781BF4A7C}");

		private class NotifyHandler : IExtractProjectArchiveNotifyHandler
		{
			/// <summary>
			/// A non-null additional text clears the stored "apply to all" answer so the user is
			/// asked afresh for this item.
			/// </summary>
			public PromptOverwriteResult PromptOverwrite(string stItemOrFile, string stAdditionalText)
			{
				// See if we should reset the "do this for all" setting.
				if (stAdditionalText != null && SystemInstances.Engine.MessageService is IMessageService2)
				{
					((IMessageService2)SystemInstances.Engine.MessageService).ResetStoredResult(_stStoredResultKey);
				}

				if (stAdditionalText == null)
				{
					stAdditionalText = String.Empty;
				}

				// Uses the prompt with an "apply to all" check box when the message service
				// supports it, otherwise a plain Yes/No/Cancel prompt.
				PromptResult result = SystemInstances.Engine.MessageService is IMessageService2
					? ((IMessageService2)SystemInstances.Engine.MessageService).Prompt(
							String.Format(Resources.PromptOverwrite, stItemOrFile, stAdditionalText),
							PromptChoice.YesNoCancel,
							PromptResult.No,
							Resources.ApplyToAll,
							_stStoredResultKey)
					: SystemInstances.Engine.MessageService.Prompt(
							String.Format(Resources.PromptOverwrite, stItemOrFile, stAdditionalText),
							PromptChoice.YesNoCancel,
							PromptResult.No);

				switch (result)
				{
					case PromptResult.Yes:
						return PromptOverwriteResult.Yes;
					// Any unexpected result is treated as No, so the file is not overwritten.
					default:
					case PromptResult.No:
						return PromptOverwriteResult.No;
					case PromptResult.Cancel:
						return PromptOverwriteResult.Cancel;
				}
			}

			public PromptErrorResult PromptError(string stItemOrFile, string stReason)
			{
				PromptResult result = SystemInstances.Engine.MessageService.Prompt(
					String.Format(Resources.PromptError, stItemOrFile, stReason),
					PromptChoice.OKCancel,
					PromptResult.Cancel);

				// OK asks the service to retry the failed item; anything else cancels.
				if (result == PromptResult.OK)
				{
					return PromptErrorResult.Retry;
				}
				else
				{
					return PromptErrorResult.Cancel;
				}
			}

			/// <summary>
			/// A new key for each handler, and each ExecuteBatch creates its own handler, so an
			/// "apply to all" answer lasts only for one extraction.
			/// </summary>
			private string _stStoredResultKey = Guid.NewGuid().ToString("B");
		}
	}
}
