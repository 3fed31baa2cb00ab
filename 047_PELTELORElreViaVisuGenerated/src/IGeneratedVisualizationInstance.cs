namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;

	/// <summary>
	/// Interface of a generated compiled visualization instance.
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IGeneratedVisualizationInstance)]
	[ReleasedInterface]
	public interface IGeneratedVisualizationInstance
	{
		/// <summary>
		/// The EventQueue of the generated instance.
		/// </summary>
		IEventQueue EventQueue {get;}

		/// <summary>
		/// The GlobalContext of the generated instance.
		/// </summary>
		IGlobalContext GlobalContext {get;}
       
		/// <summary>
		/// ExternalMethods of the generated instance.
		/// </summary>
		IRequiredExternalMethods ExternalMethods {get;}
        
		/// <summary>
		/// VisuManager of the generated instance.
		/// </summary>
       IVisuManagerBase VisuManager {get;}
       
		/// <summary>
		/// The paint result of the generated instance.
		/// </summary>
		IGeneratedPaintResult PaintResult {get;}
       
		/// <summary>
		/// The Visualization Data defines the visualization destination.
		/// </summary>
		IVisualizationData VisualizationData {get;set;}
       
		/// <summary>
		/// The ClientId used to identify the client (the visualization instance)
		/// </summary>
		uint ClientId {get;}

		/// <summary>
		/// Enter cylic visualization monitoring
		/// </summary>
		void CyclicCall();

		/// <summary>
		///  Event indicating a message was logged
		/// </summary>
		event LogMessageEventHandler LoggedMessage;
	}

	/// <summary>
	/// Extension interface of a generated compiled visualization instance with advanced PaintResult access.
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IGeneratedPaintResult2)]
	[ReleasedInterface]
	public interface IGeneratedPaintResult2 : IGeneratedPaintResult
	{
		/// <summary>
		/// Size of the used part of the current paint information buffer
		/// </summary>
		int AvailableUsedBufferSize {get;}
	}

	/// <summary>
	/// Interface of a generated compiled visualization instance with connection to new <see cref="IVisuStructClientData"/> interface.
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IGeneratedVisualizationInstance2)]
	[ReleasedInterface]
	public interface IGeneratedVisualizationInstance2 : IGeneratedVisualizationInstance
	{
		/// <summary>
		/// Simple access to complete client data required for a new client or a currently unused <see cref="ClientId"/>.
		/// </summary>
		/// <returns>The complete client data object.</returns>
		IVisuStructClientData CreateOrGetClient();
	}
}
