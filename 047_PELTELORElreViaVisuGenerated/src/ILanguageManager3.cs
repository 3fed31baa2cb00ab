using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;

namespace PELTELOR.ElreVia.VisuGenerated {

	/// <summary>
	/// This interface must be implemented by the generated code to set the application GUID.
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface ILanguageManager3 : ILanguageManager2 {

		/// <summary>
		/// Sets the application GUID.
		/// </summary>
		/// <param name="appGuid">The Guid identifying the application.</param>
		void SetApplicationGuid(Guid appGuid);
	}
}
