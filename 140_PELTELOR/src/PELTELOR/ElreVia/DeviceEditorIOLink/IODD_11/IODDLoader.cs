/*
 * Loads an IO-Link device description from XML into the version 1.1 schema classes, merges in
 * standard definitions and texts embedded as resources, and converts the merged tree into the
 * IODD_generic object model. LoadIODD must run first. It fills the iodd and standardDefinitions
 * fields, resolves standard datatype references, expands standard variable references and the
 * direct parameter overlay into ordinary variables, and appends standard events and error types.
 * It then merges language texts. GetGenericIODD walks that merged tree through the copy helpers
 * and builds a fresh generic tree. getUnits works apart from any loaded device and fills a static
 * unit table shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Xml.Schema;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;
using PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic;
namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_11
{
	/// <summary>
	/// Every public method except getUnits dereferences the iodd field, so it throws
	/// NullReferenceException if called before LoadIODD has succeeded. The merge steps in LoadIODD
	/// change the deserialized tree in place, and the copy methods later read that changed tree.
	/// </summary>
	public class IODDLoader : I_IODDLoader
	{
    	#region member
		/// <summary>
		/// Each serializer is built once, on the first read of Value, and is then shared by all
		/// instances. Serializers built with attribute overrides are not cached by XmlSerializer
		/// itself, so rebuilding them on each call would generate a new serialization assembly each
		/// time. Lazy&lt;T&gt; with default settings lets only one thread run the factory.
		/// </summary>
		internal static readonly System.Lazy<XmlSerializer> S_IODDStandardUnitDefinitionsTSerializer = new System.Lazy<XmlSerializer>(() => new XmlSerializer(typeof(IODDStandardUnitDefinitionsT), Overrides.IODDStandardUnitDefinitionsT()));
    	internal static readonly System.Lazy<XmlSerializer> S_IODDStandardDefinitionsTSerializer = new System.Lazy<XmlSerializer>(() => new XmlSerializer(typeof(IODDStandardDefinitionsT), Overrides.IODDStandardDefinitionsT()));
    	internal static readonly System.Lazy<XmlSerializer> S_ExternalTextDocumentTSerializer = new System.Lazy<XmlSerializer>(() => new XmlSerializer(typeof(ExternalTextDocumentT), Overrides.ExternalTextDocumentT()));
    	/// <summary>
    	/// Holds the device tree as deserialized by LoadIODD, which then grows it with standard
    	/// variables, events, error types and texts before any copy method reads it.
    	/// </summary>
    	private IODevice iodd;
    	/// <summary>
    	/// Reloaded from the embedded resource on every LoadIODD call. resolveStdDatatypeRef and
    	/// addStdVariableRef change its variables in place, so that state lasts only until the next
    	/// load.
    	/// </summary>
    	private IODDStandardDefinitionsT standardDefinitions;
    	/// <summary>
    	/// Static, so every loader instance shares the generic unit table that the first getUnits
    	/// call builds.
    	/// </summary>
    	static IODD_generic.IODDStandardUnitDefinitionsT genericUnits;
		#endregion
		#region public methods
		/// <summary>
		/// Builds the generic unit table on the first call and returns the same cached object on
		/// later calls. It deserializes the standard unit definitions, merges the German and French
		/// text resources into their text collection, then copies each unit and the merged texts
		/// into generic objects.
		/// </summary>
		public IODD_generic.IODDStandardUnitDefinitionsT getUnits()
		{
			// Because of this check the resources are read only once per process, as long as the
			// first build completes.
			if(genericUnits == null)
			{
				IODDStandardUnitDefinitionsT uinits;
				XmlSerializer ser = S_IODDStandardUnitDefinitionsTSerializer.Value;
				XmlReader xreader;
				var resource = "IODD_11.Resources.IODD-StandardUnitDefinitions1.1.xml";
				// The resource name is resolved by ResourceManager.GetStreamFromResource. A
				// missing resource or malformed XML makes Deserialize throw before genericUnits is
				// assigned, so the next call tries again.
				xreader = XmlReader.Create(ResourceManager.GetStreamFromResource(resource));
				uinits = (IODDStandardUnitDefinitionsT)ser.Deserialize(xreader);
				
				ser = S_ExternalTextDocumentTSerializer.Value;
				resource = "IODD_11.Resources.IODD-StandardUnitDefinitions1.1-de.xml";
				xreader = XmlReader.Create(ResourceManager.GetStreamFromResource(resource));
				
				ExternalTextDocumentT extDoc = (ExternalTextDocumentT)ser.Deserialize(xreader);
				// addLanguage either appends these texts to an existing language entry with the
				// same code or adds the deserialized language as a new entry.
				addLanguage(uinits.ExternalTextCollection, extDoc.Language);
				
				ser = S_ExternalTextDocumentTSerializer.Value;
				resource = "IODD_11.Resources.IODD-StandardUnitDefinitions1.1-fr.xml";
				xreader = XmlReader.Create(ResourceManager.GetStreamFromResource(resource));
				
				extDoc = (ExternalTextDocumentT)ser.Deserialize(xreader);
				addLanguage(uinits.ExternalTextCollection, extDoc.Language);
				
				// genericUnits is assigned before the unit loop, so the table becomes visible to
				// later calls as soon as this line runs.
				genericUnits = new IODD_generic.IODDStandardUnitDefinitionsT();
				foreach(UnitCollectionTUnit unit in uinits.UnitCollection.Unit)
				{
					// Only the code, abbreviation and text id of each unit are carried into the
					// generic unit.
					genericUnits.UnitCollection.Unit.Add(new IODD_generic.UnitCollectionTUnit(unit.Code, unit.Abbr, unit.TextId));
				}
				// The texts are converted only after both languages have been merged, so the
				// generic copy includes the German and French entries.
				genericUnits.ExternalTextCollection = copyExternalTextCollection(uinits.ExternalTextCollection);
			}
			return genericUnits;
		}
		
		
		/// <summary>
		/// Deserializes the device file, loads the standard definitions and merges the two. The
		/// call order below matters. resolveStdDatatypeRef must run before addStdVariableRef,
		/// because the latter casts record items to SimpleDatatypeT and expects concrete datatypes
		/// where standard variables held references. Each call replaces both fields, so the
		/// instance describes only the most recently loaded device.
		/// </summary>
		public void LoadIODD(Stream streamIODD)
		{
			// This is built without overrides, unlike the lazily cached serializers. XmlSerializer
			// caches the generated assembly for this constructor itself.
			XmlSerializer ser = new XmlSerializer(typeof(IODevice));
			XmlReader xreader;
			xreader = XmlReader.Create(streamIODD);
			iodd = (IODevice)ser.Deserialize(xreader);
			
			ser = S_IODDStandardDefinitionsTSerializer.Value;
			
			var resource = "IODD_11.Resources.IODD-StandardDefinitions1.1.xml";
			
			xreader = XmlReader.Create(ResourceManager.GetStreamFromResource(resource));
			standardDefinitions = (IODDStandardDefinitionsT)ser.Deserialize(xreader);
			
			// Standard datatype references are replaced first, so the standard variables copied by
			// the next step carry concrete datatypes.
			resolveStdDatatypeRef();
			addStdVariableRef();
			// This runs after the standard variables are added, so the overlay can replace any
			// variable with index 1, including one that came from a standard reference.
			addDirectParameterOverlay();
			
			// The primary language of the standard definitions goes through addLanguage like any
			// other language. Its "en" code makes it merge into the device's primary language, not
			// into the language list.
			addLanguage(iodd.ExternalTextCollection, standardDefinitions.ExternalTextCollection.PrimaryLanguage);
			foreach (LanguageT lang in standardDefinitions.ExternalTextCollection.Language)
			{
				addLanguage(iodd.ExternalTextCollection, lang);
			}
			// Standard events and error types are appended only when the device file references
			// them. Each collection is checked for null first, because the add methods dereference
			// it without a check.
			if(iodd.ProfileBody.DeviceFunction.EventCollection != null && iodd.ProfileBody.DeviceFunction.EventCollection.StdEventRef != null)
			{
				addEventReferences();
			}
			if(iodd.ProfileBody.DeviceFunction.ErrorTypeCollection != null && iodd.ProfileBody.DeviceFunction.ErrorTypeCollection.StdErrorTypeRef != null)
			{
				addErrorTypeReferences();
			}
			
			// The German and French standard texts are merged after the standard events and error
			// types have been added, so their text ids can resolve in those languages too.
			ser = S_ExternalTextDocumentTSerializer.Value;
			resource = "IODD_11.Resources.IODD-StandardDefinitions1.1-de.xml";
			
			xreader = XmlReader.Create(ResourceManager.GetStreamFromResource(resource));
			
			ExternalTextDocumentT extDoc = (ExternalTextDocumentT)ser.Deserialize(xreader);
			addLanguage(iodd.ExternalTextCollection, extDoc.Language);
			
			ser = S_ExternalTextDocumentTSerializer.Value;
			resource = "IODD_11.Resources.IODD-StandardDefinitions1.1-fr.xml";
			
			xreader = XmlReader.Create(ResourceManager.GetStreamFromResource(resource));
			
			extDoc = (ExternalTextDocumentT)ser.Deserialize(xreader);
			addLanguage(iodd.ExternalTextCollection, extDoc.Language);
		}
		
		/// <summary>
		/// For each standard error type reference in the device, looks up the standard entry with
		/// the same AdditionalCode and appends a new ErrorType129T built from it. References
		/// without a match are skipped silently. Duplicate references add duplicate entries.
		/// </summary>
		private void addErrorTypeReferences()
		{
			IODDStandardErrorTypeCollectionT stdErrorTypeCollection = standardDefinitions.ErrorTypeCollection;
			if(iodd.ProfileBody.DeviceFunction.ErrorTypeCollection.ErrorType == null)
			{
				iodd.ProfileBody.DeviceFunction.ErrorTypeCollection.ErrorType = new List<ErrorType129T>();
			}
			
			foreach(StdErrorTypeRefT errorTypeRef in iodd.ProfileBody.DeviceFunction.ErrorTypeCollection.StdErrorTypeRef)
			{
				ErrorType129T errorType = new ErrorType129T();
			
				ErrorType128T errType = stdErrorTypeCollection.ErrorType.Find(e => e.AdditionalCode == errorTypeRef.AdditionalCode);
				
				if(errType != null)
				{
					errorType.AdditionalCode = errType.AdditionalCode;
					// Standard error types get Code 128 with CodeSpecified set.
					// copyErrorTypeCollection falls back to 129 for entries without a specified
					// code. So a referenced standard error keeps 128, while an error type defined
					// in the device file without a code is reported as 129.
					errorType.Code = 128;
					errorType.CodeSpecified = true;
					// Only the text ids are copied into new TextRefT objects. The texts themselves
					// come from the merged external text collection.
					errorType.Description = new TextRefT(errType.Description.TextId);
					errorType.Name = new TextRefT(errType.Name.TextId);
					iodd.ProfileBody.DeviceFunction.ErrorTypeCollection.ErrorType.Add(errorType);
				}
			}
		}
		
		/// <summary>
		/// Appends to the device's event list each standard event whose Code matches a reference.
		/// The standard EventDescT instance itself is added, not a new object. Unmatched codes are
		/// skipped, and a code referenced twice is added twice.
		/// </summary>
		private void addEventReferences()
		{
			IODDStandardEventCollectionT stdEventCollection = standardDefinitions.EventCollection;
			if(iodd.ProfileBody.DeviceFunction.EventCollection.Event == null)
			{
				// The device may reference only standard events, in which case its own Event list
				// was never deserialized and is created here.
				iodd.ProfileBody.DeviceFunction.EventCollection.Event = new List<EventDescT>();
			}
			
			foreach(StdEventRefT eventRef in iodd.ProfileBody.DeviceFunction.EventCollection.StdEventRef)
			{
				EventDescT ev = stdEventCollection.Event.Find(e => e.Code == eventRef.Code);
				if(ev != null)
				{
					iodd.ProfileBody.DeviceFunction.EventCollection.Event.Add(ev);
				}
			}
		}
		
		/// <summary>
		/// Builds a complete new generic tree on each call. Nothing is cached, so repeated calls
		/// return independent objects that reflect the loaded tree at the time of the call.
		/// </summary>
		public IODD_generic.IODevice GetGenericIODD()
		{
			return new IODD_generic.IODevice(){	DocumentInfo = copyDocumentInfo(),
									ProfileHeader = copyProfileHeader(),
									ProfileBody = copyProfileBody(),
									CommNetworkProfile = copyCommNetworkProfile(),
									ExternalTextCollection = copyExternalTextCollection(iodd.ExternalTextCollection),
									Stamp = copyStamp()};
		}
		
		/// <summary>
		/// Merges the languages of one more external text document into the loaded device texts.
		/// Loading the same file twice appends its texts twice. copyLanguage then keeps both
		/// copies, and only the first text per id receives replacements.
		/// </summary>
		public void LoadAdditionalLanguageFile(Stream languageFilestream)
		{
			XmlSerializer ser = S_ExternalTextDocumentTSerializer.Value;
			XmlReader xreader = XmlReader.Create(languageFilestream);
			ExternalTextDocumentT extDoc = (ExternalTextDocumentT)ser.Deserialize(xreader);
			
			addLanguage(iodd.ExternalTextCollection, extDoc.Language);
		}
		
		#endregion
		#region private methods
		/// <summary>
		/// Copies a wire by casting its enums straight into the generic enums. An enum-to-enum cast
		/// keeps the numeric value, so both enum types must list their members with matching
		/// values. A null wire stays null.
		/// </summary>
		private IODD_generic.WireT copyWire(WireT source)
		{
			if(source == null)
				return null;
			return new IODD_generic.WireT(){Color = (IODD_generic.WireColorT)source.Color,
										Function = (IODD_generic.WireFunctionT)source.Function,
										Name = copyTextRef(source.Name)};
		}
		
		/// <summary>
		/// Same as the single-argument overload, except that the given color replaces the wire's
		/// own color.
		/// </summary>
		private IODD_generic.WireT copyWire(WireT source, WireColorT color)
		{
			if(source == null)
				return null;
			return new IODD_generic.WireT(){Color = (IODD_generic.WireColorT)color,
										Function = (IODD_generic.WireFunctionT)source.Function,
										Name = copyTextRef(source.Name)};
		}
		
		/// <summary>
		/// Both color and function are forced to the given values. Only the wire's name is taken
		/// from the source.
		/// </summary>
		private IODD_generic.WireT copyWire(WireT source, WireColorT color, WireFunctionT function)
		{
			if(source == null)
				return null;
			return new IODD_generic.WireT(){Color = (IODD_generic.WireColorT)color,
										Function = (IODD_generic.WireFunctionT)function,
										Name = copyTextRef(source.Name)};
		}
		/// <summary>
		/// Determines the connector kind from the runtime type of the source and copies the wires
		/// accordingly. A source matching none of the listed types keeps the Type value that the
		/// generic ConnectionT starts with.
		/// </summary>
		private IODD_generic.ConnectionT copyConnection(ConnectionT source)
		{
			IODD_generic.ConnectionT connection = new IODD_generic.ConnectionT();
			connection.ConnectionSymbol = source.ConnectionSymbol;
			connection.Description = copyTextRef(source.Description);
			foreach(ProductRefT productRef in source.ProductRef)
			{
				connection.ProductRef.Add(new IODD_generic.ProductRefT(productRef.ProductId));
			}
			
			if(source is M5ConnectionT)
				connection.Type = ConnectionType.M5;
			if(source is M8ConnectionT)
				connection.Type = ConnectionType.M8;
			if(source is M124ConnectionT)
				connection.Type = ConnectionType.M12_4;
			if(source is M125ConnectionT)
				connection.Type = ConnectionType.M12_5;
			if(source is OtherConnectionT)
				connection.Type = ConnectionType.Other;
			if(source is CableConnectionT)
				connection.Type = ConnectionType.Cable;
			
			// For the standard round connectors, the color and function of several wires are fixed
			// regardless of what the file states. For example, Wire1 of an M8 connection always
			// becomes BN with function L. For M12-5 connections, Wire2 and Wire5 are copied as
			// given. Other and cable connections copy all nine wires unchanged.
			switch(connection.Type)
			{
				case ConnectionType.M5:
				case ConnectionType.M8:
				case ConnectionType.M12_4:
					connection.Wire1 =	copyWire(source.Wire1, WireColorT.BN, WireFunctionT.L);
					connection.Wire2 = 	copyWire(source.Wire2, WireColorT.WH);
					connection.Wire3 = 	copyWire(source.Wire3, WireColorT.BU, WireFunctionT.L1);
					connection.Wire4 = 	copyWire(source.Wire4, WireColorT.BK, WireFunctionT.CQ);
					break;
				case ConnectionType.M12_5:
					connection.Wire1 =	copyWire(source.Wire1, WireColorT.BN, WireFunctionT.L);
					connection.Wire2 = 	copyWire(source.Wire2);
					connection.Wire3 = 	copyWire(source.Wire3, WireColorT.BU, WireFunctionT.L1);
					connection.Wire4 = 	copyWire(source.Wire4, WireColorT.BK, WireFunctionT.CQ);
					connection.Wire5 = 	copyWire(source.Wire5);
					break;
				case ConnectionType.Other:
				case ConnectionType.Cable:
					connection.Wire1 = 	copyWire(source.Wire1);
					connection.Wire2 = 	copyWire(source.Wire2);
					connection.Wire3 =	copyWire(source.Wire3);
					connection.Wire4 =	copyWire(source.Wire4);
					connection.Wire5 =	copyWire(source.Wire5);
					connection.Wire6 =	copyWire(source.Wire6);
					connection.Wire7 =	copyWire(source.Wire7);
					connection.Wire8 =	copyWire(source.Wire8);
					connection.Wire9 =	copyWire(source.Wire9);
					break;
			}
			return connection;
		}
		
		/// <summary>
		/// Converts the IO-Link physical layer of the loaded device. The as cast yields null for
		/// any other profile type, and the next line then throws, so the device must carry an
		/// IOLinkCommNetworkProfileT.
		/// </summary>
		private IODD_generic.CommNetworkProfileT copyCommNetworkProfile()
		{	
			IODD_generic.CommNetworkProfileT commNetworkProfile = new IODD_generic.CommNetworkProfileT("V1.1");
			
			IOLinkCommNetworkProfileT source = (iodd.CommNetworkProfile as IOLinkCommNetworkProfileT);
			IOLinkPhysicalLayerT sourcePhysicalLayer = source.TransportLayers.PhysicalLayer;
			
			// The physical layer object is the one created by the generic profile constructor. It
			// is filled in place, not replaced.
			IODD_generic.IOLinkPhysicalLayerT genericPhysicalLayer = commNetworkProfile.TransportLayers.PhysicalLayer;
			
			// The bitrate is converted by numeric value, like the wire enums, so both enums must
			// keep matching values.
			genericPhysicalLayer.Bitrate = (IODD_generic.IOLinkPhysicalLayerTBitrate)sourcePhysicalLayer.Bitrate;
			foreach(ConnectionT connection in sourcePhysicalLayer.Connection)
			{
				genericPhysicalLayer.Connection.Add(copyConnection(connection));
			}
			genericPhysicalLayer.MinCycleTime = sourcePhysicalLayer.MinCycleTime;
			genericPhysicalLayer.SioSupported = sourcePhysicalLayer.SioSupported;
			
			return commNetworkProfile;
		}
		
		/// <summary>
		/// Copies the CRC and checker of the stamp. Both the stamp and its Checker must be present,
		/// because neither is checked for null.
		/// </summary>
		private IODD_generic.StampT copyStamp()
		{
			StampT source = iodd.Stamp;
			IODD_generic.StampT stamp = new IODD_generic.StampT();
			stamp.Crc = source.Crc;
			stamp.Checker = new IODD_generic.StampTChecker();
			stamp.Checker.Name = source.Checker.Name;
			stamp.Checker.Version = source.Checker.Version;
			return stamp;
		}
		
		/// <summary>
		/// Converts the primary language and every additional language in order. The source's
		/// PrimaryLanguage and Language list must both be non-null.
		/// </summary>
		private IODD_generic.ExternalTextCollectionT copyExternalTextCollection(ExternalTextCollectionT source)
		{
			IODD_generic.ExternalTextCollectionT tc = new IODD_generic.ExternalTextCollectionT();
			tc.PrimaryLanguage = copyLanguage(source.PrimaryLanguage);
			foreach(LanguageT lang in source.Language)
			{
				tc.Language.Add(copyLanguage(lang));
			}
			return tc;
		}
		
		/// <summary>
		/// Items and ItemsElementName are parallel arrays of equal length. The element name at
		/// index i says whether Items[i] is a plain text or another kind of definition. Texts are
		/// collected in the first pass, and all other entries are applied afterwards as value
		/// overrides. This makes an override work even when it appears before its text.
		/// </summary>
		private IODD_generic.LanguageT copyLanguage(LanguageT source)
		{
			IODD_generic.LanguageT lang = new IODD_generic.LanguageT();
			lang.Lang = source.Lang;
			
			List<TextDefinitionT> replacements = new List<TextDefinitionT>();
			TextDefinitionT td;
			ItemsChoiceType type;
			for(int i = 0; i<source.Items.Length; i++)
			{
				td = source.Items[i];
				type = source.ItemsElementName[i];
				// Because addLanguage appends merged texts to the end, a text id defined twice
				// gives two generic entries here, not one.
				if(type == ItemsChoiceType.Text)
				{
					lang.Text.Add(new IODD_generic.TextDefinitionT(td.Id, td.Value));
				}
				else
				{
					replacements.Add(td);
				}
			}
			// Each override sets the value of the first text with the same id. Overrides with no
			// matching text are dropped. For example, a Text with id A and value x, followed by an
			// override for A with value y, gives one text A with value y.
			foreach(TextDefinitionT rd in replacements)
			{
				IODD_generic.TextDefinitionT text;
				text = lang.Text.Find(t =>	t.Id == rd.Id);
				if(text != null)
					text.Value = rd.Value;
			}
			return lang;
		}
		
		private IODD_generic.DocumentInfoT copyDocumentInfo()
		{
			IODD_generic.DocumentInfoT documentInfo = new IODD_generic.DocumentInfoT(iodd.DocumentInfo.Version,
																					 iodd.DocumentInfo.ReleaseDate,
																					 iodd.DocumentInfo.Copyright);
			return documentInfo;
		}
		
		private IODD_generic.ProfileHeaderT copyProfileHeader()
		{
			// The header is filled with constants and not read from the device file: always the
			// device profile with revision Item11, matching the 1.1 schema this loader reads.
			IODD_generic.ProfileHeaderT profileHeader = new IODD_generic.ProfileHeaderT(){	ProfileIdentification = IODD_generic.ProfileHeaderTProfileIdentification.IODeviceProfile,
				ProfileRevision = IODD_generic.ProfileHeaderTProfileRevision.Item11};
			return profileHeader;
		}
		
		private IODD_generic.ProfileBodyT copyProfileBody()
		{
			return new IODD_generic.ProfileBodyT(){	DeviceIdentity = copyDeviceIdentity(),
													DeviceFunction = copyDeviceFunction()};
		}
		
		/// <summary>
		/// Copies identity fields and device variants. Text references stay as text ids, and a
		/// missing vendor logo leaves the generic logo unset.
		/// </summary>
		private IODD_generic.DeviceIdentityT copyDeviceIdentity()
		{
			DeviceIdentityT source = iodd.ProfileBody.DeviceIdentity;
			IODD_generic.DeviceIdentityT deviceIdentity = new IODD_generic.DeviceIdentityT();
			deviceIdentity.VendorId = source.VendorId;
			deviceIdentity.VendorName = source.VendorName;
			deviceIdentity.DeviceId = source.DeviceId;
			deviceIdentity.VendorText = copyTextRef(source.VendorText);
			deviceIdentity.VendorUrl = copyTextRef(source.VendorUrl);
			if(source.VendorLogo != null)
				deviceIdentity.VendorLogo = new IODD_generic.DeviceIdentityTVendorLogo(source.VendorLogo.Name);
			deviceIdentity.DeviceName = copyTextRef(source.DeviceName);
			deviceIdentity.DeviceFamily = copyTextRef(source.DeviceFamily);
			
			// The generic variant list is replaced by a new list, so any entries the generic
			// constructor may have added are discarded.
			deviceIdentity.DeviceVariantCollection.DeviceVariant = new List<IODD_generic.DeviceVariantT>();
			IODD_generic.DeviceVariantT generic;
			foreach(DeviceVariantT variant in source.DeviceVariantCollection.DeviceVariant)
			{
				generic = new IODD_generic.DeviceVariantT();
				generic.ProductId = variant.ProductId;
				generic.DeviceSymbol = variant.DeviceSymbol;
				generic.DeviceIcon = variant.DeviceIcon;
				// The source variants carry no revision data here, so both revisions are set to
				// empty strings.
				generic.HardwareRevision = "";
				generic.FirmwareRevision = "";
				generic.Name = copyTextRef(variant.Name);
				generic.Description = copyTextRef(variant.Description);
				deviceIdentity.DeviceVariantCollection.DeviceVariant.Add(generic);
			}
			// The source's AdditionalDeviceIds list must be non-null, because AddRange throws on
			// null.
			deviceIdentity.AdditionalDeviceIds.AddRange(source.AdditionalDeviceIds);	
			return deviceIdentity;
		}
		
		/// <summary>
		/// Assembles the generic device function from the section converters. The datatype
		/// collection is optional. The event and error type collections may be null and then become
		/// empty. Variables, process data and the user interface are dereferenced without checks.
		/// </summary>
		private IODD_generic.DeviceFunctionT copyDeviceFunction()
		{
			IODD_generic.DeviceFunctionT deviceFunction = new IODD_generic.DeviceFunctionT();
			
			//features
			deviceFunction.Features = copyFeatures(iodd.ProfileBody.DeviceFunction.Features);
			
			//datatypeCollection
			if(iodd.ProfileBody.DeviceFunction.DatatypeCollection != null)
			{
				// Datatypes are converted one by one through copyDatatype, which throws
				// ArgumentException for a datatype kind it does not handle.
				foreach(DatatypeT dt in iodd.ProfileBody.DeviceFunction.DatatypeCollection.Datatype)
				{
					deviceFunction.DatatypeCollection.Datatype.Add(copyDatatype(dt));
				}
			}
			
			//variableCollection
			deviceFunction.VariableCollection = copyVariableCollection();
			
			//processDataCollection
			deviceFunction.ProcessDataCollection	 = copyProcessDataCollection();
			
			//userInterface
			deviceFunction.UserInterface = copyUserInterface();
			
			//eventCollection
			deviceFunction.EventCollection = copyEventCollection();
			
			//errorTypeCollection
			deviceFunction.ErrorTypeCollection = copyErrorTypeCollection();
		
			return deviceFunction;
		}
		
		/// <summary>
		/// Copies the feature flags and profile characteristics. The access lock flags are copied
		/// only when the source defines them. Otherwise the generic object keeps its own initial
		/// values.
		/// </summary>
		private IODD_generic.FeaturesT copyFeatures(FeaturesT source)
		{
			IODD_generic.FeaturesT features = new IODD_generic.FeaturesT();
			features.BlockParameter = source.BlockParameter;
			features.DataStorage = source.DataStorage;
			features.ProfileCharacteristic.AddRange(source.ProfileCharacteristic);
			
			if(source.SupportedAccessLocks != null)
			{
				features.SupportedAccessLocks.DataStorage = source.SupportedAccessLocks.DataStorage;
				features.SupportedAccessLocks.LocalParameterization = source.SupportedAccessLocks.LocalParameterization;
				features.SupportedAccessLocks.LocalUserInterface = source.SupportedAccessLocks.LocalUserInterface;
				features.SupportedAccessLocks.Parameter = source.SupportedAccessLocks.Parameter;
			}
			return features;	
		}
		
		/// <summary>
		/// Converts the device error types, including the standard ones appended by
		/// addErrorTypeReferences. A missing collection gives an empty generic collection, not
		/// null.
		/// </summary>
		private IODD_generic.ErrorTypeCollectionT copyErrorTypeCollection()
		{
			IODD_generic.ErrorTypeCollectionT errorTypeCollection = new IODD_generic.ErrorTypeCollectionT();
			ErrorTypeCollectionT source = iodd.ProfileBody.DeviceFunction.ErrorTypeCollection;
			
			if(source == null)
				return errorTypeCollection;
			IODD_generic.ErrorTypeT genericErrorType;
			
			foreach(ErrorType129T errorType in source.ErrorType)
			{
				genericErrorType = new IODD_generic.ErrorTypeT();
				genericErrorType.AdditionalCode = errorType.AdditionalCode;
				// An error type without a specified code defaults to 129. Standard error types
				// were given 128 with the flag set, so they keep 128.
				if(errorType.CodeSpecified)
					genericErrorType.Code = errorType.Code;
				else
					genericErrorType.Code = 129;
				genericErrorType.Description = copyTextRef(errorType.Description);
				genericErrorType.Name = copyTextRef(errorType.Name);
				errorTypeCollection.ErrorType.Add(genericErrorType);
			}
			
			return errorTypeCollection;
		}
		
		/// <summary>
		/// Converts every event, including standard events appended by addEventReferences. A
		/// missing collection gives an empty generic collection.
		/// </summary>
		private IODD_generic.EventCollectionT copyEventCollection()
		{
			IODD_generic.EventCollectionT eventCollection = new IODD_generic.EventCollectionT();
			EventCollectionT source = iodd.ProfileBody.DeviceFunction.EventCollection;
			
			if(source == null)
				return eventCollection;
			IODD_generic.EventDescT genericEvent;
			foreach(EventDescT Event in source.Event)
			{
				genericEvent = new IODD_generic.EventDescT();
				genericEvent.Code = Event.Code;
				genericEvent.Description = copyTextRef(Event.Description);
				genericEvent.Name = copyTextRef(Event.Name);
				eventCollection.Event.Add(genericEvent);
			}
			
			return eventCollection;
		}
		
		/// <summary>
		/// Converts the process data references, all menus and the observer, maintenance and
		/// specialist menu sets. Each menu set and the menu collection must be present, because
		/// they are dereferenced without checks.
		/// </summary>
		private IODD_generic.UserInterfaceT copyUserInterface()
		{
			UserInterfaceT source =	iodd.ProfileBody.DeviceFunction.UserInterface;
			IODD_generic.UserInterfaceT userInterface =	new IODD_generic.UserInterfaceT();
			
			userInterface.ProcessDataRefCollection = copyProcessDataRefCollection(source.ProcessDataRefCollection);
			foreach(MenuT menu in source.MenuCollection.Menu)
			{
				userInterface.MenuCollection.Menu.Add(copyMenu(menu));
			}
			userInterface.ObserverRoleMenuSet = copyMenuSet(source.ObserverRoleMenuSet);
			userInterface.MaintenanceRoleMenuSet = copyMenuSet(source.MaintenanceRoleMenuSet);
			userInterface.SpecialistRoleMenuSet = copyMenuSet(source.SpecialistRoleMenuSet);
			return userInterface;
		}
		
		/// <summary>
		/// Each process data reference holds either one ProcessDataRecordItemInfoT per subindex, or
		/// a ProcessDataInfoT describing the whole value. Record item infos are collected into a
		/// list. Any other item is treated as a ProcessDataInfoT, and if there are several, the
		/// last one wins.
		/// </summary>
		private List<IODD_generic.ProcessDataRefT>	copyProcessDataRefCollection(List<ProcessDataRefT> source)
		{
			List<IODD_generic.ProcessDataRefT> refs = new List<IODD_generic.ProcessDataRefT>();
			IODD_generic.ProcessDataRefT genericRef;
			foreach(ProcessDataRefT r in source)
			{
				genericRef = new IODD_generic.ProcessDataRefT();
				genericRef.ProcessDataId = r.ProcessDataId;
				foreach(object o in r.Items)
				{
					if(o is ProcessDataRecordItemInfoT)
					{
						ProcessDataRecordItemInfoT source2 = (o as ProcessDataRecordItemInfoT);
						IODD_generic.ProcessDataRecordItemInfoT g2 = new IODD_generic.ProcessDataRecordItemInfoT();
						g2.Subindex = source2.Subindex;
						// The display format is kept both as an enum and as a digit count. For
						// example, "Dec.2" gives DecX and 2.
						g2.DisplayFormat = copyDisplayFormat(source2.DisplayFormat);
						g2.DigitsAfterComma = getDigitsAfterComma(source2.DisplayFormat);
						// Gradient and offset are copied only when flagged as specified. Otherwise
						// the generic object keeps its initial values, so an unspecified gradient
						// is not turned into zero.
						if(source2.GradientSpecified)
						{
							g2.Gradient = source2.Gradient;
						}
						if(source2.OffsetSpecified)
						{
							g2.Offset = source2.Offset;
						}
						g2.UnitCode = source2.UnitCode;
						genericRef.ProcessDataRecordItemInfos.Add(g2);
					}
					else
					{
						ProcessDataInfoT source2 = (o as ProcessDataInfoT);
						genericRef.ProcessDataInfo = new IODD_generic.ProcessDataInfoT();
						genericRef.ProcessDataInfo.DisplayFormat = copyDisplayFormat(source2.DisplayFormat);
						genericRef.ProcessDataInfo.DigitsAfterComma = getDigitsAfterComma(source2.DisplayFormat);
						if(source2.GradientSpecified)
						{
							genericRef.ProcessDataInfo.Gradient = source2.Gradient;
						}
						if(source2.OffsetSpecified)
						{
							genericRef.ProcessDataInfo.Offset = source2.Offset;
						}
						genericRef.ProcessDataInfo.UnitCode = source2.UnitCode;
					}
				}
				refs.Add(genericRef);
			}
			return refs;
		}
		
		/// <summary>
		/// Maps the display format string to the generic enum. Null gives Default, the exact
		/// strings "Bin", "Hex" and "Dec" map directly, and any other string starting with "Dec",
		/// such as "Dec.3", gives DecX. Every other value falls back to Default.
		/// </summary>
		private IODD_generic.TDisplayFormat copyDisplayFormat(string source)
		{
			if(source == null)
			{
				return IODD_generic.TDisplayFormat.Default;
			}
			switch(source)
			{
				case "Bin":
					return IODD_generic.TDisplayFormat.Bin;
				case "Hex":
					return IODD_generic.TDisplayFormat.Hex;
				case "Dec":
					return IODD_generic.TDisplayFormat.Dec;
			}
			if(source.Length >= 3 && source.Substring(0,3) == "Dec")
			{
				return IODD_generic.TDisplayFormat.DecX;
			}
			return IODD_generic.TDisplayFormat.Default;
		}
		
		/// <summary>
		/// Reads the digit count after a "Dec." prefix. For "Dec.3", the length 5 passes the check
		/// and the substring "3" parses to 3. "Dec." alone is only 4 long and gives 0. A
		/// non-numeric suffix also gives 0, because TryParse sets its out value to 0 when it fails.
		/// </summary>
		private int getDigitsAfterComma(string displayFormat)
		{
			if(displayFormat == null)
			{
				return 0;
			}
			int digitsAfterComma = 0;
			if(displayFormat.Length > 4 && displayFormat.Substring(0, 4)=="Dec.")
			{
				string digitsAfterCommaString = displayFormat.Substring(4,displayFormat.Length - 4);
				int.TryParse(digitsAfterCommaString, out digitsAfterComma);
			}
			
			return digitsAfterComma;
		}
		
		/// <summary>
		/// The identification menu is required and dereferenced without a check. The parameter,
		/// observation and diagnosis menus are copied only when present.
		/// </summary>
		private IODD_generic.MenuSetT copyMenuSet(MenuSetT source)
		{
			IODD_generic.MenuSetT menuSet = new PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic.MenuSetT();
			menuSet.IdentificationMenu = new IODD_generic.UIMenuRefSimpleT(source.IdentificationMenu.MenuId);
			if(source.ParameterMenu != null)
			{
				menuSet.ParameterMenu = new IODD_generic.UIMenuRefSimpleT(source.ParameterMenu.MenuId);
			}
			if(source.ObservationMenu != null)
			{
				menuSet.ObservationMenu = new IODD_generic.UIMenuRefSimpleT(source.ObservationMenu.MenuId);
			}
			if(source.DiagnosisMenu != null)
			{
				menuSet.DiagnosisMenu = new IODD_generic.UIMenuRefSimpleT(source.DiagnosisMenu.MenuId);
			}
			return menuSet;
		}
		
		/// <summary>
		/// Copies a menu's items in order and dispatches on their runtime type. Items of any type
		/// other than the three listed are dropped.
		/// </summary>
		private IODD_generic.MenuT copyMenu(MenuT source)
		{
			IODD_generic.MenuT menu =  new IODD_generic.MenuT();
			menu.Id = source.Id;
			menu.Name = copyTextRef(source.Name);
			foreach(object item in source.Items)
			{
				if(item is UIVariableRefT)
				{
					menu.Items.Add(copyUIVariableRef(item as UIVariableRefT));
				}
				if(item is UIRecordItemRefT)
				{
					menu.Items.Add(copyUIRecordItemRef(item as UIRecordItemRefT));
				}
				if(item is UIMenuRefT)
				{
					menu.Items.Add(copyUIMenuRef(item as UIMenuRefT));
				}
			}
			return menu;
		}
		
		/// <summary>
		/// Copies a variable reference shown in a menu. The access right restriction is converted
		/// only when specified, but the Specified flag is always copied, so readers can tell an
		/// explicit read-only from an absent restriction. The optional button keeps only text ids
		/// and its value.
		/// </summary>
		private IODD_generic.UIVariableRefT copyUIVariableRef(UIVariableRefT source)
		{
			IODD_generic.UIVariableRefT genericRef = new IODD_generic.UIVariableRefT();
			genericRef.VariableId = source.VariableId;
			if(source.GradientSpecified)
			{
				genericRef.Gradient = source.Gradient;
			}
			if(source.OffsetSpecified)
			{
				genericRef.Offset = source.Offset;
			}
			genericRef.UnitCode = source.UnitCode;
			if(source.AccessRightRestrictionSpecified)
			{
				genericRef.AccessRightRestriction = copyAccessRight(source.AccessRightRestriction);
			}
			genericRef.AccessRightRestrictionSpecified = source.AccessRightRestrictionSpecified;
			genericRef.DisplayFormat = copyDisplayFormat(source.DisplayFormat);
			genericRef.DigitsAfterComma = getDigitsAfterComma(source.DisplayFormat);
			if(source.Button != null)
			{
				genericRef.Button = new IODD_generic.ButtonT();
				genericRef.Button.ActionStartedMessage = copyTextRef(source.Button.ActionStartedMessage);
				genericRef.Button.ButtonValue = source.Button.ButtonValue;
				genericRef.Button.Description = copyTextRef(source.Button.Description);
			}
			
			return genericRef;
		}
		
		/// <summary>
		/// Same conversion as copyUIVariableRef, plus the subindex that selects the record item.
		/// </summary>
		private IODD_generic.UIRecordItemRefT copyUIRecordItemRef(UIRecordItemRefT source)
		{
			IODD_generic.UIRecordItemRefT genericRef = new IODD_generic.UIRecordItemRefT();
			genericRef.VariableId = source.VariableId;
			if(source.GradientSpecified)
				genericRef.Gradient = source.Gradient;
			if(source.OffsetSpecified)
				genericRef.Offset = source.Offset;
			genericRef.UnitCode = source.UnitCode;
			if(source.AccessRightRestrictionSpecified)
			{
				genericRef.AccessRightRestriction = copyAccessRight(source.AccessRightRestriction);
			}
			genericRef.AccessRightRestrictionSpecified = source.AccessRightRestrictionSpecified;
			genericRef.DisplayFormat = copyDisplayFormat(source.DisplayFormat);
			genericRef.DigitsAfterComma = getDigitsAfterComma(source.DisplayFormat);
			if(source.Button != null)
			{
				genericRef.Button = new IODD_generic.ButtonT();
				genericRef.Button.ActionStartedMessage = copyTextRef(source.Button.ActionStartedMessage);
				genericRef.Button.ButtonValue = source.Button.ButtonValue;
				genericRef.Button.Description = copyTextRef(source.Button.Description);
			}
			genericRef.Subindex = source.Subindex;
			return genericRef;
		}
		
		/// <summary>
		/// Copies a submenu reference and its optional visibility condition. The condition's
		/// subindex is copied only when specified.
		/// </summary>
		private IODD_generic.UIMenuRefT	copyUIMenuRef(UIMenuRefT source)
		{
			IODD_generic.UIMenuRefT genericRef = new IODD_generic.UIMenuRefT();
			
			genericRef.MenuId = source.MenuId;
			
			if(source.Condition != null)
			{
				genericRef.Condition = new IODD_generic.ConditionT();
				genericRef.Condition.VariableId = source.Condition.VariableId;
				if(source.Condition.SubindexSpecified)
				{
					genericRef.Condition.Subindex = source.Condition.Subindex;
				}
				genericRef.Condition.Value = source.Condition.Value;
			}
			return genericRef;
		}
		
		/// <summary>
		/// Converts the device variables, including those added by addStdVariableRef and
		/// addDirectParameterOverlay, since both append to this same list.
		/// </summary>
		private IODD_generic.VariableCollectionT copyVariableCollection()
		{
			VariableCollectionT source = iodd.ProfileBody.DeviceFunction.VariableCollection;
			IODD_generic.VariableCollectionT variableCollection = new IODD_generic.VariableCollectionT();
			foreach(VariableCollectionTVariable variable in source.Variable)
			{
				variableCollection.Variable.Add(copyVariable(variable));
			}
			return variableCollection;
		}
		
		/// <summary>
		/// Converts each process data entry with its optional condition and optional input and
		/// output items.
		/// </summary>
		private IODD_generic.ProcessDataCollectionT copyProcessDataCollection()
		{
			ProcessDataCollectionT source = iodd.ProfileBody.DeviceFunction.ProcessDataCollection;
			IODD_generic.ProcessDataCollectionT dest = new IODD_generic.ProcessDataCollectionT();
			foreach(ProcessDataT data in source.ProcessData)
			{
				IODD_generic.ProcessDataT processData = new IODD_generic.ProcessDataT();
				processData.Id = data.Id;
				if(data.Condition != null)
				{
					processData.Condition = new IODD_generic.ConditionT();
					processData.Condition.VariableId = data.Condition.VariableId;
					if(data.Condition.SubindexSpecified)
						processData.Condition.Subindex = data.Condition.Subindex;
					processData.Condition.Value = data.Condition.Value;
				}
				if(data.ProcessDataIn != null)
				{
					processData.ProcessDataIn = copyProcessDataItem(data.ProcessDataIn);
				}
				if(data.ProcessDataOut != null)
				{
					processData.ProcessDataOut = copyProcessDataItem(data.ProcessDataOut);
				}
				dest.ProcessData.Add(processData);
			}
			return dest;
		}
		
		/// <summary>
		/// Item is either an inline datatype, which is converted, or a reference, which keeps only
		/// its id. Any other value leaves the generic Item unset.
		/// </summary>
		private IODD_generic.ProcessDataItemT copyProcessDataItem(ProcessDataItemT source)
		{
			IODD_generic.ProcessDataItemT processDataItem = new IODD_generic.ProcessDataItemT();
			processDataItem.Id = source.Id;
			processDataItem.BitLength = source.BitLength;
			if(source.Item is DatatypeT)
			{
				processDataItem.Item = copyDatatype(source.Item as DatatypeT);
			}
			if(source.Item is DatatypeRefT)
			{
				processDataItem.Item = new IODD_generic.DatatypeRefT((source.Item as DatatypeRefT).DatatypeId);
			}
			
			processDataItem.Name = copyTextRef(source.Name);

			return processDataItem;
		}
		
		/// <summary>
		/// Converts one variable. Its datatype is either converted inline or kept as a reference
		/// id. Of each record item info, only the subindex and the default value are carried over.
		/// </summary>
		private IODD_generic.VariableT copyVariable(VariableCollectionTVariable source)
		{
			IODD_generic.VariableT variable = new IODD_generic.VariableT();
			variable.Index = source.Index;
			
			variable.DefaultValue = source.DefaultValue;
			variable.Id = source.Id;
			variable.AccessRights = copyAccessRight(source.AccessRights);
			variable.Dynamic = source.Dynamic;
			
			if(source.Item is DatatypeT)
			{
				variable.Item = copyDatatype(source.Item as DatatypeT);
			}
			if(source.Item is DatatypeRefT)
			{
				variable.Item = new IODD_generic.DatatypeRefT((source.Item as DatatypeRefT).DatatypeId);
			}
			IODD_generic.RecordItemInfoT generic;
			foreach(RecordItemInfoT recordItemInfo in source.RecordItemInfo)
			{
				generic = new IODD_generic.RecordItemInfoT();
				generic.Subindex = recordItemInfo.Subindex;
				generic.DefaultValue = recordItemInfo.DefaultValue;
				variable.RecordItemInfo.Add(generic);
			}
			
			variable.Name = copyTextRef(source.Name);
			variable.Description = copyTextRef(source.Description);
			
			return variable;
		}
		
		
		/// <summary>
		/// Converts a datatype by checking its runtime type in sequence. Numeric types copy their
		/// single values and ranges through copyValueItem. Arrays and records convert their element
		/// or item types recursively. Any datatype kind not listed here ends in ArgumentException.
		/// </summary>
		private IODD_generic.DatatypeT copyDatatype(DatatypeT dt)
		{
			if(dt is IntegerT)
			{
				IntegerT integer = dt as IntegerT;
				
				IODD_generic.IntegerT genericInteger = new IODD_generic.IntegerT();
				genericInteger.Id = integer.Id;
				genericInteger.BitLength = integer.BitLength;
				foreach(AbstractValueT single in integer.Items)
				{
					genericInteger.Items.Add(copyValueItem(single));
				}
				return genericInteger;
			}
			if(dt is UIntegerT)
			{
				UIntegerT uinteger = dt as UIntegerT;
				IODD_generic.UIntegerT genericUInteger = new IODD_generic.UIntegerT();
				genericUInteger.Id = uinteger.Id;
				genericUInteger.BitLength = uinteger.BitLength;
				foreach(AbstractValueT single in uinteger.Items)
				{
					genericUInteger.Items.Add(copyValueItem(single));
				}
				return genericUInteger;
			}
			if(dt is Float32T)
			{
				Float32T f32 = dt as Float32T;
				IODD_generic.Float32T genericFloat = new IODD_generic.Float32T();
				genericFloat.Id = f32.Id;
				foreach(AbstractValueT single in f32.Items)
				{
					genericFloat.Items.Add(copyValueItem(single));
				}
				return genericFloat;
			}
			if(dt is BooleanT)
			{
				BooleanT boolean = dt as BooleanT;
				IODD_generic.BooleanT genericBoolean = new IODD_generic.BooleanT();
				genericBoolean.Id = boolean.Id;
				foreach(BooleanValueT single in boolean.SingleValue)
				{
					genericBoolean.SingleValue.Add(copyValueItem(single) as IODD_generic.BooleanValueT);
				}
				return genericBoolean;
			}
			if(dt is OctetStringT)
			{
				OctetStringT octetString = dt as OctetStringT;
				IODD_generic.OctetStringT genericOctetString = new IODD_generic.OctetStringT();
				genericOctetString.Id = octetString.Id;
				genericOctetString.FixedLength = octetString.FixedLength;
				return genericOctetString;
			}
			if(dt is StringT)
			{
				StringT stringT = dt as StringT;
				IODD_generic.StringT genericString = new IODD_generic.StringT();
				genericString.Id = stringT.Id;
				genericString.FixedLength = stringT.FixedLength;
				// Every encoding other than US-ASCII is mapped to UTF-8.
				if(stringT.Encoding == CharacterEncodingT.USASCII)
				{
					genericString.Encoding = IODD_generic.CharacterEncodingT.USASCII;
				}
				else
				{
					genericString.Encoding = IODD_generic.CharacterEncodingT.UTF8;
				}
				return genericString;
			}
			if(dt is TimeT)
			{
				TimeT timeT = dt as TimeT;
				IODD_generic.TimeT genericTime = new IODD_generic.TimeT();
				genericTime.Id = timeT.Id;
				return genericTime;
			}
			if(dt is TimeSpanT)
			{
				TimeSpanT timeSpanT = dt as TimeSpanT;
				IODD_generic.TimeSpanT genericTime = new IODD_generic.TimeSpanT();
				genericTime.Id = timeSpanT.Id;
				return genericTime;
			}
			if(dt is ArrayT)
			{
				ArrayT arrayT = dt as ArrayT;
				IODD_generic.ArrayT genericArray = new IODD_generic.ArrayT();
				genericArray.Id = arrayT.Id;
				genericArray.SubindexAccessSupported = arrayT.SubindexAccessSupported;
				genericArray.Count = arrayT.Count;
				if(arrayT.Item is SimpleDatatypeT)
					genericArray.Item = copyDatatype(arrayT.Item as SimpleDatatypeT);
				if(arrayT.Item is DatatypeRefT)
					genericArray.Item = new IODD_generic.DatatypeRefT((arrayT.Item as DatatypeRefT).DatatypeId);
				return genericArray;
			}
			if(dt is RecordT)
			{
				RecordT record = dt as RecordT;
				IODD_generic.RecordT genericRecord = new IODD_generic.RecordT();
				genericRecord.Id = record.Id;
				genericRecord.SubindexAccessSupported = record.SubindexAccessSupported;
				genericRecord.BitLength = record.BitLength;
				
				foreach(RecordItemT recordItem in record.RecordItem)
				{
					IODD_generic.RecordItemT genericRecordItem = new IODD_generic.RecordItemT();
					genericRecordItem.Subindex = recordItem.Subindex;
					genericRecordItem.BitOffset = recordItem.BitOffset;
					if(recordItem.AccessRightRestrictionSpecified)
						genericRecordItem.AccessRightRestriction = copyAccessRight(recordItem.AccessRightRestriction);
					genericRecordItem.AccessRightRestrictionSpecified = recordItem.AccessRightRestrictionSpecified;
					
					if(recordItem.Item is SimpleDatatypeT)
						genericRecordItem.Item = copyDatatype(recordItem.Item as SimpleDatatypeT);
					if(recordItem.Item is DatatypeRefT)
						genericRecordItem.Item = new IODD_generic.DatatypeRefT((recordItem.Item as DatatypeRefT).DatatypeId);
					genericRecordItem.Name = copyTextRef(recordItem.Name);
					genericRecordItem.Description = copyTextRef(recordItem.Description);
					
					genericRecord.RecordItem.Add(genericRecordItem);
				}
				return genericRecord;
			}
			// The process data union types become empty generic instances, and nothing from the
			// source is copied.
			if(dt is ProcessDataInUnionT || dt is ProcessDataOutUnionT)
			{
				if(dt is ProcessDataInUnionT)
					return new IODD_generic.ProcessDataInUnionT();
				if(dt is ProcessDataOutUnionT)
					return new IODD_generic.ProcessDataOutUnionT();
			}
			throw new ArgumentException("Could not copy datatype to generic format: "+dt.GetType().ToString());
		}
		
		/// <summary>
		/// Write-only and read-write map directly. Read-only and any other value map to read-only.
		/// </summary>
		private IODD_generic.AccessRightsT copyAccessRight(AccessRightsT source)
		{
			switch(source)
			{
				case AccessRightsT.wo:
					return IODD_generic.AccessRightsT.wo;
				case AccessRightsT.rw:
					return IODD_generic.AccessRightsT.rw;
				case AccessRightsT.ro:
				default:
					return IODD_generic.AccessRightsT.ro;
			}
		}
		
		/// <summary>
		/// Converts a single value or a value range of the integer, unsigned integer, float or
		/// boolean kind, keeping its name as a text id. Any other value kind throws
		/// ArgumentException.
		/// </summary>
		private IODD_generic.AbstractValueT copyValueItem(AbstractValueT item)
		{
			if(item is SingleValueT)//Singlevalue covers already BooleanValueT
			{
				if(item is IntegerValueT)
					return new IODD_generic.IntegerValueT(){Name =  copyTextRef((item as IntegerValueT).Name), Value = (item as IntegerValueT).Value};
				if(item is UIntegerValueT)
					return new IODD_generic.UIntegerValueT(){Name =  copyTextRef((item as UIntegerValueT).Name), Value = (item as UIntegerValueT).Value};
				if(item is Float32ValueT)
					return new IODD_generic.Float32ValueT(){Name =  copyTextRef((item as Float32ValueT).Name), Value = (item as Float32ValueT).Value};
				if(item is BooleanValueT)
					return new IODD_generic.BooleanValueT(){Name =  copyTextRef((item as BooleanValueT).Name), Value = (item as BooleanValueT).Value};
			}
			if(item is ValueRangeT)
			{
				if(item is IntegerValueRangeT)
					return new IODD_generic.IntegerValueRangeT(){Name =  copyTextRef((item as IntegerValueRangeT).Name), LowerValue = (item as IntegerValueRangeT).LowerValue, UpperValue = (item as IntegerValueRangeT).UpperValue};
				if(item is UIntegerValueRangeT)
					return new IODD_generic.UIntegerValueRangeT(){Name =  copyTextRef((item as UIntegerValueRangeT).Name), LowerValue = (item as UIntegerValueRangeT).LowerValue, UpperValue = (item as UIntegerValueRangeT).UpperValue};
				if(item is  Float32ValueRangeT)
					return new IODD_generic.Float32ValueRangeT(){Name =  copyTextRef((item as Float32ValueRangeT).Name), LowerValue = (item as Float32ValueRangeT).LowerValue, UpperValue = (item as Float32ValueRangeT).UpperValue};
			}
			throw new ArgumentException("Can not copy ValueItem to generic: "+item.GetType().ToString());//this should never happen
		}
		
		/// <summary>
		/// Returns null for null input. Otherwise it copies only the text id, since texts are
		/// resolved later through the external text collection.
		/// </summary>
		private IODD_generic.TextRefT copyTextRef(TextRefT source)
		{
			if(source == null)
			{
				return null;
			}
			return new IODD_generic.TextRefT(source.TextId);
		}
		
		/// <summary>
		/// Merges one language into a text collection. Code "en" targets the primary language, and
		/// any other code is matched against the language list. On a match, both parallel arrays
		/// are extended in the same order so that their indexes stay aligned. Without a match, the
		/// given LanguageT object itself is added to the list. This also happens for "en" when the
		/// collection has no primary language.
		/// </summary>
		private void addLanguage(ExternalTextCollectionT textCollection, LanguageT language)
		{
			LanguageT lang = null;
			if(language.Lang == "en")
				lang = textCollection.PrimaryLanguage;
			else
			{
				lang = textCollection.Language.Find(l => l.Lang == language.Lang);
			}
			if(lang != null)
			{
				lang.Items 				= mergeArray<TextDefinitionT>(lang.Items, language.Items);
				lang.ItemsElementName 	= mergeArray<ItemsChoiceType>(lang.ItemsElementName,language.ItemsElementName);
			}
			else
			{
				textCollection.Language.Add(language);
			}
		}
		
		/// <summary>
		/// Replaces the device variable at index 1 with one built from the DirectParameterOverlay,
		/// when the device defines an overlay. Any existing variable at that index is removed
		/// first, so the list never holds two variables with index 1. The overlay's Item must be a
		/// RecordT, because the casts below are not null-checked.
		/// </summary>
		private void addDirectParameterOverlay()
		{
			VariableCollectionT variableCollection = iodd.ProfileBody.DeviceFunction.VariableCollection;
			AbstractVariableT overlayVariable = variableCollection.DirectParameterOverlay;
			if(overlayVariable == null)
				return;
						
			VariableCollectionTVariable old = variableCollection.Variable.Find(v => v.Index == 1);
			if(old != null)
				variableCollection.Variable.Remove(old);
						
			VariableCollectionTVariable overlayVariableCompliant = new VariableCollectionTVariable();
			overlayVariableCompliant.Id = overlayVariable.Id;
			overlayVariableCompliant.Index = 1;
			overlayVariableCompliant.AccessRights = overlayVariable.AccessRights;
			overlayVariableCompliant.Dynamic = overlayVariable.Dynamic;
			overlayVariableCompliant.ModifiesOtherVariables = overlayVariable.ModifiesOtherVariables;
			overlayVariableCompliant.ExcludedFromDataStorage = overlayVariable.ExcludedFromDataStorage;
			if(overlayVariable.RecordItemInfo != null)
			{
				overlayVariableCompliant.RecordItemInfo = overlayVariable.RecordItemInfo;
			}
			overlayVariableCompliant.Name = overlayVariable.Name;
			if(overlayVariable.Description != null)
			{
				overlayVariableCompliant.Description = overlayVariable.Description;
			}
			// The new variable shares the overlay's Item object. The two changes below therefore
			// also apply to the overlay definition, which then has SubindexAccessSupported false
			// and BitLength 128.
			overlayVariableCompliant.Item = overlayVariable.Item;
			(overlayVariableCompliant.Item as RecordT).SubindexAccessSupported = false;
			(overlayVariableCompliant.Item as RecordT).BitLength = 128;
			
			variableCollection.Variable.Add(overlayVariableCompliant);
		}
		/// <summary>
		/// Replaces datatype references in the standard variables with the result of
		/// ObjectCopier.Clone on the matching entry of the standard datatype collection. This
		/// covers a variable's own datatype, the items of a record, and the element type of an
		/// array.
		/// </summary>
		private void resolveStdDatatypeRef()
		{
			IODDStandardVariableCollectionT varCollection = standardDefinitions.VariableCollection;
			DatatypeCollectionT dtCollection = standardDefinitions.DatatypeCollection;
			
			foreach(IODDStandardVariableT stdVar in varCollection.Variable)
			{
				if(stdVar.Item is DatatypeRefT)
				{
					DatatypeRefT dtRef = (stdVar.Item as DatatypeRefT);
					object datatype = dtCollection.Datatype.Find(dt => dt.Id == dtRef.DatatypeId);
					stdVar.Item = ObjectCopier.Clone(datatype);
				}
				
				// This check runs after the top-level reference has been replaced, so a reference
				// that resolved to a record also has its items resolved in the same pass. Nesting
				// deeper than one level is not resolved.
				if(stdVar.Item is RecordT)
				{
					foreach(RecordItemT recordItem in (stdVar.Item as RecordT).RecordItem)
					{
						if(recordItem.Item is DatatypeRefT)
						{
							DatatypeRefT dtRef = (recordItem.Item as DatatypeRefT);
							object datatype = dtCollection.Datatype.Find(dt => dt.Id == dtRef.DatatypeId);
							recordItem.Item = ObjectCopier.Clone(datatype);
						}
					}
				}
				
				if(stdVar.Item is ArrayT)
				{
					ArrayT arrayType = (stdVar.Item as ArrayT);
					if(arrayType.Item is DatatypeRefT)
					{
						DatatypeRefT dtRef = (arrayType.Item as DatatypeRefT);
						object datatype = dtCollection.Datatype.Find(dt => dt.Id == dtRef.DatatypeId);
						arrayType.Item = ObjectCopier.Clone(datatype);
					}
				}
			}
		}
		
		/// <summary>
		/// Turns each StdVariableRef of the device into an ordinary variable copied from the
		/// matching standard variable. Every referenced id must exist in the standard definitions,
		/// because a missed Find gives null and the next line throws. Index and attributes come
		/// from the standard variable, and the default value comes from the reference.
		/// </summary>
		private void addStdVariableRef()
		{
			IODDStandardVariableCollectionT stdVariableCollection = standardDefinitions.VariableCollection;
			VariableCollectionT variableCollection = iodd.ProfileBody.DeviceFunction.VariableCollection;
			IODDStandardVariableT variable;
			VariableCollectionTVariable variableCompliant;
			
			foreach(StdVariableRefT stdVariableRef in variableCollection.StdVariableRef)
			{
				variable = stdVariableCollection.Variable.Find(v => v.Id == stdVariableRef.Id);
				
				variableCompliant = new VariableCollectionTVariable();
				variableCompliant.Id = variable.Id;
				variableCompliant.AccessRights = variable.AccessRights;
				variableCompliant.Dynamic = variable.Dynamic;
				variableCompliant.ModifiesOtherVariables = variable.ModifiesOtherVariables;
				variableCompliant.ExcludedFromDataStorage = variable.ExcludedFromDataStorage;
				variableCompliant.Index = variable.Index;
				variableCompliant.DefaultValue = stdVariableRef.DefaultValue;
				if(variable.Item is SimpleDatatypeT)
				{
					// Restricts the allowed values of a simple datatype to those listed in the
					// reference. An empty list leaves the datatype unchanged.
					applyStdValueItems((variable.Item as SimpleDatatypeT), stdVariableRef.Items);
				}
				if(variable.Item is RecordT)
				{
					RecordT record = (variable.Item as RecordT);
					foreach(StdRecordItemRefT recordItemRef in stdVariableRef.StdRecordItemRef)
					{
						// Each referenced subindex must exist in the record. An item that is not a
						// simple datatype passes null, and applyStdValueItems leaves that
						// untouched.
						RecordItemT recordItem = record.RecordItem.Find(ri => ri.Subindex == recordItemRef.Subindex);
						applyStdValueItems((recordItem.Item as SimpleDatatypeT), recordItemRef.Items);
					}
					
				}
				if(variable.RecordItemInfo != null)
				{
					variableCompliant.RecordItemInfo = variable.RecordItemInfo;
				}
				variableCompliant.Name = variable.Name;
				if(variable.Description != null)
				{
					variableCompliant.Description = variable.Description;
				}
				// The new variable shares the standard variable's Item object, and does not get a
				// copy of it. The length restrictions below therefore change that standard object
				// too. Because standardDefinitions is reloaded on every LoadIODD, these changes do
				// not carry over between loads.
				variableCompliant.Item = variable.Item;
				if(variable.Item is StringT && stdVariableRef.FixedLengthRestrictionSpecified)
				{
					StringT so = (StringT)variable.Item;
					// A restriction can only shorten the length. For example, a standard length of
					// 32 with a restriction of 16 gives 16, while a restriction of 64 keeps 32.
					so.FixedLength = Math.Min(so.FixedLength, stdVariableRef.FixedLengthRestriction);
				}
				if(variable.Item is OctetStringT && stdVariableRef.FixedLengthRestrictionSpecified)
				{
					OctetStringT so = (OctetStringT)variable.Item;
					so.FixedLength = Math.Min(so.FixedLength, stdVariableRef.FixedLengthRestriction);
				}
				if(variable.Item is ArrayT && stdVariableRef.FixedLengthRestrictionSpecified)
				{
					ArrayT so = (ArrayT)variable.Item;
					so.Count = Math.Min(so.Count, stdVariableRef.FixedLengthRestriction);
				}
				
				variableCollection.Variable.Add(variableCompliant);
			}
		}
		/// <summary>
		/// Rebuilds the value list of an integer or unsigned integer datatype from standard value
		/// references. A StdSingleValueRefT keeps the existing single values equal to it. The other
		/// two kinds add new single values or ranges, with an optional name. Values not referenced
		/// are dropped. For example, existing values 0, 1 and 2 with one reference to 1 leave only
		/// the value 1, with its original name. Other datatypes are left unchanged.
		/// </summary>
		private void applyStdValueItems(SimpleDatatypeT datatype, List<object> stdValueItems)
		{
			if(stdValueItems.Count == 0)//if there are no std value items don't change the datatype
				return;
			
			List<AbstractValueT> newItems = new List<AbstractValueT>();
			if(datatype is IntegerT)
			{
				IntegerT tSuper = (datatype as IntegerT);
				foreach(Object o in stdValueItems)
				{
					if(o is StdSingleValueRefT)
					{
						StdSingleValueRefT sval = (o as StdSingleValueRefT);
						// Values are parsed with Int64.Parse, so non-numeric or out-of-range text
						// throws and aborts LoadIODD.
						long val = Int64.Parse(sval.Value);
						foreach(Object oo in tSuper.Items)
						{
							if(oo is IntegerValueT)
							{
								IntegerValueT so = (oo as IntegerValueT);
								if(so.Value == val)
									newItems.Add(so);
							}
						}
					}
					if(o is StdDataItemRefTSingleValue)
					{
						StdDataItemRefTSingleValue sSingleValue = (o as StdDataItemRefTSingleValue);
						long sValue = Int64.Parse(sSingleValue.Value);
						IntegerValueT newVal = new IntegerValueT(sValue);
						if(sSingleValue.Name != null)
							newVal.Name = sSingleValue.Name;
						newItems.Add(newVal);
					}
					if(o is StdDataItemRefTValueRange)
					{
						StdDataItemRefTValueRange svr = (o as StdDataItemRefTValueRange);
						long lowerValue = Int64.Parse(svr.LowerValue);
						long upperValue = Int64.Parse(svr.UpperValue);
						IntegerValueRangeT newVal = new IntegerValueRangeT(lowerValue, upperValue);
						if(svr.Name != null)
							newVal.Name = svr.Name;
						newItems.Add(newVal);
					}
				}
				// The existing values to keep were added to newItems before this Clear, so
				// clearing the list does not lose them.
				tSuper.Items.Clear();
				tSuper.Items.AddRange(newItems);
			}
			if(datatype is UIntegerT)
			{
				UIntegerT tSuper = (datatype as UIntegerT);
				foreach(Object o in stdValueItems)
				{
					if(o is StdSingleValueRefT)
					{
						StdSingleValueRefT sval = (o as StdSingleValueRefT);
						ulong val = UInt64.Parse(sval.Value);
						foreach(Object oo in tSuper.Items)
						{
							if(oo is UIntegerValueT)
							{
								UIntegerValueT so = (oo as UIntegerValueT);
								if(so.Value == val)
									newItems.Add(so);
							}
						}
					}
					if(o is StdDataItemRefTSingleValue)
					{
						StdDataItemRefTSingleValue sSingleValue = (o as StdDataItemRefTSingleValue);
						ulong sValue = UInt64.Parse(sSingleValue.Value);
						UIntegerValueT newVal = new UIntegerValueT(sValue);
						if(sSingleValue.Name != null)
							newVal.Name = sSingleValue.Name;
						newItems.Add(newVal);
					}
					if(o is StdDataItemRefTValueRange)
					{
						StdDataItemRefTValueRange svr = (o as StdDataItemRefTValueRange);
						ulong lowerValue = UInt64.Parse(svr.LowerValue);
						ulong upperValue = UInt64.Parse(svr.UpperValue);
						UIntegerValueRangeT newVal = new UIntegerValueRangeT(lowerValue, upperValue);
						if(svr.Name != null)
							newVal.Name = svr.Name;
						newItems.Add(newVal);
					}
				}
				tSuper.Items.Clear();
				tSuper.Items.AddRange(newItems);
			}
		}
		
		/// <summary>
		/// Returns a new array with first followed by last. For example, lengths 3 and 2 give a
		/// 5-element array with last at indexes 3 and 4. Neither input is changed, and both must be
		/// non-null.
		/// </summary>
		private static T[] mergeArray<T>(T[] first, T[] last)
		{
			int firstLength = first.Length;
			int lastLength = last.Length;
			T[] res = (T[])Array.CreateInstance(typeof(T),firstLength+lastLength);
			Array.Copy(first,0,res,0,firstLength);
			Array.Copy(last,0,res,firstLength,lastLength);
			return res;
		}
    #endregion
	}
}
