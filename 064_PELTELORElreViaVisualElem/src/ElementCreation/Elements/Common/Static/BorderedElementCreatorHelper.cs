/*
 * Collects the frame settings of an element and writes the assigned ones into a GenericVisualElem.
 * The creator passes the two colour member paths to the constructor, so one helper serves elements
 * whose frame colours live under different members. Line width and frame style use fixed paths
 * under m_StaticElementLook. Each property setter raises a flag. SetVisualElementMembers writes
 * plain colours through AbstractVisualElemCreator.SetColor and everything else through
 * SetVisualElementMember.
 */
using System;
using System.Collections;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static
{
    /// <summary>
    /// The frame of an element: its colours under the member paths the creator gives (normal and alarm), line width and frame style.
    /// </summary>
    sealed class BorderedElementCreatorHelper
    {
        /// <summary>
        /// Member paths for the normal and the alarm frame colour. The plain Color and the style
        /// colour of each kind are both written under the same path.
        /// </summary>
        private string _stFrameColorPath;
        private string _stFrameColorAlarmPath;

        public BorderedElementCreatorHelper(string stFrameColorPath, string stFrameColorAlarmPath)
        {
            _stFrameColorPath = stFrameColorPath;
            _stFrameColorAlarmPath = stFrameColorAlarmPath;
        }

        private Color _frameColor;
        private bool _frameColorSet;
        private Color _frameColorAlarm;
        private bool _frameColorAlarmSet;
        /// <summary>
        /// A style colour is an INamedStyleColor reference. It is written wrapped in a one-element
        /// ArrayList, unlike the plain Color, which goes through SetColor.
        /// </summary>
        private INamedStyleColor _styleFrameColor;
        private bool _styleFrameColorSet;
        private INamedStyleColor _styleFrameColorAlarm;
        private bool _styleFrameColorAlarmSet;
        private int _lineWidth;
        private bool _lineWidthSet;
        private VisuEnumPenStyle _frameAttributes;
        private bool _frameAttributesSet;

        /// <summary>
        /// Writes only what was set.
        /// </summary>
        internal void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            // Plain colours are written before style colours. When FrameColor and StyleFrameColor
            // are both set, the style colour is the second value sent to _stFrameColorPath.
            if (_frameColorSet)
                AbstractVisualElemCreator.SetColor(genericVisualElem, _stFrameColorPath, _frameColor);
            if (_frameColorAlarmSet)
                AbstractVisualElemCreator.SetColor(genericVisualElem, _stFrameColorAlarmPath, _frameColorAlarm);
            // A null style colour is skipped as well as an unset one, so assigning null to
            // StyleFrameColor leaves whatever the plain colour or the element already holds.
            if (_styleFrameColorSet && _styleFrameColor != null)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, _stFrameColorPath, new ArrayList(new object[] { _styleFrameColor }));
            if (_styleFrameColorAlarmSet && _styleFrameColorAlarm != null)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, _stFrameColorAlarmPath, new ArrayList(new object[] { _styleFrameColorAlarm }));
            // LineWidth is passed as an int without a range check, so setting it to 0 still writes
            // 0.
            if (_lineWidthSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_StaticElementLook.iLineWidth", _lineWidth);
            // The frame style is stored by its name (e.g. "PS_HOLLOW").
            if (_frameAttributesSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_StaticElementLook.dwFrameFlags", _frameAttributes.ToString());
        }

        public Color FrameColor
        {
            get { return _frameColor; }
            set
            {
                _frameColorSet = true;
                _frameColor = value;
            }
        }

        public Color FrameColorAlarm
        {
            get { return _frameColorAlarm; }
            set
            {
                _frameColorAlarmSet = true;
                _frameColorAlarm = value;
            }
        }

        public INamedStyleColor StyleFrameColor
        {
            get { return _styleFrameColor; }
            set
            {
                _styleFrameColorSet = true;
                _styleFrameColor = value;
            }
        }

        public INamedStyleColor StyleFrameColorAlarm
        {
            get { return _styleFrameColorAlarm; }
            set
            {
                _styleFrameColorAlarmSet = true;
                _styleFrameColorAlarm = value;
            }
        }

        public int LineWidth
        {
            get { return _lineWidth; }
            set
            {
                _lineWidthSet = true;
                _lineWidth = value;
            }
        }

        public VisuEnumPenStyle FrameAttributes
        {
            get { return _frameAttributes; }
            set
            {
                _frameAttributesSet = true;
                _frameAttributes = value;
            }
        }
    }
}
