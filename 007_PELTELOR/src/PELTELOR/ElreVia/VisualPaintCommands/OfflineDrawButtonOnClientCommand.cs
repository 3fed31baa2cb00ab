/*
 * Adds offline positioning to the button command by exposing its rectangle as the surrounding
 * bounds and by moving or scaling it in place; drawing and loading are inherited unchanged.
 */
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualEditor;

using PELTELOR.ElreVia.VisualPaintCommands;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    [StorageVersion("3.3.0.0")]
    [TypeGuidAttribute("{DB669EDA-8E63-431a-B7EE-6E1B419166A1}")]
    public class OfflineDrawButtonOnClientCommand : DrawButtonOnClientCommand, IOfflinePositionablePaintCommand
    {
        #region ** initialisation **
        public OfflineDrawButtonOnClientCommand()
        {
        }

        /// <summary>
        /// Reads exactly the base command's stream layout.
        /// </summary>
        public OfflineDrawButtonOnClientCommand(ReadHelper rh) : base(rh)
        {
        }
        #endregion

        #region ** IOfflinePositionablePaintCommand Member **

        public Rectangle SurroundingRectangle
        {
            get { return Rectangle; }
        }

        /// <summary>
        /// Scales relative to ptRef, so a rectangle anchored at ptRef stays there while its size
        /// changes by x and y.
        /// </summary>
        public void Scale(Point ptRef, double x, double y)
        {
            Rectangle = OfflineRectCommandHelper.Scale (Rectangle, ptRef, x, y);
        }

        public void Offset(int x, int y)
        {
            // Rectangle is a struct, so Offset is applied to a local copy that is then written
            // back.
            Rectangle r = Rectangle;
            r.Offset (x,y);
            Rectangle = r;
        }

        public override string ToString()
        {
            return string.Format ("OfflineDrawButtonOnClientCommand:\n\t{0}",base.ToString());
        }
        #endregion
    }
}
