using System;
using System.Drawing;

namespace PELTELOR.ElreVia._PlotLib
{
	/// <summary>
	/// An axis system of a PlotLib as its users see it (PlotLib.AxisSystem implements it):
	/// its configuration and the mapping of values to pixels.
	/// </summary>
	public interface AxisSystemInterface
	{
		AxisSystemConfigClass GetProperties();

		bool EditProperties(AxisSystemConfigClass pAxisConfig);

		PointF RealToVirtual(PointF p, PlotLib pb);
	}

	/// <summary>
	/// The second version adds the mapping of values back to pixels.
	/// </summary>
	public interface AxisSystemInterface2 : AxisSystemInterface
	{
		PointF VirtualToReal(PointF p, PlotLib pb);
	}
}
