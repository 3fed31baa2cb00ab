/*
 * A dialog that shows the library profile entries in a tree and lets the user import and export
 * them. Which model is built depends on the radio button that is checked: rows grouped by
 * placeholder name, or rows grouped by compiler version. Both models take their entries when they
 * are constructed, so the tree is rebuilt after an import. The export button is enabled only while
 * the selection includes at least one entry row, and export writes exactly those entries.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManEditor
{
	[AssociatedOnlineHelpTopicAttribute("core.libmaneditor.editor.chm::/editor_window.htm")]
	public partial class LibraryProfilesDialog : Form
	{
		public LibraryProfilesDialog()
		{
			InitializeComponent();
		}


		#region Overrides

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// The tree is built before the control states are set, because the export button state
			// depends on the selection in the current model.
			UpdateTree();
			UpdateControlStates();
		}

		#endregion


		#region Internals

		void UpdateTree()
		{
			// Each call replaces the whole model, so any existing selection is lost. If neither
			// button is checked, the current model is kept.
			if (this._sortByPlaceholderNameRadioButton.Checked)
			{
				this._treeTableView.Model = new SortedByPlaceholderTreeTableModel();
			}
			else
			{
				if (this._sortByCompilerVersionRadioButton.Checked)
				{
					this._treeTableView.Model = new SortedByCompilerVersionTreeTableModel();
				}
			}
		}

		void UpdateControlStates()
		{
			// Group rows are not IProfileEntryNode, so a selection made up only of group rows
			// leaves export disabled.
			this._exportButton.Enabled = (this.GetSelectedEntries().Count > 0);
		}

		/// <summary>
		/// Returns the library profile entries that are currently selected in the tree.
		/// </summary>
		ICollection<ILibraryProfileEntry> GetSelectedEntries()
		{
			Utilities.LList<ILibraryProfileEntry> result = new Utilities.LList<ILibraryProfileEntry>();

			foreach (TreeTableViewNode viewNode in this._treeTableView.SelectedNodes)
			{
				ITreeTableNode modelNode = this._treeTableView.GetModelNode(viewNode);
				// Root rows fail this cast and are skipped. Only leaf rows contribute entries.
				IProfileEntryNode profileEntryNode = modelNode as IProfileEntryNode;
				if (profileEntryNode != null)
				{
					result.Add(profileEntryNode.Entry);
				}
			}

			return result;
		}

		/// <summary>
		/// Selects (and scrolls into view) the tree nodes corresponding to the given library profile entries.
		/// </summary>
		void SetSelectedEntries(ILibraryProfileEntry[] entries)
		{
			// Deselecting first means that afterwards only the given entries are selected. With
			// null entries, or a model that is not a BaseTreeTableModel, nothing stays selected.
			this._treeTableView.DeselectAll();

			if ((entries != null) && (this._treeTableView.Model is BaseTreeTableModel))
			{
				// BeginUpdate and EndUpdate wrap the loop so the view redraws once, after every
				// row is selected.
				this._treeTableView.BeginUpdate();

				foreach (ILibraryProfileEntry entry in entries)
				{
					ITreeTableNode modelNode = ((BaseTreeTableModel)this._treeTableView.Model).FindNode(entry);
					TreeTableViewNode viewNode = this._treeTableView.GetViewNode(modelNode);
					// Entries without a corresponding view node are skipped. Focus ends on the
					// last entry found.
					if (viewNode != null)
					{
						viewNode.EnsureVisible();
						viewNode.Selected = true;
						viewNode.Focus();
					}
				}

				this._treeTableView.EndUpdate();
			}
		}

		#endregion


		#region Event handlers

		void _sortByPlaceholderNameRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			UpdateTree();
		}

		void _sortByCompilerVersionRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			UpdateTree();
		}

		void _importButton_Click(object sender, EventArgs e)
		{
			// Import and export use the same GUID, so FileDialogHelper restores and stores one
			// shared folder state for both dialogs.
			Guid LIBRARY_PROFILE_FOLDER_GUID = new Guid("{736B5F23-44FF-437c-AFC7-D87DDFB1964C}");
			PELTELOR.ElreVia.Controls.Common.FileDialogHelper.RestoreState(this._importFileDialog, LIBRARY_PROFILE_FOLDER_GUID);
			if (this._importFileDialog.ShowDialog(this) != DialogResult.OK)
			{
				return; // Import was cancelled
			}
			// The state is stored only after OK, so a cancelled dialog leaves the remembered
			// folder unchanged.
			PELTELOR.ElreVia.Controls.Common.FileDialogHelper.StoreState(this._importFileDialog, LIBRARY_PROFILE_FOLDER_GUID);

			try
			{
				using (System.IO.Stream stream = System.IO.File.OpenRead(this._importFileDialog.FileName))
				{
					// The delegate is given an existing entry and a new entry. It returns true
					// only when the user answers Yes to the overwrite prompt, and the prompt
					// defaults to No.
					ILibraryProfileEntry[] importedEntries = ((IManagedLibraryManager5)Common.ManagedLibraryMgr).LibraryProfileMgr.Import(
						stream,
						delegate(LibManObject.ILibraryProfileEntry existingEntry, LibManObject.ILibraryProfileEntry newEntry)
						{
							string existingCompilerVersion;
							if (existingEntry is ILibraryProfileEntry2)
							{
								existingCompilerVersion = ((ILibraryProfileEntry2)existingEntry).CompilerVersionRange.ToString();
							}
							else
							{
								// A version that is missing or equal to Common.NULL_VERSION is
								// shown as Strings.None in the prompt.
								if ((existingEntry.CompilerVersion != null) && (existingEntry.CompilerVersion != Common.NULL_VERSION))
								{
									existingCompilerVersion = existingEntry.CompilerVersion.ToString();
								}
								else
								{
									existingCompilerVersion = Strings.None;
								}
							}

							string stPrompt = string.Format(Strings.OverwriteLibraryProfile, existingEntry.PlaceholderName, existingCompilerVersion, existingEntry.Resolution, newEntry.Resolution);
							return (Core.SystemInstances.Engine.MessageService.Prompt(stPrompt, Core.PromptChoice.YesNo, Core.PromptResult.No) == Core.PromptResult.Yes);
						});

					// The model is rebuilt first so that FindNode can locate the newly imported
					// entries and select them.
					this.UpdateTree();
					this.SetSelectedEntries(importedEntries);

					// This extra step runs only when the manager implements
					// IManagedLibraryManager7.
					if (Common.ManagedLibraryMgr is IManagedLibraryManager7)
					{
						((IManagedLibraryManager7)Common.ManagedLibraryMgr).MoveBlacklistLibrariesIntoQuarantine(null);
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure while opening, importing or rebuilding is shown as an error message,
				// and the dialog stays open.
				Core.SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}

		void _exportButton_Click(object sender, EventArgs e)
		{
			Guid LIBRARY_PROFILE_FOLDER_GUID = new Guid("{736B5F23-44FF-437c-AFC7-D87DDFB1964C}");
			PELTELOR.ElreVia.Controls.Common.FileDialogHelper.RestoreState(this._exportFileDialog, LIBRARY_PROFILE_FOLDER_GUID);
			if (this._exportFileDialog.ShowDialog(this) != DialogResult.OK)
			{
				return; // Export was cancelled
			}
			PELTELOR.ElreVia.Controls.Common.FileDialogHelper.StoreState(this._exportFileDialog, LIBRARY_PROFILE_FOLDER_GUID);

			try
			{
				// File.Create overwrites an existing file at the chosen path.
				using (System.IO.Stream stream = System.IO.File.Create(this._exportFileDialog.FileName))
				{
					((IManagedLibraryManager5)Common.ManagedLibraryMgr).LibraryProfileMgr.Export(stream, GetSelectedEntries());
				}
			}
			catch (Exception ex)
			{
				Core.SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}

		void _treeTableView_SelectionChanged(object sender, EventArgs e)
		{
			// Export availability follows the selection.
			UpdateControlStates();
		}

		#endregion


	}
}
