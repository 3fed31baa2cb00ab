namespace PELTELOR.ElreVia.VisuGenerated
{
	using System;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;

	/// <summary>
	/// Provides error handling capabilities for generated code.
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	[ReleasedInterface]
	public interface IElementErrorHandling
	{
		/// <summary>
		/// Registers an error message.
		/// </summary>
		/// <param name="stMsg">Error message.</param>
		/// <returns>A number, that should be passed with a prefix to <see cref="GetErrorMessage"/>.</returns>
		uint RegisterErrorMessage(string stMsg);
		/// <summary>
		/// Registers an exception.
		/// </summary>
		/// <param name="ex">Exception.</param>
		/// <returns>A number, that should be passed to <see cref="GetErrorMessage"/>.</returns>
		uint RegisterException(Exception ex);
		/// <summary>
		/// Receives an error message.
		/// </summary>
		/// <param name="dwErrorCode">Number given be <see cref="RegisterErrorMessage"/> or <see cref="RegisterException"/>.</param>
		/// <returns>The error message.</returns>
		string GetErrorMessage(long dwErrorCode);
	}

	/*================================================*/
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IEmbeddedVisualElement)]
	[PELTELOR.ElreVia.IECCodeConverter.UseExistingInterface("VisuElemBase.IEmbeddedVisualElement")]
	public interface IEmbeddedVisualElement
    /*================================================*/
	{
		/// <summary>
		/// Reports success as a bool. Both owner calls take the global context.
		/// </summary>
		bool SetOwner(IVisualElementIEC visuElem, IGlobalContext GlobalContext);
		IVisualElementIEC GetOwner(IGlobalContext GlobalContext);		
	}

	/// <summary>
	/// Represents an error update assignment.This is used to forward execution errors during updates
	/// from an element implementation to the error handling provided in the consuming application.
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	[ReleasedInterface]
	public interface IErrorUpdateAssignment
	{
		/// <summary>
		/// Function that must be defined to be able to initialize this object.
		/// </summary>
		/// <param name="uiErrorCode">Error code returned from the error handling object provided by the consuming application</param>
		/// <param name="lSourcePosition">Position of the update assignment in the original file</param>
		/// <param name="visualizationData">Handle to the visualization data</param>
		void Initialize(uint uiErrorCode, long lSourcePosition, IVisualizationData visualizationData);
	}

	/// <summary>
	/// Queue for posting visualization events.
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IEventQueue)]
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	public interface IEventQueue {
		 /// <summary>
		 /// The additional data length is passed apart from the array, so it can be shorter than
		 /// the array. The client ID is a long here, although
		 /// IGeneratedVisualizationInstance.ClientId is uint.
		 /// </summary>
		 void PostEvent(long dwTag, long dwParam1, long dwParam2, long dwClientId, IVisuStructSimpleRectangle optInvalidRect, short[] optAdditionalData, int iOptDataLength, IGlobalContext globalContext);
	}

	/*================================================*/
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IFrameElementBase)]
	[PELTELOR.ElreVia.Core.Components.ReleasedInterface]
	public interface IFrameElementBase
	/*================================================*/
	{
		/// <summary>
		/// The index is a short, the same type as the iIndex that IFrameManagerBase.SwitchToVisu
		/// takes.
		/// </summary>
		bool SetVisuIndex(IVisuStructClientData pClientData, short iIndex, IGlobalContext globalContext);
	}
}
