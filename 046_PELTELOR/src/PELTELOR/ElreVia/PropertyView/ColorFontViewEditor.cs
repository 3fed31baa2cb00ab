/*
 * Edits a ColorFontView cell with an in-cell panel that holds a text box with the font text and a
 * "..." button that opens a FontDialog. BeginEdit builds the panel. It puts the cell value in the
 * text box's Tag and the cell position in the button's Tag. The button handler ends the edit and
 * writes the dialog's font and color directly to the model node. AcceptEdit instead parses the
 * text back into a Font and returns the same ColorFontView object.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.PropertyView
{
	public class ColorFontViewEditor : ITreeTableViewEditor
	{
		#region ITreeTableViewEditor Members

		/// <summary>
		/// Shared instance with no fields of its own; all per-edit state lives in the Tags of the
		/// controls BeginEdit creates.
		/// </summary>
		private static readonly ColorFontViewEditor s_fontEditor = new ColorFontViewEditor();
		
		public static ITreeTableViewEditor ColorFontEditor
		{
			get{ return s_fontEditor; }
		}

		public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			
			
			TreeTableView view = node.View;
			if (view == null)
				throw new ArgumentException("The node is not associated with a view.");
			
			NodeIndexCellData fontNodeData = new NodeIndexCellData(node, nColumnIndex);

            ColorFontView font = (ColorFontView)node.CellValues[nColumnIndex];
			HorizontalAlignment alignment = view.Columns[nColumnIndex].TextAlign;

			Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.CompleteCell);
			Panel panel = new Panel();
			TextBox textBox = new TextBox();
			Button fontButton = new Button();

			panel.Bounds = bounds;

            // Rebuilds the cell's font in points and assigns it back to the cell's own object, so
            // the text shown below is in points.
            font.Font = new Font(font.Font.Name, font.Font.SizeInPoints, font.Font.Style, GraphicsUnit.Point);
			string stText = "...";
			// Button width scales with the view font: a 9-point font gives 27 pixels, and the text
			// box gets the remaining cell width.
			int nButtonWidth = (int)(view.Font.SizeInPoints * 3.0f);
			fontButton.FlatStyle = FlatStyle.Standard;
			fontButton.Text = stText;
			fontButton.Size = new Size(nButtonWidth, bounds.Height);
			fontButton.Location = new Point(bounds.Width-nButtonWidth, 0);
			fontButton.Font = view.Font;
			fontButton.Tag = fontNodeData;
			fontButton.Click += OnFontButtonClick;
			bounds.Width -= nButtonWidth;

			textBox.AutoSize = false;
			textBox.BackColor = view.BackColor;
			textBox.BorderStyle = BorderStyle.FixedSingle;
			textBox.Size = new Size(bounds.Width, bounds.Height);
			textBox.Location = Point.Empty;
			textBox.Font = view.Font;
			textBox.ForeColor = view.ForeColor;
			// With no immediate character, the box shows the current font text fully selected.
			// With a typed character, the box starts with just that character and the caret after
			// it.
			textBox.Text = cImmediate == (char)0 ? ConvertToString(font.Font) : cImmediate.ToString();
			textBox.TextAlign = alignment;
			textBox.Tag = font;

			if (cImmediate == 0)
			{
				textBox.SelectAll();
			}
			else
			{
				textBox.Select(1, 0);
			}

			panel.Controls.Add(textBox);
			panel.Controls.Add(fontButton);

			return panel;
		}

	
		#region Event Handling

		private void OnFontButtonClick(object sender, EventArgs e)
		{
			Button fontButton = sender as Button;

			using (FontDialog fontDialog = new FontDialog())
			{
			fontDialog.ShowColor = true;
			fontDialog.ShowEffects = true;
			
			// The Tag set in BeginEdit carries the node and column; a button without it shows no
			// dialog.
			NodeIndexCellData fontNodeData = fontButton.Tag as NodeIndexCellData;
			if (fontNodeData != null)
			{
				TreeTableView view = fontNodeData.Node.View;
				if (view == null)
					throw new ArgumentException("The node is not associated with a view.");
				
				ITreeTableNode modelNode = view.GetModelNode(fontNodeData.Node);
				if (modelNode == null)
					throw new ArgumentException("The node is not associated to a model node.");

                ColorFontView font = (ColorFontView)fontNodeData.Node.CellValues[fontNodeData.ColumnIndex];

				fontDialog.Font = font.Font;
				fontDialog.Color = font.Color;

				// Ends the in-place edit before showing the dialog, so the chosen font reaches the
				// cell via SetValue rather than through AcceptEdit.
				fontNodeData.Node.EndEdit(fontNodeData.ColumnIndex, true);

				if (fontDialog.ShowDialog(fontButton) == DialogResult.OK)
				{
                    // Converts the dialog's point size to pixels at 96 per inch: 12 points become
                    // 12 * 96 / 72 = 16 pixels.
                    font.Font = new Font(fontDialog.Font.Name, fontDialog.Font.Size * 96 / 72, fontDialog.Font.Style, GraphicsUnit.Pixel);
                    font.FontName = fontDialog.Font.Name;
                    font.Color = fontDialog.Color;
					modelNode.SetValue(fontNodeData.ColumnIndex, font);
				}

			}
			}
		}
		#endregion
		/// <summary>
		/// Returns null for a null value or when the value's converter cannot produce a string.
		/// </summary>
		protected virtual string ConvertToString(object value)
		{
            if (value != null)
            {
                TypeConverter converter = TypeDescriptor.GetConverter(value);
                if (converter != null && converter.CanConvertTo(typeof(string)))
                {
                    return converter.ConvertToString(value);
                }
            }
            return null;
		}

        /// <summary>
        /// Returns null for null text or when the type's converter cannot read strings.
        /// </summary>
        protected virtual object ConvertFromString(string stText, Type type)
		{
			if (stText != null)
			{
				TypeConverter converter = TypeDescriptor.GetConverter(type);
				if (converter != null && converter.CanConvertFrom(typeof(string)))
				{
					return converter.ConvertFromString(stText);
				}
			}
			return null;
		}
		public object AcceptEdit(TreeTableViewNode node, Control control)
		{
			// Expects the panel from BeginEdit, whose first child is the text box; any other
			// control yields null.
			if (control.Controls.Count > 0)
			{
				TextBox textBox = control.Controls[0] as TextBox;
				if (textBox != null)
				{
                    ColorFontView font = (ColorFontView)textBox.Tag;
					Font originalFont = font.Font;
					Font convertedFont = (Font)ConvertFromString(textBox.Text, originalFont.GetType());
					// A null result, from null text or no usable converter, keeps the font already
					// stored in the cell object.
					if (convertedFont == null)
						convertedFont = originalFont;
                    // Same point-to-pixel scaling as the dialog path: a parsed 9-point font
                    // becomes 12 pixels.
                    font.Font = new Font(convertedFont.Name, convertedFont.Size * 96 / 72, convertedFont.Style, GraphicsUnit.Pixel);
                    font.FontName = convertedFont.Name;
                    return font;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns false, so a single click does not start editing this cell.
		/// </summary>
		public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
		{
			return false;
		}

		#endregion
	}
}
