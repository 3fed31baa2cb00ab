using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.Utilities;
using System.Xml;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Represents an IInputAction which executes a ST statment (containing assignment statements), when the target specific
	/// code is generated the variables are exchanged by their runtime names.
	/// </summary>
#pragma warning disable 618
	[TypeGuid("{6302D3FE-6EA5-4C42-819A-A9734A133B3D}")]
	[StorageVersion("3.3.0.0")]
	public class STSnippetInputAction : GenericObject2, IInputAction, IFindReplace, IIntegratedVisuInputAction, IInputAction2, IInputAction3, IInputAction4
	{
		/// <summary>
		/// Kept non-null by both constructors and SetSnippetValue; duplicates share the same string
		/// by reference, which is harmless because strings are immutable.
		/// </summary>
		[DefaultSerialization("STSnippet")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.3.0.0")]
		string _stSnippet = string.Empty;

		/// <summary>
		/// Empty means the action is available; otherwise it holds a localized error already
		/// formatted with LocalizedName.
		/// </summary>
		string _stMessage = string.Empty;

		/// <summary>
		/// Filled by Initialize in order: an assignment adds two entries (target, source); an input
		/// function call adds one entry per non-null input assign, the first one tagged with the
		/// call.
		/// </summary>
		IInputVariable[] _inputVariables;

		Guid _guidApplication = Guid.Empty;

		/// <summary>
		/// Only meaningful while _stMessage is non-empty; it makes Available report
		/// NotSupportedTargetVisuFeature instead of Error.
		/// </summary>
		bool _bNotSupportedTargetVisuFeature;

		/// <summary>
		/// Creates a new instance of STSnippetInputAction with no specified ST code
		/// </summary>
		public STSnippetInputAction()
		{}

		/// <summary>
		/// Creates a new instance of STSnippetInputAction with specified ST code
		/// </summary>
		/// <param name="stSnippet">
		/// The ST code the new STSnippetInputAction should execute on a keypressed event within the visualization
		/// </param>
		public STSnippetInputAction(string stSnippet)
		{
			// Rejected here because ToString, Replace and GenerateSTCode use the snippet without a
			// null check.
			if (stSnippet == null)
			{
				throw new ArgumentNullException("stSnippet");
			}
			_stSnippet = stSnippet;
		}

		/// <summary>
		/// A textual representation of this STSnippetInputAction.
		/// </summary>
		/// <returns>Returns the first line of the ST code represented by this STSnippetInputAction.</returns>
		public override string ToString()
		{
			// Returns the text before the first '\n'; for "a := 1;\r\nb := 2;" this gives "a :=
			// 1;\r".
			string[] arstLines = _stSnippet.Split(new char[] { '\n' });

			if (arstLines.Length > 0)
			{
				return arstLines[0];
			}
			else
			{
				return _stSnippet;
			}
		}

		/// <summary>
		/// Generates ST code using the specified IInputCodeGeneratorData as the base position.
		/// </summary>
		/// <param name="data">The base position information from the IInputCodeGenerator.</param>
		/// <returns>The ST code representing this STSnippetInputAction.</returns>
		public string GenerateSTCode(IInputCodeGenerationData data)
		{
			StringBuilder sbStCode = new StringBuilder(100 + _stSnippet.Length);
			sbStCode.Append("{implicit on}\r\n");
			if (CompilerVersions.GE_3_3_2_0)
			{
				sbStCode.AppendFormat("{{p {0}}}{1}", data.BasePosition, _stSnippet);
			}
			else
			{
				sbStCode.Append(_stSnippet);
			}
			sbStCode.Append("{implicit off}\r\n");
			return sbStCode.ToString();
		}

		/// <summary>
		/// Load this STSnippetInputAction into the IInputActionControl.
		/// </summary>
		/// <param name="control">The control to load into</param>
		/// <param name="elem">The parent visu element</param>
		public void Load(Control control, IVisualElem elem)
		{
			if (control == null)
				throw new ArgumentNullException("control");

			// Only the control made by STSnippetInputActionControl can be loaded; any other
			// control type throws.
			if (!(control is STSnippetInputActionControl))
				throw new ArgumentException("control");

			STSnippetInputActionControl sTSnippetInputControl = (STSnippetInputActionControl)control;

			sTSnippetInputControl.STContent = _stSnippet;
		}

		/// <summary>
		/// Save the control into this STSnippetInputAction.
		/// </summary>
		/// <param name="control">The control to save from</param>
		public void Save(Control control)
		{
			if (control == null)
				throw new ArgumentNullException("control");

			// Same type rule as Load, so Save and Load always use the same control type.
			if (!(control is STSnippetInputActionControl))
				throw new ArgumentException("control");

			STSnippetInputActionControl sTSnippetInputControl = (STSnippetInputActionControl)control;

			_stSnippet = sTSnippetInputControl.STContent;
		}

		/// <summary>
		/// Gets an array of SearchableTextBlocks containing the ST code.
		/// <seealso cref="IFindReplace"/>
		/// </summary>
		/// <returns>Returns the ST code represented by this STSnippetInputAction in an array of SearchableTextBlocks.</returns>
		public SearchableTextBlock[] GetSearchableTextBlocks()
		{
			string[] arstLines = this._stSnippet.Split(new char[] { '\n' });
			SearchableTextBlock[] arSTB = new SearchableTextBlock[arstLines.Length];

			int nPos = 0;
			foreach (string stLine in arstLines)
			{
				arSTB[nPos] = new SearchableTextBlock();
				arSTB[nPos].Text = stLine;
				// The second id is the line index after splitting on '\n'; Replace uses it to find
				// the line again.
				arSTB[nPos].PositionIds = new long[] { (long)-1, nPos };
				arSTB[nPos].PositionOffsets = new int[] { 0, 0 };//actually not used...
				nPos++;
			}

			return arSTB;
		}

		/// <summary>
		/// Replaces text on the posiotion specified with the given string
		/// <seealso cref="IFindReplace"/>
		/// </summary>
		/// <param name="nPosition">the position of the text</param>
		/// <param name="nLength">the length of the text</param>
		/// <param name="stReplacement">the text to use for the replacement</param>
		public void Replace(long nPosition, int nLength, string stReplacement)
		{
			long posLine;
			short posCol;

			PositionHelper.SplitPosition(nPosition, out posLine, out posCol);

			// The line index comes from the low bits of the line part and must be an index
			// produced by GetSearchableTextBlocks.
			int nLineNum = (int)(posLine & 0x3F);

			string[] arstLines = this._stSnippet.Split(new char[] { '\n' });
			string stReplacedLine = arstLines[nLineNum];

			// Remove throws if posCol plus nLength runs past the line; the snippet is only
			// reassigned at the end, so a throw leaves it unchanged.
			stReplacedLine = stReplacedLine.Remove(posCol, nLength);
			stReplacedLine = stReplacedLine.Insert(posCol, stReplacement);

			StringBuilder stb = new StringBuilder();
			for (int i = 0; i < arstLines.Length; i++)
			{
				if (i == nLineNum)
				{
					stb.Append(stReplacedLine);
				}
				else
				{
					stb.Append(arstLines[i]);
				}
				//because of the split this must be a newline!
				if (i < arstLines.Length - 1)
				{
					// '\n' is the only separator removed by Split, so adding it back leaves every
					// other line, including any '\r', unchanged.
					stb.Append("\n");
				}
			}

			this._stSnippet = stb.ToString();
		}

		#region **** IInputAction3 Members ****

		/// <summary>Initialize. The given variable must have a preprocessor. Called before you access RequiredType and Type. overwrite from IInputAction3.</summary>
		/// <param name="visualElem">The parent visual element.</param>
		/// <param name="variablePreprocessor">The variable preprocessor. If null an exception will be thrown.</param>
		/// <param name="guidApplication">The guid of the just used application.</param>
		public void Initialize(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
		{
			bool bParseOK = true;

			List<IInputVariable> lstInputVariables = new List<IInputVariable>();

			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(this._stSnippet, false, false, false, false);

			IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);

			// Reset before parsing so an error from an earlier call does not stay in Message or
			// Available.
			_stMessage = string.Empty;
			_bNotSupportedTargetVisuFeature = false;
			_guidApplication = guidApplication;

			if (parser != null)
			{
				// When no parser is created, no statements are read and the variable array is
				// empty.
				ISequenceStatement seqStmts = parser.ParseStatement();

				// iterate over all assignment statements
				foreach (IStatement statement in seqStmts.Statements)
				{
					if (statement is IExpressionStatement)
					{
						IExpression expr = ((IExpressionStatement)statement).Expr;

						// a normal ST statement: <expr> = <expr>;
						if (expr is IAssignmentExpression)
						{
							IExpression exprLValue = ((IAssignmentExpression)expr).LValue;
							IExpression exprRValue = ((IAssignmentExpression)expr).RValue;

							if (exprRValue != null && exprLValue != null)
							{
								// The target is added first and the source second; Execute and
								// FinalCheckHasErrors read them as the pair i, i + 1.
								lstInputVariables.Add((IInputVariable)new InputVariable(
									exprLValue.ToString(), 
									InputVariableType.AnyType, 
									variablePreprocessor, exprLValue,
									InputVariableFlags.Writable));

								lstInputVariables.Add((IInputVariable)new InputVariable(
									exprRValue.ToString(), 
									InputVariableType.AnyType, 
									variablePreprocessor, exprRValue,
									InputVariableFlags.Writable));
							}
							else
							{
								_stMessage = Strings.NoValidAssignmentStatement_Error;
								bParseOK = false;
							}
						}
						// a function call
						else if (expr is ICallExpression)
						{
							ICallExpression callExpr = (ICallExpression)expr;

							if (InputSTUtilityFunctions.IsInputSTFunction(callExpr))
							{
								// a function call statement without explicit return sutement
								InputVariable funInputVariable = null;

								IAssignmentExpression[] assigns = callExpr.InputAssigns;

								int nAssignmentIndex = 0;

								foreach (IAssignmentExpression assignments in assigns)
								{
									// input assign
									if (assignments.RValue != null)
									{
										IInputVariableType typeRvalue = InputVariableType.AnyType;
										if (assignments.RValue.Type != null)
										{
											typeRvalue = new InputVariableType(assignments.RValue.Type);
										}

										// This exact text is turned into a variable named "flags";
										// AppendConfigurationXmlSnippet applies the same rule.
										if (assignments.RValue.ToString().Equals("(flags = VisuElems.Visu_InputFlags.Password)"))
										{
											funInputVariable = new InputVariable("flags", typeRvalue, variablePreprocessor);
										}
										// Parameter is a string literal
										else if (assignments.RValue.IsLiteral)
										{
											// A string literal parameter becomes a variable named
											// after the literal's value, typed as a
											// standard-length string.
											string stLiteralValue = InputSTUtilityFunctions.GetStringLiteralValue(assignments.RValue);

											funInputVariable = new InputVariable(
												stLiteralValue,
												InputVariableType.StdLengthStringType,
												variablePreprocessor);
										}
										else
										{
											funInputVariable = new InputVariable(
												assignments.RValue.ToString(),
												typeRvalue,
												variablePreprocessor);
										}

										// Only the first parameter carries the call, so the call
										// is handled once, starting at its first variable.
										if (nAssignmentIndex == 0)
										{
											funInputVariable.Tag = callExpr;
										}

										lstInputVariables.Add(funInputVariable);

										nAssignmentIndex++;
									}
								}
							}
							else
							{
								_bNotSupportedTargetVisuFeature = true;
								_stMessage = Strings.NoAssignmentStatement_Error;
								bParseOK = false;
							}
						}
						else
						{
							_bNotSupportedTargetVisuFeature = true;
							_stMessage = Strings.NoAssignmentStatement_Error;
							bParseOK = false;
						}
					}
					else
					{
						_bNotSupportedTargetVisuFeature = true;
						_stMessage = Strings.NoAssignmentStatement_Error;
						bParseOK = false;
					}
				}
			}
			// parsing failed => error
			if (!bParseOK)
			{
				// The localized error texts are format strings that take the action name as
				// argument {0}.
				_stMessage = String.Format(_stMessage, LocalizedName);
				// Returns before the array is rebuilt, so _inputVariables keeps whatever an
				// earlier successful call left there.
				return;
			}

			// copy list to array
			_inputVariables = new IInputVariable[lstInputVariables.Count];
			lstInputVariables.CopyTo(_inputVariables);
		}

		/// <summary><para> [READ ONLY]</para><para>Gets the availability of the IInputAction.</para></summary>
		/// <value>Use the values of IIntegratedVisuInputActionAvailability.</value>
		public IIntegratedVisuInputActionAvailability Available
		{
			get
			{
				if (String.IsNullOrEmpty(_stMessage))
				{
					return IIntegratedVisuInputActionAvailability.Available;
				}
				if (_bNotSupportedTargetVisuFeature)
				{
					return IIntegratedVisuInputActionAvailability.NotSupportedTargetVisuFeatureMessage;
				}
				return IIntegratedVisuInputActionAvailability.WithDetailedMessage;
			}
		}

		/// <summary><para> [READ ONLY]</para>
		/// <para>Gets the information why not available. An empty string if the IInputAction is available.</para></summary>
		public string Message
		{
			get { return _stMessage; }
		}

		/// <summary>Only Expression variables are permitted. All variables must have a preprocessor.</summary>
		/// <param name="visualElem">The parent visual element.</param>
		/// <param name="variablePreprocessor">The variable preprocessor. If null an exception will be thrown.</param>
		/// <param name="guidApplication"/>
		/// <returns>The input variables.</returns>
		public IInputVariable[] GetVariables(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
		{
			Initialize(visualElem, variablePreprocessor, guidApplication);
			return _inputVariables;
		}

		ICompiledType FindVariableType(IInputVariable variable)
		{
			// A concrete required type wins; online types are used only when the required class is
			// exactly Any | NULL.
			if (!(variable.RequiredType.AllowedTypeClass == (TypeClass)(TypeClass.Any | TypeClass.NULL)))
				return variable.RequiredType.Type;

			ICompiledType compiledType = null;

			if (variable.OnlineVarRef != null)
			{
				IOnlineVarRef onlineVarRef = variable.OnlineVarRef;
				if (onlineVarRef != null && onlineVarRef.Expression != null)
				{
					compiledType = onlineVarRef.Expression.Type;
				}
			}
			else if (variable.OnlineExpression != null)
			{
				compiledType = variable.OnlineExpression.Expression.Type;
			}

			// Null when neither an online reference nor an online expression exists;
			// FinalCheckHasErrors treats null as a type error.
			return compiledType;
		}

		/// <summary>Checks for adjacent variables without compatible types.</summary>
		/// <param name="variables">The variables.</param>
		/// <param name="variablePreprocessor">The variable preprocessor. If null an exception will be thrown.</param>
		/// <returns>True if there are type errors between adjacent variables.</returns>
		public bool FinalCheckHasErrors(IInputVariable[] variables, IVariablePreprocessor variablePreprocessor)
		{
			bool bError = false;

			try
			{
				// evaluate only variables with NULL and ANY type
				if (variables != null)
				{
					for (int i = 0; i < variables.Length; ++i)
					{
						object tag = variables[i].Tag;
						if (tag != null && tag is ICallExpression && InputSTUtilityFunctions.IsInputSTFunction((ICallExpression)tag))
						{
							// CheckFunctionCall receives i by reference; the loop continues from
							// the index it leaves behind.
							if (!InputSTUtilityFunctions.CheckFunctionCall((ICallExpression)tag, variables, ref i))
							{
								_stMessage = Strings.FunctionCallParameter_Error;
								_stMessage = String.Format(_stMessage, LocalizedName);
								bError = true;
							}
						}
						else
						{
							// The entries are read as a (target, source) pair; the check runs only
							// when one side still has the open Any | NULL type.
							if (variables[i].RequiredType.AllowedTypeClass == (TypeClass)(TypeClass.Any | TypeClass.NULL) ||
								variables[i + 1].RequiredType.AllowedTypeClass == (TypeClass)(TypeClass.Any | TypeClass.NULL))
							{
								ICompiledType ctLValue = FindVariableType(variables[i]);
								ICompiledType ctRValue = FindVariableType(variables[i + 1]);

								if (ctLValue == null || ctRValue == null || (AreTypesIncompatible(ctLValue, ctRValue)))
								{
									_stMessage = Strings.IncompatibleAssignmentTypes_Error;
									_stMessage = String.Format(_stMessage, LocalizedName);
									bError = true;
								}
							}
							// Skips the source entry of the pair just checked.
							++i;
						}
					}
				}
			}
			catch (Exception)
			{
				// Any exception while checking, including reading past the last entry, is reported
				// as a type evaluation error.
				_stMessage = Strings.TypeEvaluationError;
				_stMessage = String.Format(_stMessage, LocalizedName);
				bError = true;
			}

			return bError;
		}

		bool AreTypesIncompatible(ICompiledType typeLValue, ICompiledType typeRValue)
		{
			System.Diagnostics.Debug.Assert(typeLValue != null, "typeLValue != null");
			System.Diagnostics.Debug.Assert(typeRValue != null, "typeRValue != null");

			ICompileContext ctx = SystemInstances.LanguageModelMgr.GetCompileContext(_guidApplication);
			// A missing compile context or scope counts as incompatible, so unknown types never
			// pass the check.
			if (ctx == null) { return true; } // could not find a compile context -> error

			IScope2 scope = ctx.CreateGlobalIScope() as IScope2;
			if (scope == null) { return true; }  // could not create global scope -> error

			// if type of RValue is compatible to type of LValue, no error
			if (typeRValue is ICompiledType2 && ((ICompiledType2)typeRValue).IsCompatible(typeLValue, scope))
				return false;

			// Lvalue and Rvalue are NOT compatible -> error
			return true;
		}

		/// <summary>
		/// <para>Sets the online expression (<see cref="IInputVariable.OnlineExpression"/>) for each variable to write its value to a prepared variable reference (<see cref="IInputVariable.OnlineVarRef"/>)</para>
		/// <para>and calls IIntegratedVisuOnlineManager.WriteVariable.</para>
		/// </summary>
		/// <param name="arguments">The hosted online manager.</param>
		/// <param name="variables">The evaluated variables.</param>
		/// <param name="variablePreprocessor">The variable preprocessor. If null an exception will be thrown.</param>
		/// <param name="onlineManager">The hosted online manager</param>
		public void Execute(IIntegratedVisuInputActionExecuteArguments arguments, IInputVariable[] variables, IVariablePreprocessor variablePreprocessor, IIntegratedVisuOnlineManager onlineManager)
		{
			try
			{
				if (variables != null)
				{					
					for (int i = 0; i < variables.Length; ++i)
					{
						object tag = variables[i].Tag;
						if (tag != null && tag is ICallExpression && InputSTUtilityFunctions.IsInputSTFunction((ICallExpression)tag))
						{
							// DoFunctionCall also gets i by reference, so it decides how many
							// parameter entries the call uses.
							InputSTUtilityFunctions.DoFunctionCall(arguments, (ICallExpression)tag, variables, ref i);
						}
						else
						{
							IOnlineVarRef localVarRef = variables[i].OnlineVarRef;

							// take current value of right param (= ReadWriteable) as variable value
							if (variables[i + 1].OnlineVarRef != null)
							{
								// The source's current online value becomes the value to write; if
								// the source has neither a reference nor an expression,
								// PreparedValue keeps its previous contents.
								localVarRef.PreparedValue = variables[i + 1].OnlineVarRef.Value;
							}
							else if (variables[i + 1].OnlineExpression != null)
							{
								localVarRef.PreparedValue = variables[i + 1].OnlineExpression.Value;
							}
							// Variables of the local visualization are written straight into the
							// generated instance's global context; all others go through the
							// online manager.
							if (localVarRef is ILocalVisualizationVarRef)
							{
								((ILocalVisualizationVarRef)localVarRef).Variable.WriteValue(localVarRef.PreparedValue, arguments.GeneratedVisualizationInstance.GlobalContext);
							}
							else
							{
								onlineManager.WriteVariable(localVarRef);
							}

							// as we have a assignment of 2 variables (LVar and RVar) skip next var
							// (values of LVar -> RVar was just written, so no need to write the same variable back)
							++i;
						}
					}
				}
			}
			catch (Exception)
			{	
				//just do nothing when getting an exception...
			}
		}

		#endregion //IInputAction3 Members

		#region IInputAction2 Members

		/// <summary>
		/// Loads the specified control.
		/// </summary>
		public void Load(Control control, int nProjectHandle, Guid gdOwningObject, IVisualElem elem)
		{
			Load(control, elem);
		}

		/// <summary>
		/// Gets whether an element instance is required.
		/// </summary>
		/// <value>true for visugroup input action</value>
		public bool RequiresElementInstance
		{
			// The action needs no element instance.
			get { return false; }
		}

		/// <summary>
		/// Gets the loc name.
		/// </summary>
		/// <value>The loc name.</value>
		public string LocalizedName
		{
			get
			{
				return Strings.STSnippetInput_Name;
			}
		}
		#endregion //IInputAction2 Members

		#region IInputAction4 Members

		/// <summary>
		/// Append the configuration xml-code.
		/// </summary>
		/// <returns>The items to import into the visualization.</returns>
		public ICollection<string> AppendConfigurationXmlSnippet(IVisualElem visualElem, IWebVisualizationXmlGenerator xmlGenerator, XmlTextWriter xmlwriter)
		{
			List<string> lstVisualizationImportItems = new List<string>();
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(this._stSnippet, false, false, false, false);
			IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
			if (parser != null)
			{
				// Produces Snippet > IAssignmentExpression (attribute LValue) > RValue, or Snippet
				// > ICallExpression (attribute Callee) > InputAssigns > InputAssign (attribute
				// Type) > RValue.
				xmlwriter.WriteStartElement("Snippet");
				ISequenceStatement seqStmts = parser.ParseStatement();

				// iterate over all assignment statements
				foreach (IStatement statement in seqStmts.Statements)
				{
					if (statement is IExpressionStatement)
					{
						IExpression expr = ((IExpressionStatement)statement).Expr;

						// a normal ST statement: <expr> = <expr>;
						if (expr is IAssignmentExpression)
						{
							IExpression exprLValue = ((IAssignmentExpression)expr).LValue;
							IExpression exprRValue = ((IAssignmentExpression)expr).RValue;

							if (exprRValue != null && exprLValue != null)
							{
								string stLValue = exprLValue.ToString();
								string stRValue = exprRValue.ToString();
								// IWebVisualizationXmlGenerator2 introduced with V3.5.3.0
								IWebVisualizationXmlGenerator2 xmlGenerator2 = xmlGenerator as IWebVisualizationXmlGenerator2;
								// The normalized target name is both written to the XML and added
								// to the import list, so the two stay consistent.
								if (xmlGenerator2 != null)
									stLValue = xmlGenerator2.AddNormalizedComplexVariable(stLValue);
								xmlwriter.WriteStartElement("IAssignmentExpression");
								xmlwriter.WriteAttributeString("LValue", stLValue);
								this.AppendRValueRpn(xmlGenerator, xmlwriter, stRValue);
								xmlwriter.WriteEndElement();
								lstVisualizationImportItems.Add(stLValue);
								lstVisualizationImportItems.Add(stRValue);
							}
						}
						// a function call
						else if (expr is ICallExpression)
						{
							ICallExpression callExpr = (ICallExpression)expr;

							if (InputSTUtilityFunctions.IsInputSTFunction(callExpr))
							{
								xmlwriter.WriteStartElement("ICallExpression");
								xmlwriter.WriteAttributeString("Callee", callExpr.Callee.ToString());

								IAssignmentExpression[] assigns = callExpr.InputAssigns;

								xmlwriter.WriteStartElement("InputAssigns");

								ILanguageModelManager9 plm9 = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
								if (plm9 == null)
								{
									// not expected to occur (ILanguageModelManager9 introduced with V3.5.2.0)
									xmlGenerator.AddError("ILanguageModelManager9 necessary for creating XML files for the web visualization");
								}
								else
								{
									// Typifying fills RValue.Type, which the Type attribute below
									// needs.
									IExpressionTypifier2 expressionTypifier = (IExpressionTypifier2)plm9.CreateTypifier(xmlGenerator.OnlineApplication, -1, false, false);
									foreach (IAssignmentExpression assignments in assigns)
									{
										// input assign
										if (assignments.RValue != null)
										{
											string stRValue = null;
											expressionTypifier.TypifyExpression(assignments.RValue);
											// Literal parameters are written by value and are not
											// added to the import items; only variable parameters
											// are imported.
											if (assignments.RValue.IsLiteral)
											{
												stRValue = InputSTUtilityFunctions.GetStringLiteralValue(assignments.RValue);
											}
											else
											{
												stRValue = assignments.RValue.ToString();

												if (stRValue.Equals("(flags = VisuElems.Visu_InputFlags.Password)"))
												{
													stRValue = "flags";
												}

												lstVisualizationImportItems.Add(stRValue);
											}

											xmlwriter.WriteStartElement("InputAssign");
											if (assignments.RValue.Type != null)
											{
												string stJavaType = xmlGenerator.GetJavaTypeForIECType(assignments.RValue.Type.ToString(), xmlGenerator.OnlineApplication);
												if (stJavaType != null)
													xmlwriter.WriteAttributeString("Type", stJavaType);
											}
											AppendRValueRpn(xmlGenerator, xmlwriter, stRValue);
											xmlwriter.WriteEndElement();
										}
									}
								}
								// The two end calls close InputAssigns and ICallExpression; they
								// run even when the typifier is missing, which leaves InputAssigns
								// empty.
								xmlwriter.WriteEndElement();
								xmlwriter.WriteEndElement();
							}
						}
					}
				}
				xmlwriter.WriteEndElement();
			}
			return lstVisualizationImportItems;
		}

		// ----------------------------------------------------------------------------
		private void AppendRValueRpn(IWebVisualizationXmlGenerator xmlGenerator, XmlTextWriter xmlwriter, string stExpression)
		{
			xmlwriter.WriteStartElement("RValue");
			// The expression text is converted to RPN snippets by the generator, then each snippet
			// writes its own XML.
			ICollection<IXmlSnippet> rpnSnippets = xmlGenerator.GetRPN(stExpression);
			foreach (IXmlSnippet snippet in rpnSnippets)
			{
				snippet.AppendXmlSnippet((System.Xml.XmlTextWriter)xmlwriter);
			}
			xmlwriter.WriteEndElement();
		}
		#endregion //IInputAction4 Members

		#region IInputAction4 Member

		/// <summary>
		/// Enumerates all containing ST snippets with any tag value.
		/// </summary>
		public IEnumerable<IInputCodeSnippet> STSnippets
		{
			get
			{
				// An empty snippet gives no entries; a non-empty one is reported as tag 0, the
				// standard input.
				if (!string.IsNullOrEmpty(this._stSnippet))
				{
					return new IInputCodeSnippet[] { new InputCodeSnippet(this._stSnippet, 0, true) };
				}
				else
				{
					return new IInputCodeSnippet[0];
				}
			}
		}

		/// <summary>
		/// Sets a ST snippet with a specific tag value.
		/// </summary>
		/// <param name="stSnippet">The value of the ST snippet to set.</param>
		/// <param name="btTag">The tag value to use. Use 0 for standard input.</param>
		/// <returns>Returns true, if a ST snippet with the corresponding tag value could be set.</returns>
		public bool SetSnippetValue(string stSnippet, byte btTag)
		{
			if (stSnippet == null)
			{
				throw new ArgumentNullException("stSnippet");
			}

			// Only tag 0 exists for this action; any other tag is ignored and returns false.
			if (btTag == (byte)0)
			{
				this._stSnippet = stSnippet;
				return true;
			}

			return false;
		}

		#endregion
	}
#pragma warning restore 618
}
