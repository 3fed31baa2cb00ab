/*
 * Read-only position and cursor flag shared by both element configurations, filled from the old
 * element by TraceElementConverter.
 */
using System.Drawing;
namespace PELTELOR.ElreVia.VisualElem.Trace.Converter
{
	/// <summary>
	/// The common configuration of an element. 
	/// </summary>
	internal class ElementConfigurationTraceCommon
	{
		/// <summary>
		/// Rectangle.Empty when the old element had all four position members zero or missing.
		/// </summary>
		private Rectangle _position;
       	private bool _bShowCursor;
       	
       	internal ElementConfigurationTraceCommon(Rectangle position, bool bShowCursor)
       	{
       		_position = position;
       		_bShowCursor = bShowCursor;
       	}
		
		internal Rectangle Position
		{
			get { return _position; }
		}
		
		internal bool ShowCursor
		{
			get { return _bShowCursor; }
		}
	}
}
