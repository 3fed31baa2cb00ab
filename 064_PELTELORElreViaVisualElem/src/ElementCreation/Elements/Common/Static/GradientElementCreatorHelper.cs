/*
 * Holds the gradient switch and the gradient data for an element, and writes each of them only if
 * its setter was called.
 */
using System;

using PELTELOR.ElreVia.PropertyView;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static
{
    sealed class GradientElementCreatorHelper: IGradientElementCreator
    {
        private bool _useGradient;
        private GradientView _gv;
        private bool _bUseSet;
        private bool _bGradientSet;

        internal void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            if (_bUseSet)
            {
                // UseGradient is written as a bool; its getter returns the stored value even when
                // it was never set, which is then false.
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_bUseGradient", _useGradient);
            }
            if (_bGradientSet)
            {
                // The view is converted to an ArrayList through GradientColourPropertyWrapper when
                // the element is created, not when Gradient is set.
                System.Collections.ArrayList val = GradientColourPropertyWrapper.ConvertToArrayObjectS(_gv);
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_GradientData", val);
            }
        }

        #region IGradientElementCreator Members
        public bool UseGradient
        {
            get
            {
                return _useGradient;
            }
            set
            {
                _bUseSet = true;
                _useGradient = value;
            }
        }

        public GradientView Gradient
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _bGradientSet = true;
                _gv = value;
            }
        }
        #endregion
    }
}
