using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualElem.InputAssistant
{
	/// <summary>
	/// These are fixed identifiers for the input assistant service and its project and library
	/// language sets. The protected constructor allows no direct instance.
	/// </summary>
	abstract class InputAssistantGuids
	{
		protected InputAssistantGuids() { }

		/// <summary>
		/// Eindeutige Guid fuer den VisualElementNG-Eingabeassistenten.
		/// </summary>
		public static readonly System.Guid Service = new System.Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");
		/// <summary>
		/// Eindeutige Guid fuer VisualElementNG-Eingabesprache Projekt
		/// </summary>
		public static readonly System.Guid ProjectLanguages = new System.Guid("{1D6D1215-2BEC-4096-A92B-0BEF27B9B7EB}");
		/// <summary>
		/// Eindeutige Guid fuer VisualElementNG-Eingabesprache Library
		/// </summary>
		public static readonly System.Guid LibraryLanguages = new System.Guid("{6BD9F8EB-1C91-4fb7-A4B5-26B31E6852AC}");
	}
}
