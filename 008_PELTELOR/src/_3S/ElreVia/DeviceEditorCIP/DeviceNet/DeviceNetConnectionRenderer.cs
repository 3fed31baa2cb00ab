using PELTELOR.ElreVia.Controls.Controls;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet
{
    /// <summary>
	/// Paints an IO Module Node in the select View
	/// </summary>
	public class DeviceNetConnectionRenderer : LabelTreeTableViewRenderer
	{
		public DeviceNetConnectionRenderer(bool bPathEllipses) : base(bPathEllipses)
		{
		}

		protected override FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
		{
			// Root rows, which are connections, are drawn bold. Their IO rows use the base style.
			if( node != null && node.Parent == null)
				return base.GetFontStyle(node, nColumnIndex) | FontStyle.Bold;
			else
				return base.GetFontStyle(node, nColumnIndex);
		}

        /// <summary>
        /// One shared instance without path ellipses is used for all three columns.
        /// </summary>
        private static ITreeTableViewRenderer s_normalString = new DeviceNetConnectionRenderer(false);
        /// <summary>
        /// Returns a renderer that renders strings in normal view.
        /// </summary>
        public static ITreeTableViewRenderer NormalString
        {
            get { return s_normalString; }
        }
	}
}
