/*
 * Draws the higher-priority-alarm column, whose cell holds the referenced alarm's ID as a string.
 * ExistsProblem, DrawCell and ConvertToString all resolve the ID through FindAlarm, a linear scan
 * over the nodes of the table model, so they agree on what counts as missing. An empty ID means no
 * reference and is neither drawn nor flagged. An ID with no matching alarm is shown as the
 * formatted not-found error. A found alarm is drawn with the same tabular layout that
 * TabularComboBox uses for its drop-down items.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels.Editor;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels.Renderer
{
	/// <summary>
	/// Implements the ITreeTableViewRenderer interface for rendering cells of the AlarmTreeTableView
	/// </summary>
	/// <remarks>
	/// Rendering all columns:
	/// Does checks default rendering if the column contains a string.
	/// </remarks>
	internal sealed class HigherPrioAlarmTreeTableViewRenderer : ProblemIndicatingTreeTableViewRenderer
    {
        private AlarmTreeTableModel _tableModel;

        /// <summary>
        /// Creates an intance of HigherPrioAlarmTreeTableViewRenderer class using the specified minimum width of the column.
        /// </summary>
        ///  <param name="iMinWidth">minimum width of the column the renderer is registered for</param>
        internal HigherPrioAlarmTreeTableViewRenderer(AlarmTreeTableModel tableModel, int iMinWidth)
            : base(iMinWidth, false)
        {
            _tableModel = tableModel;
        }

        protected override bool ExistsProblem(TreeTableViewNode node, int nColumnIndex)
        {
            // Any value other than a string, null included, is reported as a problem.
            if (node.CellValues[nColumnIndex] is string)
            {
                string stID = (string)node.CellValues[nColumnIndex];
                if (string.IsNullOrEmpty(stID))
                {
                    return false;
                }
                // A non-empty ID is a problem only when no node's alarm carries that ID.
                return null == FindAlarm(stID);
            }
            return true;
        }

        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (null != node && null != g)
            {
                TreeTableView view = node.View;
                if (view != null)
                {
                    string stHigherPrioAlarmID = node.CellValues[nColumnIndex] as string;
                    // Null or empty IDs leave the cell blank and also skip the problem indicator.
                    if (!string.IsNullOrEmpty(stHigherPrioAlarmID))
                    {
                        Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Value);
                        using (Brush brush = base.GetForeColorBrush(node, nColumnIndex))
                        {
                            IAlarm alarm = FindAlarm(stHigherPrioAlarmID);
                            if (null == alarm)
                            {
                                string stText = ConvertToString(stHigherPrioAlarmID);
                                stText = GetTruncatedText(stText, bounds.Width, view.Font);
                                g.DrawString(stText, view.Font, brush, bounds.Left, bounds.Top);
                            }
                            else
                            {
                                // Widths are measured from this one alarm, so the separators fit
                                // its own ID. For example, with bounds.Left 0 and an ID 40 pixels
                                // wide, the icon is at 0, the first line at 18, the ID at 20, the
                                // second line at 62 and the details start at 64.
                                System.Drawing.Size size = TextRenderer.MeasureText(alarm.ID, view.Font);
                                int iMaxLengthID = size.Width;
                                // Stays 0 when the observation type reports an incomplete
                                // configuration.
                                int iMaxLengthDetails = 0;
                                try
                                {
                                    iMaxLengthDetails = TextRenderer.MeasureText(alarm.ObservationType.Details, view.Font).Width;
                                }
                                catch (IncompleteConfigurationException)
                                {
                                }
                                TabularComboBox.DrawAlarm(alarm, g, bounds, brush, view.Font, iMaxLengthID, iMaxLengthDetails);
                            }
                        }

                        // Drawn after the text so the indicator is painted over it.
                        DrawCellProblemIndicating(node, nColumnIndex, g);
                    }
                }
            }
        }

        protected override string ConvertToString(object value)
        {
            string stHigherPrioAlarmID = value as string;
            // Values that are not strings render as empty text.
            if (null == stHigherPrioAlarmID)
            {
                return string.Empty;
            }

            if (null == FindAlarm(stHigherPrioAlarmID))
            {
                return string.Format(Strings.ReferencedAlarmNotFound_Error, stHigherPrioAlarmID);
            }
            return stHigherPrioAlarmID;
        }

        private IAlarm FindAlarm(string stID)
        {
            IAlarm alarm = null;
            AlarmTreeTableNode[] nodes = _tableModel.Nodes;
            bool bFound = false;
            // The scan stops at the first match, so with duplicate IDs the earliest node wins.
            // Nodes without an alarm are skipped.
            for (int i = 0; !bFound && i < nodes.Length; i++)
            {
                IAlarm alarmOrClass = nodes[i].Alarm;
                if (null != alarmOrClass && stID.Equals(alarmOrClass.ID))
                {
                    bFound = true;
                    alarm = alarmOrClass;
                }
            }
            return alarm;
        }
    }
}
