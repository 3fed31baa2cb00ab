using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
	/// <summary>
	/// Language Model for the STandardSymbolicDataSourceProvider
	/// </summary>
	internal class SymbolicProviderLanguageModel : ProviderLanguageModel
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="SymbolicProviderLanguageModel"/> class.
		/// </summary>
		/// <param name="provider">The provider.</param>
		/// <param name="lmContainer">The LanguageModel container in which to generate the POUs.</param>
		internal SymbolicProviderLanguageModel(StandardSymbolicDataSourceProvider provider, LanguageModelContainer lmContainer)
			: base(provider, lmContainer)
		{
		}

		/// <summary>
		/// Returns the generated expression for initializing the driver.
		/// </summary>
		/// <param name="driverInitInst">The OCS object reference to initialize</param>
		protected override IStatement AdditionalInitMethodCode(IExpression driverInitInst)
		{
			Debug.Assert(driverInitInst != null, "driverInitInst != null");
			ISequenceStatement2 ret = LMHelp.CreateSequenceStatement();
			// __dataSvcDriver_20070608.monitoringMode := Standard_Monitoring_Data_Server_Driver.Plc_Services.PlcSymbolicMonitoringType.Simple;
			IExpression monitoringModeExpr = LMHelp.CreateCompoAccess(DUP(driverInitInst), "monitoringMode" );
			// MonitoringMode returns the fully qualified enum literal as text, which is parsed
			// here into an expression.
			ret.AddStatement(LMBuilder.CreateAssignmentStatement(null, monitoringModeExpr, LMBuilder.ParseExpression(MonitoringMode, false)));

			// poll mode
			if (UsingNetworkScan())
			{
				// Network scan takes precedence over TCP. When neither is configured, only the
				// monitoring mode is set.
				ret.AddStatement(GenerateNetworkScanInitCode(driverInitInst));
			}

			// explicit TCP connection
			else if (UsingTCPConnection())
			{
				ret.AddStatement(GenerateTCPConnectionInitCode(driverInitInst));
			}

			return ret;
		}

		private string MonitoringMode
		{
			get
			{
				SymbolicMonitoringMode mode = Provider.MonitoringMode;
				// Every mode other than RegisterVarList maps to Simple.
				if (mode == SymbolicMonitoringMode.RegisterVarList)
				{
					return "Standard_Monitoring_Data_Server_Driver.Plc_Services.PlcSymbolicMonitoringType.VarListMonitoring";
				}
				return "Standard_Monitoring_Data_Server_Driver.Plc_Services.PlcSymbolicMonitoringType.Simple";
			}
		}

		private StandardSymbolicDataSourceProvider Provider
		{
			get { return (StandardSymbolicDataSourceProvider)_provider; }
		}
	}
}
