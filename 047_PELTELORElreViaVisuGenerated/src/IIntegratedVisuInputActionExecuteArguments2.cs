using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;

namespace PELTELOR.ElreVia.VisuGenerated {

	/// <summary>
	/// Adds the handle and guid that IIntegratedVisuInputAction2.GetVariables takes; as noted
	/// below, for web visualization the handle is valid only within the session.
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IIntegratedVisuInputActionExecuteArguments2 : IIntegratedVisuInputActionExecuteArguments {
		/// <summary>
		/// Gets the global unique visualization project handle.
		/// </summary>
		/// <remarks>
		/// The global unique visualization project handle for web visualization is only valid within the client session.
		/// </remarks>
		int VisuProjectHandle { get; }

		/// <summary>
		/// Gets the unique guid of the visualization object or static visualization manager.
		/// </summary>
		Guid VisuObjectGuid { get; }
	}
}
