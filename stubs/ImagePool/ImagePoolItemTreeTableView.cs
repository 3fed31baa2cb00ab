// Part of the stand-in for the platform: the renderer {6513193D-...} and editor {A9848E75-...} of image pool
// item cells (of the visualization parts, not built): the cell shows and edits the image's id as text.
using System;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.ImagePool
{
    [TypeGuid("{6513193D-388D-4581-8DAC-35AE89FDDDE9}")]
    public class ImagePoolItemTreeTableViewRenderer : LabelTreeTableViewRenderer, IImagePoolItemTreeTableViewRenderer
    {
        private int _nMinimumWidth;

        public ImagePoolItemTreeTableViewRenderer() : base(false)
        {
        }

        public int MinimumWidth
        {
            set { _nMinimumWidth = value; }
        }

        public void Initialize(int nProjectHandle, Guid objectGuid, bool bUseObjectImagePool)
        {
        }

        public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            return Math.Max(_nMinimumWidth, base.GetPreferredWidth(node, nColumnIndex, g));
        }
    }

    [TypeGuid("{A9848E75-E58C-4755-84B1-F669BAE221D1}")]
    public class ImagePoolItemTreeTableViewEditor : TextBoxTreeTableViewEditor, IImagePoolItemTreeTableViewEditor
    {
        public void Initialize(int nProjectHandle, Guid objectGuid, bool bUseObjectImagePool)
        {
        }
    }
}
