/*
 * Event argument types for visual elements. One carries a rectangle's old and new bounds. The
 * other carries no data and only signals that a description changed.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualElem
{
	public class VisualElementRectangleChangedEventArgs : EventArgs
	{
		private Rectangle _rOld, _rNew;

		public VisualElementRectangleChangedEventArgs(Rectangle rOld, Rectangle rNew)
		{
			this._rOld = rOld; this._rNew = rNew;
		}
		public Rectangle OldRectangle
		{
			get { return _rOld; }
		}
		public Rectangle NewRectangle
		{
			get { return _rNew; }
		}
	}

	public class VisualElementDescriptionChangedEventArgs : EventArgs
	{
		public VisualElementDescriptionChangedEventArgs() { }
	}
}
