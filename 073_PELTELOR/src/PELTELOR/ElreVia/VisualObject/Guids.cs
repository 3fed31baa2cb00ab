/*
 * Holds fixed Guid values as static read-only fields on a class that is never created itself, so
 * other code reads them as Guids.Name. Every field is built once, when the type is initialized
 * before its first use, mostly by parsing braced hexadecimal strings, while two use the numeric
 * Guid constructor instead. Guid is a value type compared by value, so a value read from a field
 * always equals the field, and the letter case inside the strings has no effect on the parsed
 * result.
 */
using System;

namespace PELTELOR.ElreVia.VisualObject
{
	/// <summary>
	/// The class is abstract and has only a protected constructor, so it cannot be created with
	/// new; a derived class could still be declared and would reach the same static fields.
	/// </summary>
	internal abstract class Guids
	{
		
		#region Constructors and init
		
		/// <summary>
		/// Declaring this empty constructor removes the implicit public parameterless one, which is
		/// what keeps outside code from creating the type.
		/// </summary>
		protected Guids()
		{
		}
						
		#endregion
		
		#region Guids
				
		/// <summary>
		/// Guid(string) accepts this braced 8-4-4-4-12 layout. A malformed string in any
		/// initializer here would throw a FormatException while the type initializes, and that
		/// shows up as a TypeInitializationException on first access to any field of the class.
		/// </summary>
		public static readonly Guid DataServerObjectFactory = new Guid("{DB30C58B-E0EC-4695-A283-200CFDFC465C}");
		public static readonly Guid DataSourceObjectFactory = new Guid("{77CEACC8-0846-449f-9068-5D5859DC3AEF}");
		
		/// <summary>
		/// A Guid cannot be a const, so static readonly is what stops these fields from being
		/// reassigned after initialization; each read hands out a copy of the value.
		/// </summary>
		public static readonly Guid DataSourceProvider_StandardPlc = new Guid("{88BE0D5C-19D6-4463-9D1B-7DE80693D247}");
		public static readonly Guid DeviceObjectFactory = new Guid("{84d12aa5-3225-473b-9df6-18af40889bdf}");
		public static readonly Guid PlcLogicObject = new Guid("{40b404f9-e5dc-42c6-907f-c89f4a517386}");
		public static readonly Guid ApplicationObject = new Guid("{639B491F-5557-464c-AF91-1471BAC9F549}");
		public static readonly Guid TaskConfigObject = new Guid("{AE1DE277-A207-4a28-9EFB-456C06BD52F3}");
		public static readonly Guid TaskObject = new Guid("{98A2708A-9B18-4f31-82ED-A1465B24FA2D}");
		public static readonly Guid VisualElemList = new Guid("{F285C9A3-7019-446b-B98C-CCEC3A0AF8FA}");
		/// <summary>
		/// This uses the numeric constructor: a 32-bit value, two 16-bit values and then eight
		/// single bytes. The first three numbers fill the first three groups in order, and the
		/// eight bytes fill the last two groups, so this equals the braced string written with
		/// those digits.
		/// </summary>
		public static readonly Guid VisualNamespace = new Guid(0x19b2744e, 0xb080, 0x4aa5, 0xa0, 0x1b, 0x89, 0x7b, 0x3c, 0x94, 0xd1, 0x2f);
		/// <summary>
		/// This uses the same numeric form as the line above. The 0x0 byte still fills one full
		/// position, so all eight trailing bytes must be listed in order for the value to match its
		/// string form.
		/// </summary>
		public static readonly Guid PouNamespace = new Guid(0xe5b60c93, 0x5445, 0x4e40, 0xad, 0xa9, 0xcd, 0x9c, 0x0, 0x55, 0x49, 0xb4);		
		public static readonly Guid TextDocument = new Guid("{F3878285-8E4F-490b-BB1B-9ACBB7EB04DB}");
		public static readonly Guid ExpressionGenerator = new Guid("{09042DCE-016A-4E51-AD46-BF1D9859039B}");
		public static readonly Guid ProjectInfoObject = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");
		public static readonly Guid VisualMessageCategory = new Guid("{8287E7E9-1EBD-4310-B0F8-4E70247E8C0E}");
		public static readonly Guid ImagePoolSearcher = new Guid("{9FA073FA-1519-4c3e-9695-624712FC4C88}");		
		public static readonly Guid ErrorMessagesService = new Guid("{CCCAF5C4-476C-41CE-B0DE-12C52307009F}");		
		public static readonly Guid UpdateFrameParametersInAllVisualizations_Command = new Guid("{071B20A3-CD40-446D-896D-857833E0E46C}");		
		public static readonly Guid VisualManagerObject = new Guid("{4D3FDB8F-AB50-4c35-9D3A-D4BB9BB9A628}");
		public static readonly Guid DevicesStructuredView = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
		public static readonly Guid BuildProperties = new Guid("{24568A24-C491-472c-A21F-EE5D33859FAB}");
		public static readonly Guid ManagedLibraryManager = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");
		public static readonly Guid TargetVisualizationObject = new Guid("{BC63F5FA-D286-4786-994E-7B27E4F97BD5}");
		public static readonly Guid WebVisualizationObject = new Guid("{0FDBF158-1AE0-47d9-9269-CD84BE308E9D}");
		public static readonly Guid TestDrvVisualization = new Guid("{0DDF75FA-ABE7-41d0-8419-D6178AC638CD}");
		public static readonly Guid TextListObjectProperty = new Guid("{9DB18249-9FCF-4264-A9DE-410A659A36B3}");
		public static readonly Guid ImagePoolObjectProperty = new Guid("{A67E96C6-3FD3-4d25-A9FF-723C6B2F78CB}");
		public static readonly Guid HMIVisuNamespace = new Guid("{F2C55988-8960-486f-BB6F-1C89CBC872BC}");
		public static readonly Guid ReplaceDeviceCmd = new Guid("{361c88a2-559e-4893-9fc5-c2fc635dcbc4}");
		public static readonly Guid VisualObjectWrapper = new Guid("{67EAB42D-DE50-4124-9CAC-CDF1E1765924}");
		public static readonly Guid VisualObjectSearchAlgorithms = new Guid("{BDF35711-9D78-4929-A9B3-FBEA729D6915}");
		public static readonly Guid TypeNodeCollector = new Guid("{A7420CE9-92D6-4820-9FFB-7546130B34A7}");
		public static readonly Guid TypeNodeCollectorChecksOnly = new Guid("{CDDC583D-C964-4a83-9F3E-F2367251511C}");		
		public static readonly Guid VisualizationFactoryCreateArgumentsBuilder = new Guid("{CDCCF494-F482-4413-AE9F-9A3C842A0E8C}");
		public static readonly Guid VisualizationFactory = new Guid("{2D9B075C-3559-46f3-A808-85B34D288459}");
		public static readonly Guid VisualInterfaceVariableService = new Guid("{45B724B3-D433-4D3D-BD0D-71042292ED0B}");		
		public static readonly Guid TextListCollector = new Guid("{876460A4-9BF4-4183-8522-465ACAD3BC37}");
		public static readonly Guid GlobalTextlistsearcher = new Guid("{3FD0BDD1-F4C3-4E69-B5F6-1C9DE5476845}");
		public static readonly Guid TableComplexElemDelegate = new Guid("{7BCF1132-711F-4482-B2EE-8362AFE0CA49}");
		
		/// <summary>
		/// No initializer refers to another field, so reordering or regrouping these declarations
		/// changes none of the values.
		/// </summary>
		public static readonly Guid NewBinaryArchiveReader = new Guid("{786C81E3-E4AF-43b8-A8E3-C458229C1E85}");
		public static readonly Guid NewBinaryArchiveWriter = new Guid("{0AC4FA61-B0F0-45ad-AC61-149FAA314427}");
		public static readonly Guid BuildMessageCategory = new Guid("{97F48D64-A2A3-4856-B640-75C046E37EA9}");
		
		public static readonly Guid LibManObjectFactory = new Guid("{0D8EDE18-D6B2-4ca1-B541-41D7623886A8}");
		public static readonly Guid POUObject = new Guid("{6F9DAC99-8DE1-4efc-8465-68AC443B7D08}");
		public static readonly Guid STImplementation = new Guid("{3B83B776-FB25-43b8-99F2-3C507C9143FC}");
		
		public static readonly Guid VisualObjectIdentification = new Guid("{393E8279-4352-49C8-BC4C-3007620081DA}");
		public static readonly Guid TaskConfigUtilities = new Guid("{2E14C805-0529-4776-A96F-EC7446113CB4}");
		public static readonly Guid ImagePoolFactory = new Guid("{394FA7D9-6F2F-4cd0-8FC5-6C3F0BBF1344}");
		public static readonly Guid StyleUtilities = new Guid("{7E7C31CB-C794-49bf-9B2C-A600D0E832E8}");
		public static readonly Guid StyleElementAttributesEvaluator = new Guid("{08C77AF1-81AE-481c-A350-839D6B136966}");
		
		public static readonly Guid WorkspaceObject = new Guid("{6470A90F-B7CB-43ac-9AE5-94B2338B4573}");
		
		/// <summary>
		/// Changing any literal here changes the value every reader of that field gets. Once
		/// initialized, the values stay fixed for the life of the process.
		/// </summary>
		public static readonly Guid VisuUserManagement = new Guid("{F1A7C401-B0C5-42EC-993A-FE48F4235864}");
			     
		#endregion
	}

}
