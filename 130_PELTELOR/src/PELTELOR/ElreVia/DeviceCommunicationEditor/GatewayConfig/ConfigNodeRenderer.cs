/*
 * Draws the cells of the two-column gateway configuration tree and sizes them, using the
 * ConfigNodeData snapshot that a ConfigNode supplies as its cell value. The interface column shows
 * an icon and the ID for nets and dummies: bold for real nets, gray for dummies. Settings are
 * shown as indented plain text. The setting column shows the Setting text. Preferred widths, the
 * editable area and the plain-text form of each cell all depend on the node type and column in the
 * same way, and one static StringFormat is shared by all of them for single-line, vertically
 * centred text trimmed with an ellipsis.
 */
using PELTELOR.ElreVia.Controls.Controls;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
	public class ConfigNodeRenderer : ITreeTableViewRenderer
	{
		static readonly StringFormat STRING_FORMAT;

		/// <summary>
		/// Built once in the static constructor and shared by every renderer instance;
		/// GenericTypographic with NoWrap keeps text on one line, and HotkeyPrefix.None keeps an
		/// ampersand in an ID from being treated as a mnemonic.
		/// </summary>
		static ConfigNodeRenderer()
		{
			STRING_FORMAT = new StringFormat(StringFormat.GenericTypographic);
			STRING_FORMAT.Alignment = StringAlignment.Near;
			STRING_FORMAT.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			STRING_FORMAT.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			STRING_FORMAT.LineAlignment = StringAlignment.Center;
			STRING_FORMAT.Trimming = StringTrimming.EllipsisCharacter;
		}
		#region ITreeTableViewRenderer Member

		/// <summary>
		/// Net rows ask for a fixed 200 in the interface column and 0 in the setting column. Other
		/// rows ask for their measured text width plus 4, which matches the 4-pixel indent in
		/// DrawCell.
		/// </summary>
		public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null) throw new System.ArgumentNullException("node");
			if (g == null) throw new System.ArgumentNullException("g");

			TreeTableView treeTableView = node.View;
			if (treeTableView == null) throw new System.ArgumentException("The node is not associated with a view.");

			ConfigNodeData data = node.CellValues[Helper.COLUMN_INTERFACE] as ConfigNodeData;
			
			// LONG COLUMN
			if(data.ConfigType == ConfigNodeType.MainNet || data.ConfigType == ConfigNodeType.SubNet )
			{
				if(nColumnIndex == Helper.COLUMN_INTERFACE)
					return 200;
				return 0;
			}
			// INTERFACE COLUMN
			if(nColumnIndex == Helper.COLUMN_INTERFACE) 
			{
				using(Font font = new Font(treeTableView.Font, FontStyle.Regular))
				return TextRenderer.MeasureText(data.ID, font, Size.Empty, TextFormatFlags.NoPrefix).Width +4;
			}
			else //SETTING COLUMN
			{
				using(Font font = new Font(treeTableView.Font, FontStyle.Regular))
				return TextRenderer.MeasureText(data.Setting, font).Width+4;
			}
		}

		/// <summary>
		/// Only the setting column of a Setting row gets an editable area. The bounds are moved
		/// right by 4 so the editor lines up with the text drawn by DrawCell; every other cell
		/// returns an empty rectangle.
		/// </summary>
		public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null) throw new System.ArgumentNullException("node");

			if(nColumnIndex == Helper.COLUMN_INTERFACE)
				return new Rectangle(0,0,0,0); //not editable
			
			ConfigNodeData data = node.CellValues[Helper.COLUMN_INTERFACE] as ConfigNodeData;

			if(data.ConfigType != ConfigNodeType.Setting) 
				return new Rectangle(0,0,0,0);
			
			Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.GraphicArea|CellBoundsPortion.LabelArea);
			
			bounds.X += 4;
			bounds.Width -= 4;
			
			
			return bounds;
		}

		public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null) throw new System.ArgumentNullException("node");
			if (g == null) throw new System.ArgumentNullException("g");

			TreeTableView treeTableView = node.View;
			if (treeTableView == null) throw new System.ArgumentException("The node is not associated with a view.");

			// Data for both columns comes from the first column's cell value; a null value draws
			// nothing.
			ConfigNodeData data = node.CellValues[0] as ConfigNodeData;
			
			if (nColumnIndex == Helper.COLUMN_INTERFACE)
			{
				Rectangle textBounds = node.GetBounds(nColumnIndex, CellBoundsPortion.GraphicArea|CellBoundsPortion.LabelArea);
				if(data != null)
				{
					if(data.ConfigType != ConfigNodeType.Setting)
					{
						// The icon is placed 2 pixels in from the top-left corner, and the text
						// starts icon width + 6 to the right. With a 16-pixel icon the text starts
						// 22 pixels from the cell's left edge.
						Rectangle iconBounds = new Rectangle(textBounds.Left + 2, textBounds.Top + 2, data.NetworkIcon.Width, data.NetworkIcon.Height);
						
						g.DrawIcon(data.NetworkIcon, iconBounds);
						textBounds.X += (data.NetworkIcon.Width + 6);
						textBounds.Width -= (data.NetworkIcon.Width + 6);
						
						if(!data.IsDummy)
						{
							using(Brush brush = new SolidBrush(treeTableView.ForeColor))
							{
								using(Font font = new Font(treeTableView.Font, FontStyle.Bold))
								{
									g.DrawString(data.ID, font, brush, textBounds, STRING_FORMAT);
								}
							}
						}
						else
						{
							using(Brush brush = new SolidBrush(Color.Gray))
							{
								using(Font font = new Font(treeTableView.Font, FontStyle.Regular))
								{
									g.DrawString(data.ID, font, brush, textBounds, STRING_FORMAT);
								}
							}
						}
					}
					else
					{
						textBounds.X += 4;
						textBounds.Width -= 4;
						
						using(Brush brush = new SolidBrush(treeTableView.ForeColor))
						{
							using(Font font = new Font(treeTableView.Font, FontStyle.Regular))
							{
								g.DrawString(data.ID, font, brush, textBounds, STRING_FORMAT);
							}
						}
					}
				}
			}
			else
			{
				Rectangle textBounds = node.GetBounds(nColumnIndex, CellBoundsPortion.GraphicArea|CellBoundsPortion.LabelArea);
				if(data != null)
				{
					textBounds.X += 4;
					textBounds.Width -= 4;
					
					using(Brush brush = new SolidBrush(treeTableView.ForeColor))
					{
						using(Font font = new Font(treeTableView.Font, FontStyle.Regular))
						{
							g.DrawString(data.Setting, font, brush, textBounds, STRING_FORMAT);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns ID for the interface column and Setting for any other column, read from the
		/// requested column's cell value.
		/// </summary>
		public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			if (node == null) throw new System.ArgumentNullException("node");

			ConfigNodeData data = node.CellValues[nColumnIndex] as ConfigNodeData;
			
			if(nColumnIndex == Helper.COLUMN_INTERFACE)
				return data.ID;
			return data.Setting;
		}

		#endregion
	}
}
