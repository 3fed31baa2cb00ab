/*
 * Draws the variable name held in a property-view cell. The cell value may be an
 * IVariableWithConversion, whose Variable is shown, or a plain string; any other value is drawn
 * and reported as empty text. The factory hands out one renderer, created in its constructor, for
 * every guid requested. The renderer has no editing support: its editable area and preferred width
 * are both the cell's current bounds.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.PropertyView;

namespace PELTELOR.ElreVia.VisualElem
{
    internal sealed class VariableWithConversionRendererFactory : IPropertyViewRendererFactory
    {        
        private VariableWithConversionRenderer _renderer;
        
        internal VariableWithConversionRendererFactory()
        {
            this._renderer = new VariableWithConversionRenderer();
        }

        #region IPropertyViewRendererFactory Members

        public IPropertyViewRenderer CreatePropertyViewRenderer(Guid guid)
        {
            return this._renderer;
        }

        #endregion
    }

    public class VariableWithConversionRenderer : IPropertyViewRenderer
    {
        public VariableWithConversionRenderer()
        {
            //Intentionally empty
        }

        #region IPropertyViewRenderer Members

        /// <summary>
        /// A null node description throws. A null value draws nothing and skips the check on g, so
        /// g may be null in that case.
        /// </summary>
        public void DrawCell(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, Graphics g)
        {
            if (nodeDescription == null)
            {
                throw new ArgumentNullException("nodeDescription");
            }

            if (nodeDescription.Value != null)
            {
                if (g == null)
                {
                    throw new ArgumentNullException("g");
                }

                IVariableWithConversion variableWithConversion = null;
                string stVariable = string.Empty;
                // Values of any other type leave stVariable empty, so an empty string is drawn.
                if (nodeDescription.Value is IVariableWithConversion)
                {
                    variableWithConversion = nodeDescription.Value as IVariableWithConversion;
                    if (variableWithConversion != null)
                    {
                        stVariable = variableWithConversion.Variable;
                    }
                }
                else if (nodeDescription.Value is string)
                {
                    stVariable = nodeDescription.Value as string;
                }

                Rectangle drawBounds = nodeDescription.Bounds;

                // The brush takes the node's foreground colour and is disposed right after
                // drawing.
                using (SolidBrush brush = new SolidBrush(nodeDescription.ForeColor))
                {
                    g.DrawString(stVariable, (Font)nodeDescription.Font, brush, drawBounds);
                }
            }

        }

        public Rectangle GetEditableArea(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, Graphics g)
        {
            return nodeDescription.Bounds;
        }

        /// <summary>
        /// Returns the current cell width, so the renderer never asks for the column to widen or
        /// shrink.
        /// </summary>
        public int GetPreferredWidth(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, Graphics g)
        {
            Rectangle newDrawBounds = nodeDescription.Bounds;

            return newDrawBounds.Width;
        }

        /// <summary>
        /// Follows the same type rules as DrawCell, so the text matches what is drawn; null or
        /// unrecognised values give an empty string.
        /// </summary>
        public string GetStringRepresentation(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
        {
            if (nodeDescription.Value == null)
            {
                return string.Empty;
            }
            else if (nodeDescription.Value is IVariableWithConversion)
            {
                IVariableWithConversion variableWithConversion = nodeDescription.Value as IVariableWithConversion;
                if (variableWithConversion != null)
                {
                    return variableWithConversion.Variable;
                }
            }
            else if (nodeDescription.Value is string)
            {
                return nodeDescription.Value.ToString();
            }

            return string.Empty;
        }

        #endregion
    }
}
