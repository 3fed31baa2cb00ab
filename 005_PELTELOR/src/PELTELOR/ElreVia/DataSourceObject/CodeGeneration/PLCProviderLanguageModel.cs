using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
	/// <summary>
	/// Language model for the plc data source provider.
	/// </summary>
	internal class PLCProviderLanguageModel : ProviderLanguageModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PLCProviderLanguageModel"/> class.
		/// </summary>
		/// <param name="provider">The provider.</param>
		/// <param name="lmContainer">The lm container.</param>
		internal PLCProviderLanguageModel(StandardPLCDataSourceProvider provider, LanguageModelContainer lmContainer)
			: base(provider, lmContainer)
		{
		}

		/// <summary>
		/// Gets the additional variable declarations for the init function block.
		/// </summary>
		/// <value>The additional variable declarations.</value>
		protected override IEnumerable<Variable> AdditionalInitFbDeclarations
		{
			get
			{
				// Both names are assigned by name in AdditionalInitMethodCode, so renaming one
				// here means renaming it there too.
				return new Variable[] {
					CreateInitializedGuidVar("__codeGuid", Provider.CodeGuid),
					CreateInitializedGuidVar("__dataGuid", Provider.DataGuid),
				};
			}
		}

		/// <summary>
		/// Returns the generated messages for the init function block.
		/// </summary>
		/// <returns>The generated messages.</returns>
		protected override IEnumerable<string> InitFbMessages
		{
			get
			{
				// The error is emitted only when both GUIDs are empty. If just one is empty, the
				// base messages are used and the empty GUID is still written into the init block.
				if (Provider.CodeGuid == Guid.Empty && Provider.DataGuid == Guid.Empty)
				{
					// we are missing the code and data guid. 
					// This either means that the application cannot contain a symbol file because it 
					// has never been built or cannot contain one because there are no POUs (like EMPTY projects)
					// Or we can't get it anymore because the application named was changed without a recompile...
					Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null, "SystemInstances.Engine.Projects.PrimaryProject != null");
					Debug.Assert(SystemInstances.ObjectMgr.ExistsObject(SystemInstances.Engine.Projects.PrimaryProject.Handle, _provider.ApplicationGuid), 
						"SystemInstances.ObjectMgr.ExistsObject(SystemInstances.Engine.Projects.PrimaryProject.Handle, ApplicationGuid)");
					// The path appears in the message so the user can tell which application needs
					// compiling.
					string appPath = _provider.GetApplicationPath(SystemInstances.Engine.Projects.PrimaryProject.Handle, _provider.ApplicationGuid);
					return new string[] {
						string.Format(CultureInfo.CurrentCulture, Strings.AppNotCompiled_Error, appPath) + " " + Strings.AppNotCompiled_SuffixCompileError,
					};
						
				}
				else
				{
					return base.InitFbMessages;
				}
			}
		}

		/// <summary>
		/// Returns the generated expression for initializing the driver.
		/// </summary>
		/// <param name="driverInitInst">The driver initialization object.</param>
		/// <returns>The initialization expression.</returns>
		protected override IStatement AdditionalInitMethodCode(IExpression driverInitInst)
		{
			Debug.Assert(driverInitInst != null, "driverInitInst != null");
			ISequenceStatement2 ret = LMHelp.CreateSequenceStatement();
			
			// __dataSvcDriver_20070608.appIdentification.gdCode := __codeGuid;
			IExpression appIdExpr = LMHelp.CreateCompoAccess(DUP(driverInitInst), "appIdentification");
			IExpression guidCodeExpr = LMHelp.CreateCompoAccess(appIdExpr, "gdCode" );
			ret.AddStatement(LMBuilder.CreateAssignmentStatement(null, guidCodeExpr, LMHelp.CreateVarExpr("__codeGuid")));
			
			// __dataSvcDriver_20070608.appIdentification.gdData := __dataGuid;
			IExpression guidDataExpr = LMHelp.CreateCompoAccess(DUP(appIdExpr), "gdData" );
			ret.AddStatement(LMBuilder.CreateAssignmentStatement(null, guidDataExpr, LMHelp.CreateVarExpr("__dataGuid")));
			
			// __dataSvcDriver_20070608.appIdentification.stAppName := '1.DataSvc';
			IExpression appNameExpr = LMHelp.CreateCompoAccess(DUP(appIdExpr), "stAppName" );
			ret.AddStatement(LMBuilder.CreateAssignmentStatement(null, appNameExpr, LMHelp.LIT(Provider.ApplicationName)));

			// poll mode
			if (UsingNetworkScan())
			{
				// Network scan takes precedence over an explicit TCP connection. When neither is
				// configured, no connection code is added.
				ret.AddStatement(GenerateNetworkScanInitCode(driverInitInst));
			}

			// explicit TCP connection
			else if (UsingTCPConnection())
			{
				ret.AddStatement(GenerateTCPConnectionInitCode(driverInitInst));
			}

			return ret;
		}

		private Variable CreateInitializedGuidVar(string varName, Guid value)
		{
			Debug.Assert(varName != null, "varName != null");
			// The GUID is split into the data1..data4 fields of the controller struct. For
			// 00112233-4455-6677-8899-AABBCCDDEEFF, ToByteArray gives 33 22 11 00 55 44 77 66 88
			// 99 AA BB CC DD EE FF. On a little-endian host this yields data1 0x00112233, data2
			// 0x4455 and data3 0x6677.
			byte[] bytes = value.ToByteArray();
			uint data1 = BitConverter.ToUInt32(bytes, 0);
			ushort data2 = BitConverter.ToUInt16(bytes, 4);
			ushort data3 = BitConverter.ToUInt16(bytes, 6);

			List<IAssignmentExpression> guidStructInitialization = new List<IAssignmentExpression>();
			guidStructInitialization.Add(LMBuilder.CreateAssignmentExpression(null, LMHelp.CreateVarExpr("data1"), LMHelp.LIT(data1)));
			guidStructInitialization.Add(LMBuilder.CreateAssignmentExpression(null, LMHelp.CreateVarExpr("data2"), LMHelp.LIT(data2)));
			guidStructInitialization.Add(LMBuilder.CreateAssignmentExpression(null, LMHelp.CreateVarExpr("data3"), LMHelp.LIT(data3)));

			List<IExpression> data4ArrInitList = new List<IExpression>();
			// Bytes 8..15 are stored in the order they are displayed, so data4 is 88 99 AA BB CC
			// DD EE FF for the example above.
			for (int i = 0; i < 8; ++i)
			{
				data4ArrInitList.Add(LMHelp.LIT(bytes[i + 8]));
			}
			IArrayInitialisationExpression data4ArrInit = LMBuilder.CreateArrayInitialisation(null, data4ArrInitList);
			guidStructInitialization.Add(LMBuilder.CreateAssignmentExpression(null, LMHelp.CreateVarExpr("data4"), data4ArrInit));

			IStructureInitialisationExpression fullStructInit = LMBuilder.CreateStructureInitialisation(null, guidStructInitialization);
			// This type name must match the struct whose members are named data1..data4 above.
			return new Variable(varName, "Standard_Monitoring_Data_Server_Driver.Plc_Services.Guid", VarFlag.Input, fullStructInit);
		}

		private StandardPLCDataSourceProvider Provider { get { return (StandardPLCDataSourceProvider)_provider; } }
	}
}
