using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using Strings = PELTELOR.ElreVia.DataSourceObject.Strings;


namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
	
	/// <summary>
	/// Contains the logic to convert a <see cref="DataSourceSelection"/> to POUs, DUTs, and a VarConfig object.
	/// This class should be instanciated and the method <see cref="DataSourceSelectionCodeGeneration_Base.GenerateCode()"/> should be called.
	/// </summary>
	internal class SelectionLanguageModel : DataSourceSelectionCodeGeneration_Base
	{
		private readonly LanguageModelContainer _lmContainer;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SelectionLanguageModel"/> class.
		/// </summary>
		/// <param name="selection">The selection to convert to the OCS object model.</param>
		/// <param name="container">The LanguageModel container in which to generate the POUs.</param>
		internal SelectionLanguageModel(DataSourceSelection selection, LanguageModelContainer container) : base(selection)
		{
			Debug.Assert(container != null, "container != null");
			_lmContainer = container;
		}

		/// <summary>
		/// Generates a function block and a method for the case that there are no topLevelChildItems configured.
		/// </summary>
		protected override void GenerateNothingConfiguredFunctionblock()
		{
			// Same block name, GUID and method signatures as the normal path, but only a
			// declaration warning is added and both methods get no implementation.
			FunctionBlock init = CreateInitializationFunctionBlock();
			string warningMessage = string.Format(CultureInfo.CurrentCulture, Strings.NoItemsSelected_Warning, _selection.MetaObject.Name);
			init.AddDeclarationMessage(LMHelp.CreateMessageStatement(warningMessage, Severity.Warning, true));
			init.AddMethod(CreateInitializeMethodDeclaration());
			init.AddMethod(CreateInitializeDataSourceMethodDeclaration());
			_lmContainer.AddContent(init);
		}

		/// <summary>
		/// Generates DUTs
		/// </summary>
		/// <param name="duts">The dut collection.</param>
		protected override void GenerateDUTs(ChildTypesDutCollection duts)
		{
			Debug.Assert(duts != null, "duts != null");
			foreach (BasePOU dutDeclaration in duts.AllDUTDeclarations(_lmContainer, _selection.MetaObject.ObjectGuid))
			{
				_lmContainer.AddContent(dutDeclaration);
			}
		}

		/// <summary>
		/// Generates a function block and a method for the variables in the selection.
		/// Functionblock: contains the declarations and code to initialize the hierarchical structure.
		/// Most methods are created by generating additional functionblocks per item:
		/// These functionblocks return a pointer to the methods. The methods are generated, because they can contain the inheritance.
		/// </summary>
		/// <param name="gtl"></param>
		/// <param name="typesEntry"></param>
		protected override void GenerateSelectionCode(GeneratedTypeList gtl, SymbolTypeRootDataSourceItem typesEntry)
		{
			Debug.Assert(gtl != null, "gtl != null");
			FunctionBlock init = CreateInitializationFunctionBlock();
			Debug.Assert(init != null, "fb != null");
			ISequenceStatement2 initFBCode = LMHelp.CreateSequenceStatement();
			//turn the compiler offline so he ignores the POINTER TO's by throwing a warning
			initFBCode.AddStatement(LMHelp.ImplicitOn);
			List<Variable> declarations = new List<Variable>();
			// Sentinel declarations go first, with the "__" prefix.
			((NamespacePathItem)Sentinel).FillDeclarations(declarations, "__");
			foreach (SymbolTypeItem item in gtl)
			{
				// MAX_ENUM entries get neither declarations nor init code.
				if (item.TypeClass == TypeClass.MAX_ENUM)
					continue;
				
				item.FillDeclarations(declarations);
				item.FillInitCode(initFBCode, LMHelp, _selection.MetaObject.Name);
				
			}

			// The Sentinel init code runs after every item's init code and still inside the
			// ImplicitOn/ImplicitOff bracket.
			((NamespacePathItem)Sentinel).FillInitCode(initFBCode, LMHelp);
			initFBCode.AddStatement(LMHelp.ImplicitOff);
			
			// This is added after the Sentinel's declarations and init code were produced, so
			// neither call above includes it.
			if (typesEntry != null) // otherwise we have all GDL
				Sentinel.AddItem(typesEntry);

			// This must run before the declarations are copied into init, because it appends to
			// the same list.
			var updateByDefaultItems = CollectAndDeclareUpdateByDefaultItems(declarations);

			foreach (Variable variable in declarations)
			{
				init.DeclareVariable(variable);
			}

			init.AddMethod(GenerateInitMethod(initFBCode));
			init.AddMethod(GenerateInitDatasourceMethod(updateByDefaultItems));
			_lmContainer.AddContent(init);
		}

		private IList<VolatileVariablePathItem> CollectAndDeclareUpdateByDefaultItems(List<Variable> declarations)
		{
			var ret = CollectUpdateByDefaultItems();
			if (ret.Count > 0)
			{
				for (int i = 0; i < ret.Count; i++)
				{
					string path = ret[i].Path;
					// Each string is sized exactly to its path, so "A.b" becomes STRING(3). Index
					// i must match array slot i filled in GenerateInitDatasourceMethod.
					declarations.Add(new Variable(string.Format(CultureInfo.InvariantCulture, "DATASOURCE_UPDATEBYDEFAULT_STR{0}", i), string.Format(CultureInfo.InvariantCulture, "STRING({0})", path.Length), VarFlag.Input, LMHelp.LIT(path)));
				}

				// With 3 items this gives ARRAY[0..2]. With none, nothing is declared, and
				// GenerateInitDatasourceMethod then never references the array.
				declarations.Add(new Variable("DATASOURCE_UPDATEBYDEFAULT_ARRAY", string.Format(CultureInfo.InvariantCulture, "ARRAY[0..{0}] OF POINTER TO STRING", ret.Count - 1), VarFlag.Input));
			}
			return ret;
		}

		private Method GenerateInitMethod(ISequenceStatement2 code)
		{
			Debug.Assert(code != null, "code != null");
			Method initMethod = CreateInitializeMethodDeclaration();

			Debug.Assert(initMethod != null, "initMethod != null");
			ISequenceStatement2 completeCodeInit = initMethod.AssureImplementation(LMBuilder);
			Debug.Assert(completeCodeInit != null, "completeCodeInit != null");

			// metaVersion is ignored here. Code will only be executed when lib >= 3.4.1.0
			IStatement statement341UpdateOrAddMessage = LMHelp.CreateMessageStatement(Strings.NewerDataserverVersionLib_341_Error, Severity.Error, true);

			// The item init code is compiled only when __DATASERVER_VERSION_3_4_1_0 is defined.
			// Otherwise the method contains just the error message.
			IExpression izExprement = LMBuilder.CreateDefinedExpression(null, LMBuilder.CreateVariableReference(null, LMHelp.CreateVarExpr("__DATASERVER_VERSION_3_4_1_0")));

			completeCodeInit.AddStatement(LMBuilder.CreatePragmaIfStatement(null, izExprement, code, LMHelp.CreateSequenceStatement(statement341UpdateOrAddMessage)));

			return initMethod;
		}
		
		private Method GenerateInitDatasourceMethod(IList<VolatileVariablePathItem> updateByDefaultItems)
		{
			Debug.Assert(updateByDefaultItems != null, "updateByDefaultItems != null");
			Method initDatasourceMethod = CreateInitializeDataSourceMethodDeclaration();

			Debug.Assert(initDatasourceMethod != null, "initDatasourceMethod != null");
			ISequenceStatement2 codeInitDatasource = initDatasourceMethod.AssureImplementation(LMBuilder);
			Debug.Assert(codeInitDatasource != null, "codeInitDatasource != null");
			// Implicit checks are switched off here as well, because this method assigns addresses
			// and pointers.
			codeInitDatasource.AddStatement(LMHelp.ImplicitOn);
			IExpression dataSourceAccess = LMBuilder.CreateDeRefAccessExpression(null, LMHelp.CreateVarExpr("pDataSource"));
			// Only the first child is used: the count is fixed at 1 and the name is
			// "Sentinel.Child", so Sentinel "S" with first child "X" gives 'S.X'.
			if (Sentinel != null && Sentinel.ChildCount > 0)
			{
				IDataSourceItem item = Sentinel.GetChild(0);
				codeInitDatasource.AddStatement(LMHelp.CreateAssignToCompo(dataSourceAccess, "_allTopLevelItems", LMHelp.CreateAdrExpression(LMHelp.CreateVarExpr(string.Format(CultureInfo.CurrentCulture, "__{0}ITF__", Sentinel.Name)))));
				codeInitDatasource.AddStatement(LMHelp.CreateAssignToCompo(DUP(dataSourceAccess), "_allTopLevelCount", LMHelp.LIT(1)));
				codeInitDatasource.AddStatement(LMHelp.CreateAssignToCompo(DUP(dataSourceAccess), "_stName", LMHelp.LIT(string.Format(CultureInfo.CurrentCulture, "{0}.{1}", Sentinel.Name, item.Name))));
			}
			else
			{
				// With no children the data source gets a zero pointer, a count of 0 and an empty
				// name.
				codeInitDatasource.AddStatement(LMHelp.CreateAssignToCompo(dataSourceAccess, "_allTopLevelItems", LMHelp.LIT(0)));
				codeInitDatasource.AddStatement(LMHelp.CreateAssignToCompo(DUP(dataSourceAccess), "_allTopLevelCount", LMHelp.LIT(0)));
				codeInitDatasource.AddStatement(LMHelp.CreateAssignToCompo(DUP(dataSourceAccess), "_stName", LMHelp.LIT(String.Empty)));
			}
			if (updateByDefaultItems.Count > 0)
			{
				// Each slot gets the address of the string declared under the same index in
				// CollectAndDeclareUpdateByDefaultItems.
				for (int i = 0; i < updateByDefaultItems.Count; i++)
				{
					IExpression arrayAccess = LMHelp.CreateLiteralArrayAccess("DATASOURCE_UPDATEBYDEFAULT_ARRAY", i);
					IExpression adr = LMHelp.CreateAdrExpression(LMHelp.CreateVarExpr("DATASOURCE_UPDATEBYDEFAULT_STR" + i.ToString()));
					codeInitDatasource.AddStatement(LMBuilder.CreateAssignmentStatement(null, arrayAccess, adr));
				}
				IExpression updByDefItemsAccess = LMHelp.CreateCompoAccess(DUP(dataSourceAccess), "_defaultUpdateItems");
				codeInitDatasource.AddStatement(LMHelp.CreateAssignToCompo(updByDefItemsAccess, "diUpdateItems", LMHelp.LIT(updateByDefaultItems.Count)));
				codeInitDatasource.AddStatement(LMHelp.CreateAssignToCompo(DUP(updByDefItemsAccess), "ppItemStrings", LMHelp.CreateAdrExpression(LMHelp.CreateVarExpr("DATASOURCE_UPDATEBYDEFAULT_ARRAY"))));
			}
			codeInitDatasource.AddStatement(LMHelp.ImplicitOff);
			return initDatasourceMethod;
		}

		private FunctionBlock CreateInitializationFunctionBlock()
		{
			// The fixed GUID keeps the block's identity the same across regenerations, and online
			// change is inhibited for it and for both methods.
			return new FunctionBlock(Common.GetFunctionBlockName(_selection.MetaObject.Name, "InitSelection", true), LMGuid("{0C68CD88-B665-4BE6-B607-22A3774EABEA}"))
			{
				InhibitOnlineChange = true
			};
		}

		private Method CreateInitializeMethodDeclaration()
		{
			return new Method("Initialize", LMGuid("Initialize"), LMHelp.SimpleType(TypeClass.BOOL)) { InhibitOnlineChange = true };
		}

		private Method CreateInitializeDataSourceMethodDeclaration()
		{
			Method ret = new Method("InitializeDataSource", LMGuid("InitializeDataSource"), LMHelp.SimpleType(TypeClass.BOOL));
			// pDataSource is dereferenced unchecked in GenerateInitDatasourceMethod.
			ret.DeclareVariable(new Variable("pDataSource", "POINTER TO DataSource", VarFlag.InOut));
			ret.InhibitOnlineChange = true;
			return ret;
		}

		private LanguageModelHelper LMHelp { get { return _lmContainer.LMHelp; } }

		// ReSharper disable UnusedMember.Local
		private ILanguageModelBuilder3 LMBuilder { get { return LMHelp.Builder; } }
		// ReSharper restore UnusedMember.Local

		private T DUP<T>(T expr) where T : IExprement
		{
			return LMHelp.DUP(expr);
		}
	}
}
