/*
 * Adds the libraries of a chosen visualization profile as placeholders to the library manager of
 * the open primary project. Interactively, CreateBatchArguments asks for a profile in a dialog and
 * returns its name as the only argument. ExecuteBatch checks that argument, finds the profile by
 * name, edits the project's pool library manager and writes it back. The command is enabled only
 * for projects whose info object marks them as visualization projects.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// BatchCommand for setting the visu-element libraries as placeholders in the primary project.
	/// </summary>
	[Core.Components.TypeGuid("{8DE1B44E-6065-4fd8-8E10-490EA0168F7C}")]
	public class InsertVisuElementPlaceholderLibrariesCommand : IStandardCommand
	{
		private static string[] BATCH_COMMAND = { "visual", "insertvisuelementplaceholders" };

		#region IBatchableCommand Members

		/// <summary>
		/// Creates the batch arguments.
		/// </summary>
		/// <returns>The batch command arguments to create a batch batch that can be processed by <see cref="ExecuteBatch"/>.</returns>
		/// <exception cref="BatchInteractiveException">The command could not be executed because it is only available in interactive mode.</exception>
		public string[] CreateBatchArguments()
		{
			// The primary project is checked before the dialog because ExecuteBatch later writes
			// into it.
			if (SystemInstances.Engine.Projects.PrimaryProject == null)
				throw new InvalidOperationException("A project must be open");

			// Without a frame there is no window to host the profile dialog, so batch mode is
			// refused.
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BATCH_COMMAND);

			SelectProfileDialog dlg = new SelectProfileDialog();
			dlg.ProfileSelectionReason = Strings.SelectProfileForInsertVisuLibraries;
			if (dlg.ShowDialog(SystemInstances.FrameForm) == System.Windows.Forms.DialogResult.OK)
				return new string[] { dlg.SelectedProfile };
			// A cancelled dialog yields null instead of an argument array.
			return null;
		}

		#endregion

		#region IStandardCommand Members

		public void AddedToUI()
		{}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		public Guid Category
		{
			get { return CommandGuids.VisualCommandCategory; }
		}

		public string Description
		{
			get { return Strings.AddElementLibrariesCommand_Description; }
		}

		public bool Enabled
		{
			get
			{
				if (SystemInstances.Engine.Projects.PrimaryProject == null)
				{
					return false;
				}

				// must be a visu-project
				IProjectInfoObject info = LibrariesInformationUtil.GetProjectInfoObjectIfAvailable(SystemInstances.Engine.Projects.PrimaryProject.Handle);
				if (info == null)
					return false;
				// A project counts as a visualization project when its info object holds either
				// value; a missing info object already returned false.
				return info.ContainsValue("VisuElements") || info.ContainsValue("VisuStructural");
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");

			// Exactly one argument, the profile name, is accepted: zero arguments raise the
			// too-few exception, two raise the too-many exception.
			int iExpectedArgCount = 1;

			if (arguments.Length < iExpectedArgCount)
				throw new BatchTooFewArgumentsException(BATCH_COMMAND, arguments.Length, iExpectedArgCount);

			if (arguments.Length > iExpectedArgCount)
				throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, iExpectedArgCount);

			string profileName = arguments[0];
			Utilities.CheckProfileNameAndThrow(profileName, false, 1);

			if (SystemInstances.Engine.Projects.PrimaryProject == null)
				throw new InvalidOperationException("A project must be open");

			int primaryProject = SystemInstances.Engine.Projects.PrimaryProject.Handle;

			// find the right visulization profile
			foreach (VisualizationProfile profile in VisualProfileManager.Singleton._AvailableProfiles)
			{
				// Matching ignores case, and the first matching profile ends the method through
				// the return below.
				if (profile.Name.Equals(profileName, StringComparison.OrdinalIgnoreCase))
				{
					Guid libMgrId;
					// Creates the pool library manager if needed and hands back its id so it can
					// be fetched for modification.
					LibraryUtils.AssurePoolLibraryManager(primaryProject, out libMgrId);
					IMetaObject libMgrObj = null;
					try
					{
						libMgrObj = SystemInstances.ObjectMgr.GetObjectToModify(primaryProject, libMgrId);

						ILibManObject libMgr = (ILibManObject)libMgrObj.Object;

						foreach (SingleLibraryInformation lib in profile.ProfileInfo.Libraries._Libraries)
						{
							// Libraries whose usage is None are not added.
							if (lib.UsageType != VisuLibraryUsage.None)
								LibraryUtils.AddLibraryAsPlaceholder(libMgr, lib, true);
						}
					}
					finally
					{
						// The manager is written back here even when adding a placeholder throws;
						// it is skipped only if fetching the object failed.
						if (libMgrObj != null)
							SystemInstances.ObjectMgr.SetObject(libMgrObj, true, null);
					}

					return;
				}
			}

			throw new ProfileNotFoundException(profileName);
		}

		#endregion
		#region ICommand Members

		public bool IsVisible(bool bContextMenu)
		{
			// Shown only in the command frame, not in context menus, and only while a primary
			// project is open.
			return !bContextMenu && SystemInstances.Engine.Projects.PrimaryProject != null;
		}

		public System.Drawing.Icon LargeIcon
		{
			// Reuses SmallIcon, which returns null.
			get { return SmallIcon; }
		}

		public string Name
		{
			get { return Strings.AddElementLibrariesCommand_Name; }
		}

		public void RemovedFromUI()
		{}

		public System.Drawing.Icon SmallIcon
		{
			get { return null; }
		}

		public string ToolTipText
		{
			get { return this.Name; }
		}

		#endregion
	}
}
