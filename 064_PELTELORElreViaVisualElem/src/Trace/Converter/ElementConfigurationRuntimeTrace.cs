/*
 * Configuration of a runtime trace element: the position and cursor flag from the base, plus the
 * trace manager packet converted from the trace object.
 */
using PELTELOR.ElreVia.Core.Online;
namespace PELTELOR.ElreVia.VisualElem.Trace.Converter
{
	/// <summary>
	/// The configuration of an element. 
	/// </summary>
	internal class ElementConfigurationRuntimeTrace : ElementConfigurationTraceCommon
	{
		/// <summary>
		/// Null when the converter found no trace object for the element.
		/// </summary>
		private ITraceMgrPacket _trace;
		
		internal ElementConfigurationRuntimeTrace(ITraceMgrPacket trace, System.Drawing.Rectangle position, bool bShowCursor)
			: base (position, bShowCursor)
		{
			_trace = trace;
		}
		
		internal ITraceMgrPacket Trace
		{
			get { return _trace; }
		}
	}
}
