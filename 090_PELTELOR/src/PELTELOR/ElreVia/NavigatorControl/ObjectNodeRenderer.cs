/*
 * Measures, lays out and draws navigator object cells: a checkbox, decorating icons, the object
 * icon, the text and, while the node is hovered, action buttons at the right. GetCellAreas lays
 * these out left to right within the cell bounds, and both DrawCell and GetEditableArea call it,
 * so painting and in-place editing use the same rectangles. An optional external renderer can
 * adjust the width and editable area or replace the drawing. A highlight delegate can supply a
 * substring to mark in yellow, and hover state comes from the shared tracker.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.NavigatorControl
{
	/// <summary>
	/// Renderer for ObjectNodes
	/// </summary>
	internal class ObjectNodeRenderer : ITreeTableViewRenderer
	{
		/// <summary>
		/// Set only by the first constructor, so highlighting is off whenever an external renderer
		/// is used.
		/// </summary>
		private Func<string> _highlightSubstringDelegate;
		private INavigatorControlObjectNodeRenderer _externalRenderer;
		private object _renderingCallbackData;
		private IHoveredNodeTracker _hoveredNodeTracker;

		static readonly StringFormat STRING_FORMAT;
		static readonly Image IMAGE_CHECKED;
		static readonly Image IMAGE_UNCHECKED;
		static ObjectNodeRenderer()
		{
			STRING_FORMAT = new StringFormat(StringFormat.GenericDefault);
			STRING_FORMAT.Alignment = StringAlignment.Near;
			STRING_FORMAT.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			STRING_FORMAT.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			STRING_FORMAT.LineAlignment = StringAlignment.Center;
			STRING_FORMAT.Trimming = StringTrimming.EllipsisCharacter;

			// The checkbox bitmaps are loaded once for all instances; the checked image's size
			// sets the checkbox slot in both measurement and layout.
			IMAGE_CHECKED = Utilities.ResourceHelper.LoadBitmap(typeof(ObjectNodeRenderer),
				"PELTELOR.ElreVia.NavigatorControl.Resources.Checked.bmp", Point.Empty);
			IMAGE_UNCHECKED = Utilities.ResourceHelper.LoadBitmap(typeof(ObjectNodeRenderer),
				"PELTELOR.ElreVia.NavigatorControl.Resources.Unchecked.bmp", Point.Empty);
		}

		internal ObjectNodeRenderer(Func<string> highlightSubstringDelegate, IHoveredNodeTracker hoveredNodeTracker)
		{
			_highlightSubstringDelegate = highlightSubstringDelegate;
			_hoveredNodeTracker = hoveredNodeTracker;
		}

		/// <summary>
		/// The callback data is passed unchanged to each call into the external renderer.
		/// </summary>
		internal ObjectNodeRenderer(INavigatorControlObjectNodeRenderer externalRenderer, object renderingCallbackData, IHoveredNodeTracker hoveredNodeTracker)
		{
			_externalRenderer = externalRenderer;
			_renderingCallbackData = renderingCallbackData;
			_hoveredNodeTracker = hoveredNodeTracker;
		}

		public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null) throw new ArgumentNullException("node");
			if (g == null) throw new ArgumentNullException("g");

			TreeTableView v = node.View;
			if (v == null) throw new ArgumentException("The node is not associated with a view.");

			INavigatorControlObjectNodeData data = node.CellValues[nColumnIndex] as INavigatorControlObjectNodeData;
			// The width starts from the icon plus a 4-pixel border and then adds the text,
			// measured in the node's font style.
			int nWidth = data.Icon.Width + /* icon right border */ 4;
			using (Font f = new Font(v.Font, data.FontStyle))
				nWidth += TextRenderer.MeasureText(data.Text, f).Width;
			if (data.DecoratingIcons != null)
				foreach (Icon iconCur in data.DecoratingIcons)
					if (iconCur != null) nWidth += iconCur.Width;
			if (data.Checkable)
				nWidth += IMAGE_CHECKED.Width;
			// Action buttons are counted whether or not the node is hovered, unlike in layout. The
			// leading 4 is added even if every entry is null, the trailing 4 only if at least one
			// icon exists: a 16-pixel icon, 60-pixel text and one 16-pixel button give
			// 16+4+60+4+16+4 = 104.
			if (data.ActionButtonIcons != null)
			{
				nWidth += 4;
				bool bIconFound = false;
				foreach (Icon iconCur in data.ActionButtonIcons)
				{
					if (iconCur == null) continue;
					nWidth += iconCur.Width;
					bIconFound = true;
				}
				if (bIconFound) nWidth += 4;
			}
			// The external renderer receives the computed width, and its return value replaces it.
			if (_externalRenderer != null) nWidth = _externalRenderer.GetPreferredWidth(g, data, nWidth, _renderingCallbackData);
			return nWidth;
		}

		/// <summary>
		/// Calculates the rectangles of the various areas of the cell
		/// </summary>
		/// <param name="node">The node for whose cell to calculate the areas for.</param>
		/// <param name="hoveredNodeTracker">Tracker for nodes that are currently under the mouse cursor.</param>
		/// <param name="rectCheck">The checkbox area (or empty rectangle if none).</param>
		/// <param name="rectsDecoratingIcons">The decorating icon areas (empty rectangles where missing).</param>
		/// <param name="rectIcon">The icon area (or empty rectangle if none).</param>
		/// <param name="rectText">The text area (or empty rectangle if none).</param>
		/// <param name="rectEditableArea">The edit area (or empty rectangle if none).</param>
		/// <param name="rectsActionButtons">The areas of the action buttons (empty rectangles where missing, or empty array if not visible).</param>
		public static void GetCellAreas(TreeTableViewNode node, IHoveredNodeTracker hoveredNodeTracker, out Rectangle rectCheck, out Rectangle[] rectsDecoratingIcons,
			out Rectangle rectIcon, out Rectangle rectText, out Rectangle rectEditableArea, out Rectangle[] rectsActionButtons)
		{
			// Gap kept on the left of the action button group and again between the buttons and
			// the text.
			const int ACTION_BUTTON_ICONS_OVERLAP_WIDTH = 4;

			// Always reads column 0 and its bounds, whichever column the caller is handling.
			INavigatorControlObjectNodeData data = node.CellValues[0] as INavigatorControlObjectNodeData;
			Rectangle rectRest = node.GetBounds(0, CellBoundsPortion.All);

			// A slot is placed only if the remaining width can hold it; otherwise its rectangle is
			// Rectangle.Empty and no space is consumed.
			if (data.Checkable && rectRest.Width >= IMAGE_CHECKED.Width)
			{
				// Centers vertically: a 20-pixel row and a 13-pixel image give Top + 3.
				rectCheck = new Rectangle(
					rectRest.Left,
					rectRest.Top + (rectRest.Height - IMAGE_CHECKED.Height) / 2,
					IMAGE_CHECKED.Width,
					IMAGE_CHECKED.Height
				);
				rectRest.X += IMAGE_CHECKED.Width;
				rectRest.Width -= IMAGE_CHECKED.Width;
			}
			else
				rectCheck = Rectangle.Empty;
			if (data.DecoratingIcons != null)
			{
				rectsDecoratingIcons = new Rectangle[data.DecoratingIcons.Length];
				for (int i = 0; i < data.DecoratingIcons.Length; i++)
				{
					// Decorating icons need strictly more width than the icon, while the checkbox,
					// main icon and buttons accept an exact fit.
					if (data.DecoratingIcons[i] != null && rectRest.Width > data.DecoratingIcons[i].Width)
					{
						rectsDecoratingIcons[i] = new Rectangle(
							rectRest.Left,
							rectRest.Top + (rectRest.Height - data.DecoratingIcons[i].Height) / 2,
							data.DecoratingIcons[i].Width,
							data.DecoratingIcons[i].Height
						);
						rectRest.X += data.DecoratingIcons[i].Width;
						rectRest.Width -= data.DecoratingIcons[i].Width;
					}
					else
						rectsDecoratingIcons[i] = Rectangle.Empty;
				}
			}
			else
				rectsDecoratingIcons = new Rectangle[0];
			if (data.Icon != null && rectRest.Width >= data.Icon.Width)
			{
				rectIcon = new Rectangle(
					rectRest.Left,
					rectRest.Top + (rectRest.Height - data.Icon.Height) / 2,
					data.Icon.Width,
					data.Icon.Height
				);
				rectRest.X += data.Icon.Width + /* 6 = icon right border (4) + text left border (2) */ 6;
				rectRest.Width -= data.Icon.Width + /* 6 = icon right border (4) + text left border (2) */ 6;
			}
			else
				rectIcon = Rectangle.Empty;
			// Buttons are laid out only while hovered, packed from the right, last icon first, so
			// on screen they keep array order left to right.
			if ((GetObjectNodeState(node, hoveredNodeTracker) & NavigatorControlObjectNodeState.Hovered) != 0 && data.ActionButtonIcons != null)
			{
				// Clips the remaining area to the view's width so that buttons stay inside the
				// visible part of a wide cell.
				if (rectRest.Right > node.View.Width) rectRest.Width -= rectRest.Right - node.View.Width;
				rectRest.Width -= ACTION_BUTTON_ICONS_OVERLAP_WIDTH;
				bool bOneRectSet = false;
				rectsActionButtons = new Rectangle[data.ActionButtonIcons.Length];
				for (int i = data.ActionButtonIcons.Length - 1; i >= 0; i--)
				{
					if (data.ActionButtonIcons[i] != null && rectRest.Width >= data.ActionButtonIcons[i].Width)
					{
						rectsActionButtons[i] = new Rectangle(
							rectRest.Left + rectRest.Width - data.ActionButtonIcons[i].Width,
							rectRest.Top + (rectRest.Height - data.ActionButtonIcons[i].Height) / 2,
							data.ActionButtonIcons[i].Width,
							data.ActionButtonIcons[i].Height
						);
						rectRest.Width -= data.ActionButtonIcons[i].Width;
						bOneRectSet = true;
					}
					else
						rectsActionButtons[i] = Rectangle.Empty;
				}
				// The second gap, between text and buttons, is taken only if at least one button
				// was placed.
				if (bOneRectSet) rectRest.Width -= ACTION_BUTTON_ICONS_OVERLAP_WIDTH;
			}
			else
				rectsActionButtons = new Rectangle[0];
			// The editable area reaches 3 pixels left of the text, into the gap after the icon;
			// with no width left, both areas are empty.
			if (rectRest.Width > 0)
			{
				rectEditableArea = rectRest;
				rectEditableArea.X -= 3;
				rectEditableArea.Width += 3;
				rectText = rectRest;
			}
			else
			{
				rectEditableArea = Rectangle.Empty;
				rectText = Rectangle.Empty;
			}
		}

		/// <summary>
		/// Uses the shared layout. An external renderer receives the full cell bounds, the node
		/// state and the default area, and its result replaces the default.
		/// </summary>
		public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null) throw new ArgumentNullException("node");

			Rectangle rectCheck, rectIcon, rectText, rectEditableArea;
			Rectangle[] rectsDecoratingIcons, rectsActionButtons;
			GetCellAreas(node, _hoveredNodeTracker, out rectCheck, out rectsDecoratingIcons, out rectIcon, out rectText, out rectEditableArea, out rectsActionButtons);
			if (_externalRenderer != null)
				rectEditableArea = _externalRenderer.GetEditableArea(g, node.GetBounds(nColumnIndex, CellBoundsPortion.All), GetObjectNodeState(node, _hoveredNodeTracker), node.CellValues[nColumnIndex] as INavigatorControlObjectNodeData, rectEditableArea, _renderingCallbackData);
			return rectEditableArea;
		}

		public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null) throw new ArgumentNullException("node");
			if (g == null) throw new ArgumentNullException("g");

			TreeTableView v = node.View;
			if (v == null) throw new ArgumentException("The node is not associated with a view.");

			// Ignore columns that have no cell value
			if (nColumnIndex >= node.CellValues.Count) return;

			INavigatorControlObjectNodeData data = node.CellValues[nColumnIndex] as INavigatorControlObjectNodeData;

			Rectangle rectCheck, rectIcon, rectText, rectEditableArea;
			Rectangle[] rectsDecoratingIcons, rectsActionButtons;
			GetCellAreas(node, _hoveredNodeTracker, out rectCheck, out rectsDecoratingIcons, out rectIcon, out rectText, out rectEditableArea, out rectsActionButtons);
			// When the external renderer returns true, all default drawing is skipped; a cell
			// without object data is never drawn here.
			bool bSkipDefaultRendering = false;
			if (data != null && _externalRenderer != null)
				bSkipDefaultRendering = _externalRenderer.DrawCell(g, node.GetBounds(nColumnIndex, CellBoundsPortion.All), GetObjectNodeState(node, _hoveredNodeTracker), data, _renderingCallbackData);
			if (bSkipDefaultRendering || data == null) return;
			// Checkbox
			if (data.Checkable)
				g.DrawImageUnscaled(data.Checked ? IMAGE_CHECKED : IMAGE_UNCHECKED, rectCheck);
			// Overlay icons
			if (data.DecoratingIcons != null)
				for (int i = 0; i < data.DecoratingIcons.Length; i++) if (data.DecoratingIcons[i] != null)
					g.DrawIcon(data.DecoratingIcons[i], rectsDecoratingIcons[i]);
			// Icon
			if (data.Icon != null)
				g.DrawImage(data.Icon, rectIcon);
			// Action Buttons
			if ((GetObjectNodeState(node, _hoveredNodeTracker) & NavigatorControlObjectNodeState.Hovered) != 0 && data.ActionButtonIcons != null)
				for (int i = 0; i < data.ActionButtonIcons.Length; i++)
					if (data.ActionButtonIcons[i] != null)
						g.DrawIcon(data.ActionButtonIcons[i], rectsActionButtons[i]);
			// Draw background color
			using (Brush br = new SolidBrush(data.BackColor))
				g.FillRectangle(br, rectText);
			// Draw text with text color
			TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
			// The substring is fetched on every draw and matched case-insensitively at its first
			// occurrence.
			string strSubstring = _highlightSubstringDelegate != null ? _highlightSubstringDelegate() : null;
			int iSubstringBegin = !String.IsNullOrEmpty(strSubstring) ? data.Text.IndexOf(strSubstring, StringComparison.OrdinalIgnoreCase) : -1;
			using (Font f = new Font(v.Font, data.FontStyle))
			{
				if (iSubstringBegin >= 0)
				{
					string strPrefix = data.Text.Substring(0, iSubstringBegin), strMiddle = data.Text.Substring(iSubstringBegin, strSubstring.Length);
					int iStartOffset, iWidth;
					// Each width is measured between angle brackets and the width of "<>" is
					// subtracted, so padding cancels out and spaces at the ends count. Measuring
					// "<ab>" at 30 and "<>" at 14 gives an offset of 16.
					iStartOffset = TextRenderer.MeasureText("<" + strPrefix + ">", f).Width - TextRenderer.MeasureText("<>", f).Width;
					iWidth = TextRenderer.MeasureText("<" + strMiddle + ">", f).Width - TextRenderer.MeasureText("<>", f).Width;
					// The highlight is painted over the background fill and before the text, so
					// the text draws on top of it.
					g.FillRectangle(Brushes.Yellow, new Rectangle(rectText.X + iStartOffset, rectText.Y, iWidth, rectText.Height));
				}
				TextRenderer.DrawText(g, data.Text, f, rectText, data.ForeColor, flags);
			}
		}

		public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			if (node == null) throw new ArgumentNullException("node");

			INavigatorControlObjectNodeData data = node.CellValues[nColumnIndex] as INavigatorControlObjectNodeData;
			if (data == null) return String.Empty;
			return data.Text;
		}

		/// <summary>
		/// Builds a flag set from focus, selection and hover; hover is found by matching the
		/// tracker's node against the model node behind this view node.
		/// </summary>
		public static NavigatorControlObjectNodeState GetObjectNodeState(TreeTableViewNode node, IHoveredNodeTracker hoveredNodeTracker)
		{
			NavigatorControlObjectNodeState state = NavigatorControlObjectNodeState.Normal;
			if (node.Focused) state |= NavigatorControlObjectNodeState.Focused;
			if (node.Selected) state |= NavigatorControlObjectNodeState.Selected;
			// A null tracker or a node without a view never reports Hovered, which also hides the
			// action buttons.
			if (hoveredNodeTracker != null && node.View != null && hoveredNodeTracker.HoveredNode == node.View.GetModelNode(node)) state |= NavigatorControlObjectNodeState.Hovered;
			return state;
		}
	}
}
