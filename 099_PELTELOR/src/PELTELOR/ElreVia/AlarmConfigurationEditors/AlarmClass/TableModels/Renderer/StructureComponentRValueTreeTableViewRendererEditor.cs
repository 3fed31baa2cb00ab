using System;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.InputAssistant;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels.Renderer
{
    /// <summary>
    /// This ITreeTableViewEditor can be used to edit the assigned values of structure components
    /// by using the SingleLineIECTextEditorControl.
    /// </summary>
    internal sealed class StructureComponentRValueTreeTableViewRendererEditor : SingleLineIECTextEditorControlTreeTableViewEditor
    {
        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="iProjectHandle">The project handle.</param>
        /// <param name="applObjectGuid">The application object guid.</param>
        /// <param name="inputAssistantCategories">THe input assistant categories which are used by the input assistant.</param>
        /// <param name="intelliSenseCategories">THe intellisense categories which are used by the input assistant.</param>
        /// <param name="iMinWidth">The min width of the evaluator.</param>
        /// <param name="isRowActive">The method, which returns whether the row is activ or not.</param>
        internal StructureComponentRValueTreeTableViewRendererEditor(int iProjectHandle, Guid applObjectGuid, IInputAssistantCategory[] inputAssistantCategories, IInputAssistantCategory[] intelliSenseCategories, int iMinWidth, IsRowActive isRowActive)
            : base(iProjectHandle, applObjectGuid, inputAssistantCategories, intelliSenseCategories, iMinWidth, isRowActive)
        {

        }

        /// <summary>
        /// Draws the specified cell.
        /// </summary>
        /// <param name="node">The drawed node.</param>
        /// <param name="nColumnIndex">The drawed column.</param>
        /// <param name="g">The graphics object to be used for drawing.</param>
        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            // Problems are judged from the row's columns 1 to 3, not from the drawn column, so the
            // index passed here has no effect.
            if (ExistsProblem(node, 1))
            {
                //Check Parameter
                if (node != null && g != null)
                {
                    TreeTableView view = node.View;
                    if (view != null)
                    {
                        Brush brush = GetForeColorBrush(node, nColumnIndex);
                        Rectangle rect = node.GetBounds(nColumnIndex, CellBoundsPortion.ContentContainingBounds);
                        String message = null;
                        if (HasUnsupportedType(node))
                        {
                            // When the type is unsupported, that message wins over the
                            // empty-mandatory message. The cell value itself is not drawn while a
                            // problem exists.
                            message = GetTruncatedText(Strings.UnsupportedType_Error, rect.Width, view.Font);
                        }
                        else if (IsEmptyMandatoryParameter(node))
                        {
                            message = GetTruncatedText(Strings.PleaseEnterExpressionToAssign_Text, rect.Width, view.Font);
                        }
                        if (message != null)
                        {
                            g.DrawString(message, view.Font, brush, rect.Left, rect.Top);
                        }
                        brush.Dispose();
                        // The icon is drawn on top of the message, even though the message was
                        // truncated to the full cell width.
                        DrawCellProblemIndicating(node, nColumnIndex, g);
                    }
                }
            }
            else
            {
                // Without a problem, the inherited editor drawing runs, including the input
                // assistant button on active rows.
                base.DrawCell(node, nColumnIndex, g);
            }
        }

        protected override bool ExistsProblem(TreeTableViewNode node, int nColumnIndex)
        {
            return HasUnsupportedType(node) || IsEmptyMandatoryParameter(node);
        }

        private bool HasUnsupportedType(TreeTableViewNode node)
        {
            // Column 1 must hold a TypeClass. Any other value, including null, counts as
            // unsupported.
            if (node.CellValues[1] is TypeClass)
            {
                TypeClass type = (TypeClass)node.CellValues[1];
                return !StructureComponentTypeTreeTableViewRenderer.IsSupportedType(type);
            }
            return true;
        }

        private bool IsEmptyMandatoryParameter(TreeTableViewNode node)
        {
            // Column 2 holds the mandatory flag and column 3 the assigned value. A missing or
            // non-bool flag also counts as a problem.
            if (node.CellValues[2] is bool)
            {
                bool bIsMandatory = (bool)node.CellValues[2];
                if (bIsMandatory)
                {
                    string stRValue = node.CellValues[3] as string;
                    return String.IsNullOrEmpty(stRValue);
                }
            }
            else
            {
                return true;
            }
            return false;
        }
    }
}
