using System;

namespace PELTELOR.ElreVia._PlotLib
{
	/// <summary>
	/// A graph of a PlotLib as its users see it (PlotLib.Graph implements it): its configuration
	/// and the axis system it is drawn in.
	/// </summary>
	public interface GraphInterface
	{
		GraphTypeConfigClass GetProperties();

		AxisSystemInterface GetAxisSystem();
	}

	/// <summary>
	/// A graph drawn as a line or steps (PlotLib.LineGraph).
	/// </summary>
	public interface LineGraphInterface : GraphInterface
	{
	}
}
