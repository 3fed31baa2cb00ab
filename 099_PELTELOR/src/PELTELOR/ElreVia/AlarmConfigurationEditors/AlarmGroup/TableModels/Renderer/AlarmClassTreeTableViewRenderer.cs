using System.Drawing;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels.Adapter;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels.Renderer
{
	/// <summary>
	/// Implements the ITreeTableViewRenderer interface for rendering cells of the AlarmTreeTableView
	/// </summary>
	/// <remarks>
	/// Rendering all columns:
	/// Does checks default rendering if the column contains a string.
	/// </remarks>
	internal sealed class AlarmClassTreeTableViewRenderer : ProblemIndicatingTreeTableViewRenderer
	{
        /// <summary>
        /// Creates an intance of AlarmClassTreeTableViewRenderer class using the specified minimum width of the column and boolean value wether it is deactived or not.
        /// </summary>
        ///  <param name="iMinWidth">minimum width of the column the renderer is registered for</param>
        ///  <param name="bDisabled">a boolean value specifi the renderer is flaged deactived or not</param>
        internal AlarmClassTreeTableViewRenderer(int iMinWidth, bool bDisabled)
            : base(iMinWidth, bDisabled)
        {
        }

        /// <summary>
        /// A problem exists when the cell holds no IAlarmClassAdapter or when its class is not
        /// available.
        /// </summary>
        protected override bool ExistsProblem(TreeTableViewNode node, int nColumnIndex)
		{
			IAlarmClassAdapter alarmClass = node.CellValues[nColumnIndex] as IAlarmClassAdapter;
			if (null == alarmClass)
			{
				return true;
			}
			return !alarmClass.Available;
		}

		public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
            if (null != node && null != g)
			{
				TreeTableView view = node.View;
				if (view != null)
				{
                    IAlarmClassAdapter alarmClass = node.CellValues[nColumnIndex] as IAlarmClassAdapter;
                    // A cell without an adapter draws nothing, not even the problem marker.
                    if (alarmClass != null)
					{
						Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Value);
						Icon icon = null;
						// The icon is used only when there is no problem, so unavailable classes
						// are drawn as text alone.
						if (!ExistsProblem(node, nColumnIndex))
						{
							icon = alarmClass.Icon;
                        }
                        using (Brush brush = base.GetForeColorBrush(node, nColumnIndex))
                        {
                            string stText = GetTruncatedText(view, node, nColumnIndex, bounds.Width);
                            if (null == icon)
                            {
                                g.DrawString(stText, view.Font, brush, bounds.Left, bounds.Top);
                            }
                            else
                            {
                                g.DrawIcon(icon, bounds.Left, bounds.Top);
                                g.DrawString(stText, view.Font, brush, bounds.Left + icon.Size.Width, bounds.Top);
                            }
                        }
                        DrawCellProblemIndicating(node, nColumnIndex, g);
					}
				}
			}
		}

		protected override string ConvertToString(object value)
		{
			IAlarmClassAdapter alarmClass = value as IAlarmClassAdapter;
			if (null == alarmClass)
			{
				// Values that are not IAlarmClassAdapter fall back to the base conversion.
				return base.ConvertToString(value);
			}
			return alarmClass.Name;
		}
	}
}
