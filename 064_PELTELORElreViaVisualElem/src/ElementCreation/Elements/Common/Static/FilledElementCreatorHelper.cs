using System;
using System.Collections;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static
{
    /// <summary>
    /// The fill style of an element.
    /// </summary>
    sealed class FilledElementCreatorHelper : IFilledElementCreator
    {
        private VisuEnumBrushStyle _fillAttributes;
        private bool _fillAttributesSet;

        /// <summary>
        /// Writes only what was set.
        /// </summary>
        internal void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            // The fill style is stored by its name.
            if (_fillAttributesSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_StaticElementLook.dwFillFlags", _fillAttributes.ToString());
        }

        public VisuEnumBrushStyle FillAttributes
        {
            get { return _fillAttributes; }
            set
            {
                _fillAttributesSet = true;
                _fillAttributes = value;
            }
        }
    }
}
