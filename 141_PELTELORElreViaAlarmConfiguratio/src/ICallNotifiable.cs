/*
 * A notifiable that names a function block instance and an additional parameter structure. It
 * holds component assignments, checks type classes, and creates assignments from a signature.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface ICallNotifiable : IAlarmNotifiable2
	{
		string FunctionblockInstance { get; set; }
		string AdditionalParameterStructure { get; set; }
		IStructureComponentAssignment[] StructureComponents { get; set; }
		bool IsSupportedType(TypeClass type);
		IStructureComponentAssignment[] CreateStructureComponentAssignments(ISignature signature);
	}
}
