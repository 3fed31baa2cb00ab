/*
 * Builds a time selector element of type VisuFbElemTimeSelector. Helpers hold the position, the
 * attached-element name written to m_sTimeSelectorClientInstanceName, and the time resolution; a
 * text, a list of times and an all-selection flag are kept here. SetVisualElementMembers runs the
 * helpers and writes the text if one was given. It then rebuilds the element's dynamic array of
 * times from _lTimes and finally writes the all-selection flag on every call.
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
	internal sealed class TimeSelectorCreator : Common.AbstractVisualElemCreator, ITimeSelectorCreator
	{
		private Common.Static.SimpleRectangularElementCreator _simpleRectangularElementCreator =
			new Common.Static.SimpleRectangularElementCreator();

		private Common.Static.AttachedElementSupportingElementCreator _attachedElementSupportingElementCreator =
			new Common.Static.AttachedElementSupportingElementCreator("m_sTimeSelectorClientInstanceName");

		private Common.Static.TimeResolutionElementCreator _timeResolutionElementCreator =
			new Common.Static.TimeResolutionElementCreator();

		/// <summary>
		/// Starts true and is written even when never set.
		/// </summary>
		private bool _bProvideAllSelection = true;

		private string _stText;
		/// <summary>
		/// Null leaves the element's time list untouched; an empty array clears the existing
		/// entries once the dynamic array node is found.
		/// </summary>
		private long[] _lTimes;


		protected override string TypeName
		{
			get { return "VisuFbElemTimeSelector"; }
		}


		protected override void SetVisualElementMembers(GenericVisualElem genericVisualElem)
		{


			_simpleRectangularElementCreator.SetVisualElementMembers(genericVisualElem);
			_attachedElementSupportingElementCreator.SetVisualElementMembers(genericVisualElem);
			_timeResolutionElementCreator.SetVisualElementMembers(genericVisualElem);
			if (_stText != null) SetVisualElementMember(genericVisualElem, "m_Texts.pstText", _stText);

			if (_lTimes != null)
			{
				ITypeNode timesTypeNode = null;

				// The member's value must be a type node; its first child, used only when there
				// are at least two children, is expected to hold the dynamic array of entries.
				IVisualElemMember timesMember = genericVisualElem.GetVisualElemMember("m_Times.m_Times", true, null);
				if (timesMember != null && timesMember.Value != null && (timesMember.Value is ITypeNode)){
					timesTypeNode = (ITypeNode)timesMember.Value;
				}

				if (timesTypeNode.ChildCount > 1) {
					timesTypeNode = timesTypeNode.GetChild(0);

					if (timesTypeNode is IDynamicArrayNode)
					{
						IDynamicArrayNode dynArrnode = (IDynamicArrayNode)timesTypeNode;
						// Removes index 0 until nothing is left, so old entries never mix with the
						// new ones.
						while (0 < dynArrnode.ChildCount)
						{
							dynArrnode.RemoveChild(0);
						}
						// Each pass appends one entry and fills that entry's first child. For
						// times {100, 200} this yields entries 0 and 1 with values 100 and 200,
						// which are also written through the paths ending in [0].m_liTime and
						// [1].m_liTime.
						for (int index = 0; index < _lTimes.Length; index++)
						{
							dynArrnode.AddChildren(1);
							ITypeNode newNode = dynArrnode.GetChild(index);
							IBasicTypeNode child = newNode.GetChild(0) as IBasicTypeNode;
							child.Value = _lTimes[index];

							SetVisualElementMember(genericVisualElem, string.Format("m_Times.m_Times.m_paTimes.[{0}].m_liTime", index), _lTimes[index]);
						}
					}
				}
			}

			SetVisualElementMember(genericVisualElem, "m_Times.m_xProvideAllSelection", _bProvideAllSelection);
		}
		
		protected override IEnumerable<object> GetUnderlyingCreators()
		{
			return new object[]{
				this._simpleRectangularElementCreator,
				this._attachedElementSupportingElementCreator,
				this._timeResolutionElementCreator
			};
		}


		public System.Drawing.Rectangle Position
		{
			get { return _simpleRectangularElementCreator.Position; }
			set { _simpleRectangularElementCreator.Position = value; }
		}
		
		
		public string AttachedElementInstanceName
		{
			get { return _attachedElementSupportingElementCreator.AttachedElementInstanceName; }
			set { _attachedElementSupportingElementCreator.AttachedElementInstanceName = value; }
		}

		public string Text
		{
			get { return _stText; }
			set { _stText = value; }
		}

		public long[] Times
		{
			get { return _lTimes; }
			// Stores the caller's array reference, so the array's contents at the moment
			// SetVisualElementMembers runs are what gets written.
			set { _lTimes = value; }
		}

		public bool ProvideAllSelection
		{
			get { return _bProvideAllSelection; }
			set { _bProvideAllSelection = value; }
		}

		public VisuEnumResolution Resolution
		{
			get { return _timeResolutionElementCreator.Resolution; }
			set { _timeResolutionElementCreator.Resolution = value; }
		}
	}
}
