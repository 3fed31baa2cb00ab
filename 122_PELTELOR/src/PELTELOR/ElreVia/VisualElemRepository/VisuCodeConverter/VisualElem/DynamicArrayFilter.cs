/*
 * Variable filter that accepts every IVariable, accepts an IVar only when it is an input, and
 * accepts a structure type only when the signature has the DynamicArray attribute and the type is
 * a pointer to an array.
 */
using System;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter.VisualElem
{
	internal sealed class DynamicArrayFilter : IVariableFilter
	{
		#region Implementation of IVariableFilter
		public bool Filter(IVariable variable)
		{
			return true;
		}

		public bool Filter(IVar variable)
		{
			return (VariableType.Input == variable.VarType);
		}

		public bool Filter(IType structureType, ISignature signature)
		{
			bool bFilter = false;
			if (signature.HasAttribute("DynamicArray")
				&& structureType is IPointerType)
			{
				IPointerType pointerType = (IPointerType)structureType;
				bFilter = (TypeClass.Array == pointerType.Base.Class);
			}
			return bFilter;
		}
		#endregion
	}
}
