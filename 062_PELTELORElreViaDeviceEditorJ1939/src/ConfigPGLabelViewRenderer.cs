/*
 * Shows tree-table labels in bold when the row's model node is a parameter-group node, and
 * otherwise uses the base label style. A shared instance built without path ellipses is exposed
 * through NormalString.
 */
using PELTELOR.ElreVia.Controls.Controls;
using System.Drawing;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    class ConfigPGLabelViewRenderer : LabelTreeTableViewRenderer
    {
        private static ITreeTableViewRenderer s_normalString = new ConfigPGLabelViewRenderer(false);

        public ConfigPGLabelViewRenderer(bool bPathEllipses)
            : base(bPathEllipses)
        {
        }

        protected override FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
        {
            // Signal rows resolve to ConfigSignalNode, so they fail this cast and keep the base
            // style.
            if (node.View.GetModelNode(node) as ConfigPGNode != null)
            {
                return FontStyle.Bold;
            }
            else return base.GetFontStyle(node, nColumnIndex);
        }

        /// <summary>
        /// Gets a renderer that only handles path names.
        /// </summary>
        public static ITreeTableViewRenderer NormalString
        {
            get { return s_normalString; }
        }
    }
}
