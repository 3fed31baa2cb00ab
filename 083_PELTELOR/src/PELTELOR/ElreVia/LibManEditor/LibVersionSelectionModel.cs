/*
 * Holds the data and tree-table model behind the library update prompt. UpdateInformation stores
 * one library row: the display name split into title, version and company, the offered versions
 * newest first, and the user's choice in SelectedUpdateVersion. PromptUpdateModel adds four
 * columns and one PromptUpdateNode per entry, or a single PromptUpdateDummyNode when the list is
 * empty. Each node builds its cells from its UpdateInformation and writes combo box choices back
 * into it, which is what the control's Save and SetAllItemsToNewestVersion later read.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor
{
    /// <summary>
    /// Used to store update information from the library and the entered by the user.
    /// </summary>
    class UpdateInformation
    {
        readonly internal string DisplayName;
        readonly internal string Title;
        readonly internal AbstractVersion CurrentVersion;
        readonly internal string Company;
        readonly internal Version[] AvailableUpdateVersions;
		/// <summary>
		/// Null means "do not update". It is set by PromptUpdateNode.SetValue or SetNewestVersion,
		/// and it equals NEWEST_VERSION when a hard-coded replacement is chosen.
		/// </summary>
		internal Version SelectedUpdateVersion;

		/// <summary>
		/// A non-empty value marks a hard-coded replacement. The row then offers this display name
		/// instead of version numbers.
		/// </summary>
		readonly internal string HardCodedLibDisplayName = string.Empty;
        
        // Does no longer need IManagedLibrary, we need only its name and its available updates.
        internal UpdateInformation(string stDisplayName, Version[] availableUpdateVersions, string stHardCodedLibDisplayName)
        {
            DisplayName = stDisplayName;
            Common.ParseDisplayName(DisplayName, out Title, out CurrentVersion, out Company);
            LList<Version> updateVersions = new LList<Version>();
            // The caller passes versions sorted ascending, so reversing them puts the newest at
            // index 0, which the recommended column and SetNewestVersion rely on. For example,
            // [1.3, 2.0] becomes [2.0, 1.3]. A null array throws here.
            for (int i = availableUpdateVersions.Length - 1; i >= 0; i--)
                updateVersions.Add(availableUpdateVersions[i]);
            AvailableUpdateVersions = updateVersions.ToArray();
			HardCodedLibDisplayName = stHardCodedLibDisplayName;
        }
    }

    /// <summary>
    /// Prompt: list of libraries to update (without parameters).
    /// </summary>
    class PromptUpdateModel : AbstractTreeTableModel
    {
        /// <summary>
        /// These indices match the literal column numbers 1, 2 and 3 used in
        /// LibVersionSelectionControl.
        /// </summary>
        internal const int COLIDX_LIBRARY = 0;
        internal const int COLIDX_CURRENTVERSION = 1;
        internal const int COLIDX_RECOMMENDED_VERSION = 2;
        internal const int COLIDX_UPDATEACTION = 3;

        internal PromptUpdateModel(ICollection<UpdateInformation> updateList)
        {
            UnderlyingModel.AddColumn(Strings.Library, HorizontalAlignment.Left,
                LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.CurrentVersion, HorizontalAlignment.Left,
                LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(Strings.RecommendedVersion, HorizontalAlignment.Left,
				LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.UpdateAction, HorizontalAlignment.Left,
                GenericCellTreeTableViewRenderer.Generic, GenericCellTreeTableViewEditor.Prompt, true);
            // A null or empty list still shows one row, the dummy node.
            if (updateList != null && updateList.Count > 0)
            {
                foreach (UpdateInformation ui in updateList)
                {
                    UnderlyingModel.AddRootNode(new PromptUpdateNode(this, ui));
                }
            }
            else
            {
				UnderlyingModel.AddRootNode(new PromptUpdateDummyNode());
            }
        }
    }

    /// <summary>
    /// A node displaying and updating an UpdateInformation.
    /// </summary>
    /// <seealso cref="UpdateInformation"/>
    class PromptUpdateNode : ITreeTableNode
    {
        private PromptUpdateModel _model;
        private UpdateInformation _updateInformation;
		private string _stTitleAndCompany;
        private AbstractVersion _currentVersion;

        internal PromptUpdateNode(PromptUpdateModel model, UpdateInformation updateInformation)
        {
            if (model == null)
                throw new ArgumentNullException("model");
            _model = model;
            if (updateInformation == null)
                throw new ArgumentNullException("updateInformation");
            _updateInformation = updateInformation;
            string title;
            string company;
            //first check, whether its a placeholder
            if(!updateInformation.DisplayName.StartsWith("#"))
            {
                Common.ParseDisplayName(updateInformation.DisplayName, out title, out _currentVersion, out company);
            }
            else
            {
                _currentVersion = new NewestVersion();
                company = "?";
                title = updateInformation.DisplayName.Substring(1);
            }
			_stTitleAndCompany = String.Format("{0} ({1})", title, company);
        }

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
            switch (nColumnIndex)
            {
                case PromptUpdateModel.COLIDX_LIBRARY:
                    return _stTitleAndCompany;
                case PromptUpdateModel.COLIDX_CURRENTVERSION:
                    return _currentVersion;
                case PromptUpdateModel.COLIDX_RECOMMENDED_VERSION:
                    // Shows the hard-coded target name for hard-coded entries, otherwise the
                    // newest version at index 0, and String.Empty when there are no versions.
                    // SetAllItemsToNewestVersion tells the row kinds apart by these value types.
                    return (_updateInformation.AvailableUpdateVersions.Length > 0)
						? ((_updateInformation.HardCodedLibDisplayName != String.Empty)
							? (object)_updateInformation.HardCodedLibDisplayName
							: _updateInformation.AvailableUpdateVersions[0]) : String.Empty;
                case PromptUpdateModel.COLIDX_UPDATEACTION:
                    LList<string> items = new LList<string>();
                    int nSelection = 0;
					// Item 0 is always "do not update", so combo index i + 1 stands for
					// AvailableUpdateVersions[i] and SetValue maps it back with Selection - 1. For
					// a hard-coded entry, item 1 maps to index 0, which holds NEWEST_VERSION.
					items.Add(Strings.DoNotUpdate + 
					// A little padding to avoid a scrollbar even if the labels languages differ a lot in length.
						"                                                                           ");

					if (_updateInformation.HardCodedLibDisplayName != String.Empty)
					{
						items.Add(String.Format(Strings.UpdateToVersion, _updateInformation.HardCodedLibDisplayName));
						if(_updateInformation.SelectedUpdateVersion == LibVersionSelectionControl.NEWEST_VERSION)
							nSelection = 1;
					}
					else
					{
						for (int i = 0; i < _updateInformation.AvailableUpdateVersions.Length; i++)
						{
							Version v = _updateInformation.AvailableUpdateVersions[i];
							items.Add(String.Format(Strings.UpdateToVersion, v));
							if (v == _updateInformation.SelectedUpdateVersion)
							{
								nSelection = i + 1;
							}
						}
					}
                    return new FixedChoiceCellTreeTableViewCellData(nSelection, items);
            }

            throw new ArgumentOutOfRangeException("nColumnIndex");
        }

        public bool HasChildren
        {
            get { return false; }
        }

        public bool IsEditable(int nColumnIndex)
        {
            return nColumnIndex == PromptUpdateModel.COLIDX_UPDATEACTION;
        }

        public ITreeTableNode Parent
        {
            get { return null; }
        }

        public void SetValue(int nColumnIndex, object value)
        {
            if (nColumnIndex != PromptUpdateModel.COLIDX_UPDATEACTION)
                throw new InvalidOperationException("This cell is not editable.");

            FixedChoiceCellTreeTableViewCellData cd =
                value as FixedChoiceCellTreeTableViewCellData;

            if (cd == null)
                throw new ArgumentException("value");

            // Selection 0, or a value above the item count, clears the choice to null.
            if(cd.Selection == 0 || cd.Selection > cd.Items.Count)
            {
                _updateInformation.SelectedUpdateVersion = null;
            }
            else
            {
                _updateInformation.SelectedUpdateVersion = _updateInformation.AvailableUpdateVersions[cd.Selection - 1];
            }

			// Raises a change with this node so the view redraws the row.
			_model.RaiseChanged(new TreeTableModelEventArgs(null, -1, this));
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            throw new ArgumentOutOfRangeException("nIndex1");
        }

        /// <summary>
        /// Sets this node to indicate update to newest version without display parameters. This is called from option silent automatic update member
        /// </summary>
        /// <returns>True if library should be silent automatically updated</returns>
        public bool SetNewestVersion()
        {
            // Returns false when there are no versions or the newest is already selected, so
            // callers report only rows that actually changed.
            if (_updateInformation.AvailableUpdateVersions.Length > 0 &&
                _updateInformation.SelectedUpdateVersion != _updateInformation.AvailableUpdateVersions[0])
            {
                _updateInformation.SelectedUpdateVersion = _updateInformation.AvailableUpdateVersions[0];
                _model.RaiseChanged(new TreeTableModelEventArgs(null, -1, this));
                return true;
            }
            return false;
        }
    }

	/// <summary>
	/// A single read-only row shown when nothing can be updated. Its update cell has no items and
	/// selection -1, and SetValue always throws.
	/// </summary>
	class PromptUpdateDummyNode : ITreeTableNode
	{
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
			switch (nColumnIndex)
			{
				case PromptUpdateModel.COLIDX_LIBRARY:
					return Strings.AllLibrariesAreUpToDate;
				case PromptUpdateModel.COLIDX_CURRENTVERSION:
					return string.Empty;
				case PromptUpdateModel.COLIDX_RECOMMENDED_VERSION:
					return string.Empty;
				case PromptUpdateModel.COLIDX_UPDATEACTION:
					return new FixedChoiceCellTreeTableViewCellData(-1, new LList<string>());
			}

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
	}
}
