/*
 * Holds three fixed Guid values in the same way as Guids: static read-only fields parsed from
 * braced strings on an abstract, non-instantiable class.
 */
using System;

namespace PELTELOR.ElreVia.VisualObject
{	
	internal abstract class InputAssistantGuids
	{
		#region Constructors and init
		
		protected InputAssistantGuids()
		{
		}
						
		#endregion
		
		public static readonly Guid ProjectVisualizations = new Guid("{B981DCD0-21EC-4768-9C1A-317F4AD7CD6C}");
		public static readonly Guid LibraryVisualizations = new Guid("{0CA12F01-4BE6-4D03-92DA-A403EF548192}");
		public static readonly Guid InputAssistantService = new Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");
	}
}
