namespace PELTELOR.ElreVia.VisuGenerated
{
	using System;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.VisualElem;

	/// <summary>
	/// Base class for implementing a <see cref="IFrameManagerIEC"/>
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IFrameManagerBase)]
	[ReleasedInterface]
	public interface IFrameManagerBase
	{
		/// <summary>
		/// Switch between two frames.
		/// </summary>
		/// <param name="stFramePath">Path of the new frame.</param>
		/// <param name="pClientData">Client data for this client.</param>
		/// <param name="iIndex">Index in the frame list described by the current IFrameElement instance.</param>
		/// <returns>Number (>0 for success, -1/-2 for errors mainly).</returns>
		short SwitchToVisu(string stFramePath, IVisuStructClientData pClientData, short iIndex, IGlobalContext globalContext);
	}

	/// <summary>
	/// Parameter initialisation object for a <see cref="IFrameManagerBase"/> in the generated world
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	[ReleasedInterface]
	public interface IFrameParameterAssignment2 : IFrameParameterAssignment
	{
		/// <summary>
		/// Initialization of an already constructed parameter assignment
		/// </summary>
		/// <param name="stName">Parameter name</param>
		/// <param name="stValue">Parameter value</param>
		/// <param name="type">The type of the parameter assigned by the member only. For more types there are more calls to this function</param>
		void Initialize(string stName, string stValue, BasicTypeNodeFlags type);
		
		/// <summary>
		/// Initialization of an already constructed parameter assignment
		/// </summary>
		/// <param name="stName">Parameter name</param>
		/// <param name="stValue">Parameter value</param>
		/// <param name="type">The type of the parameter assigned by the member only. For more types there are more calls to this function</param>
		/// <param name="stType">IEC type name</param>
		void Initialize(string stName, string stValue, BasicTypeNodeFlags type, string stType);
		/// <summary>
		/// Should be used only from the generated code to set asynchronously the value of an already ok initialized assignment.
		/// </summary>
		/// <param name="stValue">The new value.</param>
		void SetValue(string stValue);

		/// <summary>
		/// Access to the parameter assignment's IEC type name
		/// </summary>
		string IECType {get;}

		/// <summary>
		/// Neither Initialize overload takes a TypeClass, so the type class is set through this
		/// separate call.
		/// </summary>
		void SetTypeClass(TypeClass typeClass);
	}

	/// <summary>
	/// TypeNodeCRCId is a long and TypeNodeId a short. The interface has no setters for them, so
	/// the implementing class has to fill them.
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	[ReleasedInterface]
	public interface IFrameParameterAssignment3 : IFrameParameterAssignment2
	{
		/// <summary>
		/// Identifier of the type node containing this assignment, i.e. for structs of arrays and for referenced nodes.
		/// </summary>
		long TypeNodeCRCId {get;}
        
		/// <summary>
		/// Type of an instance changed by an assignment
		/// </summary>
		short TypeNodeId {get;}
	}
}
