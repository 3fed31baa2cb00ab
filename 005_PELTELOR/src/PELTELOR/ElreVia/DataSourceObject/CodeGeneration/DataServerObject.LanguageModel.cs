/*
 * Builds the data server's language-model units and hands them to the shared container. The units
 * are a function that activates or releases a variable, an initialization function block, the data
 * server's global variable list, a call-init function block with its own global list, and one
 * global list per distinct source GVL. The Initialize method of the initialization block walks the
 * data source names with a running index, so each source fills the array slot matching its place
 * in the external array declaration. The call-init block's FB_Init reaches the initialization
 * instance by name through __GVL_DataServer, which ties the two lists together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
	internal class DataserverLanguageModel : DataserverLanguageModelBase
	{
		public DataserverLanguageModel(DataServerObject dso, LanguageModelContainer lmContainer) : base(dso, lmContainer)
		{
		}

		/// <summary>
		/// generate language model for DataServer PRG.
		/// </summary>
		internal void Generate()
		{
			// The order of this list is the order in which the units reach the container.
			List<BasePOU> pous = new List<BasePOU>();
			
			pous.Add(GenerateActivateVarFunction());
			pous.Add(GenerateInitializationFunctionBlock());
			pous.Add(GenerateDataServerGVL());
			pous.Add(GenerateCallInitFunctionBlock());
			pous.Add(GenerateCallInitGVL());
			// CollectAndGenerateDatasourceGVLs is a yield iterator, so its collecting runs only
			// when AddRange enumerates it here.
			pous.AddRange(CollectAndGenerateDatasourceGVLs());

			foreach (BasePOU pou in pous)
				_lmContainer.AddContent(pou);
		}
		/// <summary>
		/// Merges every source's global entries by GVL name, ignoring case. The first source that
		/// names a GVL fixes its guid. If a variable name appears twice in one GVL, for example
		/// sources A and B both listing "x" in "GVL_Main", it is marked and becomes a warning
		/// instead of a declaration.
		/// </summary>
		private IEnumerable<BasePOU> CollectAndGenerateDatasourceGVLs()
		{
			// collect all variables, group them by their defining gvl and their type
			Dictionary<string, SortedDictionary<string, string>> dictGVLs = new Dictionary<string, SortedDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
			// Keyed the same way as dictGVLs, so every GVL name in dictGVLs also has a guid here.
			Dictionary<string, Guid> dictGuids = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);

			// This sentinel is stored in place of a type to mark a variable name that was seen
			// more than once.
			const string DUPLICATE = "123 __ALREADYINCLUDED__";
			foreach (var source in _dataSources)
			{
				string gvlName; Guid gvlGuid; string[] vars; string[] types;
				// A source whose selection returns false contributes nothing.
				if (source.Selection.GetGlobalVarEntries(out gvlName, out gvlGuid, out vars, out types))
				{
					Debug.Assert(vars.Length == types.Length, "vars.Length == types.Length");

					SortedDictionary<string, string> dictVarTypes;
					if (!dictGVLs.TryGetValue(gvlName, out dictVarTypes))
					{
						Debug.Assert(!dictGVLs.ContainsKey(gvlName), "!dictGVLs.ContainsKey(gvlName)");
						// Because this is a SortedDictionary, the variables are declared in
						// case-insensitive ordinal order, not in source order.
						dictVarTypes = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						dictGVLs.Add(gvlName, dictVarTypes);
						// If a later source uses the same GVL name with a different guid, that
						// guid is ignored.
						dictGuids.Add(gvlName, gvlGuid);
					}

					for (int i = 0; i < vars.Length; i++)
					{
						// A third occurrence finds the key again and keeps the marker, so any
						// repeat stays marked.
						if (dictVarTypes.ContainsKey(vars[i]))
							dictVarTypes[vars[i]] = DUPLICATE;
						else
							dictVarTypes[vars[i]] = types[i];
					}
				}
			}

			// 1 per gvl
			foreach (var gvl2var2type in dictGVLs)
			{
				Debug.Assert(dictGuids.ContainsKey(gvl2var2type.Key), "dictGuids.ContainsKey(gvl2var2type.Key)");

				GVL gvl = new GVL(gvl2var2type.Key, dictGuids[gvl2var2type.Key]);
				gvl.AddAttribute(new Attribute("show-toplevel"));
				gvl.AddAttribute(new Attribute(CompileAttributes.ATTRIBUTE_SHOW));
				gvl.AddAttribute(new Attribute("inputassistant_usegvlicon"));
				gvl.SetGlobalInitSlot(70000);
				gvl.AddAttribute(new Attribute(CompileAttributes.ATTRIBUTE_QUALIFIED_ONLY));

				foreach (var variable in gvl2var2type.Value)
				{
					// A marked name gets only a warning and is never declared, so no one of the
					// conflicting types wins.
					if (variable.Value == DUPLICATE)
						gvl.AddDeclarationMessage(LMHelp.CreateMessageStatement(String.Format(Strings.DuplicateVarDefinition, variable.Key), Severity.Warning, true));
					else
						gvl.DeclareVariable(new Variable(variable.Key, variable.Value, VarFlag.NonSaveable));
				}

				// One GVL is yielded per distinct name, in dictionary enumeration order.
				yield return gvl;
			}
		}

		/// <summary>
		/// Declares the single instance of __DS_CallInit_Fb, so the FB_Init built in
		/// GenerateCallInitFunctionBlock has an instance to run for.
		/// </summary>
		private BasePOU GenerateCallInitGVL()
		{
			GVL gvlCallInit = new GVL("__DS_CallInit_Gvl", LMGuid("__DS_CallInit_Gvl"));
			gvlCallInit.SetGlobalInitSlot(123456);
			gvlCallInit.SignatureFlags = (SignatureFlag)Guids.EsfFlags.SIG_DATASERVER_IMPLEMENTATION;
			gvlCallInit.DeclareVariable(new Variable("__DataServerCallInitInst", "__DS_CallInit_Fb", VarFlag.NonSaveable));
			return gvlCallInit;
		}

		/// <summary>
		/// FB_Init calls __GVL_DataServer.__DataServerInitInst.Initialize only when
		/// DS_INITBYAPPLICATION is defined. After that it assigns __DataServer to
		/// DataServer_PRG.__DSToCall.
		/// </summary>
		private BasePOU GenerateCallInitFunctionBlock()
		{
			FunctionBlock fb = new FunctionBlock("__DS_CallInit_Fb", LMGuid("__DS_CallInit_Fb"));

			// FB_Init method
			var methodInit = fb.AddMethod(new Method("FB_Init", LMGuid(DataServerObject.Names.CallInitializationFb_InitMethod_GuidName), LMHelp.SimpleType(TypeClass.Bool)));
			methodInit.AddFBInitVariables();
				
			var stmtsInit = methodInit.AssureImplementation(LMBuilder);
			var exprInst = LMHelp.CreateCompoAccess("__GVL_DataServer", "__DataServerInitInst");

			var stmtCallInit = LMHelp.CreateMethodCallStatement(exprInst, "Initialize");
			var fCallInitialize = LMBuilder.CreatePragmaOperatorExpression(null, Operator.DEFINED, LMHelp.CreateCompilerDefineDefined("DS_INITBYAPPLICATION"), null);
			stmtsInit.AddStatement(LMBuilder.CreatePragmaIfStatement(null,
				fCallInitialize,
				LMHelp.CreateSequenceStatement(stmtCallInit),
				null));

			//	DataServer_PRG.__DSToCall := __DataServer;
			stmtsInit.AddStatement(LMHelp.ImplicitOn);
			var exprCallServerInst = LMHelp.CreateCompoAccess("DataServer_PRG", "__DSToCall"); stmtsInit.AddStatement(LMBuilder.CreateAssignmentStatement(null, exprCallServerInst, LMHelp.CreateVarExpr("__DataServer")));
			stmtsInit.AddStatement(LMHelp.ImplicitOff);

			return fb;
		}

		/// <summary>
		/// This GVL takes the data server object's own guid, while the other units derive their
		/// guids from names through LMGuid.
		/// </summary>
		private BasePOU GenerateDataServerGVL()
		{
			GVL gvl = new GVL("__GVL_DataServer", _dso.MetaObject.ObjectGuid);
			gvl.SignatureFlags = (SignatureFlag)Guids.EsfFlags.SIG_DATASERVER;
			gvl.DeclareVariable(new Variable("__DataServer", "DataServerImpl", VarFlag.NonSaveable));
			// g_DataServer and g_DataServerGeneric are both initialized from __DataServer,
			// exposing one instance through two interface types. Only g_DataServer carries the
			// DataServerInstance attribute.
			Variable variableGDataServer = new Variable("g_DataServer", "Data_Server.Dataserver_Interfaces.IDataServer2", VarFlag.NonSaveable, LMHelp.CreateVarExpr("__DataServer")); variableGDataServer.AddAttribute(new Attribute("DataServerInstance"));

			gvl.DeclareVariable(variableGDataServer);
			gvl.DeclareVariable(new Variable("g_DataServerGeneric", "Data_Server.Dataserver_Interfaces.IGeneric", VarFlag.NonSaveable, LMHelp.CreateVarExpr("__DataServer")));
			gvl.DeclareVariable(new Variable("g_DataServerFrameManager", "DataServer_FBFrameManager", VarFlag.NonSaveable));

			// This is the instance whose Initialize the call-init FB_Init invokes.
			gvl.DeclareVariable(new Variable("__DataServerInitInst", "__DataServerInit", VarFlag.NonSaveable));

			return gvl;
		}

		private BasePOU GenerateInitializationFunctionBlock()
		{
			// The external declarations are added only when there are data sources. Initialize is
			// added in every case and has no statements when the count is zero.
			FunctionBlock fb = new FunctionBlock("__DataServerInit", LMGuid("__DataServerInit"));

			if (_dataSourceCount > 0)
			{
				// With three sources the declared type is ARRAY[0..2] OF DataSource.
				fb.DeclareVariable(new Variable("__arrDataSources", "ARRAY[0.." + (_dataSourceCount - 1) + "] OF DataSource", VarFlag.External));

				foreach (var dsName in _dataSourceNames)
				{
					// For a source named "Src", the type names are "__Src_InitProvider" and
					// "__Src_InitSelection", and the instances are "__SrcInitProvider" and
					// "__SrcInitSelection".
					string strGuidNameDS = "__" + dsName;
					fb.DeclareVariable(new Variable(TopLevelItemsInst(dsName), "ARRAY[0..0] OF POINTER TO Data_Server.SymbolicVarsBase.Collections.AbstrTreeNode", VarFlag.External));
					fb.DeclareVariable(new Variable(InitProviderInst(dsName), strGuidNameDS + "_InitProvider", VarFlag.External));
					fb.DeclareVariable(new Variable(InitSelectionInst(dsName), strGuidNameDS + "_InitSelection", VarFlag.External));
				}
			}

			// Initialize (interface)
			fb.AddMethod(GenerateInitializationFunctionBlockInitMethod());

			return fb;
		}

		/// <summary>
		/// For each source in name order, the method initializes the provider and the selection. It
		/// then stores the address of the source's top-level items in
		/// __arrDataSources[i]._allTopLevelItems and passes that element's address to
		/// InitializeDataSource of both. Afterwards it points __DataServer._sources at the array,
		/// sets its count and calls __DataServer.Initialize.
		/// </summary>
		private Method GenerateInitializationFunctionBlockInitMethod()
		{
			Method method = new Method("Initialize", LMGuid("Initialize"), LMHelp.SimpleType(TypeClass.Bool));

			var stmts = method.AssureImplementation(LMBuilder);

			if (_dataSourceCount > 0)
			{
				stmts.AddStatement(LMHelp.ImplicitOn);

				int i = 0;
				foreach (var dsName in _dataSourceNames)
				{
					IExpression InitProviderInstance = LMHelp.CreateVarExpr(InitProviderInst(dsName));
					stmts.AddStatement(LMHelp.CreateMethodCallStatement(InitProviderInstance, "Initialize"));

					IExpression InitSelectionInstance = LMHelp.CreateVarExpr(InitSelectionInst(dsName));
					stmts.AddStatement(LMHelp.CreateMethodCallStatement(InitSelectionInstance, "Initialize"));

					IExpression arrDataSource1 = LMHelp.CreateLiteralArrayAccess("__arrDataSources", i);
					var exprDataServerTli = LMBuilder.CreateCompoAccessExpression(null, arrDataSource1, LMHelp.CreateVarExpr("_allTopLevelItems"));
					IExpression exprAdrTli = LMHelp.CreateAdrExpression(LMHelp.CreateVarExpr(TopLevelItemsInst(dsName)));
					stmts.AddStatement(LMBuilder.CreateAssignmentStatement(null, exprDataServerTli, exprAdrTli));

					stmts.AddStatement(LMHelp.CreateMethodCallStatement(DUP(InitProviderInstance), "InitializeDataSource", LMHelp.CreateAdrExpression(DUP(arrDataSource1))));
					stmts.AddStatement(LMHelp.CreateMethodCallStatement(DUP(InitSelectionInstance), "InitializeDataSource", LMHelp.CreateAdrExpression(DUP(arrDataSource1))));

					i++;
				}

				//
				// DS implementation support
				//

				IExpression _DataServer = LMHelp.CreateVarExpr("__DataServer");
				IExpression _sources = LMBuilder.CreateCompoAccessExpression(null, _DataServer, LMHelp.CreateVarExpr("_sources"));
				IExpression pSources = LMBuilder.CreateCompoAccessExpression(null, _sources, LMHelp.CreateVarExpr("pSources"));
				stmts.AddStatement(LMHelp.CreateAssignmentOfAdr(pSources, LMHelp.CreateVarExpr("__arrDataSources")));
				IExpression iCount = LMBuilder.CreateCompoAccessExpression(null, DUP(_sources), LMHelp.CreateVarExpr("iCount"));
				// iCount gets the same _dataSourceCount that sized the __arrDataSources bound.
				stmts.AddStatement(LMBuilder.CreateAssignmentStatement(null, iCount, LMHelp.LIT(_dataSourceCount)));
				stmts.AddStatement(LMHelp.CreateMethodCallStatement(DUP(_DataServer), "Initialize"));
				stmts.AddStatement(LMHelp.ImplicitOff);
			}
			return method;
		}
		/// <summary>
		/// These three name builders are used by both the declarations and Initialize, so both
		/// always refer to the same variables.
		/// </summary>
		private string TopLevelItemsInst(string dsName)
		{
			Debug.Assert(dsName != null, "dsName != null");
			return String.Format("__{0}TopLevelItems", dsName);
		}

		private string InitProviderInst(string dsName)
		{
			Debug.Assert(dsName != null, "dsName != null");
			return String.Format("__{0}InitProvider", dsName);
		}
		private string InitSelectionInst(string dsName)
		{
			Debug.Assert(dsName != null, "dsName != null");
			return String.Format("__{0}InitSelection", dsName);
		}

		/// <summary>
		/// The built function takes a pointer to a string and a flag, and returns BOOL.
		/// </summary>
		private Function GenerateActivateVarFunction()
		{
			Function fun = new Function("Visu_FctActivateDataServerVar", LMGuid("Visu_FctActivateDataServerVar"), LMHelp.SimpleType(TypeClass.Bool));
			fun.DeclareVariable(new Variable("pstrVar", "POINTER TO STRING", VarFlag.VarInput));
			fun.DeclareVariable(new Variable("bDeactivate", "BOOL", VarFlag.VarInput));

			var stmts = fun.AssureImplementation(LMBuilder);

			//    if (bDeactivate = 0) then
			//       g_DataServer.UseData(pstrVar);
			//    else
			//       g_DataServer.ReleaseData(pstrVar);
			//    end_if;
			IExpression active = LMHelp.CreateVarExpr("g_DataServer");
			IExpression varName = LMHelp.CreateVarExpr("pstrVar");
			IStatement useData = LMHelp.CreateMethodCallStatement(active, "UseData", varName);
			IStatement releaseData = LMHelp.CreateMethodCallStatement(DUP(active), "ReleaseData", DUP(varName));
			IExpression bDeactivate = LMHelp.CreateVarExpr("bDeactivate");
			// The condition is bDeactivate itself, so TRUE runs ReleaseData and FALSE runs
			// UseData, both with pstrVar.
			stmts.AddStatement(LMBuilder.CreateIfStatement(null,
				bDeactivate,
				LMHelp.CreateSequenceStatement(releaseData),
				LMHelp.CreateSequenceStatement(useData)));

			return fun;
		}
	}
}
