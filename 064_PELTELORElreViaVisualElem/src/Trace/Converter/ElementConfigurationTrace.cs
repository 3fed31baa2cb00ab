/*
 * Configuration of a trace element: the position and cursor flag from the base, plus the
 * name-and-guid reference to the trace object.
 */
namespace PELTELOR.ElreVia.VisualElem.Trace.Converter
{
	/// <summary>
	/// The configuration of an element. 
	/// </summary>
	internal class ElementConfigurationTrace : ElementConfigurationTraceCommon
	{
		private INameGuidObject _trace;
		
		internal ElementConfigurationTrace(INameGuidObject trace, System.Drawing.Rectangle position, bool bShowCursor)
			: base (position, bShowCursor)
		{
			_trace = trace;
		}
		
		internal INameGuidObject Trace
		{
			get { return _trace; }
		}
	}
}
