using System;

namespace PELTELOR.ElreVia.VisuGenerated
{
	/// <summary>
	/// Represents an assignment for a generated element
	/// </summary>
	/*================================================*/
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	public interface IAssignment2 : IAssignment
	/*================================================*/
	{	
		/// <summary>
		/// Indicates whether an expression is allowed as the value of this assignment
		/// </summary>
		bool ExpressionAllowed {get;}

		/// <summary>
		/// Initializes an already constructed assignment
		/// </summary>
		/// <param name="lId">Assignment Id</param>
        /// <param name="value">Value containing value</param>
        /// <param name="stCompletePath">Path of an assignment (children seperated by '.')</param>
		/// <param name="bExpressionAllowed">Is it allowed to assign an expression?</param>
		/// <param name="lSourcePosition">Position of the element the initialization is read from</param>
		/// <param name="stType">Type of assignment</param>
		void Initialize(long lId, object value, string stCompletePath, bool bExpressionAllowed, long lSourcePosition, string stType);

		/// <summary>
        /// Access the position in the XML document read for debuging purposes
		/// </summary>
		long SourcePosition {get;}

		/// <summary>
		/// Access the type of assignment
		/// </summary>
		string Type {get;}
	}

	/*================================================*/
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	public interface IAssignment3 : IAssignment2
	/*================================================*/
	{
		/// <summary>
		/// Gets and sets the CompletePath member
		/// </summary>
		new string CompletePath {get; set;}

		/// <summary>
		/// Gets and sets the type string
		/// </summary>
		string ExactType {get; set;}
	}

	/*================================================*/
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	public interface IAssignmentsBundle
	/*================================================*/
	{
		/// <summary>
		/// Plain assignments for initialization. They fit the IAssignmentTools.GetAssignments
		/// overload that takes only an IAssignment array.
		/// </summary>
		IAssignment[] InitializeAssignments{get;}
		/// <summary>
		/// Update assignments. They fit the other GetAssignments overload, which also needs the
		/// global context and an error handling hook and returns the last error code through an out
		/// parameter.
		/// </summary>
		IUpdateAssignment[] UpdateAssignments{get;}
	}

	/// <summary>
	/// An interface providing convert functions, used by the generated component update-assignments.
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IConvert)]
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	public interface IConvert
	{
		/// <summary>
		/// Converts a given value to byte type.
		/// </summary>
		/// <param name="value">Value of an arbitrary type.</param>
		byte ToByte(object value);
        
		/// <summary>
		/// Converts a given value to short type.
		/// </summary>
		/// <param name="value">Value of an arbitrary type.</param>
		short ToShort(object value);
        
		/// <summary>
		/// Converts a given value to int type.
		/// </summary>
		/// <param name="value">Value of an arbitrary type.</param>
		int ToInt(object value);
        
		/// <summary>
		/// Converts a given value to long type.
		/// </summary>
		/// <param name="value">Value of an arbitrary type.</param>
		long ToLong(object value);
        
		/// <summary>
		/// Converts a given value to bool type.
		/// </summary>
		/// <param name="value">Value of an arbitrary type.</param>
		bool ToBoolean(object value);
        
		/// <summary>
		/// Converts a given value to single float type.
		/// </summary>
		/// <param name="value">Value of an arbitrary type.</param>
		float ToFloat(object value);
        
		/// <summary>
		/// Converts a given value to double float type.
		/// </summary>
		/// <param name="value">Value of an arbitrary type.</param>
		double ToDouble(object value);
	}
}
