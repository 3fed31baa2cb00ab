/*
 * Picks the font for each row of the placeholder table: bold when the row has a current
 * redirection, italic when the row is flagged as not required, and regular in every other case,
 * including rows whose model node is not a PlaceholderNode2. A single shared instance is exposed
 * through Singleton because the constructor is private.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.LibManEditor
{
	// A modified <see cref="LabelTreeTableViewRenderer"/> used to draw <see cref="PlaceholderNode2"/> objects.
	internal class PlaceholderNode2Renderer : LabelTreeTableViewRenderer
	{
        internal static readonly PlaceholderNode2Renderer Singleton = new PlaceholderNode2Renderer();

		private PlaceholderNode2Renderer()
			: base(false)
		{
		}

        protected override FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            else if (node.View == null)
            {
                throw new ArgumentNullException("node.View");
            }

            // The as cast yields null for any other kind of model node, and that row keeps the
            // regular style.
            PlaceholderNode2 phNode = node.View.GetModelNode(node) as PlaceholderNode2;

            var result = FontStyle.Regular;
            if (phNode != null)
            {
                // NotRequired already demands a null CurrentRedirection, so the bold and italic
                // cases can never both apply to one row.
                if (phNode.CurrentRedirection != null)
                {
                    // there is a resolution set
                    result = FontStyle.Bold;
                }
                else if (phNode.NotRequired)
                {
                    // the placeholder has no reference in the project and no redirection
                    result = FontStyle.Italic;
                }
            }

            return result;
        }
	}
}
