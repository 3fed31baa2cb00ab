/*
 * Provides two components identified by type GUIDs. One is a service that creates version and
 * library category objects, builds category display strings through LibraryCategoryUtil and runs
 * the category selection dialog. The other is a command that opens the project information editor
 * for the primary project. The command looks up the project information object, adds it when that
 * lookup throws, and then opens an editor view on it. It rejects batch arguments and requires an
 * interactive frame.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Cryptography;

using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.ProjectInfoEditor
{
	[TypeGuid("{DB43064F-B11D-4294-B32A-900B2C21A333}")]
	internal class ProjectInfoServices : IProjectInfoServices
	{
		/// <summary>
		/// Component id from which both CreateVersion overloads obtain a fresh IVersion instance.
		/// </summary>
		private static readonly Guid GUID_VERSIONIMPL = new Guid("{78562AE7-5A2E-4542-9033-C5C093009235}");

		#region IProjectInfoServices Members

		public IVersion CreateVersion(string version)
		{
			IVersion v = (IVersion)ComponentManager.Singleton.CreateInstance(GUID_VERSIONIMPL);
			Debug.Assert(v != null);
			v.FromString(version);
			return v;
		}

		public IVersion CreateVersion(Version version)
		{
			IVersion v = (IVersion)ComponentManager.Singleton.CreateInstance(GUID_VERSIONIMPL);
			Debug.Assert(v != null);
			v.FromVersion(version);
			return v;
		}

		public ILibraryCategory[] CreateLibraryCategoryArray(int size)
		{
			// Elements start out null; the array's runtime type is LibraryCategory[], so it passes
			// the cast in LibraryCategoriesDialog.
			return new LibraryCategory[size];
		}

		public ILibraryCategory CreateLibraryCategory(Guid id, Guid parentCategoryId, string stDefaultName, Hashtable localizedNames, Version version)
		{
			return new LibraryCategory(id, parentCategoryId, stDefaultName, localizedNames, version);
		}

		public string CategoryDisplayName(ILibraryCategory[] categoryDescriptions, Guid category)
		{
			// A single id is wrapped in an array, so the result contains no "; " separator.
			return CategoryDisplayList(categoryDescriptions, new Guid[] { category });
		}

		public string CategoryDisplayList(ILibraryCategory[] categoryDescriptions, Guid[] selectedCategories)
		{
			// A null array on either side yields an empty string rather than an exception.
			if ((categoryDescriptions == null) || (selectedCategories == null))
				return string.Empty;

			Dictionary<Guid, LibraryCategory> allCategories = new Dictionary<Guid, LibraryCategory>();
			foreach (ILibraryCategory c in categoryDescriptions)
			{
				// A direct cast: other ILibraryCategory implementations throw
				// InvalidCastException, and a null element fails at cat.Id.
				LibraryCategory cat = (LibraryCategory)c;
				// Duplicate ids keep the last description.
				allCategories[cat.Id] = cat;
			}

			string[] categoryNames = new string[selectedCategories.Length];
			for (int i = 0; i < categoryNames.Length; i++)
				categoryNames[i] = LibraryCategoryUtil.GetDisplayName(selectedCategories[i], allCategories);

			// e.g. two selected ids give "Project|UserdefinedFB; Project|Other"; unknown ids
			// contribute empty entries.
			return string.Join("; ", categoryNames);
		}

		public bool LibraryCategoriesDialog(IWin32Window dlgowner, ref ILibraryCategory[] categoryDescriptions, ref Guid[] selectedCategories)
		{
			using (LibraryCategoriesDialog dlg = new LibraryCategoriesDialog())
			{
				// Throws InvalidCastException unless the array's runtime type is
				// LibraryCategory[]; a null array passes the cast and is rejected below.
				LibraryCategory[] libCat = (LibraryCategory[])categoryDescriptions;
				if (libCat == null)
				{
					throw new ArgumentException("Array of ProjectInfoEditor.LibraryCategory[] expected in ProjectInfoServices.LibraryCategoriesDialog ", "categoryDescriptions");
				}
				dlg.Initialize(libCat, selectedCategories);
				// On any result other than OK, both ref arguments are left unchanged.
				if (dlg.ShowDialog(dlgowner) != DialogResult.OK)
					return false;
				categoryDescriptions = dlg.AllCategories;
				selectedCategories = dlg.SelectedCategories;
				return true;
			}
		}

		#endregion
	}

	[AssociatedOnlineHelpTopic("core.FileCommands.File.chm::/Project_Information.htm")]
	[TypeGuid("{4581A3AE-8888-4afa-8C65-4DB81CB66597}")]
	public class ProjectInfoCommand : IStandardCommand
	{
		#region Fields
		private static readonly Guid GUID_FILECOMMANDCATEGORY = new Guid("{933FD0D8-81EA-4955-B480-24146F7DDD40}");
		private static readonly Guid GUID_PROJECTINFOOBJECT = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");
		private static readonly Guid GUID_PROJECTINFOOBJECTTYPE = new Guid("{085AFE48-C5D8-4ea5-AB0D-B35701FA6009}");
		/// <summary>
		/// Returned by BatchCommand and passed to the batch exceptions to identify this command.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "file", "projectinfo" };
		#endregion

		#region IStandardCommand Members

		/// <summary>
		/// Produces no arguments, matching ExecuteBatch, which rejects any.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			return new string[] { };
		}

		public string ToolTipText
		{
			get { return Name; }
		}

		public bool IsVisible(bool bContextMenu)
		{
			// Shown in menus but never in context menus.
			return !bContextMenu;
		}

		public System.Drawing.Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ProjectInfoCommand_Description"); }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ProjectInfoCommand_Name"); }
		}

		public bool Enabled
		{
			// Enabled only while a primary project is loaded.
			get { return (SystemInstances.Engine.Projects.PrimaryProject != null); }
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			// Any argument at all raises the exception, reporting zero as the allowed count.
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

			// Opening an editor view requires the UI frame, so a run without a frame is refused.
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);

			// Falls back to -1 without a primary project; the assertion checks this only in debug
			// builds.
			int projecthandle = (SystemInstances.Engine.Projects.PrimaryProject != null ? SystemInstances.Engine.Projects.PrimaryProject.Handle : -1);
			Debug.Assert(projecthandle >= 0);

			// first time: create project info object
			try
			{
				// Any exception from this lookup is taken to mean the object does not exist yet
				// and triggers its creation.
				SystemInstances.ObjectMgr.GetMetaObjectStub(projecthandle, GUID_PROJECTINFOOBJECT);
			}
			catch
			{
				try
				{
					IProjectInfoObject infoobject = (IProjectInfoObject)ComponentManager.Singleton.CreateInstance(GUID_PROJECTINFOOBJECTTYPE);
					// The new object is added with an empty parent guid under the name "Project
					// Information".
					SystemInstances.ObjectMgr.AddObject(projecthandle, Guid.Empty, GUID_PROJECTINFOOBJECT, (IObject)infoobject, "Project Information", -1);
				}
				catch
				{
					// If creation fails, a localized error is shown and no editor is opened.
					string strError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ProjectInfoNotAvailable");
					SystemInstances.Engine.MessageService.Error(strError);
					return;
				}
			}

			// now open editor
			IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(projecthandle, GUID_PROJECTINFOOBJECT);
			Debug.Assert(stub != null);
			// The second lookup is expected to succeed, since the object existed or was just
			// added.
			SystemInstances.Engine.Frame.OpenEditorView(stub, Guid.Empty, null);
		}

		public void AddedToUI()
		{
		}

        public System.Drawing.Icon SmallIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.ProjectInfoEditor.Resources.ProjectInfoSmall.ico");
            }
        }

		public void RemovedFromUI()
		{
		}

		public Guid Category
		{
			get { return GUID_FILECOMMANDCATEGORY; }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		#endregion
	}
}
