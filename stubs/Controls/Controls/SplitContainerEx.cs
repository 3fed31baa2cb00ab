// Part of the stand-in for the platform: a split container whose panels can be minimized and
// restored; it keeps the ratio of the splitter to restore it.
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class SplitContainerEx : SplitContainer
    {
        private double _fRestoredSplitterRatio = 0.3;

        public SplitContainerEx()
        {
            SplitterMoved += (s, e) =>
            {
                if (!Panel1Collapsed && !Panel2Collapsed && Extent > 0)
                    _fRestoredSplitterRatio = (double)base.SplitterDistance / Extent;
            };
        }

        private int Extent
        {
            get { return Orientation == Orientation.Horizontal ? Height : Width; }
        }

        public bool Panel1Minimized
        {
            get { return Panel1Collapsed; }
        }

        public bool Panel2Minimized
        {
            get { return Panel2Collapsed; }
        }

        /// <summary>The ratio of the splitter position to the height (width) while both panels are shown.</summary>
        public double RestoredSplitterRatio
        {
            get { return _fRestoredSplitterRatio; }
        }

        /// <summary>The splitter position, kept within the container (as far as its size allows).</summary>
        public new int SplitterDistance
        {
            get { return base.SplitterDistance; }
            set
            {
                int nMax = Extent - Panel2MinSize - SplitterWidth;
                int nDistance = Math.Max(Panel1MinSize, Math.Min(value, nMax));
                if (nMax >= Panel1MinSize)
                {
                    base.SplitterDistance = nDistance;
                    if (Extent > 0)
                        _fRestoredSplitterRatio = (double)nDistance / Extent;
                }
            }
        }

        public void MinimizePanel1()
        {
            Panel2Collapsed = false;
            Panel1Collapsed = true;
        }

        public void MinimizePanel2()
        {
            Panel1Collapsed = false;
            Panel2Collapsed = true;
        }

        /// <summary>Shows both panels, the splitter at its kept ratio.</summary>
        public void RestorePanels()
        {
            Panel1Collapsed = false;
            Panel2Collapsed = false;
            SplitterDistance = (int)(_fRestoredSplitterRatio * Extent);
        }
    }
}
