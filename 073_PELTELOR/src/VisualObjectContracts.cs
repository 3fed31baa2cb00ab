// The interfaces, enumerations and event arguments that the files of this part name but the source lacks;
// no other part names them. An interface holds what the part's classes use; a newer version extends
// the one before it. An enumeration holds the members the part uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisuGenerated;
namespace PELTELOR.ElreVia.VisualObject
{
	/// <summary>
	/// Empty marker that the context interfaces further down derive from; ExprementFound receives
	/// this base type, so a reporter reaches the data only by testing for a derived interface.
	/// </summary>
	public interface IVisualizationExprementContext
	{
	}

	public interface IVisualizationClientsReference
	{
		/// <summary>
		/// Guids of the client objects in the reference; the storage and the instantiation entries
		/// take this reference to pick behaviour for each client.
		/// </summary>
		Guid[] ClientObjectGuids { get; }
	}

	public interface IHMIVisualizationObject : IObject
	{
		/// <summary>
		/// HMIBuildTime has no Flags attribute, so this holds a single member, and a zero value
		/// reads as BuildBoot.
		/// </summary>
		HMIBuildTime BuildTime { get; set; }
		IHMIBuildType BuildType { get; }
		/// <summary>
		/// Leads on through IHMISourceCommunicationSettings to the login settings, the credentials
		/// and the scan settings.
		/// </summary>
		IHMISourceCommunicationSettings HMI2PlcCommunicationSettings { get; }
		ICommunicationSettings HMICommunicationSettings { get; }
		Guid HMIDeviceGuid { get; set; }
		IDeviceIdentification HMIDeviceIdentification { get; set; }
	}

	public interface IComplexElementInitializationProvider
	{
		string GenerateInitFbDeclaration();
		string GenerateInitFbInitializeDeclaration(string stMethodName, bool bImplicit);
		string GenerateInitFbInitializeImplementation(string stMethodName, bool bImplicit);
		/// <summary>
		/// Receives the meta object, the element, untyped init data, a function block name and the
		/// implicit flag; the Generate methods return declaration and implementation text as
		/// strings, and two of them take a method name and the implicit flag again.
		/// </summary>
		void Initialize(IMetaObject moVisu, IVisualElem elem, object initData, string stFbName, bool bImplicit);
	}

	public interface IVisualObjectId
	{
		/// <summary>
		/// Identifies a visualization by a project handle plus an object guid, the pair that
		/// GetActiveVisualizationsForClient returns for each client.
		/// </summary>
		int ProjectHandle { get; }
		Guid VisualObject { get; }
	}

	public interface IVisualErrorHandler
	{
		/// <summary>
		/// The severity is one of the seven VisualErrorSeverity members, and the position is given
		/// as a long.
		/// </summary>
		void AddError(VisualErrorSeverity severity, string stError, long ulPosition);
	}

	public interface IVisualObjectIdentification
	{
		/// <summary>
		/// Pairs a library display name with an object guid; TryGetEntry and CreateAndAddEntry of
		/// the storage take this identification.
		/// </summary>
		string LibraryDisplayName { get; set; }
		Guid ObjectGuid { get; set; }
	}

	/// <summary>
	/// Empty marker that IAvailableTargetConstraintsProvider and its numbered versions build on;
	/// IVisualConstraintChecker.Init takes an array of it.
	/// </summary>
	public interface IAvailableTargetProvider
	{
	}

	public interface IVisualTargetColor
	{
		/// <summary>
		/// The colour as a 32-bit unsigned value; IVisualTargetColors hands out an array of these.
		/// </summary>
		UInt32 ColorValue { get; }
	}

	public interface IComplexElementVariableListProvider
	{
		string[] VariableList { get; }
	}

	public interface IHMIMessageHandler
	{
		void End();
		void HandleMessage(IMessage msg);
		void Start();
	}

	public interface IHMISourceCommunicationLoginSettings
	{
		/// <summary>
		/// Credentials is get-only, so a caller changes the user through IHMICredentials.Username
		/// rather than by replacing the object; a zero LoginType reads as Always.
		/// </summary>
		IHMICredentials Credentials { get; }
		HMISourceCommunicationLoginType LoginType { get; set; }
	}

	public interface IVisualizationElementReference
	{
		IVisualElem Element { get; }
	}

	public interface ICommonVisualizationClientViewSettings
	{
		/// <summary>
		/// Versions 2 and 3 of this settings interface add AntiAliasing and BestFit.
		/// </summary>
		string StartVisu { get; set; }
	}

	public interface IVisualizationClientInstantiationStorage
	{
		/// <summary>
		/// Follows the try pattern: it returns true together with an entry when one is stored for
		/// the identification; because the parameter is out, an implementation must assign it on
		/// every return path.
		/// </summary>
		bool TryGetEntry( IVisualObjectIdentification identification, out IVisualizationClientInstantiationExplicitEntry storedEntry );
		bool UseDefaultBehaviourForClient( IVisualizationClientsReference client );
		/// <summary>
		/// Creates an entry, adds it to the storage and returns it so that SetBehaviourForClient
		/// can then configure it.
		/// </summary>
		IVisualizationClientInstantiationExplicitEntry CreateAndAddEntry( IVisualObjectIdentification identification );
		/// <summary>
		/// Sets the per-client switch that UseDefaultBehaviourForClient reads back.
		/// </summary>
		void SetUseDefaultBehaviourForClient( IVisualizationClientsReference client, bool bUseDefault );
	}

	public interface IVisualTargetColors
	{
		IVisualTargetColor[] TargetColors { get; }
	}

	public interface IVisualizationClientInstantiationAvailableEntry
	{
		/// <summary>
		/// The behaviour a client gets from an available entry; note that the zero value of the
		/// enumeration is AlwaysInstantiate, not Unspecified.
		/// </summary>
		VisualizationClientInstantiationBehaviour GetDefaultBehaviourForClient(IVisualizationClientsReference client);
		IVisualObjectIdentification Visualization { get; }
	}

	public interface ITargetVisualizationViewSettings
	{
		/// <summary>
		/// Base of ITargetVisualizationViewSettings2 and 3, which add the visualization task's
		/// cycle time and priority and then the client operation type.
		/// </summary>
		bool BestFit { get; set; }
		System.Drawing.Size ClientSize { get; set; }
		VisualClientSizeMode ClientSizeMode { get; set; }
		string StartVisu { get; set; }
		int UpdateRate { get; set; }
	}

	public interface IWebVisualizationViewSettings
	{
		/// <summary>
		/// Shares BestFit, ClientSize, ClientSizeMode, StartVisu and UpdateRate with the target
		/// settings without any inheritance between the two, so code that serves both must handle
		/// each interface type separately.
		/// </summary>
		bool BestFit { get; set; }
		System.Drawing.Size ClientSize { get; set; }
		VisualClientSizeMode ClientSizeMode { get; set; }
		/// <summary>
		/// Members only the web settings have: the communication buffer size and the HTML file
		/// name.
		/// </summary>
		int CommBufferSize { get; set; }
		string HtmFileName { get; set; }
		string StartVisu { get; set; }
		int UpdateRate { get; set; }
	}

	public interface IVisualizationLanguageModelGuidInfo
	{
	}

	public interface IHMISourceCommunicationNetworkScanSettings
	{
	}

	public interface IVisualizationCheckerResultReporterForTypeNodes
	{
		bool TypeNodeFound(IVisualizationElementReference elemRef, ITypeNode node);
	}

	/// <summary>
	/// Adds ElementFound; a checker that holds only the base reporter can test for this version
	/// before it reports elements.
	/// </summary>
	public interface IVisualizationCheckerResultReporter2 : IVisualizationCheckerResultReporter
	{
		void ElementFound(IVisualizationElementReference veref);
	}

	public interface IVisualizationCheckerResultReporter
	{
		/// <summary>
		/// ctx is typed as the empty marker, so its data is reached by casting to a derived context
		/// interface.
		/// </summary>
		void ExprementFound(IVisualizationExprementInfo expr, IVisualizationExprementContext ctx);
		void MessageNotification(IMessage msg);
	}

	public interface IVisualizationExprementInfo
	{
		bool CorrectlyTypified { get; }
		IExprement Exprement { get; }
		IMessage OptionalMessage { get; }
	}

	public interface IHMIBuildType
	{
		HMIBuildType BuildType { get; set; }
		string HMIPackagePath { get; set; }
	}

	public interface IHMICredentials
	{
		/// <summary>
		/// Password has no setter on this interface, while Username does.
		/// </summary>
		string Password { get; }
		string Username { get; set; }
	}

	public interface IHMISourceCommunicationSettings
	{
		/// <summary>
		/// Four choices, ConnectPlc (0) to SameDevice (3); ScanSettings is typed as the empty base
		/// interface, so PlcName and the other scan fields need a cast to
		/// IHMISourceCommunicationNetworkScanSettings2.
		/// </summary>
		HMISourceCommunicationType CommunicationType { get; set; }
		IHMISourceCommunicationLoginSettings LoginSettings { get; }
		IHMISourceCommunicationNetworkScanSettings ScanSettings { get; }
	}

	public interface ICommonVisualizationClientViewSettings3 : ICommonVisualizationClientViewSettings2
	{
		/// <summary>
		/// Declares AntiAliasing again over the member of ICommonVisualizationClientViewSettings2;
		/// one public property in an implementing class serves both declarations.
		/// </summary>
		bool AntiAliasing { get; set; }
		bool BestFit { get; set; }
	}

	public interface IObjectInfo
	{
	}

	public interface IStaticElementBuffer
	{
		/// <summary>
		/// The buffer passes into IVisualElementPainter3.DrawElement together with a byte order.
		/// </summary>
		Byte[] ByteArray { get; }
		Int32 CommandCount { get; }
	}

	public interface IItemObjectInfo
	{
	}

	public interface IVisualError
	{
	}

	public interface IAvailableTargetConstraintsProvider6 : IAvailableTargetConstraintsProvider5
	{
		/// <summary>
		/// Tops a chain of seven interfaces, from 6 down through 5, 4, 3 and 2 to the base provider
		/// and the empty IAvailableTargetProvider; an implementer supplies this member plus
		/// SupportButtonImagePosition, SupportGradientFill, InverseAvailableTargetVisualElements
		/// and the six members of version 2.
		/// </summary>
		IEnumerable<string> AllSupportedImageFormats { get; }
	}

	public interface IVisualizationClientInstantiationExplicitEntry
	{
		/// <summary>
		/// Gets and sets the explicit behaviour for each client reference; for the behaviour
		/// without an explicit setting, the available entry's GetDefaultBehaviourForClient applies.
		/// </summary>
		VisualizationClientInstantiationBehaviour GetBehaviourForClient(IVisualizationClientsReference client);
		void SetBehaviourForClient(IVisualizationClientsReference client, VisualizationClientInstantiationBehaviour behaviour);
	}

	public interface IVisualizationInstantiationAvailableObjects
	{
		/// <summary>
		/// The visualizations that can be instantiated and the clients present now, as two separate
		/// collections.
		/// </summary>
		ICollection<IVisualizationClientInstantiationAvailableEntry> AvailableEntries { get; }
		ICollection<IVisualizationClientsReference> CurrentlyAvailableClients { get; }
	}

	public interface IExecuteStandardAction
	{
		IInputAction InputAction { get; set; }
	}

	public interface IHotkeyActionFactory
	{
	}

	public interface IVisualizationLanguageModelGuidInfo2 : IVisualizationLanguageModelGuidInfo
	{
	}

	public interface IHMISourceCommunicationNetworkScanSettings2 : IHMISourceCommunicationNetworkScanSettings
	{
		/// <summary>
		/// The fields a network scan can match, with ScanFlags holding a bit set of
		/// HMISourceCommunicationNetworkScanFlags.
		/// </summary>
		string PlcChildOf { get; set; }
		string PlcName { get; set; }
		string PlcTargetId { get; set; }
		string PlcTargetVersion { get; set; }
		HMISourceCommunicationNetworkScanFlags ScanFlags { get; set; }
	}

	public interface IHMIVisualizationObject2 : IHMIVisualizationObject
	{
		/// <summary>
		/// Adds a style name to the HMI object.
		/// </summary>
		string VisualizationStyle { get; set; }
	}

	public interface IJoinableHotkeysProvider
	{
	}

	public interface IVisualInstanceObject
	{
		bool ExistsVisualObject();
		IMetaObjectStub VisualObjectStub { get; }
		IVisualObjectIdentification VisualizationIdentification { get; set; }
	}

	public interface IVisualizationTargetProperties2 : IVisualizationTargetProperties
	{
		/// <summary>
		/// Adds the target constraints to the hotkey provider that IVisualizationTargetProperties
		/// gives.
		/// </summary>
		IAvailableTargetConstraintsProvider AvailableTargetConstraints { get; }
	}

	public interface IAvailableTargetConstraintsProvider : IAvailableTargetProvider
	{
	}

	public interface IVisualManagerViewSettings8 : IVisualManagerViewSettings6
	{
		/// <summary>
		/// Three dialog names held as strings; version 6 below adds the maximum number of clients.
		/// </summary>
		string InputWithLimitsDialog { get; set; }
		string KeypadDialog { get; set; }
		string NumpadDialog { get; set; }
	}

	public interface IObjectInfoWithImageSize
	{
		ScaleType ScaleType { get; }
		Size Size { get; }
	}

	public interface ITargetVisualizationViewSettings3 : ITargetVisualizationViewSettings2
	{
		/// <summary>
		/// A zero value reads as Keyboard.
		/// </summary>
		eDefaultInputSetting ClientOperationType { get; set; }
	}

	public interface ITrendRecordingObject
	{
	}

	public interface ILoginService
	{
		/// <summary>
		/// Both events use delegates that pass LoginServiceEventArgs, which has no members, so a
		/// subscriber learns only that the step happened and which sender raised it.
		/// </summary>
		event CompoundLoginStartedHandler CompoundLoginStarted;
		event CompoundAfterLoginFinishedHandler CompoundAfterLoginFinished;
	}

	public interface IVisualConstraintChecker
	{
		void Check(ITypeNode node, IVisualElem elem, int iElemIndexOrID);
		bool CheckOnlyElement();
		void Init(IAvailableTargetProvider[] targetProviders, IVisualErrorHandler errorHandler);
	}

	public interface IAvailableTargetConstraintsProvider5 : IAvailableTargetConstraintsProvider4
	{
		bool SupportButtonImagePosition { get; }
	}

	public interface IVisualConstraintChecker2 : IVisualConstraintChecker
	{
		/// <summary>
		/// An added overload, not a replacement: an implementer of version 2 must still supply the
		/// shorter Init as well as this one, which also takes the cache, the meta object and the
		/// active style.
		/// </summary>
		void Init(IAvailableTargetProvider[] targetProviders, IVisualErrorHandler errorHandler, IVisualConstraintCheckerCache constraintCheckerCache, IMetaObject metaObject, PELTELOR.ElreVia.VisualStyles.IVisualizationStyle activeStyle);
	}

	public interface IVisualConstraintCheckerCache
	{
		/// <summary>
		/// Records a reference from an item to an object info; both parameter types are empty
		/// interfaces here.
		/// </summary>
		void AddToRefCounter(IItemObjectInfo itemObjectInfo, IObjectInfo refObjectInfo);
	}

	public interface IVisualConstraintCheckerCache3 : IVisualConstraintCheckerCache2
	{
	}

	public interface IVisuUserMgmtLibraryInserter
	{
	}

	public interface IAvailableTargetConstraintsProvider2 : IAvailableTargetConstraintsProvider
	{
		/// <summary>
		/// Element lists as strings, limits per visualization and overall, and the target's colours
		/// and fonts.
		/// </summary>
		string AvailableTargetVisualElements { get; }
		int MaxNumOfElementsPerVisualization { get; }
		int MaxNumOfVisualizations { get; }
		string NotAvailableTargetVisualElements { get; }
		IVisualTargetColors TargetColors { get; }
		IVisualTargetFonts TargetFonts { get; }
	}

	public interface IVisualizationTargetProperties
	{
		IAvailableHotkeysProvider AvailableHotkeys { get; }
	}

	public interface IVisualSourcePosition5 : IVisualSourcePosition2
	{
	}

	public interface IVisualizationChecker
	{
		/// <summary>
		/// Takes one VisualizationChecks value; the enumeration has no Flags attribute and numbers
		/// its seven members 0 to 6, so CallForbidden equals default(VisualizationChecks).
		/// </summary>
		void Check(VisualizationChecks checksToDo);
		void Initialize(IVisualObject visuToCheck, ICompileContext comconForCheck, IVisualizationCheckerResultReporter reporter);
	}

	public interface IVisualizationSubElementReference
	{
		string SubElementInstanceName { get; }
	}

	public interface IVisualizationComplexInputExpressionTypeNodeContext : IVisualizationExprementContext
	{
		/// <summary>
		/// Pairs a complex input name with a type node id; the plain
		/// IVisualizationExpressionTypeNodeContext carries only the id.
		/// </summary>
		string ComplexInputName { get; }
		long TypeNodeId { get; }
	}

	public interface IVisualizationElementExprementContext : IVisualizationExprementContext
	{
		IVisualizationElementReference ElementReference { get; }
	}

	public interface IVisualizationInputActionExprementContext : IVisualizationExprementContext
	{
		/// <summary>
		/// Input action and event numbers plus a snippet tag; the hotkey context puts a hotkey id
		/// in place of the two numbers.
		/// </summary>
		int InputActionNr { get; }
		int InputEventNr { get; }
		byte SnippetTag { get; }
	}

	public interface IVisualizationHotkeyInputActionExprementContext : IVisualizationExprementContext
	{
		long HotkeyId { get; }
		byte SnippetTag { get; }
	}

	public interface IVisualizationVariabaleWithConversionExprementContext : IVisualizationExprementContext
	{
		/// <summary>
		/// Carries the element, the type node id and the variable with conversion together.
		/// </summary>
		IVisualizationElementReference ElementReference { get; }
		long TypeNodeId { get; }
		IVariableWithConversion VarWithConversion { get; }
	}

	public interface IVisualizationPlaceholderExprementInfo
	{
		/// <summary>
		/// The positions where the placeholder was replaced, together with the exprement that
		/// replaced it.
		/// </summary>
		System.Collections.Generic.ICollection<long> ReplacePositions { get; }
		IExprement ReplacedExprement { get; }
	}

	public interface IVisualizationExpressionTypeNodeContext : IVisualizationExprementContext
	{
		long TypeNodeId { get; }
	}

	public interface IVisualizationClientInstantiationAvailableEntry2 : IVisualizationClientInstantiationAvailableEntry
	{
		/// <summary>
		/// Per-entry counterpart of
		/// IVisualizationClientInstantiationInformation2.StandardInputDialogsReferenced, which
		/// answers for each client.
		/// </summary>
		bool ReferencesStandardInputDialogs { get; }
	}

	public interface IVisualizationClientInstantiationEntryBase
	{
	}

	public interface IVisualizationClientInstantiationInformation2 : IVisualizationClientInstantiationInformation
	{
		bool StandardInputDialogsReferenced(int nProjectHandle, Guid gdVisualizationClient);
	}

	public interface IVisualizationClientInstantiation
	{
		/// <summary>
		/// Takes the explicitly configured storage and returns the information object;
		/// GetActiveVisualizationsForClient on that object then answers by project handle and
		/// client guid.
		/// </summary>
		IVisualizationClientInstantiationInformation GetInstantiationInformation(IVisualizationClientInstantiationStorage explictlyConfiguredInformation);
	}

	public interface IVisualizationClientInstantiationInformation
	{
		System.Collections.Generic.ICollection<IVisualObjectId> GetActiveVisualizationsForClient(int nProjectHandle, Guid gdVisualizationClient);
	}

	public interface IVisualizationCollector
	{
	}

	public interface IVisualizationReferenceSearcher2
	{
	}

	public interface IVisualizationClientObject2 : IVisualizationClientObject
	{
		ICommonVisualizationClientViewSettings CommonViewSettings { get; }
	}

	public interface ITargetVisualizationObject : PELTELOR.ElreVia.Core.Objects.IObject
	{
		ITargetVisualizationViewSettings ViewSettings { get; }
	}

	public interface IWebVisualizationObject : PELTELOR.ElreVia.Core.Objects.IObject
	{
		/// <summary>
		/// The target and web visualization objects each expose their own settings interface;
		/// neither type derives from the other.
		/// </summary>
		IWebVisualizationViewSettings ViewSettings { get; }
	}

	public interface IWebVisualizationViewSettings3 : IWebVisualizationViewSettings2
	{
		eDefaultInputSetting ClientOperationType { get; set; }
	}

	[PELTELOR.ElreVia.Core.Components.TypeGuid("{7E93C636-C794-5362-B17D-A17BF0DFBFA3}")]
	public enum HMISourceCommunicationType
	{
		/// <summary>
		/// Members take the values 0 to 3 in order, so inserting one shifts the values of all
		/// members after it; zero means ConnectPlc.
		/// </summary>
		ConnectPlc,
		Explicit,
		IPAddress,
		SameDevice
	}

	[PELTELOR.ElreVia.Core.Components.TypeGuid("{646E95D8-8C19-521E-9396-E042239A5F58}")]
	public enum HMIBuildType
	{
		/// <summary>
		/// Six members, Assign (0) to Transfer (5).
		/// </summary>
		Assign,
		Download,
		DownloadAndStart,
		LocalExe,
		Package,
		Transfer
	}

	[PELTELOR.ElreVia.Core.Components.TypeGuid("{5A02522D-F8A0-5004-9156-C56B7A27C28E}")]
	public enum eDefaultInputSetting
	{
		/// <summary>
		/// Keyboard is 0 and eDefaultInputSetting_TouchOperation is 4; Touch (2) is a separate
		/// value from it.
		/// </summary>
		Keyboard,
		Mouse,
		Touch,
		UseKeyboardInsteadMouse,
		eDefaultInputSetting_TouchOperation
	}

	[PELTELOR.ElreVia.Core.Components.TypeGuid("{870B4C40-6018-5007-A260-F0E5DF463BDE}")]
	public enum VisualErrorSeverity
	{
		/// <summary>
		/// Seven members: AUTOMATIC 0, ERROR 1, Error 2, FatalError 3, Info 4, WARNING 5 and
		/// Warning 6; the upper-case and mixed-case names are distinct values, so a test against
		/// Error does not match ERROR.
		/// </summary>
		AUTOMATIC,
		ERROR,
		Error,
		FatalError,
		Info,
		WARNING,
		Warning
	}

	[PELTELOR.ElreVia.Core.Components.TypeGuid("{4859ECA3-B5BE-5AFE-8BFB-F5D1FBA44A13}")]
	public enum VisualizationClientInstantiationBehaviour
	{
		/// <summary>
		/// AlwaysInstantiate is 0 and Unspecified is 4, so a zero-initialized value reads as
		/// AlwaysInstantiate.
		/// </summary>
		AlwaysInstantiate,
		DoNotInstantiate,
		Instantiate,
		NeverInstantiate,
		Unspecified
	}

	[PELTELOR.ElreVia.Core.Components.TypeGuid("{C2FF2D18-1C47-518F-9999-0F9A9E913F42}")]
	public enum HMISourceCommunicationLoginType
	{
		/// <summary>
		/// Always (0) through LoginWithoutCredentials (6).
		/// </summary>
		Always,
		Anonymous,
		Default,
		Explicit,
		LoginUsingCredentials,
		LoginUsingVisualizationDialog,
		LoginWithoutCredentials
	}

	// The HMI's network scan criteria; the values are those of the data source's scan flags, to which the
	// HMI data source builder hands them on (HMIProjectAnalyzer names the type NetworkScanFlag).
	[System.Flags]
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{C7EB8AD8-507B-5528-8A03-849F88362DFA}")]
	public enum HMISourceCommunicationNetworkScanFlags : uint
	{
		/// <summary>
		/// Each member copies a member of PlcCommNetworkScanSearchTypeFlags, so a change there
		/// changes these values; with the Flags attribute, ToString lists every member set in a
		/// combined value.
		/// </summary>
		NameFilter = PELTELOR.ElreVia.DataSourceObject.PlcCommNetworkScanSearchTypeFlags.SearchForNodeName,
		IdFilter = PELTELOR.ElreVia.DataSourceObject.PlcCommNetworkScanSearchTypeFlags.SearchForTargetId,
		TypeFilter = PELTELOR.ElreVia.DataSourceObject.PlcCommNetworkScanSearchTypeFlags.SearchForTargetType,
		VersionFilter = PELTELOR.ElreVia.DataSourceObject.PlcCommNetworkScanSearchTypeFlags.SearchForTargetVersion,
		ParentAddressFilter = PELTELOR.ElreVia.DataSourceObject.PlcCommNetworkScanSearchTypeFlags.SearchAtParent,
		ForExactMatch = PELTELOR.ElreVia.DataSourceObject.PlcCommNetworkScanSearchTypeFlags.SearchAll,
		ForFirstMatch = PELTELOR.ElreVia.DataSourceObject.PlcCommNetworkScanSearchTypeFlags.SearchFirst
	}

	[PELTELOR.ElreVia.Core.Components.TypeGuid("{A01D8162-2B44-5538-B4D6-C2F15F6A2B3C}")]
	public enum HMIBuildTime
	{
		/// <summary>
		/// BuildBoot (0) to OnPlcBuild (4).
		/// </summary>
		BuildBoot,
		BuildBootDownload,
		BuildDownload,
		Offline,
		OnPlcBuild
	}


	[PELTELOR.ElreVia.Core.Components.TypeGuid("{10DFD2C4-B482-53F4-A82D-CE8073436826}")]
	public enum VisualVisuSizeMode
	{
		/// <summary>
		/// Auto (0) to Specified (4).
		/// </summary>
		Auto,
		Auto_IncludeBitmap,
		Automatically,
		Manual,
		Specified
	}

	[PELTELOR.ElreVia.Core.Components.TypeGuid("{5E353614-0C4B-5669-A97A-13648B026CA4}")]
	public enum VisualizationChecks
	{
		CallForbidden,
		DirectAddressesForbidden,
		LibraryGlobalAccessForbidden,
		PointerForbidden,
		ReferencesForbidden,
		RepositoryElementReferences,
		VariableIndexForbidden
	}

	[PELTELOR.ElreVia.Core.Components.TypeGuid("{4F615DE5-27CD-5658-8453-5EB9769CF754}")]
	public enum SVGProfileType
	{
		/// <summary>
		/// Full is 0 and Tiny is 1.
		/// </summary>
		Full,
		Tiny
	}

	/// <summary>An application whose visualization manager runs the visualizations in the application (internal mode).</summary>
	public class InternalVisualizationEventArgs : System.EventArgs
	{
		public InternalVisualizationEventArgs(int nProjectHandle, Guid gdApplication, IVisualManagerObject visualManager)
		{
			// All three properties have private setters and are assigned only here, so handlers
			// can read them but cannot change them.
			ProjectHandle = nProjectHandle;
			ApplicationGuid = gdApplication;
			VisualManager = visualManager;
		}

		public int ProjectHandle { get; private set; }
		public Guid ApplicationGuid { get; private set; }
		public IVisualManagerObject VisualManager { get; private set; }
	}

	public class CompileApplicationWithInternalVisualizationEventArgs : System.EventArgs
	{
		public CompileApplicationWithInternalVisualizationEventArgs(int nProjectHandle, CompileEventArgs compileArgs, IVisualManagerObject visualManager)
		{
			// Same shape as InternalVisualizationEventArgs, with CompileEventArgs in place of the
			// application guid.
			ProjectHandle = nProjectHandle;
			CompileArgs = compileArgs;
			VisualManager = visualManager;
		}

		public int ProjectHandle { get; private set; }
		public CompileEventArgs CompileArgs { get; private set; }
		public IVisualManagerObject VisualManager { get; private set; }
	}

	public class AfterCompileApplicationWithInternalVisualizationEventArgs : System.EventArgs
	{
		/// <summary>
		/// AfterCompileEventArgs, declared below, is an EventArgs subclass with no members, so
		/// CompileArgs carries no data of its own.
		/// </summary>
		public AfterCompileApplicationWithInternalVisualizationEventArgs(int nProjectHandle, AfterCompileEventArgs compileArgs, IVisualManagerObject visualManager)
		{
			ProjectHandle = nProjectHandle;
			CompileArgs = compileArgs;
			VisualManager = visualManager;
		}

		public int ProjectHandle { get; private set; }
		public AfterCompileEventArgs CompileArgs { get; private set; }
		public IVisualManagerObject VisualManager { get; private set; }
	}

	public class DuringDownloadWithInternalVisualizationEventArgs : InternalVisualizationEventArgs
	{
		/// <summary>
		/// Passes every argument on to InternalVisualizationEventArgs and adds nothing, so only its
		/// type tells the download stage apart.
		/// </summary>
		public DuringDownloadWithInternalVisualizationEventArgs(int nProjectHandle, Guid gdApplication, IVisualManagerObject visualManager)
			: base(nProjectHandle, gdApplication, visualManager)
		{
		}
	}

	public class LoginServiceEventArgs : System.EventArgs
	{
	}

	public class AfterCompileEventArgs : System.EventArgs
	{
	}


}
namespace PELTELOR.ElreVia.VisualObject
{
	/// <summary>The communication settings of an HMI (device and gateway), as HMICommSettings keeps them.</summary>
	public interface ICommunicationSettings
	{
		/// <summary>
		/// Device name and address, gateway name and gateway guid, each with a getter and a setter.
		/// </summary>
		string DeviceName { get; set; }
		PELTELOR.ElreVia.Core.Online.IDeviceAddress DeviceAddress { get; set; }
		string GatewayName { get; set; }
		System.Guid GatewayGuid { get; set; }
	}
}

namespace PELTELOR.ElreVia.VisualObject
{
	public interface ICommonVisualizationClientViewSettings2 : ICommonVisualizationClientViewSettings
	{
		/// <summary>
		/// AntiAliasing first appears here; version 3 declares it again along with BestFit.
		/// </summary>
		bool AntiAliasing { get; set; }
	}

	public interface IVisualManagerViewSettings6 : IVisualManagerViewSettings5
	{
		/// <summary>
		/// The maximum number of clients; IVisualManagerViewSettings8 builds on this version.
		/// </summary>
		int MaxNumOfClients { get; set; }
	}

	public interface ITargetVisualizationViewSettings2 : ITargetVisualizationViewSettings
	{
		/// <summary>
		/// Cycle time and priority of the visualization task, both as ints; the interface sets no
		/// unit or range.
		/// </summary>
		int VisuTaskCycleTime { get; set; }
		int VisuTaskPriority { get; set; }
	}

	public interface IWebVisualizationViewSettings2 : IWebVisualizationViewSettings
	{
		/// <summary>
		/// Only web settings version 2 adds this flag; version 3 adds the client operation type.
		/// </summary>
		bool ForceWebVisuClient { get; set; }
	}

	public interface IAvailableTargetConstraintsProvider3 : IAvailableTargetConstraintsProvider2
	{
		string InverseAvailableTargetVisualElements { get; }
	}

	public interface IAvailableTargetConstraintsProvider4 : IAvailableTargetConstraintsProvider3
	{
		bool SupportGradientFill { get; }
	}

	public interface IVisualConstraintCheckerCache2 : IVisualConstraintCheckerCache
	{
		/// <summary>
		/// Adds the application guid and project handle as settable context; version 3 adds nothing
		/// more.
		/// </summary>
		Guid ApplicationGuid { get; set; }
		int ProjectHandle { get; set; }
	}

	public interface IVisualElementPainter3
	{
		void Initialize(int nProjectHandle, Guid objectGuid);
		/// <summary>
		/// bContinue is passed by reference, so the painter can change the caller's variable.
		/// </summary>
		void DrawElement(IVisualElem elem, bool bStatic, IStaticElementBuffer buffer, ByteOrder byteOrder, ref bool bContinue);
	}

	public interface IVisualElementPainter4 : IVisualElementPainter3
	{
		/// <summary>
		/// An added Initialize overload with a namespace; an implementer of version 4 still
		/// supplies the two-argument Initialize.
		/// </summary>
		void Initialize(int nProjectHandle, Guid objectGuid, string stNamespace);
	}


	/// <summary>A message that tells of a migration of an object (it is stored with the project's messages).</summary>
	public interface IMessageMigrationInformation : IMessage
	{
	}

	public interface IInstancePathFrameParameterAssignment
	{
	}

	/// <summary>
	/// Both login delegates share the sender plus LoginServiceEventArgs signature.
	/// </summary>
	public delegate void CompoundLoginStartedHandler(object sender, LoginServiceEventArgs e);

	public delegate void CompoundAfterLoginFinishedHandler(object sender, LoginServiceEventArgs e);


}

namespace PELTELOR.ElreVia.VisualObject
{
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{C2EFB83A-B876-5069-8697-78674F05A204}")]
	public enum TableCallType
	{
		/// <summary>
		/// HANDLE_INPUT 0, INITIALIZE 1, REGISTER_DATA 2 and UPDATE 3.
		/// </summary>
		HANDLE_INPUT,
		INITIALIZE,
		REGISTER_DATA,
		UPDATE
	}

	[PELTELOR.ElreVia.Core.Components.TypeGuid("{FFD21AE9-92A6-5904-96A4-BD3909D28289}")]
	public enum VisuUserDataDownload
	{
		/// <summary>
		/// Values 0 to 2 in the order shown, so zero means DownloadAlwaysWhenNotAlreadyExisting.
		/// </summary>
		DownloadAlwaysWhenNotAlreadyExisting,
		DownloadAlwaysWithoutAsk,
		DownloadWhenNotAlreadyExisting
	}
}
