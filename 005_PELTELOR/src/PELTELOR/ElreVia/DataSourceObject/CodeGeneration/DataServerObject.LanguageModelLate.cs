/*
 * Builds the late-stage frame manager program for the data server and an error program for a data
 * source. The constructor of DataserverLanguageModelLate builds a frame table from the data
 * server's meta object, updates it with every data source's selection and keeps the resulting
 * nodes. Generate emits __DataServerInitFrameManager by filling its declarations before its
 * implementation. That order matters because counting frame data while declaring sets _frameData,
 * which the implementation passes on. DataSourceLanguageModel writes a program that carries error
 * messages for one data source.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using System.Diagnostics;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
	internal class DataserverLanguageModelLate : DataserverLanguageModelBase
    {
		IVisualCallTreeNode[] _callTreeNodes = null;
		/// <summary>
		/// This value is summed by CountFrameData in FillFrameManagerInterface and stays 0 until
		/// then.
		/// </summary>
		int _frameData = 0;

		internal DataserverLanguageModelLate(DataServerObject dso, LanguageModelContainer lmContainer)
            : base(dso, lmContainer)
        {
            var algs = (IVisualObjectSearchAlgorithms2)ComponentManager.Singleton.CreateInstance(Guids.VisualObjectSearchAlgorithms);
			// This yields the Selection of each data source, used to update the frame table below.
			var itemSelections = Fun.Map((DataSourceObject source) => source.Selection, _dataSources);
			this._callTreeNodes = Common.CreateFrameTable(_dso.MetaObject, algs);
			Common.UpdateFrameTableForDataServerItems(_callTreeNodes, Fun.ToArr(itemSelections));
        }

		internal void Generate()
		{
			Program prg = new Program("__DataServerInitFrameManager", LMGuid("__DataServerInitFrameManager"));
			prg.OnlineChangeSlot = 2500;
			prg.AddAttribute(new Attribute("call_after_global_init_slot", "500"));
			// The interface must be filled first, because it computes _frameData, which the
			// implementation uses.
			FillFrameManagerInterface(prg);
			FillFrameManagerImplementation(prg);
			_lmContainer.AddContent(prg);
		}

		#region framemanager instance (pou)

		private void FillFrameManagerImplementation(Program prg)
		{
			// This uses the same guard as FillFrameManagerInterface. With no sources or no nodes,
			// the program gets neither declarations nor body statements.
			if (_dataSourceCount > 0 && _callTreeNodes != null && _callTreeNodes.Length > 0)
			{
				var stmls = prg.AssureImplementation(LMBuilder);

				foreach (var node in _callTreeNodes)
					node.FillImplementation(stmls, LMHelp);

				// This passes the address of __arrFrameData together with its element count,
				// _frameData.
				var stmtInit = LMHelp.CreateMethodCallStatement(LMHelp.CreateVarExpr("g_DataServerFrameManager"),
					"Initialize",
					LMHelp.CreateAdrExpression(LMHelp.CreateVarExpr("__arrFrameData")),
					LMHelp.LIT(_frameData));
				stmls.AddStatement(stmtInit);

				//	if defined(g_ElemDataServerItf) then
				//	    g_ElemDataServerItf := g_DataServer;
				//	    g_ElemDataServerFrameManagerItf := g_DataServerFrameManager;
				//	end_if;
				var expr = LMHelp.CreateVarExpr("g_ElemDataServerItf");
				var defExpr = LMBuilder.CreateDefinedExpression(null, LMBuilder.CreateVariableReference(null, expr));
				var assignServer = LMBuilder.CreateAssignmentStatement(null, DUP(expr), LMHelp.CreateVarExpr("g_DataServer"));
				var assignFrameManager = LMBuilder.CreateAssignmentStatement(null, LMHelp.CreateVarExpr("g_ElemDataServerFrameManagerItf"), LMHelp.CreateVarExpr("g_DataServerFrameManager"));
				stmls.AddStatement(LMBuilder.CreatePragmaIfStatement(null, defExpr, LMHelp.CreateSequenceStatement(assignServer, assignFrameManager), null));
			}
		}

		private void FillFrameManagerInterface(Program prg)
		{
			Debug.Assert(prg != null, "prg != null");

			if (_dataSourceCount > 0 && _callTreeNodes != null && _callTreeNodes.Length > 0)
			{
				// Both counters are updated by reference by every node in turn.
				int itemCount = 0;
				foreach (var node in _callTreeNodes)
					node.CountFrameData(ref _frameData, ref itemCount);

				// If the nodes count 4 frame entries, the declared type is ARRAY[0..3].
				prg.DeclareVariable(new Variable("__arrFrameData", String.Format("ARRAY[0..{0}] OF {1}", (_frameData - 1), "DataServer_StructFrameRegistrationData"), VarFlag.External));
				prg.DeclareVariable(new Variable("__arrReplacementInfo", String.Format("ARRAY[0..{0}] OF {1}", itemCount - 1, "Data_Server.Dataserver_Interfaces.DataServer_StructReplacementInfo"), VarFlag.External));

				var variables = new List<Variable>();
				foreach (var node in _callTreeNodes)
					node.FillDeclarations(variables, LMHelp);

				foreach (var variable in variables)
					prg.DeclareVariable(variable);
			}
		}
		#endregion framemanager instance (pou)

	}

	internal class DataSourceLanguageModel
	{
		private readonly DataSourceObject _dso;
		private readonly LanguageModelContainer _lmContainer;

		internal DataSourceLanguageModel(DataSourceObject dso, LanguageModelContainer lmContainer)
		{
			Debug.Assert(dso != null, "dso != null");
			Debug.Assert(lmContainer != null, "lmContainer != null");

			_dso = dso;
			_lmContainer = lmContainer;
		}

		/// <summary>
		/// The program is named after the data source and uses its object guid. It is added even
		/// when there is nothing to report, and then it has no statements. Each set flag adds one
		/// fixed error message, and a null lstErrors is tolerated.
		/// </summary>
		internal void WriteErrorPou(FatalErrors errors, List<string> lstErrors)
		{
			Program pou = new Program("__DATASOURCE__ERROR_" + _dso.MetaObject.Name, _dso.MetaObject.ObjectGuid);
			pou.SignatureFlags = (SignatureFlag)Guids.EsfFlags.SIG_DATASERVER_IMPLEMENTATION;

			var stmls = pou.AssureImplementation(_lmContainer.LMHelp.Builder);

			// lstErrors is checked for null again below, because errors.AnyError alone can open
			// this block.
			if (errors.AnyError || (lstErrors != null && lstErrors.Count > 0))
			{
				if (errors.ObjectNotFound)
					stmls.AddStatement(_lmContainer.LMHelp.CreateMessageStatement(Strings.ConnectedApplicationNotExisting, Severity.Error, false));
				if (errors.CompileInfoNotFound)
					stmls.AddStatement(_lmContainer.LMHelp.CreateMessageStatement(Strings.ConnectedApplicationNotCompiled, Severity.Error, false));
				if (errors.DataserverNotSupported)
					stmls.AddStatement(_lmContainer.LMHelp.CreateMessageStatement(Strings.DataserverNotSupportedByPlc_Error, Severity.Error, false));
				if (lstErrors != null)
					foreach (String errorMsg in lstErrors)
						stmls.AddStatement(_lmContainer.LMHelp.CreateMessageStatement(errorMsg, Severity.Error, false));
			}

			_lmContainer.AddContent(pou);
		}
	}
}
