/*
 * A modal dialog for browsing library repositories and installing, uninstalling, inspecting or
 * finding managed libraries through Common.ManagedLibraryMgr. The location combo box holds the
 * manager's repositories plus a pseudo-entry standing for all of them. Its selection sets the
 * browser's repository filter, and together with the browser's selection it decides in
 * UpdateControlStates which buttons are usable. Install and uninstall run their per-library loops
 * inside Begin/EndCompoundOperation when the manager implements IManagedLibraryManager8, and
 * report each failure without stopping the loop. LibraryUIServices converts a foreign file into a
 * temporary library, asks the user for project information, installs the result and deletes the
 * temporary files.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.LibManEditor;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace  PELTELOR.ElreVia.LibManEditor
{
	[AssociatedOnlineHelpTopicAttribute(@"core.LibManObject.Installation.chm::/library_repository.htm")]
	public class LibraryRepositoryDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Handed to the browser's Initialize in OnLoad as its persistency key; the same value must
		/// be kept for the browser to find what it stored under it.
		/// </summary>
		private static readonly Guid GUID_PERSISTENCYKEY = new Guid("{8F340C70-313E-461c-839C-E3AFBA0E4902}");

		private System.Windows.Forms.ComboBox _locationComboBox;
		private System.Windows.Forms.Button _editLocationsButton;
		private System.Windows.Forms.Button _installButton;
		private System.Windows.Forms.Button _uninstallButton;
		private System.Windows.Forms.Label _locationLabel;
		private System.Windows.Forms.Button _detailsButton;
		private System.Windows.Forms.Button _dependenciesButton;
		private System.Windows.Forms.Button _closeButton;
		private System.Windows.Forms.Label _locationPathLabel;
		private System.Windows.Forms.Label _divider2;
		private System.Windows.Forms.Label _divider;
		private LibraryBrowserControl _browser;
		private System.Windows.Forms.Button _libraryProfilesButton;
		private Button _findButton;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Only builds the controls; repositories and the browser are filled in OnLoad, so nothing
		/// is populated until the form is shown.
		/// </summary>
		public LibraryRepositoryDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// The browser must be initialized before RefillLocations, because selecting a combo
			// item raises SelectedIndexChanged, which calls SetRepositoryFilter and
			// UpdateControlStates on the browser.
			_browser.Initialize(false, false, GUID_PERSISTENCYKEY, null);

			RefillLocations();
			UpdateControlStates();
		}

		/// <summary>
		/// Rebuilds the combo from the manager's current repositories and tries to keep the
		/// previous selection, falling back to the first item when nothing was selected.
		/// </summary>
		private void RefillLocations()
		{
			// Captured before Items.Clear, which would otherwise drop the selection.
			IManagedLibraryRepository selectedRepos = (IManagedLibraryRepository) _locationComboBox.SelectedItem;
			try
			{
				_locationComboBox.BeginUpdate();
				_locationComboBox.Items.Clear();

				IManagedLibraryRepository[] repos;

				repos = Common.ManagedLibraryMgr.GetAllRepositories();
				Debug.Assert(repos != null);

				foreach (IManagedLibraryRepository repository in repos)
				{
					_locationComboBox.Items.Add(repository);
				}

				// Appended after the real repositories, so on first load index 0 is a real
				// repository; only when the manager returns none does the pseudo-entry get picked.
				_locationComboBox.Items.Add(AllManagedLibrariesRepository.Singleton);
			}
			finally
			{
				_locationComboBox.EndUpdate();

				// Runs in the finally block so the combo gets a selection even when
				// GetAllRepositories throws after Clear.
				if (selectedRepos == null && _locationComboBox.Items.Count > 0)
					selectedRepos = (IManagedLibraryRepository) _locationComboBox.Items[0];

				if (selectedRepos != null)
					_locationComboBox.SelectedItem = selectedRepos;
			}

		}

		/// <summary>
		/// Called on load, on location change and on browser selection change; it reads both the
		/// combo and the browser, so both must be initialized first.
		/// </summary>
		private void UpdateControlStates()
		{
			IManagedLibraryRepository selectedRepository = SelectedRepository;

			IManagedLibrary[] libs;
			IManagedLibraryRepository[] repos;

			GetSelectedLibraries(out libs, out repos);

			// Enable/disable controls
			_installButton.Enabled    = (selectedRepository != null && selectedRepository != AllManagedLibrariesRepository.Singleton);
			// Uninstall needs a real repository and at least one selected library; the
			// pseudo-entry is never an install or uninstall target.
			_uninstallButton.Enabled  = (selectedRepository != null && selectedRepository != AllManagedLibrariesRepository.Singleton && libs.Length > 0);
			// Details and dependencies work on a single library, so two or more selected libraries
			// disable them just as zero does.
			_detailsButton.Enabled    = (libs.Length == 1);
			_dependenciesButton.Enabled = (libs.Length == 1);

			if (selectedRepository != null && selectedRepository != AllManagedLibrariesRepository.Singleton)
			{
				_locationPathLabel.Text = "(" + Common.NormalizePath(selectedRepository.RootFolder) + ")";
			}
			else
			{
				_locationPathLabel.Text = string.Empty;
			}

			// The profiles button is only ever hidden here, never shown again, so once the manager
			// lacks a profile manager it stays hidden for the life of the dialog.
			if (!(Common.ManagedLibraryMgr is IManagedLibraryManager5) || ((IManagedLibraryManager5)Common.ManagedLibraryMgr).LibraryProfileMgr == null)
				_libraryProfilesButton.Visible = false;
		}

		private IManagedLibraryRepository SelectedRepository
		{
			get { return (IManagedLibraryRepository)_locationComboBox.SelectedItem; }
			// Falls back to index 0 when the value is null or setting it leaves no selection, so
			// callers can pass a repository that may have vanished.
			set
			{
				_locationComboBox.SelectedItem = value;
				
				if(_locationComboBox.SelectedItem == null && _locationComboBox.Items.Count > 0)
					_locationComboBox.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Returns two parallel arrays: repositories[i] is the repository holding libraries[i].
		/// </summary>
		private void GetSelectedLibraries(out IManagedLibrary[] libraries, out IManagedLibraryRepository[] repositories)
		{
			_browser.GetSelectedLibraries(out libraries, out repositories);
		}

		/// <summary>
		/// Relies on the Details button being enabled only for exactly one library; the
		/// Debug.Assert checks this in debug builds only.
		/// </summary>
		private void DisplayDetails()
		{
			IManagedLibrary[] libraries;
			IManagedLibraryRepository[] repositories;

			GetSelectedLibraries(out libraries, out repositories);

			Debug.Assert(libraries.Length == 1 && repositories.Length == 1);

			using (ManagedLibraryDetailsDialog dialog = new ManagedLibraryDetailsDialog())
			{
				dialog.Initialize(libraries[0], repositories[0], Guid.Empty); 
				dialog.ShowDialog(this);
			}
		}

		/// <summary>
		/// Opens the dependency dialog only when the single selected library has dependencies;
		/// otherwise it shows the NoDependencies text as an information message.
		/// </summary>
		private void DisplayDependencies()
		{
			IManagedLibrary[] libraries;
			IManagedLibraryRepository[] repositories;

			GetSelectedLibraries(out libraries, out repositories);

			Debug.Assert(libraries.Length == 1 && repositories.Length == 1);

			if (libraries[0].Dependencies.Length > 0)
			{
				ManagedLibraryDependenciesDialog dialog = new ManagedLibraryDependenciesDialog();
				dialog.Initialize(libraries[0]);
				dialog.ShowDialog(this);
			}
			else
			{
				string msg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoDependencies");
				SystemInstances.Engine.MessageService.Information(msg);
			}
		}

		/// <summary>
		/// Turns any exception from the conversion into an error box, skipped when the message is
		/// empty, and a null result, so the install loop treats it like a cancelled conversion and
		/// moves on to the next file.
		/// </summary>
		private IManagedLibrary ConvertAndInstallLibrary(IManagedLibraryRepository repos, string stPath, Guid converterFactoryGuid)
		{
			try
			{
				return LibraryUIServices.Singleton.ConvertAndInstallLibrary(this, repos, stPath, converterFactoryGuid);
			}
			catch(Exception e)
			{
				if (e.Message != null && e.Message != string.Empty)
					SystemInstances.Engine.MessageService.Error(e.Message);
				return null;
			}
		}

		#region Designer

		private void InitializeComponent()
		{
			System.Windows.Forms.GroupBox groupBox1 = new System.Windows.Forms.GroupBox();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LibraryRepositoryDialog));
			this._browser = new PELTELOR.ElreVia.LibManEditor.LibraryBrowserControl();
			this._editLocationsButton = new System.Windows.Forms.Button();
			this._locationComboBox = new System.Windows.Forms.ComboBox();
			this._installButton = new System.Windows.Forms.Button();
			this._uninstallButton = new System.Windows.Forms.Button();
			this._locationLabel = new System.Windows.Forms.Label();
			this._detailsButton = new System.Windows.Forms.Button();
			this._divider2 = new System.Windows.Forms.Label();
			this._closeButton = new System.Windows.Forms.Button();
			this._dependenciesButton = new System.Windows.Forms.Button();
			this._divider = new System.Windows.Forms.Label();
			this._locationPathLabel = new System.Windows.Forms.Label();
			this._libraryProfilesButton = new System.Windows.Forms.Button();
			this._findButton = new System.Windows.Forms.Button();
			groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			resources.ApplyResources(groupBox1, "groupBox1");
			groupBox1.Controls.Add(this._browser);
			groupBox1.Name = "groupBox1";
			groupBox1.TabStop = false;
			// 
			// _browser
			// 
			resources.ApplyResources(this._browser, "_browser");
			this._browser.Name = "_browser";
			this._browser.SelectionChanged += new System.EventHandler(this._browser_SelectionChanged);
			// 
			// _editLocationsButton
			// 
			resources.ApplyResources(this._editLocationsButton, "_editLocationsButton");
			this._editLocationsButton.Name = "_editLocationsButton";
			this._editLocationsButton.Click += new System.EventHandler(this.OnEditLocationsButtonClick);
			// 
			// _locationComboBox
			// 
			resources.ApplyResources(this._locationComboBox, "_locationComboBox");
			this._locationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._locationComboBox.Name = "_locationComboBox";
			this._locationComboBox.SelectedIndexChanged += new System.EventHandler(this.OnLocationComboBoxSelectedIndexChanged);
			// 
			// _installButton
			// 
			resources.ApplyResources(this._installButton, "_installButton");
			this._installButton.Name = "_installButton";
			this._installButton.Click += new System.EventHandler(this.OnInstallButtonClick);
			// 
			// _uninstallButton
			// 
			resources.ApplyResources(this._uninstallButton, "_uninstallButton");
			this._uninstallButton.Name = "_uninstallButton";
			this._uninstallButton.Click += new System.EventHandler(this.OnUninstallButtonClick);
			// 
			// _locationLabel
			// 
			resources.ApplyResources(this._locationLabel, "_locationLabel");
			this._locationLabel.Name = "_locationLabel";
			// 
			// _detailsButton
			// 
			resources.ApplyResources(this._detailsButton, "_detailsButton");
			this._detailsButton.Name = "_detailsButton";
			this._detailsButton.Click += new System.EventHandler(this.OnDetailsButtonClick);
			// 
			// _divider2
			// 
			resources.ApplyResources(this._divider2, "_divider2");
			this._divider2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._divider2.Name = "_divider2";
			// 
			// _closeButton
			// 
			resources.ApplyResources(this._closeButton, "_closeButton");
			this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._closeButton.Name = "_closeButton";
			// 
			// _dependenciesButton
			// 
			resources.ApplyResources(this._dependenciesButton, "_dependenciesButton");
			this._dependenciesButton.Name = "_dependenciesButton";
			this._dependenciesButton.Click += new System.EventHandler(this.OnDependenciesButtonClick);
			// 
			// _divider
			// 
			resources.ApplyResources(this._divider, "_divider");
			this._divider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._divider.Name = "_divider";
			// 
			// _locationPathLabel
			// 
			resources.ApplyResources(this._locationPathLabel, "_locationPathLabel");
			this._locationPathLabel.Name = "_locationPathLabel";
			// 
			// _libraryProfilesButton
			// 
			resources.ApplyResources(this._libraryProfilesButton, "_libraryProfilesButton");
			this._libraryProfilesButton.Name = "_libraryProfilesButton";
			this._libraryProfilesButton.UseVisualStyleBackColor = true;
			this._libraryProfilesButton.Click += new System.EventHandler(this._libraryProfilesButton_Click);
			// 
			// _findButton
			// 
			resources.ApplyResources(this._findButton, "_findButton");
			this._findButton.Name = "_findButton";
			this._findButton.Click += new System.EventHandler(this._findButton_Click);
			// 
			// LibraryRepositoryDialog
			// 
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._closeButton;
			this.Controls.Add(this._findButton);
			this.Controls.Add(this._libraryProfilesButton);
			this.Controls.Add(groupBox1);
			this.Controls.Add(this._locationPathLabel);
			this.Controls.Add(this._divider);
			this.Controls.Add(this._dependenciesButton);
			this.Controls.Add(this._closeButton);
			this.Controls.Add(this._divider2);
			this.Controls.Add(this._detailsButton);
			this.Controls.Add(this._locationLabel);
			this.Controls.Add(this._installButton);
			this.Controls.Add(this._uninstallButton);
			this.Controls.Add(this._locationComboBox);
			this.Controls.Add(this._editLocationsButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LibraryRepositoryDialog";
			this.ShowInTaskbar = false;
			groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void OnLocationComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			IManagedLibraryRepository selectedRepository = (IManagedLibraryRepository) _locationComboBox.SelectedItem;
			
			// Both null and the pseudo-entry clear the filter by passing null, so the browser
			// shows libraries from every repository.
			if (selectedRepository == null || selectedRepository == AllManagedLibrariesRepository.Singleton)
				_browser.SetRepositoryFilter(null);
			else
				_browser.SetRepositoryFilter(selectedRepository);

			UpdateControlStates();
		}

		private void OnInstallButtonClick(object sender, EventArgs e)
		{
			Guid converterFactoryGuid;

			// A null array means the user cancelled; converterFactoryGuid is Guid.Empty for files
			// installed directly and names a converter otherwise.
			string[] pathnames = Common.SelectLibrariesToInstall(this, out converterFactoryGuid);
			if (pathnames != null)
			{
				LList<IManagedLibrary> libs = new LList<IManagedLibrary>();
				LList<IManagedLibraryRepository> repos = new LList<IManagedLibraryRepository>();

				Debug.Assert(this.SelectedRepository != null && this.SelectedRepository != AllManagedLibrariesRepository.Singleton);

				// The compound operation brackets the whole loop; because each file's exception is
				// caught inside the loop, EndCompoundOperation is reached after any mix of
				// successes and failures.
				if (Common.ManagedLibraryMgr is IManagedLibraryManager8)
					((IManagedLibraryManager8)Common.ManagedLibraryMgr).BeginCompoundOperation(this.SelectedRepository);

				foreach (string stPath in pathnames)
				{
					// install the library
					try
					{
						try
						{
							this.Cursor = Cursors.WaitCursor;
							IManagedLibrary lib = null;

							// Example: with Guid.Empty the path goes straight to InstallLibrary;
							// with a converter Guid it is first converted into a temporary
							// .library file by LibraryUIServices.
							if (converterFactoryGuid == Guid.Empty)
								lib = Common.ManagedLibraryMgr.InstallLibrary(this.SelectedRepository, stPath, true);
							else
								lib = ConvertAndInstallLibrary(this.SelectedRepository, stPath, converterFactoryGuid);

							// A null library is a cancelled or failed conversion and is left out
							// of the new selection; libs and repos grow together so they stay
							// parallel.
							if (lib != null)
							{
								libs.Add(lib);
								repos.Add(this.SelectedRepository);
							}
						}
						catch(Exception ex)
						{
							// Prefixes the path, e.g. a failure on C:\a.lib shows "C:\a.lib:" and
							// the error text on the next line.
							string msg = string.Format("{0}:\r\n{1}", stPath, ex.Message);
							SystemInstances.Engine.MessageService.Error(msg);
						}
					}
					finally
					{
						this.Cursor = Cursors.Default;
					}
				}

				if (Common.ManagedLibraryMgr is IManagedLibraryManager8)
					((IManagedLibraryManager8)Common.ManagedLibraryMgr).EndCompoundOperation(this.SelectedRepository);

				// Selects the newly installed libraries so the user sees what was added; an empty
				// pair of arrays is passed when every file failed.
				_browser.SetSelectedLibraries(libs.ToArray(), repos.ToArray(), true);
			}

			_browser.Focus();
		}

		private void OnUninstallButtonClick(object sender, EventArgs e)
		{
			Debug.Assert(this.SelectedRepository != null && this.SelectedRepository != AllManagedLibrariesRepository.Singleton);

			IManagedLibrary[] libraries;
			IManagedLibraryRepository[] repositories;
			
			_browser.GetSelectedLibraries(out libraries, out repositories);

			Debug.Assert(libraries.Length == repositories.Length);

			// Uses the singular prompt for one library and the plural one otherwise; No and Cancel
			// both abort before anything is removed.
			if (SystemInstances.Engine.MessageService.Prompt(libraries.Length == 1?Strings.DeleteLibraryPrompt:Strings.DeleteLibrariesPrompt, PromptChoice.YES_NO_CANCEL, PromptResult.YES) != PromptResult.YES)
				return;
			
			if (Common.ManagedLibraryMgr is IManagedLibraryManager8)
			{
				// The repositories array has one entry per selected library, so a repository
				// holding three selected libraries gets three Begin calls here and three matching
				// End calls after the loop.
				foreach (IManagedLibraryRepository repos in repositories)
					((IManagedLibraryManager8)Common.ManagedLibraryMgr).BeginCompoundOperation(repos);
			}

			for (int i=0;i<libraries.Length;i++)
			{
				IManagedLibrary lib = libraries[i];
				IManagedLibraryRepository repos = repositories[i];

				try
				{
					try
					{
						this.Cursor = Cursors.WaitCursor;
						Common.ManagedLibraryMgr.UninstallLibrary(repos, lib);
					}
					catch(Exception ex)
					{
						string libname;

						// Reading DisplayName may itself throw on a half-removed library; the
						// message then falls back to the bare error text.
						try
						{
							libname = lib.DisplayName;
						}
						catch
						{
							libname = string.Empty;
						}

						string msg = (libname.Length == 0)?ex.Message:string.Format("{0}:\r\n{1}", libname, ex.Message);
						SystemInstances.Engine.MessageService.Error(msg);
					}
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}

			if (Common.ManagedLibraryMgr is IManagedLibraryManager8)
			{
				foreach (IManagedLibraryRepository repos in repositories)
					((IManagedLibraryManager8)Common.ManagedLibraryMgr).EndCompoundOperation(repos);
			}
	
			_browser.Update();

			_browser.Focus();
		}

		private void OnDetailsButtonClick(object sender, EventArgs e)
		{
			DisplayDetails();
		}

		private void OnDependenciesButtonClick(object sender, EventArgs e)
		{
			DisplayDependencies();
		}

		private void OnEditLocationsButtonClick(object sender, System.EventArgs e)
		{
			// RefillLocations already restores the selection, but the setter is used again here to
			// fall back to the first entry if the remembered repository was removed in the edit
			// dialog.
			IManagedLibraryRepository repos = SelectedRepository;

			EditRepositoryLocationsDialog dlg = new EditRepositoryLocationsDialog();
			dlg.ShowDialog(this);

			RefillLocations();
			// Called after the combo is refilled so the browser picks up repositories that were
			// added or removed.
			_browser.AddedOrRemovedLibraryRepository();
			SelectedRepository = repos;
		}

		private void _browser_SelectionChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		private void _libraryProfilesButton_Click(object sender, EventArgs e)
		{
			LibraryProfilesDialog dlg = new LibraryProfilesDialog();
			dlg.ShowDialog(this);
		}

		/// <summary>
		/// Lets the user search only among libraries the browser currently shows, then selects the
		/// chosen one.
		/// </summary>
		private void _findButton_Click(object sender, EventArgs e)
		{
			IManagedLibrary[] libraries;
			IManagedLibraryRepository[] repositories;

			_browser.GetDisplayedLibraries(out libraries, out repositories);
			// A library present in several repositories appears once per repository in the
			// displayed arrays; the set reduces the names to distinct ones for the filter.
			LHashSet<string> libraryNames = new LHashSet<string>();
			foreach (IManagedLibrary lib in libraries)
				libraryNames.Add(lib.DisplayName);

			FindLibraryDialog2 dlg = new FindLibraryDialog2();
			string[] libraryFilter = new string[libraryNames.Count];
			libraryNames.CopyTo(libraryFilter);
			dlg.LibraryFilter = libraryFilter;
			
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				string selLibName = dlg.SelectedLibrary;

				if (selLibName != null)
				{
					IManagedLibraryRepository selLibRepository;
					// The name is resolved again through the manager, which also reports the
					// repository used to select it; nothing is selected when either result is
					// null.
					IManagedLibrary selLibrary = Common.ManagedLibraryMgr.FindLibrary(selLibName, out selLibRepository);
					if (selLibrary != null && selLibRepository != null)
						_browser.SetSelectedLibraries(new IManagedLibrary[] { selLibrary }, new IManagedLibraryRepository[] { selLibRepository }, true);
				}
			}
			dlg.Dispose();
		}
		
	}

	// Internal class that represents all available repositories:
	internal class AllManagedLibrariesRepository : IManagedLibraryRepository
	{
		/// <summary>
		/// The dialog compares items with this instance by reference, so it must stay the one
		/// object of this type.
		/// </summary>
		public static IManagedLibraryRepository Singleton = new AllManagedLibrariesRepository();

		private event ManagedLibraryEventHandler _installed;
		private event ManagedLibraryEventHandler _uninstalled;

		private AllManagedLibrariesRepository()
		{
		}

		/// <summary>
		/// Returns null; the dialog never shows a path for this entry because UpdateControlStates
		/// checks for the singleton first.
		/// </summary>
		public string RootFolder
		{
			get { return null; }
			set
			{
				// Nothing to do, just implements the interface
			}
		}

		public bool Editable
		{
			get { return false; }
		}

		public string Name
		{
			get { return null; }
			set
			{
				// Nothing to do, just implements the interface
			}
		}

		/// <summary>
		/// Always reports itself consistent, with no messages.
		/// </summary>
		public bool CheckConsistency (out string[] messages)
		{
			messages = null;
			return true;
		}

		/// <summary>
		/// The combo box shows items through ToString, so this is the label of the all-locations
		/// entry.
		/// </summary>
		public override string ToString ()
		{
			return "<All locations>";
		}


		protected virtual void OnInstalled(ManagedLibraryEventArgs e)
		{
			if (_installed != null)
				_installed(this, e);
		}

		protected virtual void OnUninstalled(ManagedLibraryEventArgs e)
		{
			if (_uninstalled != null)
				_uninstalled(this, e);
		}

		public event ManagedLibraryEventHandler Installed
		{
			// Explicit accessors store handlers in the private fields read by OnInstalled and
			// OnUninstalled.
			add { _installed = (ManagedLibraryEventHandler)Delegate.Combine(_installed, value); }
			remove { _installed = (ManagedLibraryEventHandler)Delegate.Remove(_installed, value); }
		}
		
		public event ManagedLibraryEventHandler Uninstalled
		{
			add { _uninstalled = (ManagedLibraryEventHandler)Delegate.Combine(_uninstalled, value); }
			remove { _uninstalled = (ManagedLibraryEventHandler)Delegate.Remove(_uninstalled, value); }
		}
	}

    [TypeGuid("{881AEB4E-87AD-46e8-AEC5-486B81054262}")]
    public class LibraryUIServices : ILibraryUIServices
	{
		/// <summary>
		/// Used by the dialog's ConvertAndInstallLibrary wrapper.
		/// </summary>
		internal readonly static ILibraryUIServices Singleton = new LibraryUIServices();

		#region "Convert-and-Install" interface implementation
		private static readonly Guid GUID_PROJECTINFOOBJECT = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");	
		private static readonly Guid GUID_PROJECTINFOOBJECTTYPE = new Guid("{085AFE48-C5D8-4ea5-AB0D-B35701FA6009}");	

		public IManagedLibrary ConvertAndInstallLibrary(IWin32Window owner, IManagedLibraryRepository repos, string stPath, Guid converterFactoryGuid)
		{
			string stLibraryName = null;
			string stTempFolder = null;
			IProject proj = null;

			try
			{
				// The converted file goes into a fresh temporary folder with only the extension
				// replaced, e.g. "C:\libs\Old.lib" becomes "<temp folder>\Old.library".
				stTempFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
				System.IO.Directory.CreateDirectory(stTempFolder);
				stLibraryName = System.IO.Path.Combine(stTempFolder, System.IO.Path.GetFileName(System.IO.Path.ChangeExtension(stPath, ".library")));

				// Converts the source file with the given converter into a project saved at
				// stLibraryName, marked as a library that provides a language model.
				proj = SystemInstances.Engine.Projects.ImportProject(stPath, stLibraryName, converterFactoryGuid, new Guid[] {ProjectAttributes.ProvidesLanguageModel, ProjectAttributes.Library});

				//ask user about visible interfaces
				IProjectInfoObject projInfoObj = null;
				VisualInterfacePropertyModelProvider provider = new VisualInterfacePropertyModelProvider(proj.Handle);
				// The visual-interface dialog appears only when the provider has root nodes;
				// cancelling it discards those choices but the conversion continues.
				if (provider.PropertyRootNodes.Length > 0)//only if necessary
				{
					SystemInstances.ObjectMgr.FinishLoadProject(proj.Handle);
					VisualInterfaceTypesDialog dlg = new VisualInterfaceTypesDialog();
					dlg.SetPropertyModelProvider(provider);
					if (dlg.ShowDialog(owner) == DialogResult.OK)
						provider.SaveChanges();
				}

				// if project information object does not exist, add it
				if (!SystemInstances.ObjectMgr.ExistsObject(proj.Handle, GUID_PROJECTINFOOBJECT))	
				{
					projInfoObj = ComponentManager.Singleton.CreateInstance(GUID_PROJECTINFOOBJECTTYPE) as IProjectInfoObject;
					Debug.Assert(projInfoObj != null);
					SystemInstances.ObjectMgr.AddObject(proj.Handle, Guid.Empty, GUID_PROJECTINFOOBJECT, projInfoObj, "Project Information", -1);
				}

				ProjectInfoInputDialog dlg2 = new ProjectInfoInputDialog();
				dlg2.Initialize(stPath);
				// Cancelling here returns null before anything is installed; the finally block
				// still closes the project and removes the temporary files.
				if (dlg2.ShowDialog(owner) != DialogResult.OK)
					return null;

				// Title, Version and Company from the dialog are written to the modifiable copy,
				// which SetObject then stores back.
				IMetaObject metaProjInfoObj = SystemInstances.ObjectMgr.GetObjectToModify(proj.Handle, GUID_PROJECTINFOOBJECT);
				Debug.Assert(metaProjInfoObj != null);
				projInfoObj = metaProjInfoObj.Object as IProjectInfoObject;
				Debug.Assert(projInfoObj != null);
				projInfoObj.PutValue("Title", dlg2.Title);
				projInfoObj.PutValue("Version", dlg2.Version);
				projInfoObj.PutValue("Company", dlg2.Company);
				SystemInstances.ObjectMgr.SetObject(metaProjInfoObj, true, null);
				metaProjInfoObj = null;

				// The project is saved and closed before installing, and set to null so the
				// finally block does not close it a second time.
				proj.Save();
				proj.Close();
				proj = null;

				// Installs from the temporary path, which must happen before the finally block
				// deletes the file and folder.
				return Common.ManagedLibraryMgr.InstallLibrary(repos,stLibraryName,true);
			}
			finally
			{
				if (proj != null)
					proj.Close();
				// The converted .library file in the temporary folder is deleted on every exit path,
				// including success, so it only has to live until InstallLibrary has returned.
				if (System.IO.File.Exists(stLibraryName))
					System.IO.File.Delete(stLibraryName);
				// Deletes the folder recursively, which also covers any other files the conversion
				// left in it.
				if (stTempFolder != null && System.IO.Directory.Exists(stTempFolder))
					System.IO.Directory.Delete(stTempFolder, true);
			}
		}
		#endregion

		/// <summary>
		/// Returns the first path picked in the add-library dialog, or null when the user does not
		/// confirm with OK.
		/// </summary>
		public string SelectLibrary(IWin32Window owner, string stCaption, string stDescription)
		{
			AddManagedLibraryDialog dlg = new AddManagedLibraryDialog();
			dlg.Initialize(stCaption, stDescription, false, -1, Guid.Empty);
			if (dlg.ShowDialog(owner) != System.Windows.Forms.DialogResult.OK)
				return null;
			return dlg.SelectedLibraries[0];
		}
	}
}
