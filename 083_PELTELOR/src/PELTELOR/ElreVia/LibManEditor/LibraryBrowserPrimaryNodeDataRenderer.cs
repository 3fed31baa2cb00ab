/*
 * Draws the primary cell of library browser rows from LibraryBrowserPrimaryNodeData. The cell
 * shows the icon, the main text in the node's font style and then the detail text in gray italics.
 * A yellow band marks the first case-insensitive occurrence of HighlightText. GetPreferredWidth
 * uses the same gaps as DrawCell to size the column. A tooltip is needed only when ToolTipText is
 * not blank. One shared Singleton instance exists, so setting HighlightText on it affects every
 * cell it draws.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor {
	class LibraryBrowserPrimaryNodeDataRenderer : ITreeTableViewRenderer2 {
		internal static readonly LibraryBrowserPrimaryNodeDataRenderer Singleton = new LibraryBrowserPrimaryNodeDataRenderer();

		/// <summary>
		/// A no-wrap, ellipsis-trimming layout that also counts trailing spaces; only the width
		/// measurement uses it.
		/// </summary>
		private static readonly StringFormat LEFT_FORMAT;

		static LibraryBrowserPrimaryNodeDataRenderer() {
			LEFT_FORMAT = new StringFormat(StringFormat.GenericTypographic);
			LEFT_FORMAT.Alignment = StringAlignment.Near;
			LEFT_FORMAT.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			LEFT_FORMAT.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			LEFT_FORMAT.LineAlignment = StringAlignment.Center;
			LEFT_FORMAT.Trimming = StringTrimming.EllipsisCharacter;
		}

		/// <summary>
		/// When this is null or empty, nothing is highlighted.
		/// </summary>
		internal string HighlightText { get; set; }

		public bool NeedsTooltip(TreeTableViewNode node, int nColumnIndex) {
			LibraryBrowserPrimaryNodeData data = node.CellValues[nColumnIndex] as LibraryBrowserPrimaryNodeData;
			return (data != null && !string.IsNullOrWhiteSpace(data.ToolTipText));
		}

		public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g) {
			LibraryBrowserPrimaryNodeData data = node.CellValues[nColumnIndex] as LibraryBrowserPrimaryNodeData;
			Rectangle rc = node.GetBounds(nColumnIndex, CellBoundsPortion.PrimaryText);
			if (data != null) {
				if (data.Icon != null) {
					// Centres the small icon vertically, 2 pixels in from the cell's left edge.
					Rectangle rcIcon = new Rectangle(rc.Left + 2, rc.Top + (rc.Height - SystemInformation.SmallIconSize.Height) / 2, SystemInformation.SmallIconSize.Width, SystemInformation.SmallIconSize.Height);
					g.DrawIcon(data.Icon, rcIcon);
				}
				// The icon slot plus 6 pixels is skipped even when there is no icon, so the text
				// lines up across all rows.
				rc.X += SystemInformation.SmallIconSize.Width + 6;
				rc.Width -= SystemInformation.SmallIconSize.Width + 6;

				if (data.Text != null) {
					int textWidth = 0;
					using (Font font = new Font(node.View.Font, data.FontStyle)) {
						// IndexOf finds only the first match, so later occurrences stay unmarked.
						int indexHighlight = string.IsNullOrEmpty(HighlightText) ? -1 : data.Text.IndexOf(HighlightText, StringComparison.OrdinalIgnoreCase);
						if (indexHighlight >= 0) {
							string before = data.Text.Substring(0, indexHighlight), hit = data.Text.Substring(indexHighlight, HighlightText.Length);
							// Wrapping each piece in "<" and ">" and then subtracting the width of
							// "<>" keeps leading and trailing spaces in the measurement. In "Foo
							// Bar" with hit "Bar", this counts the space at the end of "Foo ".
							int widthBefore = TextRenderer.MeasureText("<" + before + ">", font).Width - TextRenderer.MeasureText("<>", font).Width;
							int widthHit = TextRenderer.MeasureText("<" + hit + ">", font).Width - TextRenderer.MeasureText("<>", font).Width;
							Rectangle rcHighlightBack = new Rectangle(rc.X + widthBefore, rc.Y, widthHit, rc.Height);
							// Clipping to the text area stops the band from painting outside the
							// cell when the text is cut off with an ellipsis.
							rcHighlightBack.Intersect(rc);
							g.FillRectangle(Brushes.Yellow, rcHighlightBack);
						}
						TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
						TextRenderer.DrawText(g, data.Text, font, rc, Color.Black, flags);
						// Moves on by the full, unclipped text width, so the detail text may start
						// past the cell edge and not show at all.
						textWidth = TextRenderer.MeasureText(data.Text, font).Width;
					}
					rc.X += textWidth + 12;
					rc.Width -= textWidth + 12;
				}

				if (data.DetailText != null) {
					int detailTextWidth = 0;
					using (Font font = new Font(node.View.Font, FontStyle.Italic)) {
						TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
						TextRenderer.DrawText(g, data.DetailText, font, rc, Color.Gray, flags);
						detailTextWidth = TextRenderer.MeasureText(data.DetailText, font).Width;
					}
					rc.X += detailTextWidth + 12;
					rc.Width -= detailTextWidth + 12;
				}
			}
		}

		public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g) {
			Rectangle rc = node.GetBounds(nColumnIndex, CellBoundsPortion.PrimaryText);
			// Skips the icon slot so that editing starts just after the icon.
			rc.X += SystemInformation.SmallIconSize.Width + 4;
			rc.Width -= SystemInformation.SmallIconSize.Width + 4;
			return rc;
		}

		/// <summary>
		/// Adds the same pieces DrawCell uses: the icon width plus 6, then the text width plus 12,
		/// then the detail width plus 12. With a 16-pixel icon and 100 pixels of text, the result
		/// is 16 + 6 + 100 + 12 = 134.
		/// </summary>
		public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g) {
			LibraryBrowserPrimaryNodeData data = node.CellValues[nColumnIndex] as LibraryBrowserPrimaryNodeData;
			int width = 0;
			if (data != null) {
				width += SystemInformation.SmallIconSize.Width + 6;
				if (data.Text != null) {
					int textWidth = 0;
					using (Font font = new Font(node.View.Font, data.FontStyle)) {
						SizeF textSize = g.MeasureString(data.Text, font, -1, LEFT_FORMAT);
						textWidth = (int)textSize.Width;
					}
					width += textWidth + 12;
				}
				if (data.DetailText != null) {
					int detailTextWidth = 0;
					using (Font font = new Font(node.View.Font, FontStyle.Italic)) {
						detailTextWidth = (int)g.MeasureString(data.DetailText, font, -1, LEFT_FORMAT).Width;
					}
					width += detailTextWidth + 12;
				}
			}
			return width;
		}

		/// <summary>
		/// Gives only the main text and leaves out the detail text. It returns an empty string when
		/// the cell does not hold node data.
		/// </summary>
		public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex) {
			LibraryBrowserPrimaryNodeData data = node.CellValues[nColumnIndex] as LibraryBrowserPrimaryNodeData;
			if (data == null) return string.Empty;
			return data.Text ?? string.Empty;
		}
	}
}
