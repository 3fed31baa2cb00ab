/*
 * Draws a column that holds a duration as text and flags text that the IEC converter cannot parse.
 * Whether the column applies to a row depends on the observation type in cell 1. For ACK_EVTTIME
 * and MES_RECOVERYTIME rows IsSupported is false, so DrawCell shows the not-available text in the
 * problem brush and ExistsProblem reports no problem.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels.Renderer
{
	/// <summary>
	/// Implements the ITreeTableViewRenderer interface for rendering cells of the AlarmTreeTableView
	/// </summary>
	/// <remarks>
	/// Rendering all columns:
	/// Does checks default rendering if the column contains a string.
	/// </remarks>
	internal sealed class TimeTreeTableViewRenderer : ProblemIndicatingTreeTableViewRenderer
	{
        private IConverterFromIEC _converterFromIEC = null;

        /// <summary>
        /// Creates an intance of TimeTreeTableViewRenderer class using the specified minimum width of the column.
        /// </summary>
        ///  <param name="iMinWidth">minimum width of the column the renderer is registered for</param>
        internal TimeTreeTableViewRenderer(int iMinWidth)
            : base(iMinWidth, false)
        {
            // The converter is obtained once here and reused for every validation.
            _converterFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
        }

        private bool IsSupported(TreeTableViewNode node)
        {
            // Always reads column 1, whatever column is being rendered. A value there that is not
            // an IObservationType counts as supported.
            IObservationType type = node.CellValues[1] as IObservationType;
            if (type != null)
            {
                if (ObservationType.ACK_EVTTIME == type.Type || ObservationType.MES_RECOVERYTIME == type.Type)
                    return false;
            }
            return true;
        }

        protected override bool ExistsProblem(TreeTableViewNode node, int nColumnIndex)
        {
            if (!IsSupported(node))
                return false;

			if (node.CellValues[nColumnIndex] is string)
			{
			    string stValue = (string)node.CellValues[nColumnIndex];
			    if (string.IsNullOrEmpty(stValue))
			    {
			        return false;
			    }

			    // Only a FormatException marks the text invalid, and the parsed duration itself is
			    // discarded.
			    try
			    {
			        _converterFromIEC.GetDuration(stValue);
			        return false;
			    }
			    catch (FormatException)
			    {
			        return true;
			    }
			}
			// A value that is not a string, null included, is a problem.
			return true;
		}

		public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (null != node && null != g)
			{
				TreeTableView view = node.View;
				if (view != null)
				{
				    string stText = null;
                    Brush brush = null;
                    if (IsSupported(node))
                    {
                        stText = node.CellValues[nColumnIndex] as string;
                        brush = base.GetForeColorBrush(node, nColumnIndex);
                    }
                    else
                    {
                        stText = Strings.NotAvailable_Text;
                        brush = ProblemIndicatingTreeTableViewRenderer.ProblemIndicatingBrush;
                    }
				    // In a supported row, a value that is not a string draws nothing and the
				    // problem indicator is skipped too.
				    if (stText != null)
				    {
				        Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Value);
                        string stRenderText = GetTruncatedText(stText, bounds.Width, view.Font);
				        g.DrawString(stRenderText, view.Font, brush, bounds.Left, bounds.Top);
				        DrawCellProblemIndicating(node, nColumnIndex, g);
				    }
                    brush.Dispose();
				}
			}
		}

		protected override string ConvertToString(object value)
		{
			// Anything that is not a string converts to empty text.
			string stValue = value as string;
			if (null == stValue)
			{
				return string.Empty;
			}
			return stValue;
		}
	}
}
