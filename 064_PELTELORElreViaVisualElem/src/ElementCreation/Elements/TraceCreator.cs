/*
 * Builds a trace element of type VisuFbElemTrace from three values held here: a position, written
 * only once it is set, and a trace object and a cursor flag, written on every call.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.UnitConversionObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualStyles;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements
{
	internal sealed class TraceCreator : Common.AbstractVisualElemCreator, ITraceCreator
	{
		private System.Drawing.Rectangle _position;
		private INameGuidObject _trace;
		private bool _bShowCursor;
		/// <summary>
		/// Lets SetVisualElementMembers skip the four m_StaticPosition members, and makes the
		/// Position getter throw until a rectangle is assigned.
		/// </summary>
		private bool _bPositionSet;


		protected override string TypeName
		{
			get { return "VisuFbElemTrace"; }
		}


		protected override void SetVisualElementMembers(GenericVisualElem genericVisualElem)
		{
			// For example, a rectangle at 5, 5 with size 100 by 50 writes iX 5, iY 5, iWidth 100
			// and iHeight 50.
			if (_bPositionSet)
			{
				SetVisualElementMember(genericVisualElem, "m_StaticPosition.iX", _position.X);
				SetVisualElementMember(genericVisualElem, "m_StaticPosition.iY", _position.Y);
				SetVisualElementMember(genericVisualElem, "m_StaticPosition.iWidth", _position.Width);
				SetVisualElementMember(genericVisualElem, "m_StaticPosition.iHeight", _position.Height);
			}
			// A null trace is passed on as null rather than skipped.
			SetVisualElementMember(genericVisualElem, "Trace", _trace);
			SetVisualElementMember(genericVisualElem, "ShowCursor", _bShowCursor);
		}


		protected override IEnumerable<object> GetUnderlyingCreators()
		{
			// Nothing is delegated to helpers, so the list is empty.
			return new object[0];
		}


		public System.Drawing.Rectangle Position
		{
			get
			{
				if (_bPositionSet) return _position;
				throw new System.InvalidOperationException();
			}
			set
			{
				_position = value;
				_bPositionSet = true;
			}
		}


		public INameGuidObject Trace
		{
			get { return _trace; }
			set { _trace = value; }
		}


		public bool ShowCursor
		{
			get { return _bShowCursor; }
			set { _bShowCursor = value; }
		}
	}
}
