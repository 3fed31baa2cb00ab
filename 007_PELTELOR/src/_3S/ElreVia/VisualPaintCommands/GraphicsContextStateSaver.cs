using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    /// <summary>
    /// Objects with this type are used when bounding objects
    /// </summary>
    public class GraphicsContextStateSaver : IDisposable
    {
        private Graphics _g;
        private GraphicsState _state;

        /// <summary>
        /// constructor saving the state of a specific Graphics object
        /// </summary>
        /// <param name="g">Graphics object whos state should be saved</param>
        /// <param name="saveNecessary">indicates whether an save must be performed or not</param>
        internal GraphicsContextStateSaver(Graphics g, bool saveNecessary)
        {
            // The state is saved at construction and restored on Dispose. Use with using, so that
            // nested savers are restored in reverse order.
            Debug.Assert(g != null, "g != null");

            _g = g;

            if (saveNecessary)
            {
                _state = _g.Save();
            }
        }
        #region IDisposable Members
        /// <summary>
        /// called when this object should be disposed
        /// </summary>
        public void Dispose()
        {
            // When no save was requested, _state stays null and Dispose does nothing.
            if (_state != null)
            {
                _g.Restore(_state);
            }
        }
        #endregion
    }
}
