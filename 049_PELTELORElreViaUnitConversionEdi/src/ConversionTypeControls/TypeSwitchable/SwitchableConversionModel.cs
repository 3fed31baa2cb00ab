/*
 * Backs a two-column table in which each row picks a referenced conversion by combo index and
 * shows its switch condition value. The model builds the list of other conversions' names from the
 * editor; that list's order defines the combo indices used by both the column renderer/editor and
 * the nodes. Initialize loads the existing entries and appends a blank edit row. The model keeps
 * one trailing blank row, and choosing a name in it turns it into a new entry. Node edits go
 * through the model's Raise methods, which refresh the view and fire the
 * add/change/empty-change/delete events. Rows are located by entry id, which is -1 for a blank
 * row.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Windows.Forms;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTable;
using PELTELOR.ElreVia.UnitConversionObject;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls.TypeSwitchable
{
    #region TreeModel for SwitchableTypeControl
    public class SwitchableConversionNode : ITreeTableNode
    {
        private const Int32 COLIDX_NAME = 0;
        private const Int32 COLIDX_CONDITION_VALUE = 1;

        #region private fields
        private SwitchableConversionModel _model;

        private String _name;
        /// <summary>
        /// Position of _name in the model's name list; -1 when the name is unset or not in the
        /// list.
        /// </summary>
        private Int32 _indexName = -1;
        private String _condValue = String.Empty;
        /// <summary>
        /// Entry id of the referenced entry, used by FindNodeByEntryIndex. Blank rows keep -1.
        /// </summary>
        private Int32 _nodeindex = -1;
        #endregion

        #region Construction
        public SwitchableConversionNode(String Name, String CondValue, Int32 entryId, SwitchableConversionModel model)
        {
            this._name = Name;
            this._condValue = CondValue;
            this._model = model;
            this._nodeindex = entryId;

            // A name missing from the list, such as the excluded conversion, yields -1.
            this._indexName = model.GetComboBoxIndexByRefConvName(Name);
        }

        public SwitchableConversionNode(SwitchableConversionModel model)
        {
            this._model = model;
        }
        #endregion

        #region Implementation Interface ITreeTableNode
        public Int32 ChildCount
        {
            get { return 0; }
        }

        public Boolean HasChildren
        {
            get { return false; }
        }

        public ITreeTableNode Parent
        {
            get { return this._model.Sentinel; }
        }

        public ITreeTableNode GetChild(Int32 nIndex)
        {
            return null;
        }

        public Int32 GetIndex(ITreeTableNode node)
        {
            return this._model.Sentinel.GetIndex(node);
        }

        public Object GetValue(Int32 nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case COLIDX_NAME:
                    // The name column holds a combo index, not text. A row without a name shows
                    // -1.
                    if (String.IsNullOrEmpty(this._name))
                        return -1;
                    else
                        return this._indexName;

                case COLIDX_CONDITION_VALUE:
                    if (String.IsNullOrEmpty(this._condValue))
                        return String.Empty;
                    else
                        return this._condValue;

                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        public Boolean IsEditable(Int32 nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case COLIDX_NAME:
                    return true;

                case COLIDX_CONDITION_VALUE:
                    return false;

                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        public void SetValue(Int32 nColumnIndex, Object value)
        {
            switch (nColumnIndex)
            {
                case COLIDX_NAME:
                    if (value == null)
                        throw new ArgumentNullException("value");
                    
                    // The index is stored even when it is -1. In that case the name and events are
                    // left untouched.
                    this._indexName = (Int32)value;
                    if (this._indexName == -1)
                        return;
                    
                    // An index outside the list yields an empty name. On a named row this makes it
                    // empty, so the model raises the empty-changed event instead of changed.
                    String newConversion = this._model.GetConversionNameByComboIndex(this._indexName);

                    if (String.IsNullOrEmpty(this._name))
                    {
                        this._name = newConversion;
                        // The added path also makes the model append a fresh blank row.
                        this._model.RaiseSwitchableEntryAdded(this);
                    }
                    else
					{
                        this._name = newConversion;
						this._model.RaiseSwitchableEntryChanged(this, this._nodeindex);
                    }
                    break;

                case COLIDX_CONDITION_VALUE:
                    if (value == null)
                        throw new ArgumentNullException("value");

                    this._condValue = (String)value;
                    this._model.RaiseChangedForView(this);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }


        public void SwapChildren(Int32 nIndex1, Int32 nIndex2)
        {
        }
        #endregion

        #region Other Public Methods
        public Boolean IsEmpty
        {
            get
            {
                return String.IsNullOrEmpty(this._name);
            }
        }

        internal String GetCurrentName
        {
            get { return this._name; }
        }

        internal String GetCurrentCondSetting
        {
            get { return this._condValue; }
        }

        internal Int32 GetCurrentIndex
        {
            get { return this._nodeindex; }
        }

		internal void Update(ISwitchableTypeEntry Refconversion, Int32 iConvIndex)
        {
			// The incoming entry is cloned before its values are read.
			ISwitchableTypeEntry juConv = (ISwitchableTypeEntry)Refconversion.Clone();
            this._name = juConv.RefConversionName;
            this._condValue = juConv.SwitchConditionValue;
            this._indexName = iConvIndex;
			this._nodeindex = juConv.EntryId;
            
            this._model.RaiseChangedForView(this);
        }

		/// <summary>
		/// Only adopts the entry's id, so FindNodeByEntryIndex can locate this row afterwards.
		/// </summary>
		internal void SetNodeNodeIndex(ISwitchableTypeEntry Refconversion)
		{
			ISwitchableTypeEntry juConv = (ISwitchableTypeEntry)Refconversion.Clone();
			
			this._nodeindex = juConv.EntryId;
		}

        internal void UpdateRefConversionName(String ConvName, Int32 iConvIndex)
        {
            this._name = ConvName;
            this._indexName = iConvIndex;
            
            this._model.RaiseChangedForView(this);
        }
        #endregion
    }



    public class SwitchableConversionModel : DefaultTreeTableModel
    {
        private UnitConversionEditor _parentEditor;
        /// <summary>
        /// Names of selectable conversions. The index of a name here is the combo index stored in
        /// nodes.
        /// </summary>
        private ArrayList _ConversionList = new ArrayList();

        #region Construction-Event
		public event SwitchableTypeEventHandler RefConversionAdded;
        public event SwitchableTypeNameEventHandler RefConversionChanged;
		public event SwitchableTypeEventHandler RefConversionEmptyChanged;
        public event SwitchableTypeEventHandler RefConversionDeleted;
        
        public SwitchableConversionModel(UnitConversionEditor ParentEditor, String ExcludeConvName)
        {
            this._parentEditor = ParentEditor;
            IUnitConversionObject conversionObject = ParentEditor.GetConversionObject(false);

            this._ConversionList.Clear();
            foreach (IUnitConversionBase conv in conversionObject.ConversionList)
            {
                // The exclusion uses case-sensitive string equality, so only an exact match is
                // left out.
                if (conv.ConversionName != ExcludeConvName)
                    this._ConversionList.Add(conv.ConversionName);
            }

            FixedChoiceTreeTableViewEditor refConvComboBoxEditor = new FixedChoiceTreeTableViewEditor(_ConversionList);
            OwnDefaultTextFixedChoiceRenderer convComboBoxEditor = new OwnDefaultTextFixedChoiceRenderer(_ConversionList, 200, Strings.ChooseConversion);
            this.AddColumn(Strings.RefConversionName,
                HorizontalAlignment.Left,
                convComboBoxEditor,
                refConvComboBoxEditor,
                true);

            
            this.AddColumn(Strings.ColumnCondValue,
                HorizontalAlignment.Left,
                new OwnLabelTreeTableViewRenderer(180),
                TextBoxTreeTableViewEditor.TextBox,
                false);
        }

        /// <summary>
        /// Rows for existing entries come first, then one blank row for entering a new reference.
        /// </summary>
        public void Initialize(List<ISwitchableTypeEntry> EntryList)
        {
            this.FillTableWithObjectValues(EntryList);

            this.AddNewEditRow();
        }
        #endregion

        #region private functions
        private void FillTableWithObjectValues(List<ISwitchableTypeEntry> EntryList)
        {
            if (EntryList != null)
            {
                foreach (ISwitchableTypeEntry e in EntryList)
                {
                    SwitchableConversionNode newNode = new SwitchableConversionNode(
                        e.RefConversionName, e.SwitchConditionValue, e.EntryId, this);
                    this.AddRootNode(newNode);
                }
            }
        }

        private void AddNewEditRow()
        {
            SwitchableConversionNode newNode = new SwitchableConversionNode(this);
            this.AddRootNode(newNode);
        }

        /// <summary>
        /// Adds a blank row when there are no rows or the last row has a name, so at most one blank
        /// row is appended per call.
        /// </summary>
        private void EnsureEmptyNode()
        {
            Boolean needNewNode = true;
            if (this.Sentinel.ChildCount > 0)
            {
                SwitchableConversionNode node = this.Sentinel.GetChild(this.Sentinel.ChildCount - 1) as SwitchableConversionNode;
                needNewNode = !node.IsEmpty;
            }
            if (needNewNode)
                this.AddNewEditRow();
        }
        #endregion

        #region update helpers
        internal String GetConversionNameByComboIndex(Int32 index)
        {
            // An out-of-range index, including -1, returns an empty string.
            if (index > -1 && index < this._ConversionList.Count)
                return (String)_ConversionList[index];

            return String.Empty;
        }

        internal Int32 GetComboBoxIndexByRefConvName(String name)
        {
            return this._ConversionList.IndexOf(name);
        }

		#region event methods
		/// <summary>
		/// The view is refreshed first. Listeners then get changed with the entry id, or
		/// empty-changed if the row's name is now empty.
		/// </summary>
		public void RaiseSwitchableEntryChanged(SwitchableConversionNode node, Int32 EntryId)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			this.RaiseChanged(this.CreateEventArgs(node));
			if (!node.IsEmpty)
				this.DoRaiseSwitchableEntryChanged(node, EntryId);
			else
				this.DoRaiseEmptySwitchableEntryChanged(node);
		}

		public void RaiseSwitchableEntryAdded(SwitchableConversionNode node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			this.RaiseChanged(this.CreateEventArgs(node));
			if (this.RefConversionAdded != null)
				this.RefConversionAdded(node);

			
			// After a blank row becomes an entry, a new blank row is appended so one is always
			// available.
			this.AddNewEditRow();
		}

		public void RaiseSwitchableEntryDeleted(SwitchableConversionNode node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			// Only notifies listeners; the row stays in the table and the view is not refreshed
			// here.
			if (this.RefConversionDeleted != null)
				this.RefConversionDeleted(node);
		}
		#endregion

		#region view methods
		public void RaiseChangedForView(SwitchableConversionNode node)
		{
			this.RaiseChanged(this.CreateEventArgs(node));
		}

		private void DoRaiseSwitchableEntryChanged(SwitchableConversionNode node, Int32 EntryId)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			if (this.RefConversionChanged != null)
				this.RefConversionChanged(node, EntryId);
		}

		private void DoRaiseEmptySwitchableEntryChanged(SwitchableConversionNode node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			if (this.RefConversionEmptyChanged != null)
				this.RefConversionEmptyChanged(node);
		}

		private TreeTableModelEventArgs CreateEventArgs(SwitchableConversionNode node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			return new TreeTableModelEventArgs(this.Sentinel, this.Sentinel.GetIndex(node), node);
		}
		#endregion

		public SwitchableConversionNode AddRefConversion(ISwitchableTypeEntry newRefConversion, Int32 iInsertIndex)
        {
            // Guarantees a trailing blank row before inserting. With a negative index the new row
            // goes just before it: for 3 rows (last blank), it is inserted at 2 and the blank row
            // moves to 3.
            this.EnsureEmptyNode();
            SwitchableConversionNode newNode = new SwitchableConversionNode(
                newRefConversion.RefConversionName,
                newRefConversion.SwitchConditionValue, newRefConversion.EntryId, this);

            this.InsertRootNode(iInsertIndex >= 0 ? iInsertIndex : this.Sentinel.ChildCount - 1, newNode);
            this.RaiseInserted(this.CreateEventArgs(newNode));
            return newNode;
        }

		internal void SetNodeEntryId(ISwitchableTypeEntry Refconversion, SwitchableConversionNode node)
		{
			node.SetNodeNodeIndex(Refconversion);
		}

		public void RemoveRefConversion(Int32 EntryIndex)
		{
			SwitchableConversionNode node = this.FindNodeByEntryIndex(EntryIndex);
			if (node != null)
            {
                // Event args are built before removal because they need the row's current index.
                TreeTableModelEventArgs args = this.CreateEventArgs(node);
                this.RemoveRootNode(node);
                this.RaiseRemoved(args);
            }
            // Re-adds a blank row if removal left the table without one.
            this.EnsureEmptyNode();
		}

		internal void RefreshRefConversion(ISwitchableTypeEntry Refconversion)
		{
			// The row is expected to exist; a missing id leaves node null for the Update call.
			SwitchableConversionNode node = this.FindNodeByEntryIndex(Refconversion.EntryId);
			Int32 iConvIndex = this.GetComboBoxIndexByRefConvName(Refconversion.RefConversionName);
			node.Update(Refconversion, iConvIndex);
		}

		internal void RefreshRefConversion(Int32 NodeconversionEntryIndex, String newName)
        {
			SwitchableConversionNode node = this.FindNodeByEntryIndex(NodeconversionEntryIndex);
            Int32 iConvIndex = this.GetComboBoxIndexByRefConvName(newName);
            node.UpdateRefConversionName(newName, iConvIndex);
        }

		internal SwitchableConversionNode FindNodeByEntryIndex(Int32 EntryIndex)
		{
            
			// Linear scan returning the first row with a matching entry id. Searching for -1 can
			// match a blank row.
			for (Int32 i = 0; i < this.Sentinel.ChildCount; i++)
			{
				SwitchableConversionNode node = this.Sentinel.GetChild(i) as SwitchableConversionNode;
				if (node != null && node.GetCurrentIndex == EntryIndex)
					return node;
			}
			return null;
		}

		internal SwitchableConversionNode GetEmptyNode()
		{
			// After EnsureEmptyNode the last row is blank, so this returns it.
			this.EnsureEmptyNode();
			return (SwitchableConversionNode)this.Sentinel.GetChild(this.Sentinel.ChildCount - 1); ;
		}
        #endregion
    }
    #endregion
}
