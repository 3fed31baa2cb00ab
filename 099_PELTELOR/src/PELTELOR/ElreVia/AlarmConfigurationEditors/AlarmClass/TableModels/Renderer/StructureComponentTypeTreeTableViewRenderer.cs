/*
 * Draws a cell holding a TypeClass value as its text and marks it as a problem when the type is
 * not supported. Support is decided by a single ICallNotifiable component, created once in the
 * static constructor and shared by every instance. The problem editor for assigned values asks the
 * same component through IsSupportedType when it checks column 1. The base class uses
 * ExistsProblem to gray the text, widen the preferred width and draw the problem icon.
 */
using System;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels.Renderer
{
    internal sealed class StructureComponentTypeTreeTableViewRenderer : ProblemIndicatingTreeTableViewRenderer
    {
        /// <summary>
        /// Shared by all renderers and by callers of IsSupportedType, so every support check gives
        /// the same answer.
        /// </summary>
        private static ICallNotifiable s_callNotifiable;

        static StructureComponentTypeTreeTableViewRenderer()
        {
            s_callNotifiable = (ICallNotifiable)ComponentManager.Singleton.CreateInstance(Guids.CALL_NOTIFIABLE);
        }

        internal static bool IsSupportedType(TypeClass type)
        {
            return s_callNotifiable.IsSupportedType(type);         
        }

        /// <summary>
        /// Passing false for disabled means the text is grayed only when ExistsProblem is true.
        /// </summary>
        internal StructureComponentTypeTreeTableViewRenderer(int iMinWidth) : base(iMinWidth, false) { }

        protected override bool ExistsProblem(TreeTableViewNode node, int nColumnIndex)
        {
            // Null or any non-TypeClass value counts as a problem.
            if (node.CellValues[nColumnIndex] is TypeClass)
            {
                TypeClass type = (TypeClass)node.CellValues[nColumnIndex];
                return !IsSupportedType(type);
            }
            return true;
        }
        /// <summary>
        /// Draws the specified cell.
        /// </summary>
        /// <param name="node">The drawed node.</param>
        /// <param name="nColumnIndex">The drawed column.</param>
        /// <param name="g">The graphics object to be used for drawing.</param>
        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
        {
            //Check Parameters
            if (node != null && g != null)
            {
                TreeTableView view = node.View;
                if (view != null)
                {
                    String stText = null;
                    System.Drawing.Brush brush = GetForeColorBrush(node, nColumnIndex);
                    // A non-TypeClass value leaves stText null, so no text and no problem icon are
                    // drawn.
                    if (node.CellValues[nColumnIndex] is TypeClass)
                    {
                        stText = ((TypeClass)node.CellValues[nColumnIndex]).ToString();
                    }
                    if (stText != null)
                    {
                        System.Drawing.Rectangle rect = node.GetBounds(nColumnIndex, CellBoundsPortion.ContentContainingBounds);
                        String stTruncatedText = GetTruncatedText(stText, rect.Width, view.Font);
                        g.DrawString(stTruncatedText, view.Font, brush, rect.Left, rect.Top);
                        DrawCellProblemIndicating(node, nColumnIndex, g);
                    }
                    // Disposed on every path, because the brush from GetForeColorBrush can be a
                    // newly created SolidBrush.
                    brush.Dispose();
                }
            }
        }

        /// <summary>
        /// Converts the specified value to a string.
        /// </summary>
        /// <param name="value">The value to be converted.</param>
        /// <returns>The string to be drawn for the specified value.</returns>
        protected override String ConvertToString(Object value)
        {
            // Gives the same text as DrawCell, and an empty string for null or other values.
            if (value is TypeClass)
            {
                return ((TypeClass)value).ToString();
            }
            return String.Empty;
        }
    }
}
