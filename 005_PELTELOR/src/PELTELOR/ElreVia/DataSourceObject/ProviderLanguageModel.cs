/*
 * Builds the structured language model of a data source provider, with the same init code as the
 * textual model. Generate declares an "InitProvider" function block, named after the provider
 * object, that holds the driver instance, its general and specific init structures and a service
 * buffer. It adds two methods: Initialize, whose body comes from InitMethodBody, and
 * InitializeDataSource, which hands the driver and cycle time to a data source. Derived classes
 * supply extra declarations, error messages and driver init code through the virtual members. They
 * can build that code with the network scan and TCP helpers, choosing between them with
 * UsingNetworkScan and UsingTCPConnection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.DataSourceObject.CodeGeneration;
using Variable = PELTELOR.ElreVia.DataSourceObject.CodeGeneration.Variable;

namespace PELTELOR.ElreVia.DataSourceObject
{
	/// <summary>
	/// Structured language model of a data source provider, the counterpart of
	/// Obsolete.ProviderLanguageModel_Textual: the function block "InitProvider" of the data source
	/// with the driver, its init structures and the service buffer, and its methods Initialize
	/// (which fills the init structures) and InitializeDataSource (which hands the driver to the
	/// data source). Derived providers add declarations, messages and init code.
	/// </summary>
	internal abstract class ProviderLanguageModel
	{
		/// <summary>
		/// These prefixes get the provider object's name appended, so the names stay apart between
		/// providers; an object "DS1" gets the driver variable "__DriverDS1".
		/// </summary>
		private const string DriverInstBase = "__Driver";
		private const string DriverGeneralInitBase = "__initGeneral";
		private const string DriverInitBase = "__initStandardPLC";
		private const string ServiceBuffer = "__serviceBuffer";

		protected readonly StandardPLCDataSourceProviderBase _provider;
		protected readonly LanguageModelContainer _lmContainer;

		protected ProviderLanguageModel(StandardPLCDataSourceProviderBase provider, LanguageModelContainer lmContainer)
		{
			Debug.Assert(provider != null, "provider != null");
			Debug.Assert(lmContainer != null, "lmContainer != null");
			_provider = provider;
			_lmContainer = lmContainer;
		}

		#region Convenience
		protected LanguageModelHelper LMHelp
		{
			get { return _lmContainer.LMHelp; }
		}

		protected ILanguageModelBuilder3 LMBuilder
		{
			get { return LMHelp.Builder; }
		}

		/// <summary>
		/// Each use of an expression in a new statement goes through DUP rather than reusing the
		/// same expression object in several places.
		/// </summary>
		protected T DUP<T>(T expr) where T : IExprement
		{
			return LMHelp.DUP(expr);
		}

		private string ObjectName
		{
			get { return _provider.MetaObject.Name; }
		}
		#endregion

		#region Overridables
		/// <summary>Declarations of the init function block beside the driver and its init structures.</summary>
		protected virtual IEnumerable<Variable> AdditionalInitFbDeclarations
		{
			// The default adds nothing, so a provider without extra needs gets only the four
			// standard declarations.
			get { return new Variable[0]; }
		}

		/// <summary>Compile errors of the init function block.</summary>
		protected virtual IEnumerable<string> InitFbMessages
		{
			get { return new string[0]; }
		}

		/// <summary>Code of the Initialize method that fills the driver's init structure.</summary>
		protected virtual IStatement AdditionalInitMethodCode(IExpression driverInitInst)
		{
			// Runs before the standard assignments in InitMethodBody, so the standard snippet's
			// assignments come later for any component both set.
			return LMHelp.CreateSequenceStatement();
		}
		#endregion

		/// <summary>Adds the init function block and its methods to the language model.</summary>
		internal void Generate()
		{
			// The function block's guid is looked up by this same name in the provider's guid
			// table.
			string stFb = Common.GetFunctionBlockName(ObjectName, "InitProvider", true);
			FunctionBlock fb = new FunctionBlock(stFb, _provider.LMGuids[stFb]);
			// Errors in the generated function block and its methods are reported on the provider
			// object through this message guid.
			fb.MessageGuid = _provider.MetaObject.ObjectGuid;
			fb.DeclareVariable(new Variable(DriverInstance, _provider.DriverTypeName, VarFlag.Local));
			fb.DeclareVariable(new Variable(DriverGeneralInit, "Standard_Monitoring_Data_Server_Driver.Dataserver_Interfaces.DriverInitInfo", VarFlag.Local));
			fb.DeclareVariable(new Variable(DriverInit, _provider.DriverInitTypeName, VarFlag.Local));
			// The buffer size is in bytes and is divided by 4 with integer division; 1024 bytes
			// gives ARRAY[0..256] OF DWORD, and 1026 gives the same.
			fb.DeclareVariable(new Variable(ServiceBuffer, string.Format(CultureInfo.InvariantCulture, "ARRAY[0..{0}] OF DWORD", _provider._Communication.ServiceBufferSize / 4), VarFlag.Local));
			foreach (Variable var in AdditionalInitFbDeclarations)
				fb.DeclareVariable(var);
			foreach (string stMessage in InitFbMessages)
				fb.AddDeclarationMessage(LMHelp.CreateMessageStatement(stMessage, Severity.Error, true));

			// Both methods take their guid from this one table entry under a fixed key.
			Guid gdMethods = _provider.LMGuids["{78DA3743-18E7-4359-AB12-9B9F67022146}"];
			Method init = new Method("Initialize", gdMethods, LMHelp.SimpleType(TypeClass.Bool));
			init.MessageGuid = _provider.MetaObject.ObjectGuid;
			init.AssureImplementation(LMBuilder).AddStatement(InitMethodBody());
			fb.AddMethod(init);

			Method initDataSource = new Method("InitializeDataSource", gdMethods, LMHelp.SimpleType(TypeClass.Bool));
			initDataSource.MessageGuid = _provider.MetaObject.ObjectGuid;
			initDataSource.DeclareVariable(new Variable("pDataSource", "POINTER TO DataSource", VarFlag.Input));
			// The data source receives the configured cycle time as its update rate and the driver
			// instance declared above.
			initDataSource.AssureImplementation(LMBuilder).AddStatement(LMBuilder.ParseSTSnippet(string.Format(CultureInfo.InvariantCulture,
				"pDataSource^._dwUpdateRate := {0};\r\npDataSource^._driver := {1};\r\n", _provider._Communication.CycleTime, DriverInstance), true));
			fb.AddMethod(initDataSource);

			_lmContainer.AddContent(fb);
		}

		/// <summary>The Initialize body, as the textual model writes it.</summary>
		private IStatement InitMethodBody()
		{
			ISequenceStatement2 body = LMHelp.CreateSequenceStatement();
			IExpression driverInit = LMHelp.CreateVarExpr(DriverInit);
			body.AddStatement(AdditionalInitMethodCode(driverInit));
			// The device login flag is set unless the login type is Never.
			if (_provider._Communication.LoginType != LoginType.Never)
				body.AddStatement(LMHelp.CreateAssignToCompo(DUP(driverInit), "bWithDeviceLogin", LMHelp.Value_TRUE_Literal));
			// The general init structure records the size, tag and version of the specific one,
			// and both are passed by address to the driver's Initialize. The version written is
			// one below DriverInitVersion, so 3 gives dwDataVersion 2.
			body.AddStatement(LMBuilder.ParseSTSnippet(string.Format(CultureInfo.InvariantCulture,
				"{0}.dwDataSize := DINT_TO_DWORD(SIZEOF({1}));\r\n" +
				"{0}.dwDataTag := Data_Server.Dataserver_Interfaces.DriverInitConstants.Customer_Standard OR {2};\r\n" +
				"{0}.dwDataVersion := {3};\r\n" +
				"{1}.stPlcAddr := '{4}';\r\n" +
				"{1}.udiInitialCommBufferSize := {5};\r\n" +
				"{1}.pServiceBuffer := ADR({6});\r\n" +
				"{1}.ServiceBufferSize := {7};\r\n" +
				"{8}.Initialize('', ADR({0}), ADR({1}));\r\n",
				DriverGeneralInit, DriverInit, _provider.DriverInitTypeConstantName, _provider.DriverInitVersion - 1,
				_provider._Communication.TargetAddress, _provider._Communication.InitialCommBufferSize, ServiceBuffer,
				_provider._Communication.ServiceBufferSize, DriverInstance), true));
			return body;
		}

		#region Connection
		protected bool UsingNetworkScan()
		{
			// Derived classes use this to decide whether to emit GenerateNetworkScanInitCode.
			return _provider._Communication.AddressDerivationType == PlcCommAddressDerivation.NetworkScan;
		}

		protected bool UsingTCPConnection()
		{
			// A null or empty address-and-port string means no TCP connection code is emitted.
			return !string.IsNullOrEmpty(_provider._Communication.TCPConnectionIPAddressAndPort);
		}

		/// <summary>The address resolution of the network scan, as the textual model writes it.</summary>
		protected IStatement GenerateNetworkScanInitCode(IExpression driverInitInst)
		{
			ISequenceStatement2 ret = LMHelp.CreateSequenceStatement();
			// Every network scan field below is written into the addrResolutionInfo component of
			// the driver init structure.
			IExpression resolution = LMHelp.CreateCompoAccess(DUP(driverInitInst), "addrResolutionInfo");
			ret.AddStatement(LMHelp.CreateAssignToCompo(DUP(driverInitInst), "bUseDynamicAddressResolution", LMHelp.Value_TRUE_Literal));
			ret.AddStatement(LMHelp.CreateAssignToCompo(DUP(resolution), "udiSearchedDeviceId", LMHelp.LIT(_provider._Communication.TargetIdAsNumber)));
			ret.AddStatement(LMHelp.CreateAssignToCompo(DUP(resolution), "udiSearchedDeviceType", LMHelp.LIT(_provider._Communication.NetworkScanTargetType)));
			ret.AddStatement(LMHelp.CreateAssignToCompo(DUP(resolution), "udiSearchedDeviceVersion", LMHelp.LIT(_provider._Communication.TargetVersionAsNumber)));
			ret.AddStatement(LMHelp.CreateAssignToCompo(DUP(resolution), "wsDeviceNodeName", LMHelp.LITW(_provider._Communication.NetworkScanNodeName)));
			// The flags are written as their numeric value.
			ret.AddStatement(LMHelp.CreateAssignToCompo(DUP(resolution), "udiSearchFlags", LMHelp.LIT((uint)_provider._Communication.NetworkScanFlags)));
			return ret;
		}

		/// <summary>The explicit address and port of a TCP connection.</summary>
		protected IStatement GenerateTCPConnectionInitCode(IExpression driverInitInst)
		{
			return LMHelp.CreateAssignToCompo(DUP(driverInitInst), "stTcpAddress", LMHelp.LIT(_provider._Communication.TCPConnectionIPAddressAndPort));
		}
		#endregion

		private string DriverInstance
		{
			get { return DriverInstBase + ObjectName; }
		}

		private string DriverGeneralInit
		{
			get { return DriverGeneralInitBase + ObjectName; }
		}

		private string DriverInit
		{
			get { return DriverInitBase + ObjectName; }
		}
	}
}
