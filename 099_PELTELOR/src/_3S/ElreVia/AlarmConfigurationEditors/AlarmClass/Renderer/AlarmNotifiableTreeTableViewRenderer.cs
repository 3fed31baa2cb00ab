using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.AlarmConfigurationObjects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Renderer
{
	/// <summary>
	/// Tree table view renderer which can determines the preferred width from another nodes render if the own
	/// node has no preferred width.
	/// </summary>
	internal sealed class AlarmNotifiableTreeTableViewRenderer : ColumnWidthPreservingTreeTableRenderer
	{
		/// <summary>
		/// Represents the preferred width to be set , if a node's preferred width invalid.
		/// </summary>
		private int _iPreferredWidth;
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="iPreferredWidth">
		/// The preferred width to be set , if a node's preferred width invalid.
		/// </param>
		internal AlarmNotifiableTreeTableViewRenderer(int iPreferredWidth)
		: base(false)
		{
			// A negative value disables the fixed fallback width for empty cells.
			_iPreferredWidth = iPreferredWidth;
		} // AlarmNotifiableTreeTableViewRenderer()

		/// <summary>
		/// Gets the preferred width of the passed node's cell for the specified column index.
		/// </summary>
		/// <param name="node">The node whose the preferred width is to be determined.</param>
		/// <param name="nColumnIndex">The column index whose the preferred width is to be determined.</param>
		/// <param name="g">The <see cref="Graphics"/> object to be used to calculate the desired height.</param>
		/// <returns>The preferred width.</returns>
		public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (null != node)
			{
				// A stored column width takes precedence over both the fallback width and
				// measuring the name.
				if (IsStoredColumnWidthAvailable(node, nColumnIndex))
				{
					return base.GetPreferredWidth(node, nColumnIndex, g);
				}

				string stText = null;

				// The cell holds the notifiable object itself, not its text, so the name is read
				// from the object.
				IAlarmNotifiable alarmNotifiable = node.CellValues[nColumnIndex] as IAlarmNotifiable;
				if (null != alarmNotifiable)
				{
					stText = ((IConfigurable) alarmNotifiable).Name;
				}
				
				// Otherwise, the nactive behavior resembles the behavior by which we are calculating the preferred width.
				if (String.IsNullOrEmpty(stText) && 0 <= _iPreferredWidth)
				{
					// Empty rows and unnamed notifiables get the fixed width, e.g. the 100 passed
					// by the notification table.
					return _iPreferredWidth;
				}

				TreeTableView view = node.View;
				if (null != view)
				{
					GetStringFormat(view, nColumnIndex);
					using (Font f = new Font(view.Font, GetFontStyle(node, nColumnIndex)))
					{
						// The text is measured with the cell's font style so that styled names
						// fit. A name measuring 60 pixels without an icon yields 62.
						int iIconWidth = 0;
						Icon icon = (null != alarmNotifiable) ? AlarmNotificationTreeTableModel.DetermineIcon(alarmNotifiable) : null;
						if (null != icon)
						{
							iIconWidth = icon.Size.Width;
						}
						return TextRenderer.MeasureText(stText, f).Width + 2 + iIconWidth; // + 2 represents the margin left and right
					}
				}
			}
			// A null node, or a node without a view, gets a width of zero.
			return 0;
		} // GetPreferredWidth()
	


		/// <summary>
		/// Draws the cell for the specified node and column index.
		/// </summary>
		/// <param name="node">The node whose the cell is to be drawn.</param>
		/// <param name="nColumnIndex">The column index whose the cell is to be drawn.</param>
		/// <param name="g">The graphical surface to be painted on.</param>
		public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			// Unlike GetPreferredWidth, drawing rejects a null node or a node without a view.
			if (null == node)
			{
				throw new ArgumentNullException("node");
			}
			if (null == g)
			{
				throw new ArgumentNullException("g");
			}

			TreeTableView view = node.View;
			if (null == view)
			{
				throw new ArgumentException("The node is not associated with a view.");
			}

			IAlarmNotifiable alarmNotifiable = node.CellValues[nColumnIndex] as IAlarmNotifiable;
			Rectangle rectBounds = node.GetBounds(nColumnIndex, CellBoundsPortion.ContentBox);

			// Empty node...
			if (null == alarmNotifiable)
			{
				SolidBrush brush = new SolidBrush(System.Drawing.Color.DarkGray);
				
				// Display with "grey" to indicate that the row is empty
				string stTruncatedText = ProblemIndicatingTreeTableViewRenderer.GetTruncatedText(Strings.AddNewNotificationActionHint_Text, rectBounds.Width, view.Font);
				// Only the grey hint text is truncated to the cell width. The names of set
				// notifiables are drawn at full length.
				g.DrawString(stTruncatedText, view.Font, brush, rectBounds.Left, rectBounds.Top);
				brush.Dispose();
			}
			else
			{
				// Without an icon the name starts at the left edge of the content box. With an
				// icon, the name is shifted right by the icon's width.
				Icon icon = AlarmNotificationTreeTableModel.DetermineIcon(alarmNotifiable);
				SolidBrush brush = new SolidBrush(view.ForeColor);
				
				if (null == icon)
				{
					g.DrawString(((IConfigurable) alarmNotifiable).Name, view.Font, brush, rectBounds.Left, rectBounds.Top);
				}
				else
				{
					// Draw icon
					Size iconSize = icon.Size;
					g.DrawIcon(icon, rectBounds.Left, rectBounds.Top);

					// Draw name of notifiable
					g.DrawString(((IConfigurable) alarmNotifiable).Name, view.Font, brush, rectBounds.Left + iconSize.Width, rectBounds.Top);
				}
				brush.Dispose();
			}
		} // DrawCell()
	} // AlarmNotifiableTreeTableViewRenderer
}
