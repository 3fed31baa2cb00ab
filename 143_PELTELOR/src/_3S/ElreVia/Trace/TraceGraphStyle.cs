namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// The graph types (ITraceVariable.nGraphType) that the printed legend draws in their own way, by
	/// the codes of TH: crosses only (5), dots only (2), steps (9), a connected line (8).
	/// </summary>
	internal enum TraceGraphStyle
	{
		POINTS = 2,
		XMARKS = 5,
		CONTINUE = 8,
		STEP = 9
	}
}
