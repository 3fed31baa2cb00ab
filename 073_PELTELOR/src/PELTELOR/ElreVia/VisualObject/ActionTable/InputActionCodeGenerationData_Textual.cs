/*
 * Input-action code-generation data for the textual path: the constructor passes every argument
 * unchanged to InputActionCodeGenerationData, and the only override supplies the shared
 * InputsFbUtil.SpecialVariablesSingleton as the special-variables set.
 */
using System;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;
using PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete;

namespace PELTELOR.ElreVia.VisualObject.ActionTable
{
	internal class InputActionCodeGenerationData_Textual 
		: InputActionCodeGenerationData
	{
		internal InputActionCodeGenerationData_Textual(
			int projectHandle,
			Guid objectGuid,
			long basePos,
			IVisualElem elem,
			IVariableToDeclare[] vars,
			IVariableToDeclare[] varsFb,
			int lmVersion)
			: base(projectHandle, objectGuid, basePos, elem, vars, varsFb, lmVersion)
		{
		}

		#region overrides
		public override IInputSpecialVariables SpecialVariables
		{
			get
			{
				// The same singleton instance is returned on every get, so all textual input
				// actions share one set.
				return InputsFbUtil.SpecialVariablesSingleton;
			}
		}
		#endregion
	}
}
