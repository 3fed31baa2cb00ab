using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	public static class GeometricUtils
	{
		/// <summary>
		/// Calculates the angle of rotation
		/// </summary>
		/// <param name="points">
		/// The 4 points rotated by the angle of rotation and projected from screen to screen client coordinates
		/// </param>
		/// <returns>The angle of rotation</returns>
		public static float CalculateAngleByPoints(System.Drawing.Point[] points)
		{
			Debug.Assert(points != null, "points != null");
			Debug.Assert(points.Length == 4, "points.Length == 4");

			// Top edge horizontal with point 3 below point 0 (screen Y grows downward) means
			// unrotated, so 0 is returned. A horizontal edge running right to left falls through,
			// and Atan2(0, negative) gives π.
			if (points[0].Y == points[1].Y && points[0].Y < points[3].Y)
				return 0;

			// Radians in -π..π from the edge 0→1. For example (0,0)→(10,10) gives π/4, about
			// 0.785.
			return (float)Math.Atan2(points[1].Y - points[0].Y, points[1].X - points[0].X);
		}
	}
}
