/*
 * Draws and sizes a table cell that holds an observation type, showing its icon and name, or a
 * gray hint when the cell holds no observation type. Width requests go first to a stored column
 * width through the base class. When there is none, they fall back to the configured preferred
 * width for empty names, or to the measured width of the name. Drawing and sizing read the same
 * cell value, node.CellValues[nColumnIndex], so both treat the same column as the observation-type
 * column.
 */
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;

using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;

using PELTELOR.ElreVia.AlarmConfigurationObjects;


namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup
{
	internal sealed class ObservationTypeTreeTableViewRenderer : ColumnWidthPreservingTreeTableRenderer
	{
		/// <summary>
		/// Width used for cells without a name; a negative value turns this fallback off, so the
		/// name gets measured instead.
		/// </summary>
		private int _iPreferredWidth;


		internal ObservationTypeTreeTableViewRenderer(int iPreferredWidth) : base(false)
		{
			_iPreferredWidth = iPreferredWidth;
		}


		/// <summary>
		/// Order of checks: no node gives 0, a stored width wins, then an empty name uses
		/// _iPreferredWidth when it is non-negative, then the name is measured.
		/// </summary>
		public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (null == node)
			{
				return 0;
			}
			
			if (IsStoredColumnWidthAvailable(node, nColumnIndex))
			{
				return base.GetPreferredWidth(node, nColumnIndex, g);
			}

	        string stName = null;
	        IObservationType observationType = node.CellValues[nColumnIndex] as IObservationType;
			if(null != observationType)
			{
				stName = observationType.Name;
			}

			// With _iPreferredWidth set to -1 and an empty name, this test fails and the empty
			// text is measured below.
			if (string.IsNullOrEmpty(stName) && 0 <= _iPreferredWidth)
			{
				return _iPreferredWidth;
			}
			
			TreeTableView view = node.View;
			if (null == view)
			{
				return 0;
			}

			StringFormat stringFormat = GetStringFormat(view, nColumnIndex);
			// The font is built from the view font with the cell's style, so it is disposed here
			// after use.
			using (Font font = new Font(view.Font, GetFontStyle(node, nColumnIndex)))
			{
				// Two pixels are added to the measured text, so a name measuring 58 px asks for
				// 60.
				return 2 + TextRenderer.MeasureText(stName, font).Width;
			}
		}


		public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (null != node && null != g)
			{
				TreeTableView view = node.View;
				if (null != view)
				{
					IObservationType observationType = node.CellValues[nColumnIndex] as IObservationType;

					Rectangle contentBounds = node.GetBounds(nColumnIndex, CellBoundsPortion.ContentArea);

					// A cell without an observation type is drawn as a gray, language-dependent
					// hint, cut to the content width.
					if (null == observationType)
					{
						SolidBrush brush = new SolidBrush(Color.DarkGray);

						// language dependent message for add new alarm
						string stName = ProblemIndicatingTreeTableViewRenderer.GetTruncatedText(Strings.AddNewAlarmHint_Text, contentBounds.Width, view.Font);
						
						g.DrawString(stName, view.Font, brush, contentBounds.Left, contentBounds.Top);
						brush.Dispose();
						
						return;
					}

						
					SolidBrush brushDefault = new SolidBrush(view.ForeColor);

					Icon icon = AlarmTreeTableModel.DetermineIcon(observationType);
					if (null == icon)
					{
						g.DrawString(observationType.Name, view.Font, brushDefault, contentBounds.Left, contentBounds.Top);
					}
					else
					{
						// draw icon
						Size iconSize = icon.Size;
						
						g.DrawIcon(icon, contentBounds.Left, contentBounds.Top);

						// draw name
						g.DrawString(observationType.Name, view.Font, brushDefault, contentBounds.Left + iconSize.Width, contentBounds.Top);
					}
					brushDefault.Dispose();
				}
			}
		}

	}
}
