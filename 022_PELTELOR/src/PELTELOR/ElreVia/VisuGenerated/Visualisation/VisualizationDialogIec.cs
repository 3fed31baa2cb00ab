/*
 * A visualization that serves as a dialog. It takes input values from a dialog interface into its
 * parameters, records the dialog result and, on close, writes parameter values back to online
 * variables. SetDialogInterface does its work only once until UpdateOutputParameters clears
 * _bInterfaceSet, so each open and close cycle applies the inputs once. Values flow in through
 * VisualisationParameters.SetValue and out as prepared values on the dialog's online references,
 * which are written in one batch through the integrated online manager. The result stays -1 until
 * SetResult is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.VisuGenerated.Assignments;

namespace PELTELOR.ElreVia.VisuGenerated.Visualisation
{
	/// <summary/>
	sealed class VisualizationDialogIec : VisualisationIec, IVisualisationDialogIEC, IVisualisationDialogOutputWriter
	{
		private bool _bInterfaceSet = false;

		/// <summary/>
		private short _sResult = -1;

		#region visu stuff
		internal VisualizationDialogIec(IVisualisationFactoryCreateArguments createArguments, PELTELOR.ElreVia.VisualObject.IVisualObjectWrapper visualObjectWrapper, IVisualisationFactory visualisationFactory) : base(createArguments, visualObjectWrapper, visualisationFactory) {}
		#endregion

		#region dialog stuff
		private IOnlineVarRefCreateArgumentsFactory GetOnlineVarRefCreateArgumentsFactory()
		{
			return ((IVisualizationData3)_createArguments.VisualizationInstance.VisualizationData).GetOnlineVarRefCreateArgumentsFactory();
		}
		#endregion

		#region IVisualisationDialogIEC Members

		/// <summary/>
		public  bool SetResult(short result, IGlobalContext globalContext)
		{
			_sResult = result;
			return false;
		}
		/// <summary/>
		public  short GetResult(IGlobalContext globalContext)
		{
			return _sResult;
		}
		/// <summary/>
		public  bool SetDialogInterface(IDialogInterface pInterface, IGlobalContext globalContext)
		{
			if (!_bInterfaceSet)
			{
				IOnlineVarRefCreateArgumentsFactory ovrcaFactory = GetOnlineVarRefCreateArgumentsFactory();

				IFrameParameterAssignment[] parameters = VisualisationParameters.Assignments;
				Hashtable freeVariables = new Hashtable();
				if (null != parameters && 0 < parameters.Length)
				{
					for (int i = 0; i < parameters.Length; i++)
					{
						FrameParameterAssignment param = (FrameParameterAssignment)parameters[i];
						object valueObject = pInterface.GetValue(param.Parameter);
						// Text parameters take the interface's value as text only when they have
						// none yet, and are indexed by upper-case name. Hashtable.Add throws if
						// two text parameters differ only in case.
						if (VisualElem.BasicTypeNodeFlags.TextType == param.Type)
						{
							if (null == param.Value && null != valueObject)
								param.Value = valueObject.ToString();
							freeVariables.Add(param.Parameter.ToUpperInvariant(), param);
						}
						// sanity check: we cannot set NULL for dialog output parameters
						if (null != valueObject)
						{
							// A null value skips both resolve and write, leaving the parameter as
							// it was.
							VisualisationParameterType parameterType = VisualisationParameterType.Variable;

							// Assure that parameters has been updated with correct online variable names
							VisualisationParameters.ResolveParameters(ovrcaFactory.CreateInstance(param.Parameter), CreateArguments.OnlineApplicationProjectHandle, CreateArguments.OnlineApplication, _visualObject, out parameterType, globalContext);

							VisualisationParameters.SetValue(param.Parameter, valueObject, globalContext);
						}
					}

					// Runs only when there are parameters. Every interface variable that is
					// neither a visualization variable nor a text parameter (compared upper-case)
					// only produces a warning.
					foreach (string freeVariable in pInterface.Variables)
					{
						// This can also be a dev operand, but we cannot determine this and if we call VisualisationParameters.ResolveParameters(),
						// we wouldn't get the param in freeVariables, because this index is only filled with IDF types
						if (!VisualisationParameters.HasVariable(freeVariable) && !freeVariables.ContainsKey(freeVariable.ToUpperInvariant()))
						{
							string warnMsg = string.Format(StringsVisuGenerated.UnusedDialogParameter_Warning, freeVariable, GetName(true, globalContext));
							CreateArguments.VisuMessageManager.AddWarning(warnMsg, 0);
						}
					}
				}

				// Set even when there were no parameters, so later calls do nothing until the next
				// UpdateOutputParameters.
				_bInterfaceSet = true;
			}
			return false;
		}
		/// <summary/>
		public  int GetDialogInterfaceSize(IGlobalContext globalContext)
		{
			return VisualisationParameters.GetCount();
		}
		/// <summary/>
		public  object GetInstance(IGlobalContext globalContext) { return this; }
		/// <summary/>
		public  bool GetDialogInterface(IDialogInterface pInterface, IGlobalContext globalContext) { return false; }

		/// <summary/>
		public void UpdateOutputParameters(IVisuStructDialogOutputInfoList pOutputInfolist, short result, IGlobalContext globalContext)
		{
			IOnlineVarRefCreateArgumentsFactory ovrcaFactory = GetOnlineVarRefCreateArgumentsFactory();

			// Cleared before the null check, so the next SetDialogInterface applies inputs again
			// even when there is nothing to write.
			_bInterfaceSet = false;
			if (null == pOutputInfolist)
				return;
			long outputRuleFlags = pOutputInfolist.Get_dwwriteoutputflags();

			// in which case shall the variable be updated?
			long iOnBit = 1;
			// Turns the result into a single bit, 1 shifted left by result. Result 2 gives 4, so
			// flags 0b101 allow writing and 0b011 don't. A zero or negative result selects bit 0.
			while (result > 0)
			{
				iOnBit <<= 1;
				result--;
			}

			if (0 != (outputRuleFlags & iOnBit))
			{
				// This is the way the v2.4 of the dialog component prevents us from knowing if something is an input or an output
				// So therefore we use the VisuOnlineManager to access the values
				IVisualisationFactoryCreateArguments createArguments = this.CreateArguments;
				IVisuStructDialogOutputInfo[] infoArr = pOutputInfolist.Get_arrinfo();
				
				if (null != infoArr && 0 < infoArr.Length)
				{
					List<IOnlineVarRef> onlineVarRefsToWrite = new List<IOnlineVarRef>();
					for (int i = 0; i < infoArr.Length; i++)
					{
						// Each entry must hold an IInputVariable; other entries log an error and
						// the loop goes on. Inputs with no online reference or no string Tag are
						// skipped without a message.
						Object o = infoArr[i].Get_piecvalue();
						if (o is IInputVariable)
						{
							IInputVariable dialogInput = (IInputVariable)o;
							if (null != dialogInput.OnlineVarRef && dialogInput.Tag is string)
							{
								// The Tag is taken as the parameter name; its current value is
								// read from the visualization's variable and staged as the
								// reference's PreparedValue.
								string vrName = (string)dialogInput.Tag;
								IOnlineVarRefCreateArguments ovrca = ovrcaFactory.CreateInstance(vrName);
								IVisuOnlineVariable heapVariable = VisualisationParameters.GetVariable(ovrca);
								if (null == heapVariable)
								{
									CreateArguments.VisuMessageManager.AddError(string.Format(StringsVisuGenerated.VariableForParameterNotFound_Error, vrName), 0);
								}
								else
								{
									dialogInput.OnlineVarRef.PreparedValue = heapVariable.GetValue(globalContext);
									onlineVarRefsToWrite.Add(dialogInput.OnlineVarRef);
								}
							}
						}
						else
							CreateArguments.VisuMessageManager.AddError("IVisuStructDialogOutputInfo.Get_piecvalue returned no IInputVariable instance", 0);
					}

					// All staged references are written in one WriteVariables call. If the online
					// manager is not integrated, one error is logged and none are written.
					if (0 < onlineVarRefsToWrite.Count)
					{
						IOnlineVarRef[] onlineVarRefsArr = onlineVarRefsToWrite.ToArray();
						if (createArguments.VisuOnlineManager is IIntegratedVisuOnlineManager)
						{
							IIntegratedVisuOnlineManager visuOnlineManager = (IIntegratedVisuOnlineManager)createArguments.VisuOnlineManager;
							visuOnlineManager.WriteVariables(onlineVarRefsArr);
						}
						else
							CreateArguments.VisuMessageManager.AddError("VisuOnlineManager is no IIntegratedVisuOnlineManager", 0);
					}
				}
			}
		}
		#endregion

		/// <summary/>
		protected override PELTELOR.ElreVia.VisualObject.GetVariablesRequest ValidVariablesRequest { get { return PELTELOR.ElreVia.VisualObject.GetVariablesRequest.VariablesByOnlineVarRefCreateArguments | PELTELOR.ElreVia.VisualObject.GetVariablesRequest.VariablesByName; } }
	}
}
