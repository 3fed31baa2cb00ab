using System;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// Helper for offline commands that are positioned by a rectangle
	/// </summary>
	internal abstract class OfflineRectCommandHelper
	{
		/// <summary>
		/// Scale a rectangle relative to a reference point
		/// </summary>
		/// <param name="rOld">rectangle to scale</param>
		/// <param name="ptRef">reference point</param>
		/// <param name="xFact">horizontal factor, negative values mirror</param>
		/// <param name="yFact">vertical factor, negative values mirror</param>
		/// <returns>scaled rectangle</returns>
		public static Rectangle Scale(Rectangle rOld, Point ptRef, double xFact, double yFact)
		{
			double dLeft = rOld.X;
			double dTop = rOld.Y;

			if (xFact < 0.0)
			{
				dLeft = ptRef.X - (dLeft - ptRef.X);
			}
			if (yFact < 0.0)
			{
				dTop = ptRef.Y - (dTop - ptRef.Y);
			}

			dLeft = (dLeft - ptRef.X) * Math.Abs(xFact) + ptRef.X;
			dTop = (dTop - ptRef.Y) * Math.Abs(yFact) + ptRef.Y;

			double dWidth = Math.Abs(rOld.Width * xFact);
			if (rOld.Width > 0)
			{
				dWidth = Math.Max(1.0, dWidth);
			}

			double dHeight = Math.Abs(rOld.Height * yFact);
			if (rOld.Height > 0)
			{
				dHeight = Math.Max(1.0, dHeight);
			}

			if (xFact < 0.0)
			{
				dLeft -= dWidth;
			}
			if (yFact < 0.0)
			{
				dTop -= dHeight;
			}

			return new Rectangle((int)(dLeft + 0.5), (int)(dTop + 0.5), (int)(dWidth + 0.5), (int)(dHeight + 0.5));
		}
	}
}
