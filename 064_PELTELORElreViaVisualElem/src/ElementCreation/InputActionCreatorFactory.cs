/*
 * Maps an input action type name to a new creator object for that action; any name other than the
 * four recognized ones raises an ArgumentException.
 */
using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation
{
    [TypeGuid("{410DFA50-F29E-4947-B9B8-362591EB4100}")]
    internal sealed class InputActionCreatorFactory :
            IInputActionCreatorFactory
    {
        #region IInputActionCreatorFactory implementation

        /// <summary>
        /// The comparison is ordinal and case-sensitive, and a null name matches none of the
        /// literals because string.Equals(null) returns false, so it also ends in the exception.
        /// Each call returns a new instance.
        /// </summary>
        public IInputActionCreator CreateInstance(string stInputActionTypeName)
        {
            if ("ChangeVisuInputAction".Equals(stInputActionTypeName))
            {
                return new ChangeVisuInputActionFactory();
            }
            if ("FrameSelectionChangeInputAction".Equals(stInputActionTypeName))
            {
                return new FrameSelectionChangeInputActionFactory();
            }
            if ("STSnippetInputAction".Equals(stInputActionTypeName))
            {
                return new STSnippetInputActionFactory();
            }
            if ("WriteVariableAction".Equals(stInputActionTypeName))
            {
                return new WriteVariableInputActionCreator();
            }
            throw new ArgumentException(Strings.InvalidInputAction_Error);
        }

        #endregion

    }
}
