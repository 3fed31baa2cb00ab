/*
 * Maps a complex input type name to a new creator. Only the exact, case-sensitive names
 * "Visu_ToggleInput" and "Visu_TapInput" are recognised; any other name, including null, throws an
 * ArgumentException.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem.ElementCreation.ComplexInputs;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation
{
    [TypeGuid("{A5EABA99-3712-4780-9C10-937FC16A5BDF}")]
    internal sealed class ComplexInputCreatorFactory : IComplexInputCreatorFactory
    {
        #region IComplexInputCreatorFactory Member

        public IComplexInputCreator CreateInstance(string stComplexInputTypeName)
        {
        	if ("Visu_ToggleInput".Equals(stComplexInputTypeName))
        		return new ToggleCreator();
        	if ("Visu_TapInput".Equals(stComplexInputTypeName))
        		return new TapCreator();
        	throw new ArgumentException(Strings.InvalidComplexInput_Error);
        }
        
        #endregion
    }
}
