/*
 * Static read-only GUIDs used to create and identify the ST editor components; being internal,
 * only this assembly sees them.
 */
using System;

namespace PELTELOR.ElreVia.STEditor
{
	/// <summary>
	/// The type GUIDs of the host editors, text editors and diff viewers the ST factories create.
	/// </summary>
	internal static class Common
	{
		public static readonly Guid GUID_POUEDITOR = new Guid("{2901B2C5-E7FE-4c1d-942A-14B41ED5B3F3}");
		/// <summary>
		/// Same value as the TypeGuid attribute on MethodEditor; the two have to change together.
		/// </summary>
		public static readonly Guid GUID_METHODEDITOR = new Guid("{4B0E7C52-6E0A-4F2B-9B1D-2D7C5A3E8F11}");
		/// <summary>
		/// Same value as the TypeGuid attribute on ActionEditor.
		/// </summary>
		public static readonly Guid GUID_ACTIONEDITOR = new Guid("{6C3D9A14-0F5B-4E7A-8C21-5B9E2F4D7A63}");
		public static readonly Guid GUID_PROPERTYACCESSOREDITOR = new Guid("{b6fb6fda-a458-444f-90cb-87b48fe9bade}");
		public static readonly Guid GUID_TRANSITIONEDITOR = new Guid("{8BA0AB49-7356-4680-9A53-1440E4791B04}");
		/// <summary>
		/// SubEditorHost holds its own copy of this value to create its declaration editor.
		/// </summary>
		public static readonly Guid GUID_IECTEXTEDITOR = new Guid("{92EABB95-1C9A-4b26-9012-3D9E8A470BE5}");
		public static readonly Guid GUID_POUEMBEDDEDDIFFVIEWER = new Guid("{5D7540D9-C9D7-42bb-839D-2F5572EB9889}");
		public static readonly Guid GUID_IECEMBEDDEDDIFFVIEWER = new Guid("{CFE9061F-18DB-4df0-AE74-B876E42E3108}");
	}
}
