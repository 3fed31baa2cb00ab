/*
 * Implements an input action that lets a user edit one variable of a visual element, either in an
 * inline edit box or in a dialog, with optional min/max limits, password masking and unit
 * conversion. Its settings live in serialized fields; Save copies them from an
 * InputBoxInputControl and Load copies them back. GenerateSTCode emits Structured Text that calls
 * into the visualization library, and it picks the edit box, dialog or default path from IsEdit,
 * IsDefault and the compiler version. It uses the variable names that the framework declared from
 * GetVariablesToDeclare and GetFbVariablesToDeclare. Execute does the same work directly at run
 * time for integrated visualizations, reading values from the list built by GetVariables in the
 * same order. AppendConfigurationXmlSnippet writes the settings for web visualization XML, and
 * GetVariableToModify decides in every path which variable is actually edited.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Holds the persisted settings of one input-box action and serves all of the input-action
	/// interfaces listed below. The StorageVersion and TypeGuid attributes tie the serialized form
	/// of the type to its storage version and type identity.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{E8E7E747-F76F-4DEE-AB1C-B9637E41AC26}")]
	public class InputBoxInputAction : GenericObject2, IInputAction, IInputActionReferencesVisualizations,
        IInputActionHasDeclaration, IInputActionHasDeclaration2, IFindReplace, IInputActionHasCodeOncePerVisualization, IIntegratedVisuInputAction,
        IInputAction2, IInputActionHasDeclaration3, IInputActionHasDeclaration4, IInputAction3, IInputAction4, IInputActionTypeDefault
	{
        #region private constants
        private const string GENERAL_PROPERTY_SUPPORT = "GeneralPropertySupport";
		/// <summary>
		/// Name of the dialog visualization used for input with limits. Code generation,
		/// declarations and ReferencedVisuNames map the InputWithLimits input type to this name,
		/// and they treat any input type string that contains this name the same way.
		/// </summary>
		private const string VISUDIALOGWITHLIMITS  = "VisuDialogs.TextinputWithLimits";
		/// <summary>
		/// These default variable names go into generated code when the code generation data does
		/// not implement IInputCodeGenerationData2. When it does, GenerateSTCode replaces them with
		/// the declared and special variable names.
		/// </summary>
		private const string VISUMEMBERVAR = "m_pParentVisu";
		private const string VISUPARENTVAR = "pParentVisu";
		private const string DIALOGMANAGER = "dialogManager";
		private const string DIALOG = "dialog";
		private const string PAD = "pPad";
        /// <summary>
        /// These suffixes are appended to idents.Visu_InputFlags to name single flag constants in
        /// generated code. For example, the identifier followed by ".Password" names the password
        /// flag.
        /// </summary>
        private const string FLAGS_PASSWORD_MEMBER_ACCESS = ".Password";
        private const string FLAG_CENTER_ON_ELEMENT = ".CenterOnElement";
        private const string FLAG_NESTEDINPUTDIALOG = ".NestedInputDialog";
        private const string FLAG_SHOWLIMITSEXCEEDED = ".ShowLimitsExceeded";
        #endregion

        #region private members
        /// <summary>
        /// Expression of the variable to edit, as entered by the user. When _bUseTextOutputVariable
        /// is set, a non-empty text output variable of the element takes precedence (see
        /// GetVariableToModify). It is also the only text offered to find/replace, and it is
        /// snippet tag 0.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Reference)]
        [DefaultSerialization("InputBoxVariable")]
        [StorageVersion("3.3.0.0")]
		private string _stVariable;

		/// <summary>
		/// Classified by IsEdit (null, empty or Edit) and IsDefault (Default). InputWithLimits is
		/// mapped to VISUDIALOGWITHLIMITS. Any other value is used as the name of a dialog
		/// visualization to open.
		/// </summary>
		[DefaultSerialization("InputType")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.3.0.0")]
        private string _stInputType;

		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("InputBoxMin")]
		[StorageVersion("3.3.0.0")]
        private string _stMin;

		/// <summary>
		/// ST expression for the upper limit; empty means no upper limit. The INT# prefixing for
		/// bare "0" and "1" matches the lower limit.
		/// </summary>
		[DefaultSerialization("InputBoxMax")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.3.0.0")]
        private string _stMax;

		/// <summary>
		/// ST string expression inserted as is into generated code, so a literal must carry its own
		/// quotes. When empty, the dialog title becomes '' and the title reference in function
		/// calls becomes 0.
		/// </summary>
		[DefaultSerialization("InputBoxDialogTitle")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.3.0.0")]
        private string _stDialogTitle;

		/// <summary>
		/// When set, generated code and Execute turn on the password input flag; otherwise they
		/// clear it. In the Execute dialog path it also masks the displayed value with asterisks.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("Password")]
		[StorageVersion("3.3.0.0")]
        private bool _bPasswordInput;

        /// <summary>
        /// When true, the variable bound to the element's text output is edited instead of
        /// _stVariable, as long as such a variable is found. The initializer value true is kept
        /// unless a constructor, Save or deserialization changes it.
        /// </summary>
        [DefaultSerialization("UseTextOutputVariable")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Reference)]
        private bool _bUseTextOutputVariable = true;

        /// <summary>
        /// While false, AfterDeserialize treats _bUseTextOutputVariable as not yet decided and
        /// adjusts it once. The full constructor sets this marker so that its useTextOutputVar
        /// argument is kept.
        /// </summary>
        [DefaultSerialization("TextOutputVariableInitialized")]
        [StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Reference)]
        private bool _bTextOutputVariableInitialized = false;
		
		/// <summary>
		/// Conversion data expression; null or empty means the generated call does not use the
		/// conversion interface. An IVariableWithConversion value on the element's text output
		/// member overrides it (see GetConversionToUse).
		/// </summary>
		[DefaultSerialization("OtherVarConversion")]
		[StorageVersion("3.5.4.0")]
		[DefaultDuplication(DuplicationMethod.Reference), StorageDefaultValue(null)]
        private string _stConversion = null;
    
        #endregion

        #region constructors
        /// <summary>
        /// Leaves every field at its initializer: text output variable on, marker not initialized,
        /// conversion null, all strings null.
        /// </summary>
        public InputBoxInputAction()
		{
		}

        /// <summary>
        /// Sets every setting except the conversion, which stays null. The marker is set so that
        /// AfterDeserialize never overrides useTextOutputVar.
        /// </summary>
        public InputBoxInputAction(bool useTextOutputVar, string variable, string inputType, string min, string max, string dialogTitle, bool passwordInput)
        {
            _bUseTextOutputVariable = useTextOutputVar;
            _stVariable = variable;
            _stInputType = inputType;
            _stMin = min;
            _stMax = max;
            _stDialogTitle = dialogTitle;
            _bPasswordInput = passwordInput;

            _bTextOutputVariableInitialized = true;
        }
        #endregion

        #region overwritten methods
        /// <summary>
        /// Adjusts the object only while the marker is unset, and sets the marker so the adjustment
        /// runs at most once. Text output usage is forced on only when no variable is configured;
        /// otherwise the loaded flag is kept.
        /// </summary>
        public override void AfterDeserialize()
        {
            if (!_bTextOutputVariableInitialized)
            {
                _bTextOutputVariableInitialized = true;
                if (string.IsNullOrEmpty(_stVariable))
                {
                    _bUseTextOutputVariable = true;
                }
            }
        }

        /// <summary>
        /// Diagnostic text only; the password flag and the conversion are not included.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Variable : {0}, InputType : {1}, Min : {2}, Max : {3}, DialogTitle : {4}, Use text output variable : {5}",
                _stVariable, _stInputType, _stMin, _stMax, _stDialogTitle, _bUseTextOutputVariable);
        }
        #endregion

        #region IInputAction Members

        /// <summary>
        /// Returns the Structured Text for this action, an empty string for an unsupported Default
        /// case, or a compile warning when no target variable can be found. The lookup below
        /// decides only whether a target exists, using string values alone. The text that is
        /// actually generated resolves the variable again through GetVariableToModify.
        /// </summary>
        public string GenerateSTCode(IInputCodeGenerationData data)
        {
            IVisualElem elem = data.Element;

            string stVarToModify = _stVariable;
            if (_bUseTextOutputVariable)
            {
                // The element's own text variable member is checked first. When it is missing or
                // renders as an empty string, the first description tree node that has the
                // UseVariableForTextOutput attribute is tried instead.
                IVisualElemMember member = elem.GetVisualElemMember("m_pTextChanges..pVarText");
                if (member != null && !string.IsNullOrEmpty(member.Value.ToString()))
                {
                    stVarToModify = member.Value.ToString();
                }
                else
                {
                    ITypeNode[] nodes = Utilities.FindTypeNodesByAttribute(elem.DescriptionTree, "UseVariableForTextOutput");
                    if ((nodes != null) && (nodes.GetLength(0) > 0))
                    {
                        string stCompletePath = nodes[0].CompletePath;
                        member = elem.GetVisualElemMember(stCompletePath);
                        if (member != null && !string.IsNullOrEmpty(member.Value.ToString()))
                        {
                            stVarToModify = member.Value.ToString();
                        }
                    }
                }
            }

            
            // A null or empty result from both sources means there is nothing to edit, and the
            // else branch emits only a warning.
            if (stVarToModify != null && stVarToModify.Length > 0)
            {
                ILibraryIdentifiers idents = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                System.Diagnostics.Debug.Assert(idents != null);

                // Fallback names, used as they are unless the generation data supplies declared
                // variables.
                string stElemShortCutName = VISUPARENTVAR;
                string stVisuMember = VISUMEMBERVAR;
                string stClientDataVar = "pClientData";
                string stDialogManager = DIALOGMANAGER;
                string stDialog = DIALOG;
                string stPad = PAD;

                if (data is IInputCodeGenerationData2)
                {
                    IInputCodeGenerationData2 dataWithVars = (IInputCodeGenerationData2)data;
                    // The Default type needs the four variables that GetVariablesToDeclare
                    // declares for compiler 3.5.4 or later. On older compilers that method
                    // declares none, so no code is produced here.
                    if (!IsDefault())
                    {
                        Debug.Assert(dataWithVars.DeclaredVariables.Length == 1 ||
                                     dataWithVars.DeclaredVariables.Length == 4);
                    }
                    else
                    {
                        if (CompilerVersions.GE_V35_4)
                        {
                            Debug.Assert(dataWithVars.DeclaredVariables.Length == 4);
                        }
                        else
                        {
                            return String.Empty;
                        }
                    }
                    // Indices follow the order of GetVariablesToDeclare: [0] pointer to the parent
                    // visualization, and when four exist, [1] the dialog struct pointer (pad), [2]
                    // the dialog manager and [3] the dialog. With only one declared variable, the
                    // pad, manager and dialog names keep their defaults.
                    stElemShortCutName = dataWithVars.DeclaredVariables[0].VariableNames[0];
                    stVisuMember = dataWithVars.SpecialVariables.ParentVisuVariable;
                    stClientDataVar = dataWithVars.SpecialVariables.ClientDataVariable;

                    if (dataWithVars.DeclaredVariables.Length == 4)
                    {
                        stPad = dataWithVars.DeclaredVariables[1].VariableNames[0];
                        stDialogManager = dataWithVars.DeclaredVariables[2].VariableNames[0];
                        stDialog = dataWithVars.DeclaredVariables[3].VariableNames[0];
                    }
                }

                // With the default names this yields "pParentVisu := m_pParentVisu;" followed by a
                // newline, and the element is then addressed as pParentVisu^.<InstanceName>. The
                // assignment is emitted before any call so that the pointer is set when the
                // element is used.
                string stElemAssignCode =
                    string.Format("{0} := {1};\n", stElemShortCutName, stVisuMember);

                string stElemName = string.Format("{0}^.{1}", stElemShortCutName, elem.InstanceName);

                StringBuilder sb = new StringBuilder(2500);
                bool bGenerateLibCheck = true;
                if(data is IInputCodeGenerationData3)
                {
                    if(!((IInputCodeGenerationData3)data).GenerateSingletonCode)
                    {
                        bGenerateLibCheck = false;
                    }
                }
                if (bGenerateLibCheck)
                {
                    sb.AppendLine(String.Format("{{IF defined(variable:{0})}}", idents.VersionIdentifiers.VisuElemBase_3_1_2_0));
                }

                bool bOnExpressionError = false;
                // check input box variable for on expression
                if(CompilerVersions.GE_34_3)
                {
                    IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stVarToModify, false, false, false, false);
                    IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
                    IExpression expr = parser.ParseExpression();
                    bOnExpressionError = (expr != null &&
                                            (!(expr is IVariableExpression)
                                            && !(expr is ICompoAccessExpression)
                                            && !(expr is IIndexAccessExpression)
                                            && !(expr is IGlobalScopeExpression)
                                            && !(expr is IDeRefAccessExpression)));
                }
                

                if (bOnExpressionError)
                {
                    string stMessage = String.Format(Strings.InputOnExpression_Error, stVarToModify);
                    sb.AppendFormat("{{error '{0}' show_compile}}", stMessage);
                }
                else
                {
                    // Normal path: element assignment, source position and the input call or calls
                    // for the configured input type.
                    sb.AppendLine(GenerateSTRecentLibrarySetInputCode(stElemAssignCode, stElemName, stClientDataVar,
                                                                      stPad, stDialogManager, stDialog, data));
                }
                if (bGenerateLibCheck)
                {
                    sb.AppendLine("{ELSE}");
                    // Pairs with the {IF defined} at the top; when the library identifier is
                    // missing, the ELSE branch makes compilation fail with a message that asks for
                    // library version 3.1.2.0.
                    string stMessage = string.Format(Strings.OldLibraryVersionWithVersion_Pattern, "VisuElems.library", "3.1.2.0");
                    sb.AppendLine(String.Format("{{error '{0}' show_compile}}", stMessage));
                    sb.AppendLine("{END_IF}");
                }
                return sb.ToString();
            }
            else
            {
                StringBuilder sb = new StringBuilder(2500);
                sb.Append(GetSourcePosition(data.BasePosition));

                string stMessage = String.Format(Strings.NoInputVariableConfigured, Strings.InputBoxInput_Name);

                sb.AppendFormat("{{warning '{0}' show_compile}}", stMessage);

                return sb.ToString();
            }
        }

        /// <summary>
        /// Convenience overload: uses the primary project's handle and the element's owning object
        /// for intellisense, then delegates to the four-argument Load.
        /// </summary>
        public void Load(Control control, IVisualElem elem)
        {
            Load(control, SystemInstances.Engine.Projects.PrimaryProject.Handle, elem.OwningObjectGuid, elem);
        }

        /// <summary>
        /// Mirror of Load: throws for a null control or a control that is not an
        /// InputBoxInputControl, then copies all eight settings, including the conversion, back
        /// into the fields.
        /// </summary>
        public void Save(Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            if (!(control is InputBoxInputControl))
            {
                throw new ArgumentException("control");
            }

            InputBoxInputControl inputBoxInputControl = (InputBoxInputControl)control;

            _stInputType = inputBoxInputControl.InputType;
            _stMin = inputBoxInputControl.Min;
            _stMax = inputBoxInputControl.Max;
            _stDialogTitle = inputBoxInputControl.DialogTitle;
            _bPasswordInput = inputBoxInputControl.PasswordInput;
            _bUseTextOutputVariable = inputBoxInputControl.UseTextOutputVariable;
            _stVariable = inputBoxInputControl.Variable;
            _stConversion = inputBoxInputControl.Conversion;
        }
        #endregion

        #region members IInputActionReferencesVisualizations
        /// <summary>
        /// Names the dialog visualizations this action opens. Null, empty, Edit and Default give an
        /// empty array. InputWithLimits, or any type containing the limits dialog name, gives that
        /// dialog name. Any other value, for example "MyDialog", is returned as the single name.
        /// </summary>
        public string[] ReferencedVisuNames
        {
            get
            {
                if (_stInputType != null && _stInputType.Length != 0 && !_stInputType.Equals(InputEditTypes.Edit.ToString()))
                {
                    if  (_stInputType.Equals(InputEditTypes.InputWithLimits.ToString()) || _stInputType.Contains(VISUDIALOGWITHLIMITS))
                    {
                        return new string[] {VISUDIALOGWITHLIMITS};
                    }
                    else
                    {
                        if (_stInputType.Equals(InputEditTypes.Default.ToString()))
                        {
                            return new string[] { };
                        }
                        return new string[] { _stInputType };
                    }
                }
                else
                {
                    return new string[] { };
                }
            }
        }
        #endregion

        #region members IFindReplace
        /// <summary>
        /// Only _stVariable is searchable, as a single block. The position ids and offsets describe
        /// where its text starts, and Replace later decodes a combined position back into a base id
        /// and an offset.
        /// </summary>
        public SearchableTextBlock[] GetSearchableTextBlocks()
        {
            SearchableTextBlock[] aBlocks = new SearchableTextBlock[1];
            aBlocks[0] = new SearchableTextBlock();

            aBlocks[0].Text = _stVariable;
            aBlocks[0].PositionIds = new long[] { -1, 0 };
            aBlocks[0].PositionOffsets = new int[] { 0, 0 };

            return aBlocks;
        }
        /// <summary>
        /// Only the offset part of the position is used, and the edit always applies to
        /// _stVariable. Example: "PLC_PRG.a" with offset 8, length 1 and replacement "b": Remove
        /// gives "PLC_PRG.", then Insert gives "PLC_PRG.b". String.Remove throws if offset plus
        /// length runs past the end of the text.
        /// </summary>
        public void Replace(long nPosition, int nLength, string stReplacement)
        {
            long lBaseId;
            short nOffset;
            PositionHelper.SplitPosition(nPosition, out lBaseId, out nOffset);

            string stNewContent = _stVariable;
            stNewContent = stNewContent.Remove(nOffset, nLength);
            stNewContent = stNewContent.Insert(nOffset, stReplacement);

            _stVariable = stNewContent;
        }
        #endregion

        #region members IIntegratedVisuInputAction
        /// <summary>
        /// Nothing to prepare here; every value Execute needs comes from the fields and from its
        /// own arguments.
        /// </summary>
        public void Initialize(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
        {
        }

        /// <summary>
        /// The action is always offered, so Message never has text to show.
        /// </summary>
        public IIntegratedVisuInputActionAvailability Available
        {
            get { return IIntegratedVisuInputActionAvailability.Always; }
        }

        public string Message
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Order matters: Execute reads this list by a running index. The target is always first
        /// (writable, any type), followed by min, max and dialog title, each only when non-empty.
        /// Example: min "0" and title "'Set'" with no max give [target, min, title] at indices 0,
        /// 1, 2.
        /// </summary>
        public IInputVariable[] GetVariables(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
        {
            List<IInputVariable> varList = new List<IInputVariable>();
            
            string stVarToModify = GetVariableToModify(visualElem);
            varList.Add(new InputVariable(stVarToModify, InputVariableType.AnyType, variablePreprocessor,
                null, InputVariableFlags.Writable));

            if (!string.IsNullOrEmpty(_stMin))
            {
                varList.Add(new InputVariable(_stMin, InputVariableType.AnyNumType, variablePreprocessor));
            }

            if (!string.IsNullOrEmpty(_stMax))
            {
                varList.Add(new InputVariable(_stMax, InputVariableType.AnyNumType, variablePreprocessor));
            }

            if (!string.IsNullOrEmpty(_stDialogTitle))
            {
                varList.Add(new InputVariable(_stDialogTitle, InputVariableType.StdLengthStringType, variablePreprocessor));
            }
            
            IInputVariable[] aResult = new IInputVariable[varList.Count];
            varList.CopyTo(aResult);

            return aResult;
        }

        /// <summary>
        /// No further checks are made on the resolved variables.
        /// </summary>
        public bool FinalCheckHasErrors(IInputVariable[] variables, IVariablePreprocessor variablePreprocessor)
        {
            return false;
        }

        /// <summary>
        /// Run-time counterpart of the generated code for integrated visualizations. The edit box
        /// is used for Edit, Default and limits inputs; only other dialog names open a dialog. When
        /// SetDialog reports false, nothing else is done.
        /// </summary>
        public void Execute(IIntegratedVisuInputActionExecuteArguments arguments, IInputVariable[] variables, IVariablePreprocessor variablePreprocessor, IIntegratedVisuOnlineManager onlineManager)
        {
            IVisu_EditboxInput editBox = arguments.ClientData.Get_inputdata().Get_editboxinput();

            IGlobalContext context = arguments.GeneratedVisualizationInstance.GlobalContext;

            bool bUseEditBox = IsEdit();
            string stInputType = _stInputType;
            if (stInputType != null)
            {
                if (stInputType.Equals(InputEditTypes.InputWithLimits.ToString()) || stInputType.Contains(VISUDIALOGWITHLIMITS))
                {
                    bUseEditBox = true;
                }
                if (stInputType.Equals(InputEditTypes.Default.ToString()))
                {
                    bUseEditBox = true;
                }
            }
            bool bHasDialog = editBox.SetDialog(!bUseEditBox, context);

            if (!bHasDialog)
            {
                return;
            }

            int nVariableIndex = 0;
            // Index 0 is always the target variable (see GetVariables); its current value is shown
            // in the dialog.
            string stValue = variables[nVariableIndex].OnlineVarRef.Value.ToString();
            nVariableIndex++;

            IVisualElementIEC visualElem = arguments.VisualElementIEC;
            string stVarToModify = GetVariableToModify(arguments.VisualElem);
            // The preprocessor may rewrite the expression, for example to qualify it, before the
            // edit box binds to it.
            if (variablePreprocessor != null)
            {
                stVarToModify = variablePreprocessor.PreprocessVariableExpression(stVarToModify);
            }

            string stMin = null;
            if (!String.IsNullOrEmpty(_stMin))
            {
                // Invariant culture keeps the decimal point fixed, so 2.5 becomes "2.5" under any
                // user locale. The index advances only when the limit is configured, matching the
                // order in GetVariables.
                stMin = string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}", variables[nVariableIndex].OnlineVarRef.Value);
                nVariableIndex++;
            }

            string stMax = null;
            if (!String.IsNullOrEmpty(_stMax))
            {
                stMax = string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}", variables[nVariableIndex].OnlineVarRef.Value);
                nVariableIndex++;
            }

            editBox.SetVariables(visualElem, stVarToModify, stMin, stMax, context);
            editBox.SetCallingElement(visualElem, context);

            // The flag bit is read from the Visu_InputFlags enumeration at run time. (short)(-1 ^
            // flag) is the complement mask, so with flags 5 and a password bit of 4, clearing
            // gives 5 AND NOT 4 = 1, and setting keeps 5.
            short nPasswordFlag = (short)arguments.EnumValueLookup.GetEnumValue("Visu_InputFlags", "Password");

            short nEditInputFlags = editBox.__getInputFlags(context);

            if (_bPasswordInput)
            {
                nEditInputFlags |= nPasswordFlag;
            } else
            {
                nEditInputFlags &= (short)(-1 ^ nPasswordFlag);
            }

            editBox.__setInputFlags(nEditInputFlags, context);

            // Dialog path: a dialog name the manager cannot find throws an
            // IntegratedVisuInputActionException whose message names the configured input type.
            if (!bUseEditBox)
            {
                IDialogManagerBase dlgManager = arguments.GeneratedVisualizationInstance.VisuManager.GetDialogManagerBase(context);

                IVisualisationDialogIEC dlg = dlgManager.GetDialog(stInputType, context);
                if (dlg == null)  // error: dialog is not instantiated in configuration of some visualization
                {
                    string stMessage = String.Format(Strings.DialogToOpenNotFound_Error, _stInputType);
                    throw new IntegratedVisuInputActionException(stMessage);
                }
                // The dialog's fields are filled only when a client interface is returned; the
                // dialog is opened in either case.
                IDialogInterface dlgIF = dlgManager.GetClientInterface(dlg, arguments.ClientData, context);
                if (dlgIF != null)
                {
                    dlgIF.SetValue("bInit", true);
                    string stTitle = String.Empty;
                    if (!String.IsNullOrEmpty(_stDialogTitle))
                    {
                        // The title is the last optional entry in GetVariables, so it is read
                        // after min and max have advanced the index.
                        stTitle = variables[nVariableIndex].OnlineVarRef.Value.ToString();
                        nVariableIndex++;
                    }
                    dlgIF.SetValue("stTitle", stTitle);

                    // The dialog fields expect strings, so limits that are not configured are
                    // passed as empty text instead of null.
                    if (stMin == null)
                    {
                        stMin = String.Empty;
                    }

                    if (stMax == null)
                    {
                        stMax = String.Empty;
                    }
                    dlgIF.SetValue("stMin", stMin);
                    dlgIF.SetValue("stMax", stMax);

                    dlgIF.SetValue("stVariableValue", stValue);
                    string stOutputValue = stValue;
                    // The real value stays in stVariableValue, while the visible text is masked
                    // with the same length. For example, "abc" becomes "***".
                    if (_bPasswordInput)
                    {
                        char[] aBuffer = new char[stValue.Length];
                        for (int i = 0; i < stValue.Length; i++)
                        {
                            aBuffer[i] = '*';
                        }
                        stOutputValue = new string(aBuffer);
                    }
                    dlgIF.SetValue("stOutputValue", stOutputValue);

                    dlgIF.SetValue("flags", nEditInputFlags);

                    dlg.SetDialogInterface(dlgIF, context);
                }

                dlgManager.OpenDialog(dlg, arguments.ClientData, true, null, context);
            }
        }
        #endregion

        #region IInputActionHasDeclaration
        /// <summary>
        /// Connects intellisense to the project and object first, then copies the eight settings
        /// into the control. Throws for a null control or a control that is not an
        /// InputBoxInputControl.
        /// </summary>
        public void Load(Control control, int nProjectHandle, Guid gdVisualObject, IVisualElem elem)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            if (!(control is InputBoxInputControl))
            {
                throw new ArgumentException("control");
            }

            InputBoxInputControl inputBoxInputControl = (InputBoxInputControl)control;
            inputBoxInputControl.InitializeIntellisense(nProjectHandle, gdVisualObject);
            inputBoxInputControl.Variable = _stVariable;
            inputBoxInputControl.InputType = _stInputType;
            inputBoxInputControl.Min = _stMin;
            inputBoxInputControl.Max = _stMax;
            inputBoxInputControl.DialogTitle = _stDialogTitle;
            inputBoxInputControl.PasswordInput = _bPasswordInput;
            inputBoxInputControl.UseTextOutputVariable = _bUseTextOutputVariable;
            inputBoxInputControl.Conversion = _stConversion;
        }

        /// <summary>
        /// Always true: the generated code addresses the element by its instance name through the
        /// parent visualization pointer.
        /// </summary>
        public bool RequiresElementInstance
        {
            get { return true; }
        }

        public string LocalizedName
        {
            get { return Strings.InputBoxInput_Name; }
        }

        /// <summary>
        /// Declares the variables that GenerateSTCode reads back by index. The owning object is
        /// looked up in the given project when the handle is non-negative and the object exists
        /// there; otherwise it is searched for in all projects.
        /// </summary>
        public IVariableToDeclare[] GetVariablesToDeclare(int nProjectHandle, Guid gdOwningObject, IVisualElem optionalElem)
        {
            ILibraryIdentifiers idents = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
            System.Diagnostics.Debug.Assert(idents != null);

            IMetaObjectStub stub;
            if ((nProjectHandle >= 0) && SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, gdOwningObject))
            {
                stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdOwningObject);
            }
            else
            {
                stub = Utilities.FindMetaObjectStubInAllProjects(gdOwningObject);
            }
            // Non-edit types with a known owner get four variables: owner pointer, dialog struct
            // pointer, dialog manager and dialog. When the input type is null or Edit, or no owner
            // is found, only the owner pointer is declared, typed as a pointer to BYTE when there
            // is no owner.
            if (stub != null && _stInputType != null && !_stInputType.Equals(InputEditTypes.Edit.ToString()))
            {
                string stInputType = _stInputType;

                if (stInputType.Equals(InputEditTypes.InputWithLimits.ToString()))
                {
                    stInputType = VISUDIALOGWITHLIMITS;
                }

                // Default uses the fixed Visu_StructInputDialog struct and needs compiler 3.5.4 or
                // later. On older compilers it returns null, which matches the empty code
                // GenerateSTCode returns in that case.
                if (IsDefault())
                {
                    if (CompilerVersions.GE_V35_4)
                    {
                        return new IVariableToDeclare[]{
                                                    new InputVariableToDeclare(String.Format("POINTER TO {0}",
                                                        stub.Name + Constants.VISU_FB_EXTENSION)),
                                                    new InputVariableToDeclare(String.Format("POINTER TO {0}",
                                                        "VisuElems.Visu_StructInputDialog")),
                                                    new InputVariableToDeclare(idents.IDialogManager),
                                                    new InputVariableToDeclare(idents.IVisualisationDialog)
                                                    };
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    // For named dialogs the struct type is the dialog name plus
                    // DIALOG_STRUCT_EXTENSION, with InputWithLimits already mapped to
                    // VISUDIALOGWITHLIMITS.
                    return new IVariableToDeclare[]{
                                                    new InputVariableToDeclare(String.Format("POINTER TO {0}",
                                                        stub.Name + Constants.VISU_FB_EXTENSION)),
                                                    new InputVariableToDeclare(String.Format("POINTER TO {0}",
                                                        stInputType + Constants.DIALOG_STRUCT_EXTENSION)),
                                                    new InputVariableToDeclare(idents.IDialogManager),
                                                    new InputVariableToDeclare(idents.IVisualisationDialog)
                                                    };
                }
            }
            else
            {
                return new IVariableToDeclare[]{
                                                    new InputVariableToDeclare(String.Format("POINTER TO {0}",
                                                        stub != null ? stub.Name + Constants.VISU_FB_EXTENSION : "BYTE"))
                                                };
            }
        }
        #endregion

        #region IInputActionHasDeclaration2 Members

        /// <summary>
        /// Declares one variable of type __LAZY only when compiler 3.4.4 or later, an
        /// IVisualizationProfile3 profile with language model 2.0 or later, and the general
        /// property support option all hold; otherwise it returns null. The code paths that emit
        /// __PROPERTYINFO test the same conditions before they read DeclaredFbVariables[0].
        /// </summary>
        public IVariableToDeclare[] GetFbVariablesToDeclare(int nProjectHandle, Guid gdOwningObject, IVisualElem optionalElem)
        {
            bool bGeneralPropertySupport = OptionHelper.GeneralPropertySupport;

            if (CompilerVersions.GE_V34_4 && ((Common.VisualProfileManager.ActiveProfile is IVisualizationProfile3) && ((IVisualizationProfile3)Common.VisualProfileManager.ActiveProfile).ProfileInfo2.LanguageModelVersionInfo.GE(2, 0)) && (bGeneralPropertySupport))
            {
                return new IVariableToDeclare[]{
                                                    new InputVariableToDeclare("__LAZY")
                                                };
            }
            return null;
        }

        #endregion

        #region members IInputActionTypeDefault
        /// <summary>
        /// Same result as IsDefault.
        /// </summary>
        public bool ActionTypeIsDefault
        {
            get
            {
                if (IsDefault())
                {
                    return true;
                }
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Writes the web visualization configuration: InputType, PasswordInput and the resolved
        /// Variable as plain elements, then DialogTitle, Min and Max as RPN. Returns the variable
        /// as the single referenced variable name. Normalizing the variable and typing the limits
        /// happen only when the generator also implements IWebVisualizationXmlGenerator2.
        /// </summary>
        public System.Collections.Generic.ICollection<string> AppendConfigurationXmlSnippet(IVisualElem visualElem, IWebVisualizationXmlGenerator xmlGenerator, XmlTextWriter xmlwriter)
        {
            string stVariableToModify = GetVariableToModify(visualElem);

            IWebVisualizationXmlGenerator2 xmlGenerator2 = xmlGenerator as IWebVisualizationXmlGenerator2;
            if (xmlGenerator2 != null)
            {
                stVariableToModify = xmlGenerator2.AddNormalizedComplexVariable(stVariableToModify);
            }

            xmlwriter.WriteElementString("InputType", _stInputType);
            xmlwriter.WriteElementString("PasswordInput", XmlConvert.ToString(_bPasswordInput));
            xmlwriter.WriteElementString("Variable", stVariableToModify);

            ICompiledType resultTypeMin = null;
            ICompiledType resultTypeMax = null;
            if (xmlGenerator2 != null)
            {
                if (!String.IsNullOrEmpty(_stMin))
                {
                    resultTypeMin = xmlGenerator2.DetermineResultType(_stMin);
                }
                if (!String.IsNullOrEmpty(_stMax))
                {
                    resultTypeMax = xmlGenerator2.DetermineResultType(_stMax);
                }
            }

            AppendRpn(xmlGenerator, xmlwriter, "DialogTitle", _stDialogTitle, null);

            AppendRpn(xmlGenerator, xmlwriter, "Min", _stMin, resultTypeMin);
            AppendRpn(xmlGenerator, xmlwriter, "Max", _stMax, resultTypeMax);

            return new string[] {stVariableToModify};
        }

        /// <summary>
        /// Writes nothing for an empty expression. Otherwise it writes an element named by stTag,
        /// adds a Type attribute when a result type is known, and adds one child snippet per RPN
        /// item from the generator.
        /// </summary>
        private void AppendRpn(IWebVisualizationXmlGenerator xmlGenerator, XmlTextWriter xmlwriter, string stTag, string stExpression, ICompiledType resultType)
        {
            if (!String.IsNullOrEmpty(stExpression))
            {
                xmlwriter.WriteStartElement(stTag);
                if (resultType != null)
                {
                    xmlwriter.WriteAttributeString("Type", resultType.ToString());
                }
                System.Collections.Generic.ICollection<IXmlSnippet> rpn = xmlGenerator.GetRPN(stExpression);
                foreach (IXmlSnippet i in rpn)
                {
                    i.AppendXmlSnippet(xmlwriter);
                }
                xmlwriter.WriteEndElement();
            }
        }

        #region IInputActionHasCodeOncePerVisualization Members

        public string GenerateSTCodeOncePerVisu()
        {
            ILibraryIdentifiers idents = LibraryIdentifiersFactory.CreateLibraryIdentifiers();

            System.Diagnostics.Debug.Assert(idents != null);

            string stMessage = string.Format(Strings.OldLibraryVersionWithVersion_Pattern, "VisuElems.library", "3.2.0.0");

            stMessage = string.Format("{{error '{0}' show_compile}}", stMessage);

            string v320Code =
                string.Format("{{IF NOT defined(variable:{0})}}\r\n{1}\r\n{{END_IF}}\r\n",
                              idents.VersionIdentifiers.VisuElemBase_3_2_0_0, stMessage);

            return v320Code;
        }

        #endregion

        #region private methods
        /// <summary>
        /// Exposes the four expressions as editable snippets, leaving out empty ones. The tags 0 to
        /// 3 (variable, title, min, max) are the ones SetSnippetValue switches on.
        /// </summary>
        private IEnumerable<IInputCodeSnippet> GetSTSnippets()
        {
            List<IInputCodeSnippet> snippets = new List<IInputCodeSnippet>();

            if (!String.IsNullOrEmpty(_stVariable))
            {
                snippets.Add(new InputCodeSnippet(_stVariable, 0, false));
            }

            if (!String.IsNullOrEmpty(_stDialogTitle))
            {
                snippets.Add(new InputCodeSnippet(_stDialogTitle, 1, false));
            }

            if (!String.IsNullOrEmpty(_stMin))
            {
                snippets.Add(new InputCodeSnippet(_stMin, 2, false));
            }

            if (!String.IsNullOrEmpty(_stMax))
            {
                snippets.Add(new InputCodeSnippet(_stMax, 3, false));
            }

            return snippets;
        }
        #endregion

        #region IInputCodeSnippetsHandler Members

        public IEnumerable<IInputCodeSnippet> STSnippets
        {
            get { return GetSTSnippets(); }
        }

        /// <summary>
        /// Writes the expression back to the field that matches the tag used in GetSTSnippets. A
        /// null snippet throws; an unknown tag changes nothing and returns false.
        /// </summary>
        public bool SetSnippetValue(string stSnippet, byte btTag)
        {
            if (stSnippet == null)
            {
                throw new ArgumentNullException("stSnippet");
            }

            switch (btTag)
            {
                case 0:
                    _stVariable = stSnippet;
                    return true;

                case 1:
                    _stDialogTitle = stSnippet;
                    return true;

                case 2:
                    _stMin = stSnippet;
                    return true;

                case 3:
                    _stMax = stSnippet;
                    return true;
            }

            return false;
        }
        #endregion

        #region private methods
        private static string GetSourcePosition(long lBasePosition)
        {
            if (lBasePosition == -1L)
            {
                return string.Empty;
            }
            return string.Format("{{p {0}}}", lBasePosition);
        }
        /// <summary>
        /// Decides which variable is edited. With text output usage on, an IVariableWithConversion
        /// value on the text member gives its Variable directly. Otherwise a non-empty string value
        /// of that member is used, then the first node marked UseVariableForTextOutput in the
        /// description tree. If none of these gives a value, _stVariable is used.
        /// </summary>
        private string GetVariableToModify(IVisualElem visualElem)
        {
            string stVarToModify = _stVariable;
            
            if (_bUseTextOutputVariable)
            {
                IVisualElemMember member = visualElem.GetVisualElemMember("m_pTextChanges..pVarText");
					
                if(member != null && member.Value is IVariableWithConversion)
                {
                    IVariableWithConversion variable = (IVariableWithConversion)member.Value;
                    stVarToModify = variable.Variable;
                    return  stVarToModify;
                }
					
                if (member != null && !String.IsNullOrEmpty(member.Value.ToString()))
                {
                    stVarToModify = member.Value.ToString();
                }
                else
                {
                    ITypeNode[] nodes = Utilities.FindTypeNodesByAttribute(visualElem.DescriptionTree, "UseVariableForTextOutput");
                    if ((nodes != null) && (nodes.GetLength(0) > 0))
                    {
                        string stCompletePath = nodes[0].CompletePath;
                        member = visualElem.GetVisualElemMember(stCompletePath);
                        if (member != null && !String.IsNullOrEmpty(member.Value.ToString()))
                        {
                            stVarToModify = member.Value.ToString();
                        }
                    }
                }
            }
            return  stVarToModify;
        }
		
		/// <summary>
		/// Uses the same sources as GetVariableToModify, but only IVariableWithConversion values
		/// supply a conversion. Plain string values are skipped, so the description tree node is
		/// checked even when the text member holds a string. Without a match, _stConversion is
		/// returned.
		/// </summary>
		private string GetConversionToUse(IVisualElem visualElem)
        {
            string stConversion = _stConversion;
            
            if (_bUseTextOutputVariable)
            {
                IVisualElemMember member = visualElem.GetVisualElemMember("m_pTextChanges..pVarText");
					
                if(member != null && member.Value is IVariableWithConversion)
                {
                    IVariableWithConversion variable = (IVariableWithConversion)member.Value;
                    stConversion = variable.Conversion;
                    return  stConversion;
                }
					
                ITypeNode[] nodes = Utilities.FindTypeNodesByAttribute(visualElem.DescriptionTree, "UseVariableForTextOutput");
                if ((nodes != null) && (nodes.GetLength(0) > 0))
                {
                    string stCompletePath = nodes[0].CompletePath;
                    member = visualElem.GetVisualElemMember(stCompletePath);
                    if(member != null && member.Value is IVariableWithConversion)
                    {
                        IVariableWithConversion variable = (IVariableWithConversion)member.Value;
                        stConversion = variable.Conversion;
                        return  stConversion;
                    }
                }
            }
            return  stConversion;
        }

        /// <summary>
        /// Dispatches by input type and compiler: Default uses call type 3. From compiler 3.5.4 on,
        /// Edit uses call type 2 and dialogs use call type 1 of AddCodeFuntionCall. Older compilers
        /// use AddCodeForTypeEdit or AddCodeForTypeDialog. The element assignment is appended
        /// before any call.
        /// </summary>
        private string GenerateSTRecentLibrarySetInputCode(string stElemAssignCode, string stElemName, string stClientDataVar, string stPad, string stDialogManager, string stDialog, IInputCodeGenerationData data)
        {
            StringBuilder sbCode = new StringBuilder(2000);
            ILibraryIdentifiers idents = LibraryIdentifiersFactory.CreateLibraryIdentifiers();

            sbCode.Append(GetSourcePosition(data.BasePosition));

            string stVarToModify = GetVariableToModify(data.Element);
			
            string stConversionToUse = GetConversionToUse(data.Element);
            sbCode.AppendLine(stElemAssignCode);
            if (IsDefault())
            {
                sbCode.Append(AddCodeFuntionCall(stClientDataVar, stElemName, data, idents, stVarToModify, stPad, stDialogManager, stDialog, 3, stConversionToUse));
            }
            else
            {
                if (CompilerVersions.GE_V35_4)
                {
                    if (IsEdit())
                    {
                        sbCode.Append(AddCodeFuntionCall(stClientDataVar, stElemName, data, idents, stVarToModify, stPad, stDialogManager, stDialog, 2, stConversionToUse));
                    }
                    else
                    {
                        sbCode.Append(AddCodeFuntionCall(stClientDataVar, stElemName, data, idents, stVarToModify, stPad, stDialogManager, stDialog, 1, stConversionToUse));
                    }
                }
                else
                {
                    if (IsEdit())
                    {
                        sbCode.Append(AddCodeForTypeEdit(stClientDataVar, stElemName, data, idents, stVarToModify, false));
                    }
                    else
                    {
                        sbCode.Append(AddCodeForTypeDialog(stClientDataVar, stElemName, data, idents, stVarToModify, stPad, stDialogManager, stDialog));
                    }
                }
            }
            return sbCode.ToString();
        }

        private string AddCodeForTypeEdit(string stClientDataVar, string stElemName, IInputCodeGenerationData data,
                                                ILibraryIdentifiers idents, string stVariable, bool bForTypeDefault)
        {
            StringBuilder sbCode = new StringBuilder(2000);

            if ((Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.2.0.0"))
            {
                sbCode.AppendLine(String.Format("{0}^.Inputdata.EditboxInput.SetDialog(FALSE);", stClientDataVar));

                if (_bPasswordInput)
                {
                    sbCode.AppendLine(String.Format("{0}^.Inputdata.Editboxinput.InputFlags := {0}^.Inputdata.Editboxinput.InputFlags OR {1}{2};",
                        stClientDataVar, idents.Visu_InputFlags, FLAGS_PASSWORD_MEMBER_ACCESS));
                }
                else
                {
                    sbCode.AppendLine(String.Format("{0}^.Inputdata.Editboxinput.InputFlags := {0}^.Inputdata.Editboxinput.InputFlags AND NOT {1}{2};",
                        stClientDataVar, idents.Visu_InputFlags, FLAGS_PASSWORD_MEMBER_ACCESS));
                }
            }

            if (Common.VisualProfileManager.ActiveProfile is IVisualizationProfile3)
            {
                if ((Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.4.1.0") &&
                    Common.VisualProfileManager.ActiveProfile != null && Common.VisualProfileManager.ActiveProfile is IVisualizationProfile3 &&
                    ((IVisualizationProfile3)Common.VisualProfileManager.ActiveProfile).ProfileInfo2.LanguageModelVersionInfo.GE(1, 0))
                {

                    IInputCodeGenerationData6 dataWithVars = data as IInputCodeGenerationData6;

                    bool bGeneralPropertySupport = OptionHelper.GeneralPropertySupport;
                    // Same conditions as GetFbVariablesToDeclare, plus data that can supply
                    // declared FB variables. This is why DeclaredFbVariables[0] below refers to
                    // the __LAZY variable declared there.
                    bGeneralPropertySupport = CompilerVersions.GE_V34_4 && 
                        (Common.VisualProfileManager.ActiveProfile != null &&
                        Common.VisualProfileManager.ActiveProfile is IVisualizationProfile3 &&
                         ((IVisualizationProfile3)Common.VisualProfileManager.ActiveProfile).ProfileInfo2.
                             LanguageModelVersionInfo.GE(2, 0) && (bGeneralPropertySupport) &&
                              (dataWithVars != null));

                    if (bGeneralPropertySupport)
                    {
                        string stFbVariable = dataWithVars.DeclaredFbVariables[0].VariableNames[0];

                        // Type, size and bit offset come from the original variable, while the
                        // address comes from the FB variable that __PROPERTYINFO fills. For
                        // example, it emits __PROPERTYINFO(PLC_PRG.x, fbVar); followed by
                        // Set_Generic_Input2(ADR(fbVar), __TYPEOF(PLC_PRG.x), ...).
                        sbCode.AppendLine(string.Format(
                            "__PROPERTYINFO({0}, {1});\n{2}^.Inputdata.EditboxInput.Set_Generic_Input2(ADR({1}), __TYPEOF({0}), SIZEOF({0}), __bitoffset({0}));",
                            stVariable, stFbVariable, stClientDataVar));
                    }
                    else
                    {
                        sbCode.AppendLine(string.Format(
                            "{0}^.Inputdata.EditboxInput.Set_Generic_Input2(ADR({1}), __TYPEOF({1}), SIZEOF({1}), __bitoffset({1}));",
                            stClientDataVar, stVariable));
                    }
                }
                else
                {
                    sbCode.AppendLine(string.Format(
                        "{0}^.Inputdata.EditboxInput.Set_Generic_Input(ADR({1}), __TYPEOF({1}), SIZEOF({1}));",
                        stClientDataVar, stVariable));
                }
            }
            else
            {
                sbCode.AppendLine(string.Format(
                    "{0}^.Inputdata.EditboxInput.Set_Generic_Input(ADR({1}), __TYPEOF({1}), SIZEOF({1}));",
                    stClientDataVar, stVariable));
            }
            sbCode.AppendLine(String.Format("{0}^.Inputdata.editboxInput.SetCallingElement({1});",
                                            stClientDataVar, stElemName));

            if ((Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.2.0.0"))
            {
                sbCode.AppendLine(GenerateSetBorder(stClientDataVar, true, idents, bForTypeDefault));
                sbCode.AppendLine(GenerateSetBorder(stClientDataVar, false, idents, bForTypeDefault));
            }

            return sbCode.ToString();
        }

        /// <summary>
        /// Dialog code for compilers older than 3.5.4. It is reached only when IsEdit is false, so
        /// _stInputType is non-null. The emitted code gets the dialog by name and, inside IF dialog
        /// &lt;&gt; 0, binds the variable, sets borders and the calling element, and fills the pad.
        /// Before closing that IF, it opens the dialog.
        /// </summary>
        private StringBuilder AddCodeForTypeDialog(string stClientDataVar, string stElemName, IInputCodeGenerationData data,
                                                            ILibraryIdentifiers idents, string stVariable, string stPad, string stDialogManager, string stDialog)
        {
            StringBuilder sbCode = new StringBuilder(2000);
            string stInputType;

            bool bCreateCheckLibVersionVisuDialogWithLimit = false;				
            bool bDialogWithLimits = false;
            stInputType = _stInputType;
            if (stInputType.Equals(InputEditTypes.InputWithLimits.ToString()) || stInputType.Contains(VISUDIALOGWITHLIMITS))
            {
                stInputType = VISUDIALOGWITHLIMITS;
                bDialogWithLimits = true;
				bCreateCheckLibVersionVisuDialogWithLimit = true;
            }
            // From compiler 3.4 on, a compile warning is added when no instance of the dialog is
            // defined on the PLC side.
            if (CompilerVersions.GE_34)
            {
                sbCode.AppendLine(String.Format(
                    "{{IF NOT defined (variable:{0})}}\r\n" +
                    "{{warning '{1}' show_compile}}\r\n" +
                    "{{END_IF}}",
                    VisuInstanceNameBuilder.BuildInstanceName(data, stInputType),
                    String.Format(Strings.DialogNotInstantiatedOnPlcPattern, stInputType)));
            }

            if (bCreateCheckLibVersionVisuDialogWithLimit)
			{
				sbCode.AppendLine(String.Format("{{IF defined(variable:{0})}}", idents.VersionIdentifiers.VisuElemBase_3_5_4_0));
			}
            // The dialog manager is fetched through the visualization manager interface, and the
            // dialog is then fetched by the mapped input type name.
            sbCode.AppendLine(String.Format("{0} := {1}.GetDialogManager();", stDialogManager, idents.VisuManagerItf));           
            sbCode.AppendLine(String.Format("{0} := {1}.GetDialog('{2}');", stDialog, stDialogManager, stInputType));
            sbCode.AppendLine(String.Format("IF {0} <> 0 THEN", stDialog));

            if (Common.VisualProfileManager.ActiveProfile != null && Common.VisualProfileManager.ActiveProfile is IVisualizationProfile3 &&
                (Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.5.3.40") &&
                ((IVisualizationProfile3)Common.VisualProfileManager.ActiveProfile).ProfileInfo2.LanguageModelVersionInfo.GE(1, 0))
            {
                IInputCodeGenerationData6 dataWithVars = data as IInputCodeGenerationData6;

                bool bGeneralPropertySupport = OptionHelper.GeneralPropertySupport;
                bGeneralPropertySupport = CompilerVersions.GE_V34_4 && (Common.VisualProfileManager.ActiveProfile != null &&
                                                                      Common.VisualProfileManager.ActiveProfile is IVisualizationProfile3 &&
                                                                      ((IVisualizationProfile3)Common.VisualProfileManager.ActiveProfile).ProfileInfo2.LanguageModelVersionInfo.GE(2, 0) && (bGeneralPropertySupport) && (dataWithVars != null));

                if (bGeneralPropertySupport)
                {
                    string stFbVariable = dataWithVars.DeclaredFbVariables[0].VariableNames[0];

                    sbCode.AppendLine(string.Format("__PROPERTYINFO({0}, {1});\n{2}^.Inputdata.EditboxInput.Set_Generic_Input2(ADR({1}), __TYPEOF({0}), SIZEOF({0}), __bitoffset({0}));",
                                        stVariable, stFbVariable, stClientDataVar));
                }
                else
                {
                    sbCode.AppendLine(string.Format("{0}^.Inputdata.EditboxInput.Set_Generic_Input2(ADR({1}), __TYPEOF({1}), SIZEOF({1}), __bitoffset({1}));",
                                        stClientDataVar, stVariable));
                }            
            }
            else
            {
                sbCode.AppendLine(string.Format("{0}^.Inputdata.EditboxInput.Set_Generic_Input(ADR({1}), __TYPEOF({1}), SIZEOF({1}));",
                                    stClientDataVar, stVariable));
            }

            // Borders are set before the pad is filled, so GetMinAsString and GetMaxAsString below
            // read back the limits emitted here.
            sbCode.AppendLine(GenerateSetBorder(stClientDataVar, true, idents, false));
            sbCode.AppendLine(GenerateSetBorder(stClientDataVar, false, idents, false));

            sbCode.AppendLine(String.Format("{0}^.Inputdata.editboxInput.SetCallingElement({1});",
                                            stClientDataVar, stElemName));

            sbCode.AppendLine(
                String.Format("{0}^.Inputdata.EditboxInput.SetDialog(TRUE);",
                              stClientDataVar));

            // The pad is the dialog's client interface struct for this client, and its fields
            // receive the initial dialog state.
            sbCode.AppendLine(String.Format("{0} := {1}.GetClientInterface({2}, {3});", stPad, stDialogManager,
                                            stDialog, stClientDataVar));

            // The pad fields are written only when GetClientInterface returned a pad. bInit is set
            // first inside this check.
            sbCode.AppendLine(String.Format("IF {0} <> 0 THEN", stPad));
            sbCode.AppendLine(String.Format("{0}^.bInit := TRUE;\r\n", stPad));
            // DialogTitle
            if (!String.IsNullOrEmpty(_stDialogTitle))
            {
                // The title expression is emitted as is; for example, 'Enter value' (with quotes)
                // yields stTitle := 'Enter value';.
                sbCode.AppendLine(String.Format("{0}^.stTitle := {1};\r\n", stPad, _stDialogTitle));
            }
            else
            {
                sbCode.AppendLine(String.Format("{0}^.stTitle := '';\r\n", stPad));
            }

            if (!String.IsNullOrEmpty(_stMin))
            {
                // The limit text comes from the edit box, so it shows the value as evaluated at
                // run time rather than the expression text.
                sbCode.AppendLine(String.Format("{0}^.stMin := {1}^.Inputdata.EditboxInput.GetMinAsString();",
                                                stPad, stClientDataVar));
            }
            else
            {
                sbCode.AppendLine(String.Format("{0}^.stMin := '';\r\n", stPad));
            }

            if (!String.IsNullOrEmpty(_stMax))
            {
                sbCode.AppendLine(String.Format("{0}^.stMax := {1}^.Inputdata.EditboxInput.GetMaxAsString();",
                                                stPad, stClientDataVar));
            }
            else
            {
                sbCode.AppendLine(String.Format("{0}^.stMax := '';\r\n", stPad));
            }

            sbCode.AppendLine(String.Format("{0}^.stVariableValue := {1}^.Inputdata.EditboxInput.GetAsString();",
                                            stPad, stClientDataVar));

            if ((Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.2.0.0"))
            {
                if (_bPasswordInput)
                {
                    sbCode.AppendLine(String.Format("{0}^.flags := {0}^.flags OR {1}{2};",
                        stPad, idents.Visu_InputFlags, FLAGS_PASSWORD_MEMBER_ACCESS));
                    sbCode.AppendLine(String.Format("{0}^.stOutputValue := VisuDlg_GetPasswordString({0}^.stVariableValue);", stPad));
                }
                else
                {
                    sbCode.AppendLine(String.Format("{0}^.flags := {0}^.flags AND NOT {1}{2};",
                        stPad, idents.Visu_InputFlags, FLAGS_PASSWORD_MEMBER_ACCESS));
                    sbCode.AppendLine(String.Format("{0}^.stOutputValue := {0}^.stVariableValue;", stPad));
                }
            }
            sbCode.AppendLine("END_IF");

            // The limits dialog is opened through OpenDialog3 with the center-on-element and
            // nested-input flags. In both branches the trailing END_IF closes the IF dialog <> 0
            // opened above.
            if (bDialogWithLimits)
            {
                sbCode.AppendLine(
                    String.Format(
                        "{0}.OpenDialog3({1}, {2}, TRUE, 0, VisuElems.NULL, {3}{4} OR {3}{5});\r\nEND_IF",
                        stDialogManager, stDialog, stClientDataVar, idents.Visu_InputFlags, FLAG_CENTER_ON_ELEMENT, FLAG_NESTEDINPUTDIALOG));
            }
            else
            {
                sbCode.AppendLine(String.Format("{0}.OpenDialog({1}, {2}, TRUE, 0);\r\nEND_IF",
                                                stDialogManager, stDialog, stClientDataVar));
            }
            // Closes the library check opened for the limits dialog; when the identifier is
            // missing, the ELSE branch reports the profile message as a compile error.
            if (bCreateCheckLibVersionVisuDialogWithLimit)
			{
				sbCode.AppendLine("{ELSE}");
				sbCode.AppendLine(String.Format("{{error '{0}' show_compile}}", Strings.OldVisuProfileVersion_InputConfig));
				sbCode.AppendLine("{END_IF}");
			}
            return sbCode;
        }


        /// <summary>
        /// add code with function call
        /// </summary>
        /// <param name="iCallType">1: dialog, 2: edit box, 3: default</param>
        private StringBuilder AddCodeFuntionCall(string stClientDataVar, string stElemName, IInputCodeGenerationData data,
                                                            ILibraryIdentifiers idents, string stVariable, string stPad, string stDialogManager, string stDialog, int iCallType, string stUnitConversion)
        {
            // All paths emit a single VisuElems.VisuHandleInputEditboxOrDialog call, preceded by
            // tempFlag setup and optional conversion and property code. Its arguments are the
            // target's type, size and bit offset, the mode, the flags, the element, the min/max
            // presence flags and values, the title address, the client data and the two address
            // references.
            StringBuilder sbCode = new StringBuilder(2000);
            string stInputType;

            bool bDialogWithLimits = false;
            string stVariableRef = "0";
            bool bHandleGeneralPropertySupport = false;
            string stFbVariableRef = "0";
            bool bUseConversionInterface = false;
            // A non-empty conversion switches the call to the extension record built below.
            if (!string.IsNullOrEmpty(stUnitConversion))
            {
                bUseConversionInterface = true;
            }

            string stPadRef;
            // The title argument is ADR(title) when a title is set and 0 otherwise; call type 2
            // always passes ADR('').
            if (String.IsNullOrEmpty(_stDialogTitle))
            {
                stPadRef = "0";
            }
            else
            {
                stPadRef = string.Format("ADR({0})",_stDialogTitle);
            }

            stInputType = _stInputType;
            if (stInputType != null)
            {
                if (stInputType.Equals(InputEditTypes.InputWithLimits.ToString()) || stInputType.Contains(VISUDIALOGWITHLIMITS))
                {
                    stInputType = VISUDIALOGWITHLIMITS;
                    bDialogWithLimits = true;
                }
            }

            // The instance warning is added only for call type 1, because only that mode opens a
            // named dialog.
            if (iCallType == 1 && CompilerVersions.GE_34)
            {

                sbCode.AppendLine(String.Format(
                    "{{IF NOT defined (variable:{0})}}\r\n" +
                    "{{warning '{1}' show_compile}}\r\n" +
                    "{{END_IF}}",
                    VisuInstanceNameBuilder.BuildInstanceName(data, stInputType),
                    String.Format(Strings.DialogNotInstantiatedOnPlcPattern, stInputType)));
            }


            //Property Support support 
            if (Common.VisualProfileManager.ActiveProfile != null && Common.VisualProfileManager.ActiveProfile is IVisualizationProfile3 &&
                (Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.5.4.0") &&
                ((IVisualizationProfile3) Common.VisualProfileManager.ActiveProfile).ProfileInfo2.LanguageModelVersionInfo.GE(1, 0))

            {
                IInputCodeGenerationData6 dataWithVars = data as IInputCodeGenerationData6;
                
                bHandleGeneralPropertySupport = OptionHelper.GeneralPropertySupport;
                bHandleGeneralPropertySupport = CompilerVersions.GE_V34_4 && (Common.VisualProfileManager.ActiveProfile != null &&
                                                                      Common.VisualProfileManager.ActiveProfile is IVisualizationProfile3 &&
                                                                      ((IVisualizationProfile3)Common.VisualProfileManager.ActiveProfile).ProfileInfo2.LanguageModelVersionInfo.GE(2, 0) &&
                                                                      (bHandleGeneralPropertySupport) && (dataWithVars != null));
                if (bHandleGeneralPropertySupport)
                {
                    string stFbVariable = dataWithVars.DeclaredFbVariables[0].VariableNames[0];
                    stVariableRef = string.Format("ADR({0})",stFbVariable);
                    sbCode.AppendLine(string.Format("__PROPERTYINFO({0}, {1});",
                                        stVariable, stFbVariable));
                }
            }

            if (!bHandleGeneralPropertySupport)
            {
                stFbVariableRef = string.Format("ADR({0})", stVariable);
            }

            bool bMinValue = true;
            string stMinValue = _stMin;
            string stMinReal = "0";
            string stMinLReal = "0";
            if ((Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 3, 0, 20))
            {
                if (_stMin == "1" || _stMin == "0")
                {
                    stMinValue = "INT#" + _stMin;
                }
            }
            if (String.IsNullOrEmpty(stMinValue))
            {
                bMinValue = false;
            }
            else
            {
                stMinReal = String.Format("ANY_NUM_TO_REAL({0})", stMinValue);
                stMinLReal = String.Format("ANY_NUM_TO_LREAL({0})", stMinValue);
            }

            // Same handling for the upper limit.
            bool bMaxValue = true;
            string stMaxValue = _stMax;
            string stMaxReal = "0";
            string stMaxLReal = "0";
            if ((Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 3, 0, 20))
            {
                if (_stMax == "1" || _stMax == "0")
                {
                    stMaxValue = "INT#" + _stMax;
                }
            }
            if (String.IsNullOrEmpty(stMaxValue))
            {
                bMaxValue = false;
            }
            else
            {
                stMaxReal = String.Format("ANY_NUM_TO_REAL({0})", stMaxValue);
                stMaxLReal = String.Format("ANY_NUM_TO_LREAL({0})", stMaxValue);
            }

            string stFlagCommand;

            // The generated code collects all flags in tempFlag, starting from 0. Password input
            // ORs in the password flag, while non-password input emits an AND NOT of it. The
            // limits dialog also adds the center-on-element and nested-input flags.
            sbCode.AppendLine("tempFlag:=0;");
            if (_bPasswordInput)
            {
                if (bDialogWithLimits)
                {
                    stFlagCommand = String.Format("tempFlag := tempFlag OR {0}{1} OR {0}{2} OR {0}{3};",
                                                  idents.Visu_InputFlags, FLAGS_PASSWORD_MEMBER_ACCESS,
                                                  FLAG_CENTER_ON_ELEMENT, FLAG_NESTEDINPUTDIALOG);
                }
                else
                {
                    stFlagCommand = String.Format("tempFlag := tempFlag OR {0}{1};",
                                                  idents.Visu_InputFlags, FLAGS_PASSWORD_MEMBER_ACCESS);
                }
            }
            else
            {
                if (bDialogWithLimits)
                {
                    stFlagCommand = String.Format("tempFlag := tempFlag OR {0}{2} OR {0}{3} AND NOT {0}{1};",
                                                  idents.Visu_InputFlags, FLAGS_PASSWORD_MEMBER_ACCESS,
                                                  FLAG_CENTER_ON_ELEMENT, FLAG_NESTEDINPUTDIALOG);
                }
                else
                {
                    stFlagCommand = String.Format("tempFlag := tempFlag AND NOT {0}{1};", idents.Visu_InputFlags,
                                                  FLAGS_PASSWORD_MEMBER_ACCESS);
                }
            }
            sbCode.AppendLine(stFlagCommand);

            // Dialog and default modes also ask to report values outside the limits; the edit box
            // mode does not.
            if (iCallType == 1 ||
                iCallType == 3)
            {
                stFlagCommand = String.Format("tempFlag := tempFlag OR {0}{1};", idents.Visu_InputFlags,
                                              FLAG_SHOWLIMITSEXCEEDED);
                sbCode.AppendLine(stFlagCommand);
            }

            // With conversion, the target address or the FB address goes into extVarData.pVar,
            // marked as a Conversion extension that carries the conversion data. The call then
            // receives ADR(extVarData) instead of the plain address.
            if (bUseConversionInterface)
            {
                stFlagCommand = "tempFlag := tempFlag OR VisuElems.Visu_Constants.VAR_EXTENSION_CONVERSION;";
                sbCode.AppendLine(stFlagCommand);

                sbCode.AppendLine(string.Format("Conversion.ConversionData := {0};", stUnitConversion));
                if (bHandleGeneralPropertySupport)
                {
                    sbCode.AppendLine(string.Format("extVarData.pVar := {0};", stVariableRef));
                }
                else
                {
                    sbCode.AppendLine(string.Format("extVarData.pVar := {0};", stFbVariableRef));
                }
                sbCode.AppendLine("extVarData.typeExtension := VisuElems.VisuEnumVarExtensionType.Conversion;");
                sbCode.AppendLine("extVarData.data := Conversion;");

                stFbVariableRef = "ADR(extVarData)";
            }

            // The flags argument is the name of the run-time variable, not a constant value.
            stFlagCommand = "tempFlag";

            string stFunctionCall = string.Empty;
            // The mode literal selects the behaviour: 1 passes the dialog name, while 2 and 3 pass
            // ''. The booleans are rendered via ToString().ToUpper(), so false becomes FALSE. Any
            // call type other than 1, 2 or 3 leaves the call empty after the flag lines.
            if (iCallType == 1)
            {
                stFunctionCall =
                    string.Format(
                        "VisuElems.VisuHandleInputEditboxOrDialog({14}, __TYPEOF({0}), SIZEOF({0}), __bitoffset({0}), '{1}', 1, {2}, {3},\r\n" +
                        "                     {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13} );",
                        stVariable, stInputType, stFlagCommand, stElemName, bMinValue.ToString().ToUpper(),
                        stMinReal, stMinLReal, bMaxValue.ToString().ToUpper(), stMaxReal, stMaxLReal,
                        stPadRef, stClientDataVar, bHandleGeneralPropertySupport.ToString().ToUpper(), stVariableRef, stFbVariableRef);
            }
            else
            {
                if (iCallType == 2)
                {
                    stFunctionCall =
                        string.Format(
                            "VisuElems.VisuHandleInputEditboxOrDialog({12}, __TYPEOF({0}), SIZEOF({0}), __bitoffset({0}), '', 2, {1}, {2},\r\n" +
                            "                    {3}, {4}, {5}, {6}, {7}, {8}, ADR(''), {9}, {10}, {11} );",
                            stVariable,stFlagCommand, stElemName, bMinValue.ToString().ToUpper(), stMinReal,
                            stMinLReal, bMaxValue.ToString().ToUpper(), stMaxReal, stMaxLReal, stClientDataVar, bHandleGeneralPropertySupport.ToString().ToUpper(), stVariableRef, stFbVariableRef);
                }
                else
                {
                    if (iCallType == 3)
                    {
                        stFunctionCall =
                            string.Format(
                                "VisuElems.VisuHandleInputEditboxOrDialog({13}, __TYPEOF({0}), SIZEOF({0}), __bitoffset({0}), '', 3, {1}, {2},\r\n" +
                                "                    {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12} );",
                                stVariable, stFlagCommand, stElemName, bMinValue.ToString().ToUpper(), stMinReal,
                                stMinLReal, bMaxValue.ToString().ToUpper(), stMaxReal, stMaxLReal,
                                stPadRef, stClientDataVar, bHandleGeneralPropertySupport.ToString().ToUpper(), stVariableRef, stFbVariableRef);
                    }
                }
            }
            sbCode.Append(stFunctionCall);

            return sbCode;
        }

        /// <summary>
        /// True for null, empty or Edit. It can never be true together with IsDefault.
        /// </summary>
        private bool IsEdit()
        {
            return _stInputType == null || _stInputType.Length == 0 || _stInputType.Equals(InputEditTypes.Edit.ToString());
        }

        /// <summary>
        /// True only for the exact Default name; null gives false.
        /// </summary>
        private bool IsDefault()
        {
            if(_stInputType == null)
            {
                return false;
            }
            return _stInputType.Equals(InputEditTypes.Default.ToString());
        }

        private string GenerateSetBorder(string stClientDataVar, bool bMin, ILibraryIdentifiers idents, bool bForTypeDefault)
        {
            Debug.Assert(stClientDataVar != null);
            Debug.Assert(idents != null);

            string stFunct = bMin ? "Min" : "Max";
            string stBorder = bMin ? _stMin : _stMax;

            if ((Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 3, 0, 20))
            {
                if (stBorder == "1" || stBorder == "0")
                {
                    stBorder = "INT#" + stBorder;
                }
            }
            if (String.IsNullOrEmpty(stBorder))
            {
                return String.Format("{0}^.Inputdata.EditboxInput.Set{1}(0, 0, 0);", stClientDataVar, stFunct);
            }

            String st3_2_2010 = String.Format("{0}^.Inputdata.EditboxInput.Set{2}(ADR({1}), __TYPEOF({1}), SIZEOF({1}));",
                                               stClientDataVar, stBorder,
                                               stFunct);

            if ((Version)Common.CompilerVersionManager.CompilerVersionToUse() < new Version(3, 3, 0, 20))
            {
                return st3_2_2010;
            }

            String stRealCode = String.Format("{0}^.Inputdata.EditboxInput.SetReal{2}(ANY_NUM_TO_REAL({1}));",
                                              stClientDataVar, stBorder,
                                              stFunct);

            String funct = bMin ? idents.Visu_FctSetLrealEditBoxInputMin : idents.Visu_FctSetLrealEditBoxInputMax;

            String stLRealCode = String.Format("{0}(ANY_NUM_TO_LREAL({1}), {2}^.Inputdata.EditboxInput);",
                                               funct, stBorder, stClientDataVar);

            if (!bForTypeDefault)
            {   
                //3.3.0.20 Complete Code
                return String.Format(
            "\r\n" +
            "{{IF defined(variable:{0})}}\r\n" +
            "\t{{IF defined(lreal_type_not_supported)}}\r\n" +
            "\t\t{1}\r\n" +
            "\t{{ELSE}}\r\n" +
            "\t\t{2}\r\n" +
            "\t{{END_IF}}\r\n" +
            "{{ELSE}}\r\n" +
            "\t{3}\r\n" +
            "{{END_IF}}", idents.VersionIdentifiers.VisuElemBase_3_3_0_20, stRealCode, stLRealCode, st3_2_2010);
            }
            else
            {
                return string.Format(
            "\r\n" +
            "{{IF defined(lreal_type_not_supported)}}\r\n" +
            "\t{0}\r\n" +
            "{{ELSE}}\r\n" +
            "\t{1}\r\n" +
            "{{END_IF}}", stRealCode, stLRealCode);
            }
        }

        #endregion

        #region IInputActionHasDeclaration2 Members

        /// <summary>
        /// Declares the parent visualization pointer inside {implicit on}/{implicit off}, typed as
        /// a pointer to the owner's visualization FB, or to BYTE when the owning object is not
        /// found in any project.
        /// </summary>
        public string GenerateDeclarationSnippet(IVisualElem elem)
        {
            IMetaObjectStub stub = Utilities.FindMetaObjectStubInAllProjects(elem.OwningObjectGuid);

            return string.Format("{{implicit on}}\r\n{0} : POINTER TO {1};\r\n{{implicit off}}", VISUPARENTVAR, stub != null ? stub.Name + Constants.VISU_FB_EXTENSION : "BYTE");
        }

        /// <summary>
        /// Passing -1 as the project handle makes GetVariablesToDeclare search for the owning
        /// object in all projects.
        /// </summary>
        public IVariableToDeclare[] GetVariablesToDeclare(IVisualElem elem)
        {
            return GetVariablesToDeclare(-1, elem.OwningObjectGuid, elem);
        }

        #endregion

    }
}
