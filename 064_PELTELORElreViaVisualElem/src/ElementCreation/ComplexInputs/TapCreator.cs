/*
 * Collects tap input settings through the property setters and copies them into the ComplexInput's
 * pVariable, bTapFalse and bTapOnEnterIfCaptured members when configureComplexInput runs. The
 * properties must be set before configuration, because configuration reads the fields only at that
 * moment.
 */
using System;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.ComplexInputs
{
    internal sealed class TapCreator : AbstractComplexInputCreator, ITapCreator
    {
        #region ITapCreator Members

        public string Variable
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _stVariable = value;
            }
        }

        public bool TapFalse
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _bTapFalse = value;
            }
        }

        public bool TapOnEnterIfCaptured
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _bTapOnEnterIfCaptured = value;
            }
        }

        #endregion

        #region IComplexInputCreator Members

        public override string ImplementationName
        {
            get
            {
                // The same string ComplexInputCreatorFactory matches to create this class.
                return "Visu_TapInput";
            }
        }

        #endregion

        #region IComplexInputCreator Member

        /// <summary>
        /// Without a variable name nothing is written, not even the two flags. With one, all three
        /// members are set, and each flag keeps its default of false unless it was assigned.
        /// </summary>
        internal override void  configureComplexInput(ComplexInput complexInput)
        {
            if (false == String.IsNullOrEmpty(_stVariable))
            {
                SetVisualElemMember(complexInput, "pVariable", _stVariable);
                SetVisualElemMember(complexInput, "bTapFalse", _bTapFalse);
                SetVisualElemMember(complexInput, "bTapOnEnterIfCaptured", _bTapOnEnterIfCaptured);
            }
        }

        #endregion

        /// <summary>
        /// Name of the variable bound to the tap; null or empty turns configureComplexInput into a
        /// no-op.
        /// </summary>
        private string _stVariable;
        private bool _bTapFalse;
        private bool _bTapOnEnterIfCaptured;

    }
}
