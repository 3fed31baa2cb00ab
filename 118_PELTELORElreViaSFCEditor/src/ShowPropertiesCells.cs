/*
 * Supplies the cell data, renderers and editors for a tree table whose rows carry a label and a
 * check box. The label renderer draws category rows in bold. The check box renderer draws a box
 * from the cell's value and leaves fixed cells blank and unclickable. The check box editor swaps
 * the old cell value for a new one with the opposite checked state in a single click. It does this
 * by carrying the old value through the temporary control's Tag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// The label of a row of the "show properties" table; class and category rows are drawn bold.
	/// </summary>
	internal class MyIconLabelTreeTableViewCellData : IconLabelTreeTableViewCellData
	{
		private bool _bCategory;

		public MyIconLabelTreeTableViewCellData(Image image, string stLabel, bool bCategory)
			: base(image, stLabel)
		{
			_bCategory = bCategory;
		}

		public bool Category
		{
			get { return _bCategory; }
		}
	}

	internal class MyIconLabelTreeTableViewRenderer : IconLabelTreeTableViewRenderer
	{
		/// <summary>
		/// Hides the base's shared instance, so code reaching it through this type gets the
		/// renderer that bolds category rows.
		/// </summary>
		public static new readonly MyIconLabelTreeTableViewRenderer NormalString = new MyIconLabelTreeTableViewRenderer();

		public MyIconLabelTreeTableViewRenderer()
			: base(false)
		{
		}

		protected override FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
		{
			// The "as" cast yields null for any other kind of cell value, which falls back to the
			// base font style.
			MyIconLabelTreeTableViewCellData data = node.CellValues[nColumnIndex] as MyIconLabelTreeTableViewCellData;
			return data != null && data.Category ? FontStyle.Bold : base.GetFontStyle(node, nColumnIndex);
		}
	}

	internal class MyIconTextBoxTreeTableViewEditor : IconTextBoxTreeTableViewEditor
	{
		/// <summary>
		/// Hides the base's shared instance, so this type exposes its own.
		/// </summary>
		public static new readonly MyIconTextBoxTreeTableViewEditor TextBox = new MyIconTextBoxTreeTableViewEditor();
	}

	/// <summary>
	/// A check box cell of the "show properties" table. A fixed cell (of a class or category row) is
	/// not drawn and not edited.
	/// </summary>
	internal class MyCheckBoxTreeTableViewCellData
	{
		private bool _bChecked;
		private bool _bFixed;
		private bool _bCategory;

		public MyCheckBoxTreeTableViewCellData(bool bChecked, bool bFixed, bool bCategory)
		{
			_bChecked = bChecked;
			_bFixed = bFixed;
			_bCategory = bCategory;
		}

		public bool Checked
		{
			get { return _bChecked; }
		}

		public bool Fixed
		{
			get { return _bFixed; }
		}

		public bool Category
		{
			get { return _bCategory; }
		}

		public override string ToString()
		{
			// A fixed cell shows as empty text, so class and category rows show nothing; a checked
			// free cell shows "[x]".
			return _bFixed ? string.Empty : (_bChecked ? "[x]" : "[ ]");
		}
	}

	internal class MyCheckBoxTreeTableViewRenderer : ITreeTableViewRenderer
	{
		public static readonly MyCheckBoxTreeTableViewRenderer CheckBox = new MyCheckBoxTreeTableViewRenderer();

		private const int BOX_SIZE = 13;

		private static MyCheckBoxTreeTableViewCellData GetData(TreeTableViewNode node, int nColumnIndex)
		{
			return node.CellValues[nColumnIndex] as MyCheckBoxTreeTableViewCellData;
		}

		public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			// Adds 2 pixels on each side of the 13-pixel box, giving 17.
			return BOX_SIZE + 4;
		}

		public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			MyCheckBoxTreeTableViewCellData data = GetData(node, nColumnIndex);
			// An empty rectangle leaves no clickable area for fixed cells or for foreign values.
			return data == null || data.Fixed ? Rectangle.Empty : new Rectangle(2, 1, BOX_SIZE, BOX_SIZE);
		}

		public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			MyCheckBoxTreeTableViewCellData data = GetData(node, nColumnIndex);
			if (data == null || data.Fixed)
				return;
			Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Content);
			// Centres the box vertically in the cell; for a content height of 19, the top is Y +
			// 3.
			ControlPaint.DrawCheckBox(g, bounds.X + 2, bounds.Y + (bounds.Height - BOX_SIZE) / 2, BOX_SIZE, BOX_SIZE, data.Checked ? ButtonState.Checked : ButtonState.Normal);
		}

		public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			MyCheckBoxTreeTableViewCellData data = GetData(node, nColumnIndex);
			return data != null ? data.ToString() : string.Empty;
		}
	}

	/// <summary>
	/// Toggles a check box cell with one click; fixed cells are not edited.
	/// </summary>
	internal class MyCheckBoxTreeTableViewEditor : ITreeTableViewEditor
	{
		public static readonly MyCheckBoxTreeTableViewEditor CheckBox = new MyCheckBoxTreeTableViewEditor();

		public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			MyCheckBoxTreeTableViewCellData data = node.CellValues[nColumnIndex] as MyCheckBoxTreeTableViewCellData;
			if (data == null || data.Fixed)
				return null;
			System.Windows.Forms.CheckBox checkBox = new System.Windows.Forms.CheckBox();
			// The control already holds the toggled value, and bEditComplete is set, so a click
			// flips the box without further input.
			checkBox.Checked = !data.Checked;
			// The old value travels in Tag so that AcceptEdit can keep its Category flag.
			checkBox.Tag = data;
			bEditComplete = true;
			return checkBox;
		}

		public object AcceptEdit(TreeTableViewNode node, Control control)
		{
			MyCheckBoxTreeTableViewCellData data = control.Tag as MyCheckBoxTreeTableViewCellData;
			// The result is never fixed, and Category is false when Tag holds no cell data; the
			// cast expects the CheckBox made by BeginEdit.
			return new MyCheckBoxTreeTableViewCellData(((System.Windows.Forms.CheckBox)control).Checked, false, data != null && data.Category);
		}

		public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
		{
			return true;
		}
	}
}
