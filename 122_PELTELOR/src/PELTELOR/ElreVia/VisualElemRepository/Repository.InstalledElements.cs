using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	#region class InstalledElementsControl

	public class InstalledElementsControl : UserControl
	{
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="dlg">The parent/owning dialog.</param>
		/// <param name="bVisuElementToolkitAvailable">True, if the visualization element toolkit is available.</param>
		public InstalledElementsControl(RepositoryDialog dlg, bool bVisuElementToolkitAvailable)
		{
            // The toolkit flag is stored before the argument check and only gates the uninstall
            // and update buttons; the details and dependencies buttons ignore it.
            _bVisuElementToolkitAvailable = bVisuElementToolkitAvailable;
			if (dlg == null)
				throw new ArgumentNullException("dlg");

		    // These subscriptions keep the page in step with the dialog. OnDialogClosed detaches
		    // the current model so it no longer listens to repository updates.
		    _reposDialog = dlg;
			_reposDialog.SelectedRepositoryChanged += OnSelectedRepositoryChanged;
			_reposDialog.ProfileChanged += OnProfileChanged;
			_reposDialog.Closed += OnDialogClosed;

			InitializeComponent();
		}

		/// <summary>
		/// Frees the resources.
		/// </summary>
		/// <param name="disposing">True, if resources should be disposed.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>Initl.</summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstalledElementsControl));
			this._dependenciesButton = new System.Windows.Forms.Button();
			this._detailsButton = new System.Windows.Forms.Button();
			this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._uninstallButton = new System.Windows.Forms.Button();
			this._btnUpdate = new System.Windows.Forms.Button();
			this._btnUpdateAll = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _dependenciesButton
			// 
			resources.ApplyResources(this._dependenciesButton, "_dependenciesButton");
			this._dependenciesButton.Name = "_dependenciesButton";
			this._dependenciesButton.Click += new System.EventHandler(this._dependenciesButton_Click);
			// 
			// _detailsButton
			// 
			resources.ApplyResources(this._detailsButton, "_detailsButton");
			this._detailsButton.Name = "_detailsButton";
			this._detailsButton.Click += new System.EventHandler(this._detailsButton_Click);
			// 
			// _treeTableView
			// 
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._treeTableView.DoNotShrinkColumnsAutomatically = false;
			this._treeTableView.GridLines = false;
			this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._treeTableView.HideSelection = false;
			this._treeTableView.ImmediateEdit = false;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = true;
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = true;
			this._treeTableView.Name = "_treeTableView";
			this._treeTableView.OpenEditOnDblClk = false;
			this._treeTableView.ReadOnly = false;
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = false;
			this._treeTableView.ShowPlusMinus = false;
			this._treeTableView.ShowRootLines = false;
			this._treeTableView.SelectionChanged += new System.EventHandler(this._treeTableView_SelectionChanged);
			// 
			// _uninstallButton
			// 
			resources.ApplyResources(this._uninstallButton, "_uninstallButton");
			this._uninstallButton.Name = "_uninstallButton";
			this._uninstallButton.Click += new System.EventHandler(this._uninstallButton_Click);
			// 
			// _btnUpdate
			// 
			resources.ApplyResources(this._btnUpdate, "_btnUpdate");
			this._btnUpdate.Name = "_btnUpdate";
			this._btnUpdate.Click += new System.EventHandler(this._btnUpdate_Click);
			// 
			// _btnUpdateAll
			// 
			resources.ApplyResources(this._btnUpdateAll, "_btnUpdateAll");
			this._btnUpdateAll.Name = "_btnUpdateAll";
			this._btnUpdateAll.Click += new System.EventHandler(this._btnUpdateAll_Click);
			// 
			// InstalledElementsControl
			// 
			this.Controls.Add(this._btnUpdateAll);
			this.Controls.Add(this._btnUpdate);
			this.Controls.Add(this._dependenciesButton);
			this.Controls.Add(this._detailsButton);
			this.Controls.Add(this._uninstallButton);
			this.Controls.Add(this._treeTableView);
			this.Name = "InstalledElementsControl";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Fills this page.
		/// </summary>
		public void FillContent()
		{
			try
			{
				// The finally block restores the cursor even when filling throws.
				_reposDialog.Cursor = Cursors.WaitCursor;
				UpdateContent();
				UpdateControlStates();
			}
			finally
			{
				_reposDialog.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Updates this page according to the selected profile.
		/// </summary>
		private void UpdateContent()
		{
			try
			{
				_treeTableView.BeginUpdate();

				IVisualElementIdentification[] vSelected = SelectedElements;

				RepositoryProfile uProfile = _reposDialog.SelectedActiveProfile != null ? _reposDialog.SelectedActiveProfile.RepositoryProfileInternal : null;

				// Detaching unsubscribes the old model from its source's Updated event; without
				// it, a replaced model would keep refilling itself on every repository update.
				if (_treeTableView.Model != null)
				{
					(_treeTableView.Model as VisualElementModel).Detach();
				}

				// This is a reference comparison with the singleton. The extra repository column
				// is added only when all repositories are shown.
				bool bAllRepositories = _reposDialog.SelectedRepository == AllRepositoryLocations.Singleton;
				_treeTableView.Model = new VisualElementModel(uProfile, bAllRepositories);

				SelectedElements = vSelected;

				UpdateControlStates();
			}
			finally
			{
				_treeTableView.EndUpdate();
			}
		}

		/// <summary>
		/// Updates the control buttons' states according to the currently selected
		/// profile's element availabilty and the currently selected element(s).
		/// </summary>
		private void UpdateControlStates()
		{
			// Uninstall and update need one concrete repository, so the "all repositories"
			// pseudo-location disables them just as no selection does.
			bool bValidCurrentRepos = _reposDialog.SelectedRepository != null && _reposDialog.SelectedRepository != AllRepositoryLocations.Singleton;
			

			RepositoryProfile uProfile = (_reposDialog.SelectedActiveProfile != null) ? _reposDialog.SelectedActiveProfile.RepositoryProfileInternal : null;
			bool bValidCurrentProfile = uProfile != null;
			bool bContainsElems = bValidCurrentProfile && ((((IRepositoryContent)uProfile.Content).Elements.Length > 0));

			_uninstallButton.Enabled = bValidCurrentRepos && SelectedElements.Length > 0&&_bVisuElementToolkitAvailable;
            _btnUpdate.Enabled = bValidCurrentRepos && bContainsElems && _bVisuElementToolkitAvailable;
		    _btnUpdateAll.Enabled = bValidCurrentRepos && bContainsElems && _bVisuElementToolkitAvailable;

			// Details and dependencies need exactly one main element; sub-element rows are not
			// counted by SelectedElements.
			_detailsButton.Enabled = SelectedElements.Length == 1;
			_dependenciesButton.Enabled = SelectedElements.Length == 1;
		}

		/// <summary>
		/// Reacts to the selected repository changing.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The event's arguments.</param>
		private void OnSelectedRepositoryChanged(object sender, System.EventArgs e)
		{
			UpdateContent();
		}

		/// <summary>
		/// Reacts to the selected repository root changing.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The event's arguments.</param>
		private void OnProfileChanged(object sender, System.EventArgs e)
		{
			UpdateContent();
		}

		/// <summary>
		/// Gets/sets the currently selected element(s).
		/// </summary>
		private IVisualElementIdentification[] SelectedElements
		{
			get
			{
				// The array is built lazily and cached until _treeTableView_SelectionChanged
				// clears it, so repeated reads in one operation see the same elements.
				if (_selectedElements == null)
				{
					System.Collections.ArrayList vSelectedElements = new System.Collections.ArrayList();
					for (int i = 0; i < _treeTableView.SelectedNodes.Count;++i )
					{
						TreeTableViewNode node = _treeTableView.SelectedNodes[i];
						VisualElementNode vElNode = _treeTableView.GetModelNode(node) as VisualElementNode;
						// Sub-element rows are skipped, so the result holds main elements only.
						// Selecting only sub-element rows yields an empty array and disables
						// uninstall.
						if (!(vElNode.IsSubElement))
						{
							vSelectedElements.Add(vElNode.Element);
						}
					}
					_selectedElements = new IVisualElementIdentification[vSelectedElements.Count];
					vSelectedElements.CopyTo(_selectedElements);
				}

				return _selectedElements;
			}

			set
			{
				try
				{
					_treeTableView.BeginUpdate();

					_treeTableView.DeselectAll();

					// Null clears the selection and selects nothing.
					if (value == null)
						return;

					foreach (TreeTableViewNode node in _treeTableView.Nodes)
					{
						VisualElementNode vElNode = _treeTableView.GetModelNode(node) as VisualElementNode;
						if (vElNode != null)
						{
							foreach (IVisualElementIdentification elem in value)
							{
							   // Matching is by name rather than by reference, so a selection
							   // taken from the previous model carries over to the rebuilt one.
							   // Only the main-element row is selected, never its sub-element
							   // rows.
							   if (elem.Name == vElNode.Element.Name && !vElNode.IsSubElement)
							   {
								   node.Selected = true;
								   node.Focus(0);
								   break;
							   }
							}
						}

					}
				}
				finally
				{
					_treeTableView.EndUpdate();
					_treeTableView.Focus();
				}


			}
		}

		/// <summary>
		/// Displays the dependencies of the selected element.
		/// </summary>
		private void DisplayDependencies()
		{
		}

		/// <summary>
		/// Displays the details (Preview, ReleaseNotes etc.) of the selected element.
		/// </summary>
		private void DisplayDetails()
		{
			MessageBox.Show(this, "TODO");
		}

		/// <summary>
		/// Occurs when the user initiates the uninstall process of a visual element.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The event's arguments.</param>
		/// <remarks>
		/// Uninstallation will not be performed if the visualization element toolkit license is missing.
		/// </remarks>
		private void _uninstallButton_Click(object sender, System.EventArgs e)
		{
			if (RepositoryDialog.CheckVisuElementToolkitDongleMissing())
				return;

			IVisualElementRepository uRepository = Common.VisualElementRepository;
			IRepositorySource uSourceLocation = _reposDialog.SelectedRepository;
			PELTELOR.ElreVia.VisualElemRepository.Profiles.VisualizationProfile uProfile = _reposDialog.SelectedActiveProfile;

			// These asserts mirror the enablement rules in UpdateControlStates, which only enable
			// this button for a concrete repository.
			Debug.Assert(uSourceLocation != null && uSourceLocation != AllRepositoryLocations.Singleton);
			Debug.Assert(uProfile != null);

			// Unmodifiable profiles will not be edited. Warn the user in this case,
			// saying that a new profile will be created to reflect the changes.
			// The user can still cancel the uninstallation, but the "real" template of the profile
			// will not be available, if the uninstallation is performed.
			if (!_reposDialog.PromptOverwriteProfile(uProfile, uSourceLocation.Name))
				return;

			_longOperation = _reposDialog.StartLengthyOperation();
			try
			{
				_reposDialog.Cursor = Cursors.WaitCursor;
				// There is one progress step per selected element, e.g. 3 selected elements give a
				// task of 3 steps.
				_longOperation.NextTask(Strings.UninstallingElements_Title, SelectedElements.Length, Strings.Elements_Unit);

				_treeTableView.BeginUpdate();

				// The repository batches all uninstalls until EndUpdate, which the finally block
				// always calls so BeginUpdate and EndUpdate stay paired.
				uRepository.BeginUpdate();
				foreach (IVisualElementIdentification elem in SelectedElements)
				{
					// Each element is uninstalled inside its own try/catch, so one failure is
					// reported and the remaining elements are still processed.
					SafeUninstallElement(uSourceLocation, uProfile, elem);
					_longOperation.TaskProgress(elem.Name);
				}
			}
			finally
			{
				// The nested try lets an EndUpdate failure be reported while the tree, the
				// progress display and the cursor are still restored.
				try
				{
					// EndUpdate reports through OnUpdating as percentages, so this task has 100
					// steps.
					_longOperation.NextTask(Strings.FinishingOperation_Title, 100, null);
					uRepository.EndUpdate(new PercentageLongRunningCallback(OnUpdating));
				}
				catch (Exception ex)
				{
					Utilities.HandleUpdateException(ex);
				}
				finally
				{
					_treeTableView.EndUpdate();
					_longOperation.Finish();
					// The progress baseline is reset so the next operation's percentage deltas
					// start from 0.
					_iCurrentProgress = 0;
					_reposDialog.Cursor = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Occurs when the user pushes the button to display the details of the selected element.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The event's arguments.</param>
		private void _detailsButton_Click(object sender, System.EventArgs e)
		{
			DisplayDetails();
		}

		/// <summary>
		/// Occurs when the user pushes the button to display the dependencies of the selected element.
		/// </summary>
		/// <param name="sender">The sending object.</param>
		/// <param name="e">The event's arguments.</param>
		private void _dependenciesButton_Click(object sender, System.EventArgs e)
		{
			DisplayDependencies();
		}

		/// <summary>
		/// Safely uninstalls an element by displaying an error message
		/// if the uninstallation cannot be performed.
		/// </summary>
		/// <param name="repos">The repository to uninstall from.</param>
		/// <param name="profile">The set of elements to be modified.</param>
		/// <param name="element">The element to be uninstalled.</param>
		private void SafeUninstallElement(IRepositorySource repos, IVisualizationProfile profile, IVisualElementIdentification element)
		{
			try
			{
				Common.VisualElementRepository.UninstallElement(repos, profile, element);
			}
			catch (Exception x)
			{
				string stElementName = String.Empty;
				// Reading the name may itself fail; the message then shows the exception text
				// alone.
				try
				{
					stElementName = element.Name;
				}
				catch
				{
				}

				// For example, element "Lamp" and message "Access denied" give "Lamp:\r\nAccess
				// denied".
				string stMsg = stElementName.Length == 0 ? x.Message : String.Format("{0}:\r\n{1}", stElementName, x.Message);
				SystemInstances.Engine.MessageService.Error(stMsg);
			}
		}

		/// <summary>
		/// Reacts to selection changes.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The event's arguments.</param>
		private void _treeTableView_SelectionChanged(object sender, System.EventArgs e)
		{
			// Invalidates the cached selection so the next read rebuilds it from the tree.
			_selectedElements = null;
			UpdateControlStates();
		}

		/// <summary>
		/// Clean up after dialog closing.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The event's arguments.</param>
		private void OnDialogClosed(object sender, System.EventArgs e)
		{
			if (_treeTableView.Model != null)
			{
				(_treeTableView.Model as VisualElementModel).Detach();
			}
		}


		/// <summary>
		/// Occurs when the user pressed the button to update the repository.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">THe event's arguments.</param>
		/// <remarks>
		/// Updating will not be performed if the visualization element toolkit license is missing.
		/// </remarks>
		private void _btnUpdate_Click(object sender, System.EventArgs e)
		{
			SafeUpdateRepository(false);
		}

		/// <summary>
		/// Safely updates the current profile.
		/// </summary>
		/// <param name="bAll">If <c>True</c>, all elements will be updated.</param>
		/// <remarks>
		/// The update will not be performed if the visualization element toolkit license is missing.
		/// </remarks>
		private void SafeUpdateRepository(bool bAll)
		{
			if (RepositoryDialog.CheckVisuElementToolkitDongleMissing())
				return;

			try
			{
				VisualizationProfile uSelProfile = _reposDialog.SelectedActiveProfile;
				Debug.Assert(uSelProfile != null);
				Debug.Assert(_reposDialog.SelectedRepository != null);
				Debug.Assert(uSelProfile.ContainingSource == _reposDialog.SelectedRepository);

				string stSelProfileName = uSelProfile.Name;
				if (uSelProfile is IVisualizationExtension)
				{
					stSelProfileName = ((IVisualizationExtension)uSelProfile).DisplayName;
				}

				// Unmodifiable profiles are not modified. Instead a new modifiable profile is created.
				// Ask whether that should be performed, so that the update will not be done if the user
				// doesn't want a new profile.
				if (!_reposDialog.PromptOverwriteProfile(uSelProfile, _reposDialog.SelectedRepository.Name))
					return;

				_longOperation = _reposDialog.StartLengthyOperation();
				// Once started, the update cannot be cancelled from the progress display.
				_longOperation.Abortable = false;

				// This is instant. Is displayed only for completness' sake.
				_longOperation.NextTask(Strings.Upating_Repository, 100, null);

				// When the profile is an extension, its display name is passed rather than its
				// internal name, together with a flag saying so.
				Common.VisualElementRepository.UpdateEx(_reposDialog.SelectedRepository, stSelProfileName,
					bAll, new PercentageLongRunningCallback(OnUpdating), uSelProfile is IVisualizationExtension, _reposDialog.SelectedProfile.Name);
			}
			catch (Exception ex)
			{
				Utilities.HandleUpdateException(ex);
			}
			finally
			{
				// This runs on every exit, including a declined prompt, so the page is always
				// refilled afterwards.
				if (_longOperation != null)
				{
					_longOperation.Finish();
				}
				_iCurrentProgress = 0;
				// The update changes the profile's elements, so the list is rebuilt.
				UpdateContent();
			}
		}

		/// <summary>
		/// Reports the progress of the running update to the long operation.
		/// </summary>
		/// <param name="iPercentFinished">The percentage of the update that is finished.</param>
		private void OnUpdating(int iPercentFinished)
		{
			if (_longOperation != null)
			{
				// The callback delivers a cumulative percentage, but TaskProgress expects
				// increments. For example, 20, 50, 100 become deltas 20, 30, 50, adding up to the
				// 100 steps of the task.
				int iTaskProgressDelta = iPercentFinished - _iCurrentProgress;
			    _iCurrentProgress = iPercentFinished;

				_longOperation.TaskProgress("", iTaskProgressDelta);
			}
		}

		/// <summary>
		/// Occurs when the button to do an full update was performed.
		/// </summary>
		/// <param name="sender">The sending object.</param>
		/// <param name="e">The event's arguments.</param>
		/// <remarks>
		/// The update will not be performed if the visualization element toolkit license is missing.
		/// </remarks>
		private void _btnUpdateAll_Click(object sender, System.EventArgs e)
		{
			SafeUpdateRepository(true);
		}

		private IVisualElementIdentification[] _selectedElements;
		private RepositoryDialog _reposDialog;
		private System.Windows.Forms.Button _dependenciesButton;
		private System.Windows.Forms.Button _detailsButton;
		private System.Windows.Forms.Button _uninstallButton;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _treeTableView;
		private System.Windows.Forms.Button _btnUpdate;
		private IProgressCallback _longOperation;
		private int _iCurrentProgress;
		private System.Windows.Forms.Button _btnUpdateAll;
		private bool _bVisuElementToolkitAvailable;
		private System.ComponentModel.Container components;
	}

	#endregion

	#region class VisualElementNode

	internal class VisualElementNode : ITreeTableNode
	{
		public VisualElementNode(IVisualElementIdentification element, int iSubIndex)
		{
			if (element == null)
				throw new ArgumentNullException("element");
			// -1 marks the main element; 0 to SubElementTypes.Length - 1 select a sub-type. With 3
			// sub-types the valid values are -1, 0, 1 and 2.
			if (iSubIndex < -1 || iSubIndex >= element.SubElementTypes.Length)
				throw new ArgumentOutOfRangeException("iSubIndex");

			_element = element;
			_iSubIndex = iSubIndex;
		}
		public VisualElementNode(IVisualElementIdentification element) : this(element, -1)
		{
		}

		public IVisualElementIdentification Element
		{
			get { return _element; }
		}

		public bool IsSubElement
		{
			get	{ return _iSubIndex != -1;}
		}

		public int SubElementIndex
		{
			get
			{
				// Main-element nodes have no sub-index, so callers must check IsSubElement first.
				if (! IsSubElement)
					throw new InvalidOperationException("SubElementIndex not supported by this element");

				return _iSubIndex;
			}
		}

		 #region ITreeTableNode Members

		/// <summary>
		/// These indices follow the AddColumn order in VisualElementModel; column 3 exists only
		/// when the model shows all repositories.
		/// </summary>
		private const int COLUMN_NAME    = 0;
		private const int COLUMN_VENDOR  = 1;
		private const int COLUMN_LIBRARY = 2;
		private const int COLUMN_REPOS	 = 3;

		/// <summary>
		/// The list is flat: sub-elements are separate root nodes, not children.
		/// </summary>
		public bool HasChildren
		{
			get	{ return false; }
		}

		public int ChildCount
		{
			get	{ return 0; }
		}

		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case COLUMN_NAME:
					try
					{
						Image vImageToUse = Common.Images.VisualElemSmall;
						string stCaption;
						if (!IsSubElement)
						{
							stCaption = _element.Name;
							// A main element uses its own icon only when it has exactly one small
							// icon; otherwise the generic icon is shown.
							if (_element.SmallIcons.Length == 1 && _element.SmallIcons[0] != null)
								vImageToUse = _element.SmallIcons[0].ToBitmap();
						}
						else
						{
							stCaption = _element.SubElementTypes[SubElementIndex];
							// A sub-element takes the icon at its own sub-index, so SmallIcons is
							// read in parallel with SubElementTypes.
							if (_element.SmallIcons.Length > SubElementIndex && _element.SmallIcons[SubElementIndex] != null)
								vImageToUse = _element.SmallIcons[SubElementIndex].ToBitmap();
						}

						return new IconLabelTreeTableViewCellData(vImageToUse, stCaption);
					}
					catch (Exception x)
					{
						// Any failure while building the cell puts the exception text in the
						// caption instead of failing the row.
						return new IconLabelTreeTableViewCellData(null, x.Message);
					}

				case COLUMN_VENDOR:
					try
					{
						// The vendor comes from the library found by display name. Any failure,
						// including a library that is not found, shows "???".
						LibManObject.IManagedLibrary uLib = Utilities.FindLibraryByDisplayName(_element.InstallationLibrary);
						return uLib.Company;
					}
					catch
					{
						return "???";
					}

				case COLUMN_LIBRARY:
					try
					{
						return _element.InstallationLibrary;
					}
					catch
					{
						return "???";
					}

				case COLUMN_REPOS:
					try
					{
						return _element.Source.Name;
					}
					catch
					{
						return "???";
					}

				default:
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			// All cells are read-only, matching IsEditable.
			throw new InvalidOperationException("Cannot modify the cells of this node.");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;	// not supported
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			return null;
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get { return null; }
		}

		#endregion

		private IVisualElementIdentification _element;
		private int _iSubIndex = -1;
	}

	#endregion

	#region class VisualElementModel

	internal class VisualElementModel : AbstractTreeTableModel
	{
		public VisualElementModel(RepositoryProfile profile, bool bAllRepositories)
		{
			_profile = profile;
			_bAllRepositories = bAllRepositories;

			UnderlyingModel.AddColumn(Strings.Column_Name,             HorizontalAlignment.Left, ElementIconTreeTableViewRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(Strings.Column_Vendor,           HorizontalAlignment.Left, ElementTextTreeTableViewRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(Strings.Column_Library,          HorizontalAlignment.Left, ElementTextTreeTableViewRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);
			if (bAllRepositories)
			{
				UnderlyingModel.AddColumn(Strings.Column_Repository,       HorizontalAlignment.Left, ElementTextTreeTableViewRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);
			}

			if (_profile != null)
			{
				// The model stays subscribed until Detach is called; the control does this before
				// replacing the model and when the dialog closes.
				_profile._Profile.ContainingSource.Updated += OnRepositoryUpdated;
			}

			Refill();
		}


		internal void Detach()
		{
			if (_profile != null)
			{
				_profile._Profile.ContainingSource.Updated -= OnRepositoryUpdated;
			}
		}

		/// <summary>
		/// Refills this model according to the currently selected repository.
		/// </summary>
		private void Refill()
		{
			// The root nodes are cleared first so each refill does not duplicate rows.
			UnderlyingModel.ClearRootNodes();

			if (_profile != null)
			{
				// Insert visual element nodes...
				AddElementNodes(((IRepositoryContent)_profile.Content).Elements);
			}

			// The sort, not the insertion order, places sub-element rows after their element.
			Sort(null, true, VisualElementNodeComparer.Singleton);
		}

		/// <summary>
		/// Add the visual element nodes to the model.
		/// Each element can have sub-elements.
		/// Sub-elements are stored in alphabetical order after their creating visual elements.
		/// </summary>
		/// <param name="elems">The visual elements to be inserted into the tree.
		/// </param>
		private void AddElementNodes(IVisualElementIdentification[] elems)
		{
			foreach (IVisualElementIdentification visElement in elems)
			{
				if (visElement.SubElementTypes.Length == 0)
				{
					UnderlyingModel.AddRootNode(new VisualElementNode(visElement));
				}
				else
				{
					// Sub-element rows are added as root nodes next to their element; Refill's
					// sort orders them.
					UnderlyingModel.AddRootNode(new VisualElementNode(visElement));
					for (int i = 0; i < visElement.SubElementTypes.Length; i++)
					{
						UnderlyingModel.AddRootNode(new VisualElementNode(visElement, i));
					}

				}
			}
		}

		private void OnRepositoryUpdated(object sender, RepositorySourceUpdatedEventArgs e)
		{
			Refill();
		}

		private RepositoryProfile _profile;
		private bool _bAllRepositories;
	}

	#endregion

	#region class ElementIconTreeTableViewRenderer

	internal class ElementIconTreeTableViewRenderer : IconLabelTreeTableViewRenderer
	{
		public static readonly ElementIconTreeTableViewRenderer Singleton = new ElementIconTreeTableViewRenderer();
		protected override FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
		{
			// Sub-element rows are drawn in italics in the name column.
			VisualElementNode visNode = node.View.GetModelNode(node) as VisualElementNode;
			if (node != null && visNode.IsSubElement)
				return FontStyle.Italic;
			return FontStyle.Regular;
		}

		public ElementIconTreeTableViewRenderer() : base(false)
		{
		}
	}

	#endregion

	#region class ElementTextTreeTableViewRenderer

	internal class ElementTextTreeTableViewRenderer : LabelTreeTableViewRenderer
	{
		public static readonly ElementTextTreeTableViewRenderer Singleton = new ElementTextTreeTableViewRenderer();
		protected override FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
		{
			// Sub-element rows are drawn in italics in the text columns as well.
			VisualElementNode visNode = node.View.GetModelNode(node) as VisualElementNode;
			if (node != null && visNode.IsSubElement)
				return FontStyle.Italic;
			return FontStyle.Regular;
		}

		public ElementTextTreeTableViewRenderer() : base(false)
		{
		}
	}

	#endregion

	#region class VisualElementNodeComparer

	internal class VisualElementNodeComparer : IComparer
	{
		#region IComparer Members

		public int Compare(object x, object y)
		{
			if (object.ReferenceEquals(x, y))
				return 0;

			// Upon entry, both parameters are known to have the type VisualElementNode
			VisualElementNode node1 = (VisualElementNode)x;
			VisualElementNode node2 = (VisualElementNode)y;

			string stName1 = node1.Element.Name;
			string stName2 = node2.Element.Name;

			// Names are compared case-insensitively. For element "Lamp" with sub-types "On" and
			// "Off" the order is Lamp, Off, On.
			int iResult = String.Compare(stName1, stName2, StringComparison.OrdinalIgnoreCase);

			// If the two names are the same then we compare the subelement indices if possible.
			// Subelements are placed after their related visual element.
			if (iResult == 0)
			{
				if (node1.IsSubElement && ! node2.IsSubElement)
					return 1;
				else if (node2.IsSubElement && ! node1.IsSubElement)
					return -1;
				else if (node2.IsSubElement && node1.IsSubElement)
				{
					Debug.Assert(node1.SubElementIndex >= 0 && node1.SubElementIndex < node1.Element.SubElementTypes.Length);
					Debug.Assert(node2.SubElementIndex >= 0 && node2.SubElementIndex < node2.Element.SubElementTypes.Length);

					string stSubName1 = node1.Element.SubElementTypes[node1.SubElementIndex];
					string stSubName2 =	node2.Element.SubElementTypes[node2.SubElementIndex];

					return String.Compare(stSubName1, stSubName2, StringComparison.OrdinalIgnoreCase);
				}
				else
					return 0;
			}
			else
				return iResult;
		}

		/// <summary>
		/// The comparer keeps no state, so one shared instance serves every sort.
		/// </summary>
		public static readonly IComparer Singleton = new VisualElementNodeComparer();

		#endregion
	}
	#endregion
}
