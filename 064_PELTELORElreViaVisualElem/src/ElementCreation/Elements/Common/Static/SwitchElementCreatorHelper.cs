/*
 * Holds the switch behaviour and the deactivate-inputs setting for switch-like elements, and
 * writes each of them only when its setter was called.
 */
using System;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static
{
    class SwitchElementCreatorHelper: ISwitchElementCreator
    {
        private string _deactivateInputs;
        private VisuEnumSwitchBehaviour _switchBehaviour;
        private bool _bDeactivateInputsSet;
        private bool _bSwitchBehaviourSet;


        internal void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            if (_bSwitchBehaviourSet)
            {
                // The behaviour is stored as the enum member's name string produced by ToString,
                // not as its number.
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_ElemType", _switchBehaviour.ToString());
            }
            if (_bDeactivateInputsSet)
            {
                // This is the same member path that ComboboxIntegerCreator writes its
                // DeactivateInputs to; a null value raises the flag but writes nothing.
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_pStateVariables..State.bInputDeactivated", _deactivateInputs);
            }
        }

        #region ISwitchElementCreator Members
        public string DeactivateInputs
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _bDeactivateInputsSet = true;
                _deactivateInputs = value;
            }
        }

        public VisuEnumSwitchBehaviour SwitchBehaviour
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _bSwitchBehaviourSet = true;
                _switchBehaviour = value;
            }
        }
        #endregion
    }
}
