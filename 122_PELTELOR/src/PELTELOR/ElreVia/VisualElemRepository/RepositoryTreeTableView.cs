/*
 * Provides a dialog for managing the list of repository sources in a two-column table of location
 * and name, where the user can add, modify, remove and reorder entries. Button handlers read the
 * focused row and hand it to RepositoryModel. The model first changes
 * Common.VisualElementRepository.Sources and then mirrors that change in its own root nodes,
 * keeping table order equal to source order. RepositoryNode wraps one source as a read-only leaf
 * row, and the renderer draws internal sources in italics. After each action the buttons are
 * re-enabled from the current selection, and internal sources can be neither modified nor removed.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	[AssociatedOnlineHelpTopic( "core.VisualElemRepository.Installation.chm::/Visual_Element_Repository.htm")]
	public class EditRepositoryLocationsDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label _repositoriesLabel;
		private System.Windows.Forms.Button _addButton;
		private System.Windows.Forms.Button _modifyButton;
		private System.Windows.Forms.Button _removeButton;
		private TreeTableView _repositoriesView;
		private System.Windows.Forms.Label _divider;
		private System.Windows.Forms.Button _closeButton;
		private System.Windows.Forms.Button _moveUpButton;
		private System.Windows.Forms.Button _moveDownButton;
		private Container components = null;

		public EditRepositoryLocationsDialog()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad (e);

			// The model, and with it the row list, is created at load. The width left after a
			// vertical scroll bar is split 2:1; for example, a 400-pixel view with a 17-pixel bar
			// gives columns of 255 and 127.
			_repositoriesView.Model = new RepositoryModel();
			int nWidth = _repositoriesView.Width-SystemInformation.VerticalScrollBarWidth;
			_repositoriesView.Columns[0].Width = 2*nWidth/3;
			_repositoriesView.Columns[1].Width = nWidth/3;

			UpdateControlStates (true);
		}

		private void UpdateControlStates (bool bFocusRepositoriesView)
		{	
			IRepositorySource selectedRepos = SelectedRepository;

			_addButton.Enabled = true;
			// Internal sources can't be modified or removed, and with no selection both buttons
			// are disabled.
			_modifyButton.Enabled = selectedRepos != null && !selectedRepos.Internal;
			_removeButton.Enabled = selectedRepos != null && !selectedRepos.Internal;
			// With no selection both calls return false, because Find gives -1 for a source that
			// has no row.
			_moveUpButton.Enabled = Model.CanMoveUp (selectedRepos);
			_moveDownButton.Enabled = Model.CanMoveDown (selectedRepos);

			if (bFocusRepositoriesView)
				_repositoriesView.Focus ();
		}

		private RepositoryModel Model
		{
			get
			{
				return (RepositoryModel) _repositoriesView.Model;
			}
		}

		private IRepositorySource SelectedRepository
		{
			get
			{
				TreeTableViewNode viewNode = _repositoriesView.FocusedNode;
				// The focused view row is mapped back to its model node; if that yields no
				// RepositoryNode, there is no selected repository.
				RepositoryNode node = _repositoriesView.GetModelNode (viewNode) as RepositoryNode;
				if (node == null)
					return null;
				return node.Repository;
			}
			set
			{
				// Finds the row by reference, then selects it and focuses its first column; if no
				// view row is found, the selection is left as it was.
				RepositoryNode node = Model.GetRepositoryNode (value);
				TreeTableViewNode viewNode = _repositoriesView.GetViewNode (node);
				if (viewNode != null)
				{
					viewNode.Selected = true;
					viewNode.Focus (0);
				}
			}
		}

		private bool AssertConsistency (string stRootFolder, string stReposName)
		{
			string[] invalidTargets;
			// False is returned whenever the check fails, but the error message is shown only when
			// invalidTargets were reported.
			bool bConsistent = Common.VisualElementRepository.CheckConsistency (stRootFolder, stReposName, out invalidTargets);

			if (!bConsistent && invalidTargets != null)
			{
				StringBuilder sb = new StringBuilder ();
				sb.AppendFormat (SystemInstances.Engine.ResourceManager.GetString (typeof (Strings), "InvalidRepositoryTarget"), stRootFolder);
				sb.Append (Environment.NewLine);
				sb.Append (Environment.NewLine);
				// At most ten targets are listed, followed by a marker when there are more; for
				// example, 14 targets show the first 10 and then "<...>".
				for (int i=0; i<Math.Min (invalidTargets.Length,10); i++)
				{
					sb.Append ("• ");
					sb.Append (invalidTargets[i]);
					sb.Append (Environment.NewLine);
				}
				if (invalidTargets.Length > 10)
				{
					sb.Append ("<...>");
					sb.Append (Environment.NewLine);
				}

				SystemInstances.Engine.MessageService.Error (sb.ToString());
			}

			return bConsistent;
		}

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditRepositoryLocationsDialog));
			this._repositoriesLabel = new System.Windows.Forms.Label();
			this._addButton = new System.Windows.Forms.Button();
			this._modifyButton = new System.Windows.Forms.Button();
			this._removeButton = new System.Windows.Forms.Button();
			this._repositoriesView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._divider = new System.Windows.Forms.Label();
			this._closeButton = new System.Windows.Forms.Button();
			this._moveUpButton = new System.Windows.Forms.Button();
			this._moveDownButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _repositoriesLabel
			// 
			this._repositoriesLabel.AccessibleDescription = null;
			this._repositoriesLabel.AccessibleName = null;
			resources.ApplyResources(this._repositoriesLabel, "_repositoriesLabel");
			this._repositoriesLabel.Font = null;
			this._repositoriesLabel.Name = "_repositoriesLabel";
			// 
			// _addButton
			// 
			this._addButton.AccessibleDescription = null;
			this._addButton.AccessibleName = null;
			resources.ApplyResources(this._addButton, "_addButton");
			this._addButton.BackgroundImage = null;
			this._addButton.Font = null;
			this._addButton.Name = "_addButton";
			this._addButton.Click += new System.EventHandler(this.OnAddButtonClick);
			// 
			// _modifyButton
			// 
			this._modifyButton.AccessibleDescription = null;
			this._modifyButton.AccessibleName = null;
			resources.ApplyResources(this._modifyButton, "_modifyButton");
			this._modifyButton.BackgroundImage = null;
			this._modifyButton.Font = null;
			this._modifyButton.Name = "_modifyButton";
			this._modifyButton.Click += new System.EventHandler(this.OnModifyButtonClick);
			// 
			// _removeButton
			// 
			this._removeButton.AccessibleDescription = null;
			this._removeButton.AccessibleName = null;
			resources.ApplyResources(this._removeButton, "_removeButton");
			this._removeButton.BackgroundImage = null;
			this._removeButton.Font = null;
			this._removeButton.Name = "_removeButton";
			this._removeButton.Click += new System.EventHandler(this.OnRemoveButtonClick);
			// 
			// _repositoriesView
			// 
			this._repositoriesView.AccessibleDescription = null;
			this._repositoriesView.AccessibleName = null;
			resources.ApplyResources(this._repositoriesView, "_repositoriesView");
			this._repositoriesView.BackColor = System.Drawing.SystemColors.Window;
			this._repositoriesView.BackgroundImage = null;
			this._repositoriesView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._repositoriesView.DoNotShrinkColumnsAutomatically = false;
			this._repositoriesView.Font = null;
			this._repositoriesView.GridLines = false;
			this._repositoriesView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._repositoriesView.HideSelection = false;
			this._repositoriesView.ImmediateEdit = false;
			this._repositoriesView.Indent = 20;
			this._repositoriesView.KeepColumnWidthsAdjusted = false;
			this._repositoriesView.Model = null;
			this._repositoriesView.MultiSelect = false;
			this._repositoriesView.Name = "_repositoriesView";
			this._repositoriesView.OpenEditOnDblClk = false;
			this._repositoriesView.Scrollable = true;
			this._repositoriesView.ShowLines = false;
			this._repositoriesView.ShowPlusMinus = false;
			this._repositoriesView.ShowRootLines = false;
			this._repositoriesView.SelectionChanged += new System.EventHandler(this.OnRepositoriesViewSelectionChanged);
			// 
			// _divider
			// 
			this._divider.AccessibleDescription = null;
			this._divider.AccessibleName = null;
			resources.ApplyResources(this._divider, "_divider");
			this._divider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._divider.Font = null;
			this._divider.Name = "_divider";
			// 
			// _closeButton
			// 
			this._closeButton.AccessibleDescription = null;
			this._closeButton.AccessibleName = null;
			resources.ApplyResources(this._closeButton, "_closeButton");
			this._closeButton.BackgroundImage = null;
			this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._closeButton.Font = null;
			this._closeButton.Name = "_closeButton";
			// 
			// _moveUpButton
			// 
			this._moveUpButton.AccessibleDescription = null;
			this._moveUpButton.AccessibleName = null;
			resources.ApplyResources(this._moveUpButton, "_moveUpButton");
			this._moveUpButton.BackgroundImage = null;
			this._moveUpButton.Font = null;
			this._moveUpButton.Name = "_moveUpButton";
			this._moveUpButton.Click += new System.EventHandler(this.OnMoveUpButtonClick);
			// 
			// _moveDownButton
			// 
			this._moveDownButton.AccessibleDescription = null;
			this._moveDownButton.AccessibleName = null;
			resources.ApplyResources(this._moveDownButton, "_moveDownButton");
			this._moveDownButton.BackgroundImage = null;
			this._moveDownButton.Font = null;
			this._moveDownButton.Name = "_moveDownButton";
			this._moveDownButton.Click += new System.EventHandler(this.OnMoveDownButtonClick);
			// 
			// EditRepositoryLocationsDialog
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this._moveDownButton);
			this.Controls.Add(this._moveUpButton);
			this.Controls.Add(this._closeButton);
			this.Controls.Add(this._divider);
			this.Controls.Add(this._repositoriesView);
			this.Controls.Add(this._removeButton);
			this.Controls.Add(this._modifyButton);
			this.Controls.Add(this._addButton);
			this.Controls.Add(this._repositoriesLabel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditRepositoryLocationsDialog";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void OnRepositoriesViewSelectionChanged(object sender, System.EventArgs e)
		{
			// Passes false so that clicking in the view does not trigger a redundant focus call.
			UpdateControlStates (false);
		}

		private void OnAddButtonClick(object sender, System.EventArgs e)
		{
			try
			{
				using (EditRepositoryLocationDialog dlg = new EditRepositoryLocationDialog ())
				{
				// Passing null opens the editor empty, for a new entry.
				dlg.Initialize (null);
				if (dlg.ShowDialog (this) == DialogResult.OK)
				{
					// Nothing is added when the chosen folder fails the consistency check.
					if (AssertConsistency (dlg.ReposLocation, dlg.ReposName))
					{
						// The new source is inserted at the selected row's position, pushing that
						// row down, or appended when nothing is selected.
						RepositoryNode node = Model.Add (dlg.ReposLocation, dlg.ReposName, SelectedRepository);
						TreeTableViewNode viewNode = _repositoriesView.GetViewNode (node);
						if (viewNode != null)
						{
							viewNode.Selected = true;
							viewNode.Focus (0);
						}
					}
				}
				}
			}
			catch (Exception ex)
			{
				// Any failure from the editor, the model or the file system is shown as a message,
				// and the buttons are refreshed afterwards.
				SystemInstances.Engine.MessageService.Error (ex.Message);
			}

			UpdateControlStates (true);
		}

		private void OnRemoveButtonClick(object sender, System.EventArgs e)
		{
			try 
			{
				string stPrompt = Strings.RemoveRepositoryPrompt;
				// Yes removes the entry with bDestroy true and No removes it with false; any other
				// answer, such as Cancel, removes nothing.
				PromptResult result = SystemInstances.Engine.MessageService.Prompt (stPrompt, PromptChoice.YesNoCancel, PromptResult.No);
				switch (result)
				{
					case PromptResult.Yes:
					{
						Model.Remove (SelectedRepository, true);
					}
					break;
					case PromptResult.No:
					{
						Model.Remove (SelectedRepository, false);
					}
					break; 
				}
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error (ex.Message);
			}

			UpdateControlStates (true);
		}

		private void OnModifyButtonClick(object sender, System.EventArgs e)
		{
			try
			{
				using (EditRepositoryLocationDialog dlg = new EditRepositoryLocationDialog ())
				{
				// The Modify button is enabled only for a selected, non-internal source, so the
				// editor starts from that source's values.
				dlg.Initialize (SelectedRepository);
				if (dlg.ShowDialog (this) == DialogResult.OK)
				{
					bool bCopyExisting = false;

					// Both paths are normalized and lower-cased, so a change only in letter case
					// or path form is not treated as a move.
					string stOldRootFolder = Utilities.NormalizePath (SelectedRepository.RootFolder).ToLowerInvariant();
					string stRootFolder = Utilities.NormalizePath (dlg.ReposLocation).ToLowerInvariant();

					if (stOldRootFolder != stRootFolder)
					{
						if (AssertConsistency (stRootFolder, dlg.ReposName))
						{
							string stPrompt = Strings.ModifyRepositoryPrompt;
							// Yes sets bCopyExisting, which Modify uses to reinstall the source's
							// elements; any other answer leaves the source unchanged.
							PromptResult result = SystemInstances.Engine.MessageService.Prompt (stPrompt, PromptChoice.YesNoCancel, PromptResult.Yes);
							switch (result)
							{
								case PromptResult.Yes:
								{
									bCopyExisting = true;
								}
								break;
								case PromptResult.No:
								{
									bCopyExisting = false;
								}
								break; 
								default:
								{
									// Returning here skips both Modify and the final
									// UpdateControlStates call.
									return;
								}
							}
						}
						else
							return;
					}

					// When only the name changes, bCopyExisting stays false.
					Model.Modify (SelectedRepository, dlg.ReposLocation, dlg.ReposName, bCopyExisting);
				}
				}
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error (ex.Message);
			}

			UpdateControlStates (true);
		}

		private void OnMoveUpButtonClick(object sender, System.EventArgs e)
		{
			try
			{
				Cursor = Cursors.WaitCursor;
				// The source is remembered before the move so the same entry can be reselected
				// after its row has been removed and reinserted.
				IRepositorySource repos = SelectedRepository;
				Model.MoveUp (repos);

				SelectedRepository = repos;
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error (ex.Message);
			}
			finally
			{
				// The cursor is restored in finally, so it resets even when the move fails.
				Cursor = Cursors.Default;
			}

			UpdateControlStates (true);
		}

		private void OnMoveDownButtonClick(object sender, System.EventArgs e)
		{			
			try
			{
				Cursor = Cursors.WaitCursor;
				IRepositorySource repos = SelectedRepository;
				Model.MoveDown (repos);
				
				SelectedRepository = repos;
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error (ex.Message);
			}
			finally
			{
				Cursor = Cursors.Default;
			}

			UpdateControlStates (true);
		}
	}

	#region RepositoryNode

	/// <summary>
	/// Represents a <see cref="IRepositorySource"/> in a <see cref="TreeTableView"/>.
	/// </summary>
	internal class RepositoryNode : ITreeTableNode
	{
		/// <summary>
		/// Initializes a new instance of <see cref="RepositoryNode"/> for the specified repository.
		/// </summary>
		/// <param name="repository"></param>
		public RepositoryNode (IRepositorySource repository)
		{
			// Rejecting null keeps Repository non-null, which GetValue and the renderer rely on
			// when they read its properties.
			if (repository == null)
				throw new ArgumentNullException ("repository");
			_repository = repository;
		}

		#region ITreeTableNode members

		public IRepositorySource Repository
		{
			get 
			{
				return _repository;
			}
		}
		public bool HasChildren
		{
			get 
			{
				return false;
			}
		}
		public int ChildCount
		{
			get 
			{
				return 0;
			}
		}
		/// <summary>
		/// Column 0 shows the normalized root folder, or an empty string when none is set; column 1
		/// shows the name; any other index gives an empty string.
		/// </summary>
		public object GetValue (int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case 0:
				{	if (_repository.RootFolder == null)
						return string.Empty;
					return Utilities.NormalizePath (_repository.RootFolder);
				}
				case 1:
				{
					return _repository.Name;
				}
			}

			return string.Empty;
		}
		public void SetValue (int nColumnIndex, object value)
		{
			// Rows are read-only: every write throws, and IsEditable reports false for all
			// columns.
			throw new InvalidOperationException ("This node is read-only.");
		}
		public int GetIndex (ITreeTableNode node)
		{
			// Nodes are leaves: index lookups give -1, swaps do nothing and every child index is
			// out of range.
			return -1; // leaf
		}
		public void SwapChildren (int nIndex1, int nIndex2)
		{
			// ignore
		}
		public ITreeTableNode GetChild (int nIndex)
		{
			throw new ArgumentOutOfRangeException ("nIndex");
		}
		public bool IsEditable (int nColumnIndex)
		{
			return false;
		}
		public ITreeTableNode Parent
		{
			get
			{
				return null;
			}
		}

		#endregion

		private IRepositorySource _repository;
	}

	#endregion

	#region RepositoryModel

	/// <summary>
	/// Holds one root node per repository source, in the same order as
	/// Common.VisualElementRepository.Sources; each mutation updates Sources first and then the
	/// root nodes.
	/// </summary>
	internal class RepositoryModel : AbstractTreeTableModel
	{
		public const int COLIDX_LOCATION = 0;
		public const int COLIDX_NAME = 1;
		
		public RepositoryModel ()
		{
			// add columns
			UnderlyingModel.AddColumn (Strings.Column_Location, HorizontalAlignment.Left, new RepositoryTreeTableViewRenderer (this, true), TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn (SystemInstances.Engine.ResourceManager.GetString (typeof (Strings), "Column_Name"), HorizontalAlignment.Left, new RepositoryTreeTableViewRenderer (this, false), TextBoxTreeTableViewEditor.TextBox, false);

			// fill table
			Refill ();
		}

		/// <summary>
		/// Matches by exact, case-sensitive name and returns the first match, or null.
		/// </summary>
		public RepositoryNode GetRepositoryNode (string stName)
		{
			for (int i=0; i<UnderlyingModel.Sentinel.ChildCount; i++)
			{
				RepositoryNode node = UnderlyingModel.Sentinel.GetChild (i) as RepositoryNode;
				Debug.Assert (node != null);
				if (node.Repository.Name == stName)
					return node;
			}
			return null;
		}

		/// <summary>
		/// Matches by reference, not by name.
		/// </summary>
		public RepositoryNode GetRepositoryNode (IRepositorySource repository)
		{
			for (int i=0; i<UnderlyingModel.Sentinel.ChildCount; i++)
			{
				RepositoryNode node = UnderlyingModel.Sentinel.GetChild (i) as RepositoryNode;
				Debug.Assert (node != null);
				if (node.Repository == repository)
					return node;
			}
			return null;
		}

		public bool CanMoveUp (IRepositorySource repository)
		{
			int idx = Find (repository);
			// The first row (index 0) can't move up, and a source with no row (-1) can't move
			// either.
			return idx > 0;
		}

		public bool CanMoveDown (IRepositorySource repository)
		{
			int idx = Find (repository);
			// For example, with 3 rows only indexes 0 and 1 can move down.
			return idx >= 0 && idx < UnderlyingModel.Sentinel.ChildCount-1;
		}

		public void MoveUp (IRepositorySource repository)
		{
			int idx = Find (repository);
			if (idx > 0)
			{
				// Sources is reordered first, so if that call throws, the table is left unchanged.
				Common.VisualElementRepository.Sources.MoveRepositorySource (repository, idx-1);
				
				// The row is taken out and reinserted one place higher; the view sees a removal
				// and an insertion rather than a swap.
				RepositoryNode node = (RepositoryNode) UnderlyingModel.Sentinel.GetChild (idx);
				UnderlyingModel.RemoveRootNode (idx);
				UnderlyingModel.InsertRootNode (idx-1, node);
			}
		}

		public void MoveDown (IRepositorySource repository)
		{
			int idx = Find (repository);
			if (idx >= 0 && idx < UnderlyingModel.Sentinel.ChildCount-1)
			{
				Common.VisualElementRepository.Sources.MoveRepositorySource (repository, idx+1);
				
				RepositoryNode node = (RepositoryNode) UnderlyingModel.Sentinel.GetChild (idx);
				UnderlyingModel.RemoveRootNode (idx);
				UnderlyingModel.InsertRootNode (idx+1, node);
			}
		}

		public RepositoryNode Add (string stLocation, string stName, IRepositorySource successor)
		{
			// The folder is created before the source is registered.
			FileSystemHelper.CreateDirectoryIfNotExisting (stLocation);

			// A successor with no row, including none at all, gives index ChildCount, so the new
			// source goes to the end.
			int index = Find (successor);
			if (index < 0)
				index = UnderlyingModel.Sentinel.ChildCount;
			// The source is added first and then moved to the chosen index, keeping Sources and
			// the table aligned; if no source is returned, no row is added and null is returned.
			IRepositorySource newRepository = Common.VisualElementRepository.Sources.AddRepositorySource (stName, stLocation, false);
			if (newRepository != null)
			{
				Common.VisualElementRepository.Sources.MoveRepositorySource (newRepository, index);
				RepositoryNode newNode = new RepositoryNode (newRepository);
				UnderlyingModel.InsertRootNode (index, newNode);
				return newNode;
			}
			return null;
		}

		public void Remove (IRepositorySource repository, bool bDestroy)
		{
			// The row is removed only after Sources has removed the source, and only if the row is
			// still present.
			Common.VisualElementRepository.Sources.RemoveRepositorySource (repository, bDestroy);

			int nIdx = Find (repository);
			if (nIdx >= 0)
				UnderlyingModel.RemoveRootNode (nIdx);
		}

		public void Modify (IRepositorySource repository, string stLocation, string stName, bool bMove)
		{
			if (repository == null)
				throw new ArgumentNullException ("repository");

			// AvailableProfiles is read before the location and name are changed; the reinstall
			// loop below iterates this result.
			IRepositoryProfile[] profilesInSource = ((IRepositorySource2) repository).AvailableProfiles;

			int index = Find (repository);

			string stOldLocation = repository.RootFolder;
			string stOldName = repository.Name;
			// The casts above and below require the source to implement IRepositorySource2 and to
			// be a RepositorySource; any other implementation throws InvalidCastException.
			repository.RootFolder = stLocation;
			((RepositorySource) repository).Name = stName;

			// Announcing a change on the row makes the view show the new location and name.
			if (index >= 0)
				RaiseChanged (new TreeTableModelEventArgs (null, index, UnderlyingModel.Sentinel.GetChild (index)));

			// process elements in repository
			if (bMove && profilesInSource.Length > 0 && 
				String.Compare (Utilities.NormalizePath (stOldLocation), Utilities.NormalizePath (stLocation), StringComparison.OrdinalIgnoreCase) != 0 || // compare normalized values
				String.Compare (stOldName, stName, StringComparison.OrdinalIgnoreCase) != 0)
			{	
				try
				{
					// BeginUpdate and EndUpdate bracket the whole reinstall; EndUpdate runs in
					// finally even if something outside the inner catch throws.
					Common.VisualElementRepository.BeginUpdate ();

					foreach (IRepositoryProfile profile in profilesInSource)
					{
						string libDisplayName = Utilities.GetMainLibraryDisplayNameFromProfile (profile.Profile);

						foreach (IVisualElementIdentification visualElementDescription in ((IRepositoryContent) profile.Content).Elements)
						{
							// (re-)install all VisuElements
							try
							{
								// Each element is installed into the repository under its profile,
								// installation library and type name; a failure on one element
								// becomes a warning and the loop continues.
								Common.VisualElementRepository.InstallElement (repository, 
													  profile.Profile.Name, 
													  visualElementDescription.InstallationLibrary, 
													  libDisplayName, 
													  visualElementDescription.TypeName);
							}
							catch (Exception ex)
							{
								// Visu element type already exists in global library
								SystemInstances.Engine.MessageService.Warning (ex.Message);
							}
						}
					}
				}
				finally
				{
					Common.VisualElementRepository.EndUpdate ();
				}
			}
		}

		/// <summary>
		/// Linear search by reference; returns -1 when the source has no row.
		/// </summary>
		private int Find (IRepositorySource repository)
		{
			for (int i=0; i<UnderlyingModel.Sentinel.ChildCount; i++)
			{
				RepositoryNode node = UnderlyingModel.Sentinel.GetChild (i) as RepositoryNode;
				Debug.Assert (node != null);
				if (node.Repository == repository)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Called from the constructor; adds rows in the order Sources enumerates them.
		/// </summary>
		private void Refill ()
		{
			// fill in the entries for the repository sources
			foreach (IRepositorySource repos in Common.VisualElementRepository.Sources)
				UnderlyingModel.AddRootNode (new RepositoryNode (repos));
		}
	}

	/// <summary>
	/// Represents a <see cref="ITreeTableViewRenderer"/> that reflects the internal state of
	/// a <see cref="RepositoryNode"/>.
	/// </summary>
	internal class RepositoryTreeTableViewRenderer : LabelTreeTableViewRenderer
	{
		public RepositoryTreeTableViewRenderer (RepositoryModel model, bool bPathEllipses) : base (bPathEllipses)
		{
			if (model == null)
				throw new ArgumentNullException ("model");
			_model = model;
		}

		protected override System.Drawing.FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
		{
			if (node.View == null)
				throw new InvalidOperationException ("The specified node is not associated with a view.");
			RepositoryNode repositoryNode = node.View.GetModelNode (node) as RepositoryNode;
			// Internal sources are drawn in italics in every column; all other rows use the base
			// style.
			if (repositoryNode != null && repositoryNode.Repository.Internal )
				return FontStyle.Italic;
			else
				return base.GetFontStyle (node, nColumnIndex);
		}
		
		private RepositoryModel _model;
	}

	#endregion
}
