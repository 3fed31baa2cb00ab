/*
 * Lets the user edit a list of selected library category ids, backed by a map of all known
 * categories keyed by id. The caller must call Initialize before the form loads, because OnLoad
 * hands both collections to the model through Refill; afterwards SelectedCategories and
 * AllCategories read back the edited state. Categories are added from a category description file
 * or from another library's project information objects, and removed by selecting rows. After each
 * change to the selection list, Refill rebuilds the flat list of LibraryCategoryNode rows shown in
 * the tree table view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls.Common;

namespace PELTELOR.ElreVia.ProjectInfoEditor
{
	[PELTELOR.ElreVia.Core.OnlineHelp.AssociatedOnlineHelpTopic("core.FileCommands.File.chm::/Project_Information.htm")]
	public partial class LibraryCategoriesDialog : Form
	{
		#region ctors

		public LibraryCategoriesDialog()
		{
			InitializeComponent();
			// The model comes from a field initializer, so it already exists here and replaces the
			// null Model the designer code set.
			_categoryView.Model = _model;
		}

		#endregion
		
		#region methods

		/// <summary>
		/// Both inputs are copied, so edits in the dialog leave the caller's arrays untouched.
		/// Categories sharing an Id collapse to the last one in allCategories. If this is not
		/// called before the form loads, the collections are null and the model's Refill throws
		/// ArgumentNullException.
		/// </summary>
		public void Initialize(LibraryCategory[] allCategories, Guid[] selectedCategories)
		{
			_selectedCategories = new List<Guid>(selectedCategories);
			
			_allCategories = new Dictionary<Guid,LibraryCategory>();
			foreach (LibraryCategory cat in allCategories)
			{
				_allCategories[cat.Id] = cat;
			}
		}

		#endregion
		
		#region properties

		public Guid[] SelectedCategories
		{
			get
			{
				// Returns a fresh array, so callers cannot alter the dialog's list through it.
				return _selectedCategories.ToArray();
			}
		}

		public LibraryCategory[] AllCategories
		{
			get
			{
				// Element order follows the dictionary's enumeration, which is not guaranteed to
				// match insertion order.
				LibraryCategory[] categories = new LibraryCategory[_allCategories.Count];
				_allCategories.Values.CopyTo(categories, 0);
				return categories;
			}
		}

		#endregion
		
		#region overrides

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The view is filled and the remove button's state set only once the form loads, after
			// Initialize has supplied the data.
			Refill();
			UpdateControlStates();
		}

		#endregion
		
		#region UI interaction

		private void Refill()
		{
			// This is the single point where the rows are resynchronized with _selectedCategories;
			// call it after any change to that list or to category names.
			this._model.Refill(_allCategories, _selectedCategories);
		}

		private void _addButton_Click(object sender, EventArgs e)
		{
			// Drops the menu down from the button's bottom-left corner, offering the two import
			// sources.
			_contextMenuStrip.Show(_addButton, new Point(0, _addButton.Height));
		}

		private void _fromDescriptionFileToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Guid id = new Guid("{FCECA36C-E5CB-4834-9003-F0CC18BFF177}");
			// The fixed id is the key under which this dialog's remembered state is kept, separate
			// from the key used for the library file dialog.
			FileDialogHelper.RestoreState(_descriptionOpenFileDialog, id);

			if (_descriptionOpenFileDialog.ShowDialog(this) != DialogResult.OK)
			{ return; }

			// State is saved only after the user confirms a file.
			FileDialogHelper.StoreState(_descriptionOpenFileDialog, id);

			// read and add all found categories to our list
			Guid[] categoryIds;
			LibraryCategory[] categories;
			try
			{
				// Returns the category definitions plus the ids to offer for selection; the
				// asserts expect at least one id.
				categories = LibraryCategoryUtil.ParseLibraryCategoriesFile(_descriptionOpenFileDialog.FileName, out categoryIds);
				Debug.Assert(categories != null);
				Debug.Assert(categoryIds != null && categoryIds.Length >= 1);

				// add categories to our list

				foreach (LibraryCategory category in categories)
				{
					// Definitions are merged by Id, replacing any entry already known, so the
					// file's version of a category wins.
					_allCategories[category.Id] = category;
				}

				// add category ids to our list

				if (categoryIds.Length == 1)
				{
					// one single selected category... add immediately
					if (!_selectedCategories.Contains(categoryIds[0]))
					{
						_selectedCategories.Add(categoryIds[0]);
					}
				}
				else
				{
					// several categories found... user must choose
					string[] stNames = new string[categoryIds.Length];
					for (int i = 0; i < categoryIds.Length; i++)
					{
						// Names are looked up after the merge, so categories new from this file
						// already show their names.
						stNames[i] = LibraryCategoryUtil.GetDisplayName(categoryIds[i], _allCategories);
					}

					string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SelectLibraryCategories");
					bool[] selected;
					// The prompt offers one choice per name. Declining returns without Refill: the
					// new definitions stay in _allCategories, but the selection is unchanged.
					if (SystemInstances.Engine.MessageService.Prompt(
						stMessage, stNames,
						PELTELOR.ElreVia.Core.PromptChoice.YesNo, PELTELOR.ElreVia.Core.PromptResult.Yes,
						out selected) != PromptResult.Yes)
					{ return; }

					for (int i = 0; i < categoryIds.Length; i++)
					{
						// selected runs parallel to categoryIds; for example, ids {A, B} with
						// selected {false, true} adds only B, and only if it is not already
						// present.
						if (selected[i] && !_selectedCategories.Contains(categoryIds[i]))
						{
							_selectedCategories.Add(categoryIds[i]);
						}
					}
				}

				Refill();
			}
			catch (Exception ex)
			{
				// Any parse or lookup failure is reported as a message. Definitions merged before
				// the failure stay in _allCategories.
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}			
		}

		private void _fromOtherLibraryToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Guid id = new Guid("{5CF7BB64-6482-4a79-8D80-15682E1A7469}");
			FileDialogHelper.RestoreState(this._libraryOpenFileDialog, id);

			if (this._libraryOpenFileDialog.ShowDialog(this) != DialogResult.OK)
			{ return; }

			FileDialogHelper.StoreState(this._libraryOpenFileDialog, id);

			// Declared outside the try so the finally block can close the project even when a
			// later step throws.
			IProject project = null;

			try
			{
				this.Cursor = Cursors.WaitCursor;

				// open project and search the project information objects

				project = SystemInstances.Engine.Projects.OpenProject(this._libraryOpenFileDialog.FileName, new Guid[] { ProjectAttributes.ReadOnly });
				Debug.Assert(project != null);

				// Walks every object of the opened library, keeping only those whose type
				// implements IProjectInfoObject.
				Guid[] allObjects = SystemInstances.ObjectMgr.GetAllObjects(project.Handle);
				Debug.Assert(allObjects != null);

				foreach (Guid objectGuid in allObjects)
				{
					IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, objectGuid);
					Debug.Assert(metaObjectStub != null);

					if (!typeof(IProjectInfoObject).IsAssignableFrom(metaObjectStub.ObjectType))
					{ continue; }

					// PI object found...

					IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(metaObjectStub.ProjectHandle, metaObjectStub.ObjectGuid);
					Debug.Assert(metaObject != null);

					IProjectInfoObject projectInfoObject = metaObject.Object as IProjectInfoObject;
					Debug.Assert(projectInfoObject != null);

					// Values are read by property name; a missing value or one of another type
					// yields null through the as casts.
					LibraryCategory[] libraryCategories = projectInfoObject.GetValue("LibraryCategories") as LibraryCategory[];
					Guid[] libraryCategoryIds = projectInfoObject.GetValue("LibraryCategoryIds") as Guid[];
					// If either list is null or empty, the user is warned and the method returns;
					// the finally block still closes the project and resets the cursor.
					if (libraryCategories == null || (libraryCategories).Length == 0 ||
						libraryCategoryIds == null || libraryCategoryIds.Length == 0)
					{
						string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoCategoryInformation");
						SystemInstances.Engine.MessageService.Warning(stMessage);
						return;
					}

					// add available categories to our list
					foreach (LibraryCategory c in libraryCategories)
					{
						this._allCategories[c.Id] = c;
					}

					// add selected category ids to our list

					foreach (Guid categoryId in libraryCategoryIds)
					{
						if (!_selectedCategories.Contains(categoryId))
						{
							_selectedCategories.Add(categoryId);
						}
					}

					Refill();
				}
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
			finally
			{
				// project stays null if OpenProject threw, so there is nothing to close in that
				// case.
				if (project != null)
				{ project.Close(); }

				this.Cursor = Cursors.Default;
			}
		}

		private void _removeButton_Click(object sender, EventArgs e)
		{
			// collect node ids from the selected nodes
			List<Guid> listNodeIdsToRemove = new List<Guid>();
			// Ids are collected first and Refill runs once at the end, so the rows are rebuilt
			// only after all removals.
			foreach (TreeTableViewNode viewNode in this._categoryView.SelectedNodes)
			{
				// The cast holds because the model's Refill adds only LibraryCategoryNode rows.
				LibraryCategoryNode modelNode = (LibraryCategoryNode)_categoryView.GetModelNode(viewNode);
				listNodeIdsToRemove.Add(modelNode.Id);
			}

			// remove from selected ids list
			foreach (Guid id in listNodeIdsToRemove)
			{
				// List.Remove drops only the first occurrence of an id.
				_selectedCategories.Remove(id);
			}

			// refill, which will automatically remove those nodes which do not exist in the
			// selected ids list any more...
			Refill();
		}

		private void _categoryView_SelectionChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		#endregion

		#region helper methods

		private void UpdateControlStates()
		{
			// Remove is enabled only while at least one row is selected.
			_removeButton.Enabled = _categoryView.SelectedNodes.Count > 0;
		}
		#endregion

		#region fields

		private Dictionary<Guid, LibraryCategory> _allCategories;
		private List<Guid> _selectedCategories;
		private LibraryCategoryModel _model = new LibraryCategoryModel();

		#endregion
	}

	/// <summary>
	/// Flat, single-column model: each selected id becomes one root row with no children.
	/// </summary>
	class LibraryCategoryModel : AbstractTreeTableModel
	{
		#region ctor

		public LibraryCategoryModel()
		{
			// Defines the one column that LibraryCategoryNode.GetValue answers for (index 0); its
			// caption is empty, and the view hides headers anyway.
			this.UnderlyingModel.AddColumn(
				string.Empty, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
		}

		#endregion

		#region methods

		/// <summary>
		/// Refills the model with one node for each selected category.
		/// </summary>
		public void Refill(Dictionary<Guid, LibraryCategory> allCategories, List<Guid> selectedCategories)
		{
			if (allCategories == null)
			{ throw new ArgumentNullException("allCategories"); }
			if (selectedCategories == null)
			{ throw new ArgumentNullException("selectedCategories"); }

			// Clearing first lets removed ids disappear. A duplicate id in the list produces a
			// duplicate row.
			this.UnderlyingModel.ClearRootNodes();

			foreach (Guid id in selectedCategories)
			{
				this.UnderlyingModel.AddRootNode(new LibraryCategoryNode(id, LibraryCategoryUtil.GetDisplayName(id, allCategories)));
			}
		}

		#endregion

		#region fields

		Dictionary<Guid, LibraryCategoryNode> _nodes = new Dictionary<Guid, LibraryCategoryNode>();

		#endregion
	}

	/// <summary>
	/// A leaf row that reports no parent and no children and refuses edits, exposing only its
	/// display name in column 0.
	/// </summary>
	class LibraryCategoryNode : ITreeTableNode
	{
		#region ctor

		public LibraryCategoryNode(Guid id, string stDisplayName)
		{
			_id = id;
			_stDisplyName = stDisplayName;
		}

		#endregion

		#region properties

		public Guid Id
		{
			get { return _id; }
		}

		#endregion

		#region ITreeTableNode Members

		public int ChildCount
		{
			get { return 0; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == 0)
			{ return this._stDisplyName; }

			// Any column other than 0 throws, matching the single column the model defines.
			throw new ArgumentOutOfRangeException("nColumnIndex");
		}

		public bool HasChildren
		{
			get { return false; }
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get { return null; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new ArgumentOutOfRangeException("nIndex1");
		}

		#endregion

		#region fields

		private Guid _id;
		private string _stDisplyName;

		#endregion
	}
}
