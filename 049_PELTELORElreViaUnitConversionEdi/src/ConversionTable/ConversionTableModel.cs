/*
 * Builds the tree-table model behind the conversion editor's table, along with the renderers that
 * size and draw its cells. The model has one root row per conversion from the parent editor's
 * conversion object and keeps a trailing empty row where a new conversion is typed.
 * EnsureEmptyNode restores that row after removals and adds, and RaiseConversionAdded appends a
 * fresh one once it is filled. Rows are found by conversion name or by id through linear scans
 * over the sentinel's children. The Raise methods notify the view first and then the editor,
 * through the ConversionAdded, ConversionChanged, ConversionEmptyChanged and ConversionDeleted
 * events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using System.Windows.Forms;
using PELTELOR.ElreVia.UnitConversionObject;
using System.Drawing;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls.TypeSwitchable;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTable
{
    //help class for columns with renderers that may have a fixed with
    public class OwnFixedChoiceRenderer : FixedChoiceTreeTableViewRenderer
    {
        /// <summary>
        /// Width used for an empty cell; a negative value turns the fixed width off.
        /// </summary>
        private int _nPreferredWidth;
        public OwnFixedChoiceRenderer(ICollection items, int nPreferredWidth)
            : base(items)
        {
            _nPreferredWidth = nPreferredWidth;
        }
        /// <summary>
        /// never fils the entire width
        /// </summary>
        public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (g == null)
            {
                throw new ArgumentNullException("g");
            }
            TreeTableView view = node.View;
            if (view == null)
            {
                throw new ArgumentException("The node is not associated with a view.");
            }
            // Example: with width 150, an empty cell asks for 150 pixels instead of the base
            // width. A cell with text, or any cell when the width is negative, falls back to the
            // base renderer.
            string text = ConvertToString(node.CellValues[nColumnIndex]);
            if (string.IsNullOrEmpty(text) && _nPreferredWidth >= 0)
                return _nPreferredWidth;

            return base.GetPreferredWidth(node, nColumnIndex, g);
        }
    }

	//help class for columns with renderers that may have a fixed with
	public class OwnDefaultTextIconFixedChoiceRenderer : OwnIconFixedChoiceViewRenderer
	{
		public OwnDefaultTextIconFixedChoiceRenderer(int nPreferredWidth)
            : base(nPreferredWidth)
        {
        }

		/// <summary>
		/// Draws an IconComboBoxItem cell as an icon followed by text. Any other value, or an item
		/// with null text, is drawn in dark gray as Strings.TypeEmpty.
		/// </summary>
		public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if ((node != null) && (g != null))
			{
				TreeTableView view = node.View;
				if (view != null)
				{
					string stText = null;
					Icon icon = null;

					IconComboBoxItem item = node.CellValues[nColumnIndex] as IconComboBoxItem;
					if (item != null)
					{
						stText = item.Text;
						icon = item.Icon;
					}

					Rectangle rect = node.GetBounds(nColumnIndex, CellBoundsPortion.ExcludingExpansionSupport);
					StringFormat stringFormat = GetStringFormat(view, nColumnIndex);

					if (stText == null)
					{
						using (SolidBrush emptySolidBrush = new SolidBrush(System.Drawing.Color.DarkGray))
						{
							stText = Strings.TypeEmpty;
							g.DrawString(stText, view.Font, emptySolidBrush, rect, stringFormat);
						}
					}
					else
					{
						using (SolidBrush foreBrush = new SolidBrush(view.ForeColor))
						{
							if (icon != null)
							{
								g.DrawIcon(icon, rect.Left, rect.Top);
								// The text is shifted right by the icon width plus a 6-pixel gap.
								// A 16-pixel icon moves it 22 pixels and shrinks the width by the
								// same amount.
								rect.X += (icon.Size.Width + 6);
								rect.Width -= (icon.Size.Width + 6);
							}
							g.DrawString(stText, view.Font, foreBrush, rect, stringFormat);
						}
					}
				}
			}
		}
	}

	public class ConversionTableModel : DefaultTreeTableModel
	{
        /// <summary>
        /// Choices for the condition base column: index 0 is "TRUE", followed by the language and
        /// variable condition texts from the resources.
        /// </summary>
        private ArrayList ConditionList = new ArrayList();

        private UnitConversionEditor _parentEditor;

        public ConversionTableModel(UnitConversionEditor ParentEditor)
        {
            _parentEditor = ParentEditor;

			// The column order sets the indices used elsewhere: name 0, type 1, setting 2,
			// condition base 3, condition value 4. OwnDefaultTextFixedChoiceRenderer tests for
			// index 3.
			AddColumn(Strings.ColumnName, HorizontalAlignment.Left, new OwnTextLabelTreeTableViewRenderer(200), TextBoxTreeTableViewEditor.TextBox, true);

			List<IconComboBoxItem> comboBox = new List<IconComboBoxItem>();
			IConversionTypeFactory[] factories = ParentEditor.AllConversionTypeFactories();

			// Adds one type combo item per factory, in factory order, carrying the factory's name,
			// small icon and index.
			foreach (IConversionTypeFactory fac in factories)
				comboBox.Add(new IconComboBoxItem(fac.Name, fac.SmallIcon, fac.Index));


			ConversionTypeComboBoxTreeTableViewEditor oldEditor = new ConversionTypeComboBoxTreeTableViewEditor(comboBox);
			OwnDefaultTextIconFixedChoiceRenderer oldRenderer = new OwnDefaultTextIconFixedChoiceRenderer(230);

			AddColumn(Strings.ColumnType, HorizontalAlignment.Left, oldRenderer, oldEditor, true);

			AddColumn(Strings.ColumnSetting, HorizontalAlignment.Left, new OwnLabelTreeTableViewRenderer(200), TextBoxTreeTableViewEditor.TextBox, false);


			// ConditionList must be filled before the editor and renderer below are built on it.
			CreateConditionEntries();

			FixedChoiceTreeTableViewEditor fixedEditor = new FixedChoiceTreeTableViewEditor(ConditionList);
			// Cells with no chosen condition are drawn as the gray default text "TRUE".
			OwnDefaultTextFixedChoiceRenderer condrenderer = new OwnDefaultTextFixedChoiceRenderer(ConditionList, 150, "TRUE");

			AddColumn(Strings.ColumnCondBase, HorizontalAlignment.Left, condrenderer, fixedEditor, true);
			AddColumn(Strings.ColumnCondValue, HorizontalAlignment.Left, new OwnLabelTreeTableViewRenderer(180), TextBoxTreeTableViewEditor.TextBox, false);

		}


		/// <summary>
		/// Call once after construction; the rows from the conversion object come first and the
		/// empty edit row last.
		/// </summary>
		public void Initialize()
        {
            //-> Get Data from assembly
            FillTableWithObjectValues();
            //Add the edit row at the end
            AddNewEditRow();
        }

		private void CreateConditionEntries()
		{
			// Cleared first, so calling this again does not add the entries twice.
			ConditionList.Clear();
			ConditionList.Add("TRUE");
			ConditionList.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ConditionLanguage"));
			ConditionList.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ConditionVariable"));
		}

        private void FillTableWithObjectValues()
        {
            //-> Get Data from assembly
            List<IUnitConversionBase> Tables = _parentEditor.GetConversionObject(false).ConversionList;

            ConversionTableNode newNode = null;

            //-> add node for each conversion
            foreach (IUnitConversionBase conv in Tables)
            {
                // A conversion without a type gets a node built without a type index.
                if (conv.ConversionType != null)
                {
                    newNode = new ConversionTableNode(this, conv , ParentEditor.GetIndexByConversionType(conv.ConversionType));
                }
                else
                {
                    newNode = new ConversionTableNode(this, conv);
                }
                base.AddRootNode(newNode);
            }
        }

        //add empty node for new conversion
        private void AddNewEditRow()
        {
            ConversionTableNode node = new ConversionTableNode(this);
            base.AddRootNode(node);
        }

		/// <summary>
		/// Keeps the rule that the last root row is an empty edit row: one is added when there are
		/// no rows or when the last row is not empty.
		/// </summary>
		private void EnsureEmptyNode()
		{
			bool bAddEmptyNode = true;
			if (Sentinel.ChildCount > 0)
			{
				ConversionTableNode node = Sentinel.GetChild(Sentinel.ChildCount - 1) as ConversionTableNode;
				bAddEmptyNode = !node.IsEmpty;
			}
			if (bAddEmptyNode)
				AddNewEditRow();
		}

		public UnitConversionEditor ParentEditor
        {
            get { return _parentEditor; }

        }

        //remove conversion object
        public void RemoveConversion(string name)
        {
            ////try to find node with that name
            ITreeTableNode node = FindNodeByName(name);
            if (node != null)
            {
				RemoveRootNode(node);
            }

			// Runs even when no node matched, so the table ends with an edit row afterwards.
			EnsureEmptyNode();
        }


        public void AddConversion(IUnitConversionBase newConversion, int iInsertIndex)
        {
			// Ensures an empty last row exists, so ChildCount - 1 points at it. Example: three
			// conversions plus the empty row give ChildCount 4, so a new conversion with index -1
			// is inserted at 3 and the empty row moves to 4.
			EnsureEmptyNode();
			int index = ParentEditor.GetIndexByConversionType(newConversion.ConversionType);
			//when iInsertIndex < 0 (undefined) -> add before empty node (which isn't part of the "model" anyway), i.e. child count -1
            InsertRootNode((iInsertIndex >= 0) ? iInsertIndex : (Sentinel.ChildCount -1), new ConversionTableNode(this, newConversion, index));
        }

		internal void RefreshConversion(IUnitConversionBase conversion)
		{
			// The conversion must already have a row with this name; that node is updated with the
			// new data and its type index.
			ConversionTableNode node = FindNodeByName(conversion.ConversionName);
			int index = ParentEditor.GetIndexByConversionType(conversion.ConversionType);
			node.Update(conversion, index);
		}
        
        internal void RefreshConversion(string NodeconversionName, string newName)
        {
            // The row is found by its current name and is then given newName.
            ConversionTableNode node = FindNodeByName(NodeconversionName);
            node.UpdateConversionName(newName);
        }

        internal ConversionTableNode FindNodeByName(string name)
        {
            // Linear scan in row order: the first row whose conversion has this name wins, and
            // null means there was no match.
            for (int i = 0; i < Sentinel.ChildCount; i++)
            {
                ConversionTableNode node = Sentinel.GetChild(i) as ConversionTableNode;
                if (node != null)
					if (node.Conversion.ConversionName == name)
					{
						return node;
					}
            }
            return null;
        }

        //event handling

        public event ConversionEventHandler ConversionAdded;

        public event ConversionNameEventHandler ConversionChanged;

        public event ConversionEventHandler ConversionEmptyChanged;

        public event ConversionEventHandler ConversionDeleted;

        public void RaiseConversionChanged(ConversionTableNode node, string Oldname)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            // The view is told about the change before the editor is. An empty row raises
            // ConversionEmptyChanged instead of ConversionChanged.
            RaiseChanged(CreateEventArgs(node));
            if (!node.IsEmpty)
            {
                DoRaiseConversionChanged(node, Oldname);
            }
            else
            {
                DoRaiseEmptyConversionChanged(node);
            }
        }

        public void RaiseConversionAdded(ConversionTableNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            RaiseChanged(CreateEventArgs(node));
            if (ConversionAdded != null)
            {
                ConversionAdded(node);
            }
            // Once the edit row has become a conversion, a new empty row is appended at the end.
            AddNewEditRow();
        }

        public void RaiseConversionDeleted(ConversionTableNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            // Only the event is raised here; this method does not remove the row itself.
            if (ConversionDeleted != null)
            {
                ConversionDeleted(node);
            }
        }

        public void RaiseChangedForView(ConversionTableNode node)
        {
            RaiseChanged(CreateEventArgs(node));
        }

        private void DoRaiseConversionChanged(ConversionTableNode node, string Oldname)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (ConversionChanged != null)
            {
	            ConversionChanged(node, Oldname);
            }
        }

        private void DoRaiseEmptyConversionChanged(ConversionTableNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (ConversionEmptyChanged != null)
            {
                ConversionEmptyChanged(node);
            }
        }

        //creates event args
        private TreeTableModelEventArgs CreateEventArgs(ConversionTableNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Root rows are children of Sentinel, so the event args name it as the parent, with
            // the row's index among those children.
            return new TreeTableModelEventArgs(Sentinel,Sentinel.GetIndex(node), node);
        }

        //liefert node anhand einer id
        internal ConversionTableNode GetNodeByConversionId(int id)
        {
            // Same scan as FindNodeByName but matched on ConversionId; returns null when no row
            // has that id.
            for (int i = 0; i < Sentinel.ChildCount; i++)
            {
                ConversionTableNode node = Sentinel.GetChild(i) as ConversionTableNode;
                if (node != null)
                    if (node.Conversion.ConversionId == id)
                    {
                        return node;
                    }
            }
            return null;
        }

		//liefert die empty row
		internal ConversionTableNode GetEmptyNode()
		{
			// EnsureEmptyNode runs first, so the last child returned is the edit row.
			EnsureEmptyNode();
			return (ConversionTableNode)Sentinel.GetChild(Sentinel.ChildCount - 1);
		}
	}
}
