/*
 * Renders property-view cells whose value carries both a variable and a conversion text. DrawCell
 * paints the Conversion text of an IVariableWithConversion value into the node bounds, while
 * GetStringRepresentation returns its Variable text, so the painted text and the cell's reported
 * string differ. The editable area and the preferred width both come straight from the node
 * bounds.
 */
using System;
using PELTELOR.ElreVia.PropertyView;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem
{
    public class ConversionOfVariableRenderer : IPropertyViewRenderer
    {
        #region IPropertyViewRenderer Members
        public ConversionOfVariableRenderer() { }
        /// <summary>
        /// Implementation of <see cref="IPropertyViewRenderer"/>
        /// </summary>
        public void DrawCell(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, Graphics g)
        {
            // A null node throws, but a null Graphics throws only when there is a value to draw; a
            // node with a null value paints nothing and never touches g.
            if (nodeDescription == null)  { throw new ArgumentNullException("nodeDescription"); }

            if (nodeDescription.Value != null)   {
                if (g == null)  { throw new ArgumentNullException("g"); }

                IVariableWithConversion varWithConv = null;
                string stText = String.Empty;
                // Any value that is not an IVariableWithConversion leaves stText empty, so an
                // empty string is drawn.
                if (nodeDescription.Value is IVariableWithConversion) {
                    varWithConv = nodeDescription.Value as IVariableWithConversion;
                    if (varWithConv != null) {
                        stText = varWithConv.Conversion;
                    }
                }

                // determine bounds, where the text is drawn
                Rectangle bounds = nodeDescription.Bounds;
                // The brush wraps a GDI+ handle, so it is disposed right after the single
                // DrawString call.
                using (SolidBrush brush = new SolidBrush(nodeDescription.ForeColor)) {
                    g.DrawString(stText, nodeDescription.Font, brush, bounds);
                }
            }
		}

		/// <summary>
		/// Implementation of <see cref="IPropertyViewRenderer"/>
		/// </summary>
		public Rectangle GetEditableArea(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, Graphics g) {
			return nodeDescription.Bounds;
		}

		/// <summary>
		/// Implementation of <see cref="IPropertyViewRenderer"/>
		/// </summary>
		public int GetPreferredWidth(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, Graphics g) {
			Rectangle bounds = nodeDescription.Bounds;
			// Returning the current width means the renderer never asks for a column wider than
			// the one it already has.
			return bounds.Width;
		}

		/// <summary>
		/// Implementation of <see cref="IPropertyViewRenderer"/>
		/// </summary>
		public string GetStringRepresentation(IPropertyViewNodeDescription nodeDescription, int nColumnIndex) {
			if (nodeDescription.Value == null) {
				return String.Empty;
			}

			// Strings pass through unchanged; any other value type falls through to the empty
			// result at the end.
			if (nodeDescription.Value is IVariableWithConversion) {
				IVariableWithConversion varWithConv = nodeDescription.Value as IVariableWithConversion;
				if (varWithConv != null) {
					return varWithConv.Variable;
				}
			} else if (nodeDescription.Value is String) {
				return nodeDescription.Value.ToString();
			}

			return String.Empty;
		} 
		#endregion
	}
}
