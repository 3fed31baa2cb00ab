/*
 * Holds well-known Guid constants as static fields of abstract classes whose protected
 * constructors block direct construction. The single-line IEC text editor component is created
 * from SingleLineIECTextEditor.
 */
using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.LibManEditor
{
	internal abstract class Guids
	{
		protected Guids()
		{}

		public static readonly Guid SingleLineIECTextEditor = new Guid("{CAA263F7-7301-49c4-8777-36D1300AFBB5}");
	}

	/// <summary>
	/// Holds one Guid for each input assistant category.
	/// </summary>
	internal abstract class InputAssistantCategoryGuids
	{
		protected InputAssistantCategoryGuids()
		{}

		public static readonly Guid Variables = new Guid ("{F769CD81-01CE-4a23-B68F-9DA743F87FD5}");
		public static readonly Guid Pous = new Guid ("{D21A3FC9-711A-4446-BC4F-AFDB13D4D084}");
		public static readonly Guid InstanceCalls = new Guid ("{B06828CD-F400-4f26-AB61-EE945B3E0264}");
		public static readonly Guid STImplementationKeywords = new Guid ("{8CE8AE5C-8702-49e1-B826-77E806A95C31}");
		public static readonly Guid Conversions = new Guid ("{8B56A3E9-657D-4547-831F-FD3F143D9031}");
	}
}
