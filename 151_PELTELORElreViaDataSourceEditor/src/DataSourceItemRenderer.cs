using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DataSourceObject;

namespace PELTELOR.ElreVia.DataSourceEditor
{
	/// <summary>
	/// Implementation of the ITreeTableViewRenderer interface for drawing data source items
	/// in the TreeTableView.
	/// </summary>
	internal class DataSourceItemRenderer : ITreeTableViewRenderer
	{		
		#region Formats

		private static readonly StringFormat LEFT_FORMAT;

		#endregion
		
		/// <summary>
		/// Static Constructor.
		/// </summary>
		static DataSourceItemRenderer()
		{
			// No wrapping, with an ellipsis when text is cut. There is no hotkey prefix, so "&" is
			// drawn literally, and trailing spaces are included in measured widths.
			LEFT_FORMAT = new StringFormat(StringFormat.GenericTypographic);
			LEFT_FORMAT.Alignment = System.Drawing.StringAlignment.Near;
			LEFT_FORMAT.FormatFlags = System.Drawing.StringFormatFlags.MeasureTrailingSpaces | System.Drawing.StringFormatFlags.NoWrap;
			LEFT_FORMAT.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			LEFT_FORMAT.LineAlignment = System.Drawing.StringAlignment.Center;
			LEFT_FORMAT.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
		}

		#region ITreeTableViewRenderer Members

		/// <summary>
		/// Calculates the preferred width to show the given cell.
		/// </summary>
		/// <param name="node">
		/// Element that should be described.
		/// </param>
		/// <param name="nColumnIndex">
		/// Which column in this row should be described.
		/// </param>
		/// <param name="g">
		/// Graphics object used for drawing.
		/// </param>
		/// <returns>
		/// Preferred with of the cell.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">Given node is null.</exception>
		/// <exception cref="System.ArgumentException">Given node is not assigned to a view.</exception>
		public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null) throw new ArgumentNullException("node");
			if (g == null) throw new ArgumentNullException("g");
			TreeTableView view = node.View;
			if (view == null) throw new ArgumentException("The node is not associated with a view.");
            
			IDataSourceItem dsItem = node.CellValues[nColumnIndex] as IDataSourceItem;
			
			// Width is icon + 6 gap + name + 12 gap + type + 2 margin. For example, with a 16 px
			// icon, a 50 px name and a 30 px type: 16+6+50+12+30+2 = 116.
			int nWidth = SystemInformation.SmallIconSize.Width + 6;
			if (dsItem != null)
			{
				if (dsItem.Name != null)
				{ 
					string stDisplayName = dsItem.Name;
					if (dsItem.Structured == false)
						stDisplayName = dsItem.QualifiedName;
					if (dsItem.HasAttribute("AlarmConfiguration"))
						stDisplayName = Strings.AlarmConfiguration;
					// Items without children and alarm configuration items are drawn bold, so they
					// are measured bold as in DrawCell.
					if (dsItem.ChildCount == 0 || dsItem.HasAttribute("AlarmConfiguration"))
					{
						using (Font font = new Font(view.Font, FontStyle.Bold))
						{
							nWidth += (int)g.MeasureString(stDisplayName, font, -1, LEFT_FORMAT).Width;
						}
					}
					else
					{
						nWidth += (int)g.MeasureString(stDisplayName, view.Font, -1, LEFT_FORMAT).Width;
					}
					nWidth += 12;
				}
				if (dsItem.Type != null && !dsItem.HasAttribute("AlarmConfiguration"))
				{
					using (Font font = new Font(view.Font, FontStyle.Italic))
					{
						nWidth += (int)g.MeasureString(dsItem.Type, font, -1, LEFT_FORMAT).Width;
					}
				}
			}
			nWidth += 2;

			return nWidth;
		}

		/// <summary>
		/// Gets the bounds of the editable area of the given cell.
		/// </summary>
		/// <param name="node">
		/// The node to get the bounds for.
		/// </param>
		/// <param name="nColumnIndex">
		/// Which column in this row should be described.
		/// </param>
		/// <param name="g">
		/// Graphics object used for drawing.
		/// </param>
		/// <returns>
		/// Bounds of the editable area.
		/// </returns>
		public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null) throw new ArgumentNullException("node");
			Rectangle rcBounds = node.GetBounds(nColumnIndex, CellBoundsPortion.PreferredContents);
			// The editable area starts after the icon plus 4 px.
			rcBounds.X += SystemInformation.SmallIconSize.Width + 4;
			rcBounds.Width -= SystemInformation.SmallIconSize.Width + 4;
			return rcBounds;
		}

		/// <summary>
		/// Draws an element at the given rectangle and column index.
		/// </summary>
		/// <param name="node">
		/// Elemment that should be drawn.
		/// </param>
		/// <param name="nColumnIndex">
		/// Which column in this row should be drawn?
		/// </param>
		/// <param name="g">
		/// Graphics object used for drawing.
		/// </param>
		/// <exception cref="System.ArgumentNullException">Given node is null.</exception>
		/// <exception cref="System.ArgumentNullException">Given graphics object is null.</exception>
		/// <exception cref="System.ArgumentException">Given node is not assigned to a view.</exception>
		public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null) throw new ArgumentNullException("node");
			if (g == null) throw new ArgumentNullException("g");
			TreeTableView view = node.View;
			if (view == null) throw new ArgumentException("The node is not associated with a view.");

			IDataSourceItem dsItem = node.CellValues[nColumnIndex] as IDataSourceItem;
			Rectangle rcBounds = node.GetBounds(nColumnIndex, CellBoundsPortion.PreferredContents);
			if (dsItem != null)
			{
				Icon icon = dsItem.Icon;
				// Alarm configuration items get a fixed icon and a fixed label, are drawn bold,
				// and show no type string.
				bool bAlarmConfiguration = dsItem.HasAttribute("AlarmConfiguration");
				if (bAlarmConfiguration)
				{
					icon = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DataSourceEditor.Resources.AlarmConfigurationSmall.ico");
				}
				if (icon != null)
				{
					// The icon sits 2 px from the left and is centred vertically. For example, in
					// a 20 px cell a 16 px icon starts 2 px below the top.
					Rectangle rcIconPosition = new Rectangle(
						rcBounds.Left + 2,
						rcBounds.Top + (rcBounds.Height - SystemInformation.SmallIconSize.Height)/2,
						SystemInformation.SmallIconSize.Width, 
						SystemInformation.SmallIconSize.Height);
					g.DrawIcon(icon, rcIconPosition);
				}
				rcBounds.X += SystemInformation.SmallIconSize.Width+6;
				rcBounds.Width -= SystemInformation.SmallIconSize.Width + 6;

				//
				// Name
				//
				if (dsItem.Name != null)
				{
					int nNameWidth = 0;
					string stDisplayName = dsItem.Name;
					if (dsItem.Structured == false)
						stDisplayName = dsItem.QualifiedName;
					if (bAlarmConfiguration)
						stDisplayName = Strings.AlarmConfiguration;
					Color clNameColor = view.ForeColor;
					// Items with the invalid attribute get a red name.
					if (dsItem.HasAttribute(DataSourceItemAttributes.Invalid))
						clNameColor = Color.Red;
					using (Brush brSource = new SolidBrush(clNameColor))
					{
						if (dsItem.ChildCount == 0 || bAlarmConfiguration)
						{
							using (Font font = new Font(view.Font, FontStyle.Bold))
							{
								g.DrawString(stDisplayName, font, brSource, rcBounds, LEFT_FORMAT);
								nNameWidth = (int)g.MeasureString(stDisplayName, font, -1, LEFT_FORMAT).Width;
							}
						}
						else
						{
							g.DrawString(stDisplayName, view.Font, brSource, rcBounds, LEFT_FORMAT);
							nNameWidth = (int)g.MeasureString(stDisplayName, view.Font, -1, LEFT_FORMAT).Width;
						}
					}
					// The measured name width plus a 12 px gap positions the type string, matching
					// GetPreferredWidth.
					rcBounds.X += nNameWidth+12;
					rcBounds.Width -= nNameWidth+12;
				}

				//
				// Type string
				//
				if (dsItem.Type != null && !bAlarmConfiguration)
				{
					// The type string is drawn in a much lighter shade of the view's text colour.
					using (Brush brLabel = new SolidBrush(ControlPaint.LightLight(view.ForeColor)))
					{
						using (Font font = new Font(view.Font, FontStyle.Italic))
						{
							g.DrawString(dsItem.Type, font, brLabel, rcBounds, LEFT_FORMAT);
						}
					}
				}
			}	
		}    
             
		/// <summary>
		/// Returns a string representation of this node suitable for text searching.
		/// </summary>
		/// <param name="node">
		/// Element that should be described.
		/// </param>
		/// <param name="nColumnIndex">
		/// Which column in this row should be described.
		/// </param>
		/// <exception cref="System.ArgumentNullException">Given node is null.</exception>
		public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			if (node == null) throw new ArgumentNullException("node");
			IDataSourceItem dsItem = node.CellValues[nColumnIndex] as IDataSourceItem;
			if (dsItem != null)
			{
				// The search text follows the displayed name: Name in the structured view and
				// QualifiedName in the flat view.
				if (dsItem.Structured == true)
					return dsItem.Name;
				return dsItem.QualifiedName;
			}
			return string.Empty;
		}

		#endregion
	}
}
