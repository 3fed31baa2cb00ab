#region Using directives

using System;
using PELTELOR.ElreVia.Core.Components;

#endregion

namespace PELTELOR.ElreVia.IECCodeConverter
{
	/// <summary>
	/// This enumeration specifies error ids, used by the converter wrappers to identify converter errors.
	/// </summary>
	public enum ErrorId
	{
		/// <summary>
		/// The numbers are explicit and have gaps: 1, 15 and 16 are unassigned. A new member needs
		/// its own explicit value. C# gives an unvalued member the previous value plus one and
		/// silently allows duplicates, so a member inserted after InvalidSizeOf would take 3 and
		/// equal InvalidTime. Code comparing or switching on ErrorId cannot tell two equal values
		/// apart. Undefined (-1) and NoError (0) are separate states. IConverterMessage reports
		/// these values through GetErrorId, so renumbering a member changes what every message of
		/// that kind carries.
		/// </summary>
		[ReleasedEnumMember]
		Undefined = -1,
		/// <summary>
		/// No error occured.
		/// </summary>
		[ReleasedEnumMember]
		NoError = 0,
		/// <summary>
		/// Sizeof is used for a decleration type.
		/// </summary>
		[ReleasedEnumMember]
		InvalidSizeOf = 2,
		/// <summary>
		/// Types TIME and TOD can only be initialized to zero.
		/// </summary>
		[ReleasedEnumMember]
		InvalidTime = 3,
		/// <summary>
		/// Bit const can only be initialized to zero (FALSE).
		/// </summary>
		[ReleasedEnumMember]
		InvalidBitConst = 4,
		/// <summary>
		/// Only the addresses of string variables may be assigned to POINTER TO BYTE variables.
		/// </summary>
		[ReleasedEnumMember]
		InvalidPointerToByteAssignment = 5,
		/// <summary>
		/// #if in #pragma uses invalid types for comparison.
		/// </summary>
		[ReleasedEnumMember]
		InvalidPragmaIf = 6,
		/// <summary>
		/// Some operand of an assignment does not return a calculatable value.
		/// </summary>
		[ReleasedEnumMember]
		InvalidAssignment = 7,
		/// <summary>
		/// Type cast to unsigned data type does is not possible.
		/// </summary>
		[ReleasedEnumMember]
		InvalidUnsignedDataType = 8,
		/// <summary>
		/// Right operand of pointer member (->) is not a structured variable type.
		/// </summary>
		[ReleasedEnumMember]
		InvalidPointerMember = 9,
		/// <summary>
		/// Right operand of address operator (&amp;) is no variable.
		/// </summary>
		[ReleasedEnumMember]
		InvalidPointerVariable = 10,
		/// <summary>
		/// Address of local variable returned.
		/// </summary>
		[ReleasedEnumMember]
		InvalidPointerReturn = 11,
		/// <summary>
		/// Literal cannot be assigned to variable of UDINT, UINT or structured type.
		/// </summary>
		[ReleasedEnumMember]
		InvalidLiteralAssignmentToUserDefined = 12,
		/// <summary>
		/// Literal cannot be converted to user defined type.
		/// </summary>
		[ReleasedEnumMember]
		InvalidLiteralUserDefinedOperator = 13,
		/// <summary>
		/// The language doesn't support any double pointer declarations.
		/// </summary>
		[ReleasedEnumMember]
		InvalidPointerToPointerType = 14,
		/// <summary>
		/// The language doesn't support calls to a function block with inout parameters within an elsif statement.
		/// </summary>
		[ReleasedEnumMember]
		InvalidCallWithInoutParametersFromElseIf = 17,
		/// <summary>
		/// The language doesn't support calls to a function block with inout parameters within a repeat loop.
		/// </summary>
		[ReleasedEnumMember]
		InvalidCallWithInoutParametersFromRepeat = 18,
		/// <summary>
		/// There are external methods in use.
		/// </summary>
		[ReleasedEnumMember]
		ExternalMethodCalled = 19,
		/// <summary>
		/// There should be a method with the CrcIdAttribute, but it is missing.
		/// </summary>
		[ReleasedEnumMember]
		MissingCrcIdAttribute = 20,
		/// <summary>
		/// There were invalid entries in an array with a ChildElementsListAttribute.
		/// </summary>
		[ReleasedEnumMember]
		InvalidChildElementsListAttribute = 21,
		/// <summary>
		/// There was no method with the GenerateChecksumAttribute found.
		/// </summary>
		[ReleasedEnumMember]
		MissingGenerateChecksumAttribute = 22,
		/// <summary>
		/// There are no variables of type VariableOwner.
		/// </summary>
		[ReleasedEnumMember]
		NoVariableOwnerVariables = 23,
		/// <summary>
		/// There is exactely one variablename marked with ConverterAttributes.VARIABLEOWNER_VARIABLE.
		/// </summary>
		[ReleasedEnumMember]
		DataTypeOverriddenAmbiguously = 24,
		/// <summary>
		/// By default, pointers are assigned by using their address values. If the pointers does not return same type, a user defined operator of type
		/// PREPEND, EQ, AND, AND_THEN, OR, OR_ELSE, XOR, LE, LT, GE, GT, NE or ASSIGNMENT should be used. See documentation.
		/// </summary>
		[ReleasedEnumMember]
		IncompatiblePointerAssignment = 25,
		/// <summary>
		/// The desired code generation is not applicable, because it is in contradition to security rules.
		/// </summary>
		[ReleasedEnumMember]
		SecurityError = 26,
		/// <summary>
		/// Left operand is not a variable.
		/// </summary>
		[ReleasedEnumMember]
		InvalidLeftOperandError = 27,
		/// <summary>
		/// Pointer values are incompatible due to different data types which base on them.
		/// </summary>
		[ReleasedEnumMember]
		ErrorneousPointerAssignment = 28,
	}
}
