/*
 * Collects the fill colours of an element, for both the normal and the alarm state, each as a
 * plain Color or as a named style colour. It writes the assigned ones into a GenericVisualElem.
 * The two member paths come from the constructor. SetVisualElementMembers sends plain colours
 * through AbstractVisualElemCreator.SetColor, and sends style colours, wrapped in a one-element
 * ArrayList, through SetVisualElementMember.
 */
using System;
using System.Collections;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static
{
    /// <summary>
    /// The fill colours of an element under the member paths its creator gives (normal and alarm); a style colour is stored in place of the colour.
    /// </summary>
    sealed class ColoredElementCreatorHelper
    {
        private string _stColorPath;
        private string _stColorAlarmPath;

        public ColoredElementCreatorHelper(string stColorPath, string stColorAlarmPath)
        {
            _stColorPath = stColorPath;
            _stColorAlarmPath = stColorAlarmPath;
        }

        /// <summary>
        /// Color is a struct, so an unset _color is Color.Empty. The Set flag is what keeps that
        /// default from being written.
        /// </summary>
        private Color _color;
        private bool _colorSet;
        private Color _colorAlarm;
        private bool _colorAlarmSet;
        private INamedStyleColor _styleColor;
        private bool _styleColorSet;
        private INamedStyleColor _styleColorAlarm;
        private bool _styleColorAlarmSet;

        /// <summary>
        /// Writes only what was set.
        /// </summary>
        internal void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            // Writes go in the order plain colour, plain alarm, style colour, style alarm. A style
            // colour therefore follows the plain colour on the same path, matching the class rule
            // that it is stored in its place.
            if (_colorSet)
                AbstractVisualElemCreator.SetColor(genericVisualElem, _stColorPath, _color);
            if (_colorAlarmSet)
                AbstractVisualElemCreator.SetColor(genericVisualElem, _stColorAlarmPath, _colorAlarm);
            // A null style colour is skipped even when it was assigned.
            if (_styleColorSet && _styleColor != null)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, _stColorPath, new ArrayList(new object[] { _styleColor }));
            if (_styleColorAlarmSet && _styleColorAlarm != null)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, _stColorAlarmPath, new ArrayList(new object[] { _styleColorAlarm }));
        }

        public Color Color
        {
            get { return _color; }
            set
            {
                _colorSet = true;
                _color = value;
            }
        }

        public Color ColorAlarm
        {
            get { return _colorAlarm; }
            set
            {
                _colorAlarmSet = true;
                _colorAlarm = value;
            }
        }

        public INamedStyleColor StyleColor
        {
            get { return _styleColor; }
            set
            {
                _styleColorSet = true;
                _styleColor = value;
            }
        }

        public INamedStyleColor StyleColorAlarm
        {
            get { return _styleColorAlarm; }
            set
            {
                _styleColorAlarmSet = true;
                _styleColorAlarm = value;
            }
        }
    }
}
