/*
 * Collects toggle input settings through the property setters and writes them into the
 * ComplexInput's pVariable and bToggleOnCapturedUp members when configureComplexInput runs. The
 * property is named ToggleOnUpIfCaptured, but the member path it feeds is bToggleOnCapturedUp.
 */
using System;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.ComplexInputs
{
    internal sealed class ToggleCreator : AbstractComplexInputCreator, IToggleCreator
    {
        #region IComplexInputCreator Members

        public override string ImplementationName
        {
            get
            {
                // Matches the name ComplexInputCreatorFactory uses to create this class.
                return "Visu_ToggleInput";
            }
        }

        #endregion

        #region IToggleCreator Members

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

        public bool ToggleOnUpIfCaptured
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _bToggleOnUpIfCaptured = value;
            }
        }

        #endregion

        #region IComplexInputCreator Member

        /// <summary>
        /// Both members are written only when a variable name is set. An unset flag is written as
        /// false.
        /// </summary>
        internal override void configureComplexInput(ComplexInput complexInput)
        {
            if (false == String.IsNullOrEmpty(_stVariable))
            {
                SetVisualElemMember(complexInput, "pVariable", _stVariable);
                SetVisualElemMember(complexInput, "bToggleOnCapturedUp", _bToggleOnUpIfCaptured);
            }
        }

        #endregion

        /// <summary>
        /// A null or empty value here suppresses all configuration.
        /// </summary>
        private string _stVariable;
        private bool _bToggleOnUpIfCaptured;

    }
}
