using System;
using System.Drawing;

using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.ResourceEditor
{
	//------------------------------------------------------------------------------
	// Name:		NetworkNodeRenderer
	// Description:	Renders network nodes in a network model.
	//
	//
	// Parameters:
	//	-
	public class NetworkNodeRenderer : ITreeTableViewRenderer
	{
		#region Operations
		// For GetPreferredWidth(..)
		private static readonly StringFormat STRING_FORMAT;

		#region Constructor
		/// <summary>
		/// Typographic format with no wrapping. Trailing spaces are measured, the text is centred
		/// vertically, trimmed with an ellipsis, and '&amp;' is shown literally.
		/// </summary>
		static NetworkNodeRenderer()
		{
			STRING_FORMAT = new StringFormat(StringFormat.GenericTypographic);
			STRING_FORMAT.Alignment = StringAlignment.Near;
			STRING_FORMAT.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			STRING_FORMAT.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			STRING_FORMAT.LineAlignment = StringAlignment.Center;
			STRING_FORMAT.Trimming = StringTrimming.EllipsisCharacter;
		}
		#endregion Constructor

		private ResourceEditorForm _resourceEditorForm;

		public NetworkNodeRenderer(ResourceEditorForm resourceEditorForm)
		{
			_resourceEditorForm = resourceEditorForm;
		}

		//------------------------------------------------------------------------------
		// Name:		GetPreferredWidth
		// Description:	Returns the preferred width for the specified cell.
		//
		//
		// Parameters:
		//	[in]	node		The node which contains the cell.
		//	[in]	nColumnIndex	The column index of the cell.
		//	[in]	g		The graphics object of the TreeTableView.
		// Return value:
		//	The preferred widht of the cell.
		public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			// Width is text width plus icon width plus 6. For example, a 60 px label with a 16 px
			// icon gives 82. The cell value must be NetworkNodeData.
			if(node == null)
				throw new ArgumentNullException("node");

			if(g == null)
				throw new ArgumentNullException("g");

			// Get the view.
			TreeTableView view = node.View;
			if(view == null)
				throw new ArgumentException("The node is not associated with a view.");

			// Calculate the width of the string.
			NetworkNodeData data = node.CellValues[nColumnIndex] as NetworkNodeData;
			FontStyle style = data.FontStyle;

			int nWidth;
			// A font is created for each call, in the node's style, and disposed after measuring.
			using(Font f = new Font(view.Font, style))
				nWidth = (int) g.MeasureString(data.Label, f, -1, STRING_FORMAT).Width + GetIcon(data).Width + 6;

			return nWidth;
		}

		//------------------------------------------------------------------------------
		// Name:		GetEditableArea
		// Description:	Returns the area of the cell to show the editor.
		//
		//
		// Parameters:
		//	[in]	node		The node which contains the cell.
		//	[in]	nColumnIndex	The column index of the cell.
		//	[in]	g		The graphics object of the TreeTableView.
		// Return value:
		//	The area of the cell to show the editor.
		public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if(node == null)
				throw new ArgumentNullException("node");

			NetworkNodeData data = node.CellValues[nColumnIndex] as NetworkNodeData;

			// Construct a rectangle by removing the area already taken up by the icon and the edges.
			int nIconWidth = data != null ? GetIcon(data).Width : 0;
			Rectangle rect = node.GetBounds(nColumnIndex, CellBoundsPortion.Cell);
			// The editor starts 4 px past the icon. For example, with a 16 px icon and a cell at
			// x=100 that is 200 wide, the editor is at x=120 and 180 wide.
			rect.X += nIconWidth + 4;
			rect.Width -= nIconWidth + 4;

			return rect;
		}

		//------------------------------------------------------------------------------
		// Name:		DrawCell
		// Description:	Draws the specified cell to the specified graphics object.
		//
		//
		// Parameters:
		//	[in]	node		The node which contains the cell to be rendered.
		//	[in]	nColumnIndex	The column index of the cell to be rendered.
		//	[in]	g		The graphics object to render to.
		// Return value:
		//	-
		public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if(node == null)
				throw new ArgumentNullException("node");

			if(g == null)
				throw new ArgumentNullException("g");

			// Get the view.
			TreeTableView view = node.View;
			if(view == null)
				throw new ArgumentException("The node is not associated with a view.");

			// Get the value to render.
			NetworkNodeData data = node.CellValues[nColumnIndex] as NetworkNodeData;
			Rectangle rect = node.GetBounds(nColumnIndex, CellBoundsPortion.Cell);

			// A cell without NetworkNodeData draws nothing.
			if(data != null)
			{
				// Draw the icon.
				Rectangle recIcon = new Rectangle(rect.Left + 2, rect.Top + (rect.Height - GetIcon(data).Height) / 2,
					this.GetIcon(data).Width, this.GetIcon(data).Height);

				Image icon = this.GetIcon(data);
				g.DrawImage(icon, recIcon);

				// Construct a rectangle by removing the area already taken up by the icon.
				rect.X += icon.Width + 6;
				rect.Width -= icon.Width + 6;

				// Draw the string.
				FontStyle style = data.FontStyle;
				using(Brush b = new SolidBrush(view.ForeColor))
					using(Font f = new Font(view.Font, style))
						g.DrawString(data.Label, f, b, rect, STRING_FORMAT);
			}
			
	 	}

		//------------------------------------------------------------------------------
		// Name:		GetStringRepresentation
		// Description:	Returns the string representation of the node.
		//
		//
		// Parameters:
		//	[in]	node		The node whose string representation is to be returned.
		//	[in]	nColumnIndex	The column index of the cell whose string representation is to be returned.
		// Return value:
		//	The string representation of the node.
		public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			if(node == null)
				throw new ArgumentNullException("node");

			// Always return the node name of the gateway, ignoring the column index.
			NetworkNodeData data = node.CellValues[nColumnIndex] as NetworkNodeData;
			if(data == null)
				return string.Empty;

			return data.TreeString;
		}

		protected System.Drawing.Image GetIcon(NetworkNodeData data)
		{
			// The index is looked up in the form's network image list.
			return _resourceEditorForm.GetNetworkImage(data.nImageIndex);
		}
		#endregion
	}

	/// <summary>
	/// Immutable cell value. Label is drawn, and TreeString is the text representation.
	/// </summary>
	public class NetworkNodeData
	{
		private string _stTreeString;
		private string _stLabel;
		private FontStyle _fontStyle;
		private int _nImageIndex;

		public NetworkNodeData(string stTreeString, string stLabel, FontStyle fontStyle, int nImageIndex)
		{
			_stLabel = stLabel;
			_stTreeString = stTreeString;
			_fontStyle = fontStyle;
			_nImageIndex = nImageIndex;
		}

		public string Label
		{
			get { return _stLabel; }
		}

		public string TreeString
		{
			get { return _stTreeString; }
		}

		public FontStyle FontStyle
		{
			get { return _fontStyle; }
		}

		public int nImageIndex
		{
			get { return _nImageIndex; }
		}
	}
}
