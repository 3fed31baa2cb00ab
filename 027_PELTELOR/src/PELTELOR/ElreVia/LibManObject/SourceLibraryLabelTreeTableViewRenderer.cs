/*
 * Renders the source column, showing a localized prompt in place of an empty or null source so the
 * blank entry row invites a new mapping, and drawing that row in italics.
 */
using System.Drawing;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.LibManObject
{
    internal class SourceLibraryLabelTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        /// <summary>
        /// Looked up once, when the class is first used.
        /// </summary>
        private static string ENTER_NEW_MAPPING_HERE = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EnterNewMappingHere");
        
        public SourceLibraryLabelTreeTableViewRenderer()
            : base(true)
        { }

        protected override string ConvertToString(object value)
        {
            if (value == null || (value is string && ((string)value).Length == 0))
            {
                return ENTER_NEW_MAPPING_HERE;
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Reads the value from the model node instead of the displayed text, so italics follow the
        /// empty value and not the prompt shown in its place.
        /// </summary>
        protected override FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
        {
            ITreeTableNode modelNode = node.View.GetModelNode(node);
            object objValue = modelNode != null ? modelNode.GetValue(nColumnIndex) : null;
            if (objValue == null || (objValue is string && ((string)objValue).Length == 0))
            {
                return FontStyle.Italic;
            }
            else
            {
                return FontStyle.Regular;
            }
        }
    }
}
