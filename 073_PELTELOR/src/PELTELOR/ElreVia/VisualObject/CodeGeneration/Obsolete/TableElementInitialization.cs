/*
 * Generates Structured Text for a table visual element: the declaration of a function block marked
 * {implicit}, the declaration of its Initialize method, and that method's body, which branches on
 * the table call type (initialize, update, handle input, register data). Initialize must run
 * first. It creates the table delegate and walks the element's description trees with several
 * visitors, storing the results in fields: an update statement queue, column input actions,
 * complex inputs per column, text assignments, and numpad/keypad or lazy variable names.
 * GenerateInitFbDeclaration then builds the visual-to-compact column map, the last array index and
 * the expression helper variables. GenerateInitFbInitializeDeclaration sets the dialog-struct
 * flag. The implementation generator reads the state set by both declaration methods, so they have
 * to be called before it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject.CodeGenerationTableDefinition;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    /// <remarks>
    /// OBSOLETE, no bug fixing any more.
    /// Do not use the code of this file any more. 
    /// 
    /// Generates the code for the initialization and update of a table element.
    /// </remarks>
    [TypeGuid("{DEA974F4-CEED-4772-96F3-926574740788}")]
    public class TableElementInitialization : IComplexElementInitializationProvider, IComplexElementVariableListProvider
    {
        /// <summary>
        /// Always an empty array, and a new instance is created on each access, so this provider
        /// requests no extra variables.
        /// </summary>
        public string[] VariableList => new string[0];

        #region Constants

        /// <summary>
        /// Class id of the component that Initialize creates through ComponentManager. Column
        /// count, visible rows, selected column order, member values and token replacement are all
        /// queried through that one instance.
        /// </summary>
        private static readonly Guid GUID_TABLE_COMPLEX_ELEMENT_DELEGATE = new Guid("{7BCF1132-711F-4482-B2EE-8362AFE0CA49}");

        /// <summary>
        /// Each prefix is followed by the compact column index to form one declared array per
        /// column, e.g. mTempElemsSimple0 or mTempTapInput2. The declaration, initialization,
        /// update and input generators all build these names the same way, so a change here must
        /// hold for all of them.
        /// </summary>
        private static readonly string SIMPLE_VAR_NAME_PREFIX = "mTempElemsSimple";
        private static readonly string TEXTVAR_VAR_NAME_PREFIX = "mTempVisuFbAnalyzeTextVars";
        private static readonly string TOGGLE_VAR_NAME_PREFIX = "mTempToggleInput";
        private static readonly string TAP_VAR_NAME_PREFIX = "mTempTapInput";
        private static readonly string BASE_PROPERTY_INFO_VAR_NAME_PREFIX = "mTempBasePropertyInfo";

        #endregion

        #region Private Members

        /// <summary>
        /// Name given to the generated function block in GenerateInitFbDeclaration.
        /// </summary>
        private string _stFbName;
        private IVisualElem _visuElem;
        /// <summary>
        /// Every per-column loop runs over 0.._iCountColumns-1, and every per-row array is declared
        /// with bounds 0.._iCountVisibleRows-1.
        /// </summary>
        private int _iCountColumns;
        private int _iCountVisibleRows;
        /// <summary>
        /// Filled by the textual assignment visitor in Initialize. CreateUpdateStatements requests
        /// statement blocks from it until its Count reaches zero.
        /// </summary>
        private StatementQueue _updateStatementQueue;
        /// <summary>
        /// Filled by AdditionalCodeGeneratorVisitor in Initialize. Only its Count is looked at
        /// later, to decide whether tooltip input handlers are attached to the cells.
        /// </summary>
        private StatementQueue _inputStatementQueue;
        /// <summary>
        /// Receives declarations and per-row assignment format strings from
        /// FindDynamicInstancesVisitor. The declarations end up in the function block VAR section
        /// and the assignments in the INITIALIZE branch.
        /// </summary>
        private TextAssignmentList _textAssignmentList;
        /// <summary>
        /// Keyed by visual column. Filled by STInputsGenerator during Initialize and turned into
        /// the nested CASE of the HANDLE_INPUT branch.
        /// </summary>
        private ColumnInputActions _columnInputActions;
        /// <summary>
        /// Toggle and tap inputs of the sub elements, grouped by visual column. They decide which
        /// mTempToggleInput/mTempTapInput arrays are declared and which update and mouse-event code
        /// is emitted.
        /// </summary>
        private ColumnComplexInputs _columnComplexInputs;
        /// <summary>
        /// Indexed by compact column. It is allocated and filled in CreateInitializationStatements
        /// and read by CreateUpdateStatements, which therefore has to run after it; the
        /// implementation appends INITIALIZE before UPDATE for that reason.
        /// </summary>
        private bool[] _bArrTemplateUsed;

        private ILibraryIdentifiers _identifiers;
        private List<string> _lstCompileErrors = new List<string>();

        /// <summary>
        /// Array variable name passed in as initData. When set, the implementation appends a
        /// compile-time type check for it.
        /// </summary>
        private string _stVariableName;

        private ITableComplexElementDelegate3 _tableComplexElementDelegate;

        /// <summary>
        /// Maps a visual column index to its position among the selected columns, so if the
        /// delegate yields visual columns 0, 2 and 5 the map holds 0→0, 2→1, 5→2. It is built in
        /// GenerateInitFbDeclaration, and the input and complex-input generators look up keys in
        /// it, which throws KeyNotFoundException for a visual column that was never mapped.
        /// </summary>
        private Dictionary<Int32, Int32> _mapColIndex = new Dictionary<Int32, Int32>();
        
        // dirty hack to map imhomogeneous structured string arrays
        private int _iLastArrayIndex;
        /// <summary>
        /// Visual column index to the raw expression text of columns whose data is not a plain
        /// variable access. Each such column gets one cellVar helper per array row, from the first
        /// row index up to _iLastArrayIndex (declared above), and the helpers are assigned in the
        /// UPDATE branch.
        /// </summary>
        private Dictionary<int, string> _htExpressionTextVariables = new Dictionary<int, string>();


        /// <summary>
        /// True only for VisuFbComboBoxArray elements. These use VisuFbTableComboBox as the pointer
        /// type and get neither an upper array bound nor a row header column.
        /// </summary>
        private bool _bComboTable;

        /// <summary>
        /// Declaration lines used for V3.5.4 and newer, one per entry: array variables from the
        /// input generator followed by genvInput lazy variables. The array grows by one element per
        /// addition, and GetNumpadKeypadVariables copies the entries verbatim into the Initialize
        /// method's VAR block.
        /// </summary>
        private string[] _stArrayVarToUse;
        /// <summary>
        /// Becomes true as soon as one array declaration is collected, which adds tempFlag: DWORD
        /// to that VAR block.
        /// </summary>
        private bool _bAddVarsForDefault;

        // This is the name of the numpad structure instance, should always be dialogStruct1
        private string _stNumpadVar = string.Empty;
        // This is the name of the keypad structure instance, should always be dialogStruct1
        private string _stKeypadVar = string.Empty;
        // bDialogStruct1IsNumpad specifies whether the instance dialogStruct1 is a numpad or a keypad.
        private bool _bDialogStruct1IsNumpad; 

        #endregion
	
        #region IComplexElementInitializationProvider Members

        ///<exception cref="Exception">
        ///if an exception is thrown while generating the code.
        ///</exception>
        public void Initialize(IMetaObject moVisu, IVisualElem elem, object initData, string stFbName, bool bImplicit)
        {
            // Debug.Assert is compiled only in DEBUG builds, so in release builds these
            // preconditions are not checked here.
            Debug.Assert(moVisu != null);
            Debug.Assert(elem != null);
            Debug.Assert(stFbName != null);

            _stFbName = stFbName;
            _visuElem = elem;

            // Exact, case-sensitive comparison with the element's type name.
            if("VisuFbComboBoxArray".Equals(_visuElem.TypeName))
                _bComboTable = true;

            if(initData != null && initData is string)
                _stVariableName = (string)initData;

            // The created component is taken only if it implements ITableComplexElementDelegate3.
            // It is initialized with the element before the counts below are read from it.
            object obj = ComponentManager.Singleton.CreateInstance(GUID_TABLE_COMPLEX_ELEMENT_DELEGATE);

            if(obj is ITableComplexElementDelegate3)    
            {
                _tableComplexElementDelegate = (ITableComplexElementDelegate3)obj;
                _tableComplexElementDelegate.Initialize(elem);
            }
                 
            // These two counts size every per-column loop and every per-row array generated below.
            _iCountColumns = _tableComplexElementDelegate.GetColumnCount();
            _iCountVisibleRows = _tableComplexElementDelegate.GetVisibleRowCount();

            _identifiers = LibraryIdentifiersFactory.CreateLibraryIdentifiers(moVisu);

            // The same unique identifier generator and types map are passed to both code
            // generation contexts created in this method.
            UniqueIdentifierGenerator uig = new UniqueIdentifierGenerator();

            ILocalCodegenTypesMap localCodegenTypesMap = LocalCodegenTypesMap.Singleton;

            /* Visu.4401
             * If there is a numpad button assigned to a write visualization variable
             * element in the table the declaration for the numpad variable is still 
             * missing. This is why we parse the input configuration now.
             * Parsing the input configuration should be moved to the beginning of the visitor*/

            CodeGenContext cgcon = new CodeGenContext((VisualObject)moVisu.Object, null, uig, _identifiers, localCodegenTypesMap, null);
            // Description trees are cached for the table element. The table's own type node tree
            // is walked twice: first for update assignments, then at the end for input
            // initialisation.
            cgcon.DescriptionTrees = new DescriptionTreeCache(elem);

            ITypeNodeTree compoNodeTree = cgcon.DescriptionTrees.GetTypeNodeTree(elem.Identification);

            // The visitor works on the table tree under the dummy element name and writes into
            // _updateStatementQueue. The queue is told the visible row count before the walk, so
            // it knows the count while it is being filled.
            VarAssignGeneratorVisitor_Textual visitor = new VarAssignGeneratorVisitor_Textual(
                StatementQueue.DUMMY_ELEMENT_NAME, null, false, new FbHelper("Schlurpsknurps"), 
                true, null, null, cgcon, null);
            
            _updateStatementQueue = new StatementQueue();
            _updateStatementQueue.SetCountVisibleRows(_iCountVisibleRows);
            visitor.SetStatementQueue(_updateStatementQueue);
            compoNodeTree.Accept(visitor);


            // Reflection calls a parameterless GetSubElements that must be declared on the
            // element's runtime type itself (DeclaredOnly excludes inherited members), public or
            // not. The result is cast to IVisualElemList; a different return type throws
            // InvalidCastException.
            IVisualElemList elements = (IVisualElemList)(elem.GetType().InvokeMember(
                    "GetSubElements",
                    System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod,
                    null,
                    elem,
                    null));

            // Set on the context before STInputsGenerator is created with it, so the generator
            // sees the table's sub elements flattened.
            cgcon.AllElementsFlat = new FlatVisualElementList(elements);

            STInputsGenerator inputsGenerator = new STInputsGenerator(cgcon);
            // With optimization off, input code is generated for every input configuration, not
            // only a reduced set.
            inputsGenerator.SetOptimization(false);

            
            _columnInputActions = new ColumnInputActions();
            // The generator fills _columnInputActions while GenerateLanguageModel runs. The
            // collected actions are later rewritten per column by AdjustInputStatements.
            inputsGenerator.SetColumnInputActions(_columnInputActions);

            List<string> allInputHandlingCalls = new List<String>();

            inputsGenerator.GenerateLanguageModel(allInputHandlingCalls);

            // Retrieve information about all temporary variables
            VariableDeclarationTable_Textual inputVariables = inputsGenerator.GetVariablesToDeclare();

            string[] arrVariablesToInitialize;
            string variableName;
            // For each input handling method, V3.5.4 and newer collect array declarations, while
            // older versions look up numpad/keypad struct variables.
            foreach (InputHandlingMethodVariables methodVariables in inputVariables.AllMethods)
            {
                // Find the numpad/keypad variables
                #region find numpad/keypad variables and release notes

                if (CompilerVersions.GE_V35_4)
                {
                    // Each array declaration becomes one line "name: ARRAY[0..upper] OF type;".
                    // For example, two declarations with upper bounds 3 and 7 leave two entries,
                    // in the order they were found.
                    foreach (InputHandlingArrayDeclaration arrDecl in methodVariables.ArrayDeclarations)
                    {
                        _bAddVarsForDefault = true;
                        arrVariablesToInitialize = _stArrayVarToUse;

                        if (_stArrayVarToUse != null)
                        {
                            // The array is replaced by a copy one element longer, and the new last
                            // slot receives the declaration; arrVariablesToInitialize keeps the
                            // previous array for the copy.
                            _stArrayVarToUse = new string[_stArrayVarToUse.Length + 1];
                            arrVariablesToInitialize.CopyTo(_stArrayVarToUse, 0);
                        }
                        else
                        {
                            _stArrayVarToUse = new string[1];
                        }

                        variableName = string.Format("{0}: ARRAY[0..{1}] OF {2};", arrDecl.VariableName, arrDecl.UpperBound, arrDecl.BaseType);
                        _stArrayVarToUse[_stArrayVarToUse.Length - 1] = variableName;
                    }
                }
                else
                {
                    // Both version branches do the same thing. A declaration whose type contains
                    // numpad_visu_struct or keypad_visu_struct, compared in lower case, records
                    // its first variable name, and a later match overwrites an earlier one.
                    // AdjustInputStatements later renames these names to dialogStruct1 or
                    // dialogStruct2.
                    foreach (IVariableToDeclare decl in methodVariables.AllVariablesToDeclare)
                    {
                        // ToLowerInvariant makes the match independent of the current culture.
                        if (CompilerVersions.GE_V35_3_40 && !CompilerVersions.GE_V35_4)
                        {
                            if (decl.Type.ToLowerInvariant().Contains("numpad_visu_struct"))
                            {
                                if (decl.VariableNames.Length > 0)
                                {

                                    _stNumpadVar = decl.VariableNames[0];
                                }
                            }
                            if (decl.Type.ToLowerInvariant().Contains("keypad_visu_struct"))
                            {
                                if (decl.VariableNames.Length > 0)
                                {
                                    _stKeypadVar = decl.VariableNames[0];
                                }
                            }
                        }
                        else
                        {
                            if (decl.Type.ToLowerInvariant().Contains("numpad_visu_struct"))
                            {
                                if (decl.VariableNames.Length > 0)
                                {

                                    _stNumpadVar = decl.VariableNames[0];
                                }
                            }
                            if (decl.Type.ToLowerInvariant().Contains("keypad_visu_struct"))
                            {
                                if (decl.VariableNames.Length > 0)
                                {
                                    _stKeypadVar = decl.VariableNames[0];
                                }
                            }
                        }
                    }
                }

                #endregion
            }

            #region additional declarations

            if (CompilerVersions.GE_V35_4)
            {
                // Only additional declarations that mention LAZY are turned into lazy input
                // variables. Their VAR_INPUT/END_VAR keywords are stripped first, so only the
                // declarations are split.
                string stCall = inputVariables.AdditionalDeclarations;

                if (stCall.Contains("LAZY"))
                {
                    stCall = stCall.Replace("VAR_INPUT", "");
                    stCall = stCall.Replace("END_VAR", "");

                    // String.Split produces one token per semicolon plus one after the last. For
                    // "a: __LAZY; b: __LAZY;" that is three tokens, including a trailing empty
                    // one.
                    string[] arrDeclTokens = stCall.Split(new char[] { ';' });

                    if(arrDeclTokens.Length > 0)
                    {
                        int iCount = 0;
                        // The token text itself is not used; only the number of tokens counts.
                        // They produce genvInput, genvInput1, genvInput2, and so on, all of type
                        // __LAZY, appended to _stArrayVarToUse in the same grow-by-one way as
                        // above.
                        foreach(string stToken in arrDeclTokens)
                        {
                            arrVariablesToInitialize = _stArrayVarToUse;
                            
                            if (_stArrayVarToUse != null)
                            {
                                _stArrayVarToUse = new string[_stArrayVarToUse.Length + 1];
                                arrVariablesToInitialize.CopyTo(_stArrayVarToUse, 0);
                            }
                            else
                            {
                                _stArrayVarToUse = new string[1];
                            }

                            variableName = string.Empty;

                            if (iCount == 0)
                                variableName = "genvInput: __LAZY;";    
                            else
                                variableName = string.Format("genvInput{0}: __LAZY;", iCount);

                            _stArrayVarToUse[_stArrayVarToUse.Length - 1] = variableName;
                            iCount++;
                        }
                    }
                }
            }

            #endregion

            // Precalculate the number of complex input strings for each input action
            _columnComplexInputs = new ColumnComplexInputs();

            // For every sub element and each of its complex inputs, a fresh visitor named after
            // the child instance turns the input's description tree into assignment strings.
            // ColumnComplexInput keeps the input name, those strings and the child element, and is
            // later asked for its visual column through GetColIndex.
            IComplexInput[] arrCxInputs = null;
            string[] arrComplexInput = null;
            ColumnComplexInput colCxInput = null;

            foreach (IVisualElem childElem in elements)
            {
                arrCxInputs = Utilities.GetInputConfiguration(childElem).ComplexInputs;

                foreach (IComplexInput cxInput in arrCxInputs)
                {
                    visitor = new VarAssignGeneratorVisitor_Textual(childElem.InstanceName, true, cgcon);
                    cxInput.DescriptionTree.Accept(visitor);
                    arrComplexInput = visitor.GetAssignments();

                    colCxInput = new ColumnComplexInput(cxInput.Name, arrComplexInput, childElem);

                    _columnComplexInputs.AddColumnComplexInput(colCxInput);
                }
            }

            // Text assignments are collected by a visitor with its own context, whose element list
            // and description tree cache cover only the sub elements.
            _textAssignmentList = new TextAssignmentList();

            VisualObject visu = new VisualObject();
            visu.VisualElemList = elements;

            FindDynamicInstancesVisitor instanceVisitor = new FindDynamicInstancesVisitor(
                new CodeGenContext((VisualObject)moVisu.Object, null, uig, _identifiers, localCodegenTypesMap, null)
                {
                    VisualElemList = elements,
                    DescriptionTrees = new DescriptionTreeCache(new FlatVisualElementList(elements))
                },
                new ComplexElementInitialization_Textual(),
                null);

            instanceVisitor.SetTextAssignmentList(_textAssignmentList);

            // Each child is visited with itself as the current element and its own type node tree,
            // so that the visitor attributes what it collects to that child.
            foreach (IVisualElem child in elements)
            {
                instanceVisitor.CurrentElement = child;
                instanceVisitor.SetTypeNodeTree(child.DescriptionTree);
                child.DescriptionTree.Accept(instanceVisitor);
            }

            // The second walk of the table tree runs only the input type node initialisation
            // generator and fills _inputStatementQueue.
            _inputStatementQueue = new StatementQueue();
            List<IAdditionalGeneration> lstAdditional = new List<IAdditionalGeneration>(1);
            lstAdditional.Add(new InputTypeNodeInitialisationGenerator());

            AdditionalCodeGeneratorVisitor inputVisitor = new AdditionalCodeGeneratorVisitor(
                cgcon, elem, StatementQueue.DUMMY_ELEMENT_NAME, lstAdditional.ToArray(), null);

            inputVisitor.SetStatementQueue(_inputStatementQueue);
            compoNodeTree.Accept(inputVisitor);
        }

        /// <summary>
        /// generiert die Deklaration für den Initialisierungsbaustein
        /// StFormalParameterList := ( '(' [VarDeclBlock {[VarDeclBlock]} ] ')' ) | ( EXTENDS TypeName [IMPLEMENTS TypeName {[',' TypeName]}] );
        /// EXTENDS Visu_ElementCall;
        /// VAR
        ///     arrYVariables : ARRAY[0..5] OF ALKVariableItem;
        ///     arrSimple : ARRAY[0..15] OF Visu_FbElemSimple;
        ///     arrSimpleUpdateTable : ARRAY[0..5,0..14] OF PVOID;
        /// END_VAR
        /// </summary>
        public string GenerateInitFbDeclaration()
        {
            // Per-row arrays use zero-based bounds up to the last visible row; 5 visible rows give
            // ARRAY[0..4].
            int iMaxVisibleRowIndex = _iCountVisibleRows - 1;

            string stSimpleVarPostfix = string.Format(" : ARRAY[0..{0}] OF VisuFbElemSimple;", iMaxVisibleRowIndex);
            string stTextVarPostfix = string.Format(" : ARRAY[0..{0}] OF {1};", iMaxVisibleRowIndex, _identifiers.VisuFbAnalyzeTextVars);
            
            string stBaseInfoVarPostFix = string.Format(" : ARRAY[0..{0}] OF VisuElems.BasePropertyInfo;", iMaxVisibleRowIndex);
            
            // Visu.5181: the declaration changes dependent on the compiler versions
            string stTextFieldType = "VisuFbElemTextField";
            if (_tableComplexElementDelegate != null && _tableComplexElementDelegate.IsGEV3_4_4_0())
            {
                stTextFieldType = "VisuFbElemButton";
            }

            string stRowHeaderTempVarDecl = string.Format("mTempElemsTextRowHeader : ARRAY[0..{0}] OF " + stTextFieldType + ";", iMaxVisibleRowIndex); 
            string stRowHeaderTextDecl = string.Format("mTempElemsTextRowHeaderText : ARRAY[0..{0}] OF String(10);", iMaxVisibleRowIndex);

            if (VisualOptionsWatcher.Singleton.UseUnicodeStrings && CompilerVersions.GE_V33_1_0)
            {
                stRowHeaderTextDecl = string.Format("mTempElemsTextRowHeaderText : ARRAY[0..{0}] OF WString(10);", iMaxVisibleRowIndex);
            }

            string stToggleInputVarPostFix = string.Format(" : ARRAY[0..{0}] OF Visu_ToggleInput;", iMaxVisibleRowIndex);
            string stTapInputVarPostFix = string.Format(" : ARRAY[0..{0}] OF Visu_TapInput;", iMaxVisibleRowIndex);

            string stDim = null;

            // Visu.4999:
            // The LowerBound attribute may be not 0
            int iLowerBound = _tableComplexElementDelegate.GetVisualElemMemberIntValue("FirstRowIndex", 0);
            // Last array row covered by the table, taken from column 0's row count. With
            // FirstRowIndex 1 and a RowCount of 10 it is 1 + 10 - 1 = 10, so the rows run from 1
            // to 10. It also sets the range of the cellVar helpers here and in
            // CreateUpdateStatements.
            _iLastArrayIndex = _tableComplexElementDelegate.GetVisualElemMemberIntValue("Columns.Column.[0].RowCount", 0) + iLowerBound - 1;

            StringBuilder sbLocals = new StringBuilder();

            int iVisualColumn = -1;
            IStructuredTypeNode cellNode = null;

            // Columns are walked in the delegate's selected order, starting from -1. Declaration
            // names use the compact index i, while type node lookups use the visual index.
            for(Int32 i = 0 ; i < _iCountColumns ; ++i)
            {
                iVisualColumn = _tableComplexElementDelegate.GetNextSelectedColumnIndex(iVisualColumn);
                // This map is filled here, so any generator that uses _mapColIndex depends on this
                // method having run first.
                _mapColIndex[iVisualColumn] = i;

                sbLocals.Append(SIMPLE_VAR_NAME_PREFIX).Append(i).Append(stSimpleVarPostfix);
                sbLocals.Append(TEXTVAR_VAR_NAME_PREFIX).Append(i).Append(stTextVarPostfix);

                // Toggle and tap arrays exist only for columns that have such a complex input. The
                // initialization and input code test the same condition before using them.
                if (_columnComplexInputs.HasComplexInput(ColumnComplexInput.TOGGLE, iVisualColumn))
                {
                    sbLocals.Append(TOGGLE_VAR_NAME_PREFIX).Append(i).Append(stToggleInputVarPostFix);
                }

                if (_columnComplexInputs.HasComplexInput(ColumnComplexInput.TAP, iVisualColumn))
                {
                    sbLocals.Append(TAP_VAR_NAME_PREFIX).Append(i).Append(stTapInputVarPostFix);
                }

                // check base property support
                // example:
                //      mTempBasePropertyInfo0 : ARRAY [0..2] OF VisuElems.BasePropertyInfo;
                if (CompilerVersions.GE_V35_3_40 && VisualOptionsWatcher.Singleton.GeneralPropertySupport)
                {
                    sbLocals.Append(BASE_PROPERTY_INFO_VAR_NAME_PREFIX).Append(i).Append(stBaseInfoVarPostFix);
                }

                // Cell node of the visual column; it may be null, in which case no template
                // variables are declared for the column.
                cellNode = TypeNodeTreeUtilities.GetColumnNode(iVisualColumn, _visuElem);

                int jCount = VariableInitializationMapping.MAPPINGS.Length;

                // For every entry of the variable mapping table that the selected template of a
                // selected column uses, one per-row array named from the generated variable plus
                // the compact index is declared, e.g. a generated name X for column 1 gives "X1 :
                // ARRAY [0..4] OF type;" with 5 visible rows.
                for (int k = 0; k < jCount; k++)
                {
                    if (cellNode != null &&
                        TypeNodeTreeUtilities.IsColumnNodeSelected(cellNode) &&
                        TypeNodeTreeUtilities.IsTemplateSelected(cellNode) &&
                        TypeNodeTreeUtilities.IsVariableUsed(cellNode, VariableInitializationMapping.MAPPINGS[k].variableST))
                    {
                        stDim = string.Format(" : ARRAY [0..{0}] OF {1};", _iCountVisibleRows - 1, VariableInitializationMapping.MAPPINGS[k].dataType);

                        sbLocals.Append(VariableInitializationMapping.MAPPINGS[k].variableGenerated).Append(i).Append(stDim);
                    }
                }

                // The column's data variable text is parsed as an expression to decide whether it
                // can be addressed directly or needs helper variables.
                string stMember = TypeNodeTreeUtilities.GetColumnDataVariable(iVisualColumn, _visuElem);

                IScanner scanner = LanguageModelMgr.CreateScanner(stMember, false, false, false, false);

                IParser2 parser = LanguageModelMgr.CreateParser(scanner) as IParser2;
                IExpression expr = parser.ParseExpression();

                if (CompilerVersions.GE_V34_3 && expr != null)
                {
                    // A column whose data is not a variable, member, index, global-scope or
                    // dereference access (for example an arithmetic expression) cannot supply a
                    // cell address. It gets one lazy helper per array row instead, and only on
                    // V3.4.3 or later.
                    if (!(expr is IVariableExpression)
                        && !(expr is ICompoAccessExpression)
                        && !(expr is IIndexAccessExpression)
                        && !(expr is IGlobalScopeExpression)
                        && !(expr is IDeRefAccessExpression))
                    {
                        // Helpers are named cellVar{visual column}_{row}: visual column 2 with
                        // rows 1 to 3 yields cellVar2_1, cellVar2_2 and cellVar2_3.
                        for (int j = iLowerBound; j <= _iLastArrayIndex; j++)
                        {
                            string stHelpVar = GetCellHelpVar(iVisualColumn, j);
                            sbLocals.AppendLine(string.Format("{0} : __LAZY;", stHelpVar));
                        }

                        // Dictionary.Add throws for a key that is already present, so calling this
                        // method twice on the same instance fails here for expression columns.
                        _htExpressionTextVariables.Add(iVisualColumn, stMember);
                    }
                }
            }

            // Row header declarations are added even for combo box tables, which never wire them
            // in the INITIALIZE branch.
            sbLocals.Append(stRowHeaderTempVarDecl);
            sbLocals.Append(stRowHeaderTextDecl);

            // additional 
            string[] arrAssignments = _textAssignmentList.GetDeclarations();

            // The text assignment declarations are added line by line after all per-column arrays.
            if (arrAssignments != null)
            {
                for (int i = 0; i < arrAssignments.Length; i++)
                {
                    sbLocals.AppendLine(arrAssignments[i]);
                }
            }

            return (string.Format("{{implicit}}FUNCTION_BLOCK {0} EXTENDS {2} IMPLEMENTS {3}\r\nVAR\r\n    {1}\r\nEND_VAR\r\n",
                _stFbName, sbLocals.ToString(), _identifiers.Visu_FbComplexElementCallBase, _identifiers.Interfaces.IComplexElementCall));
        }

        /// <summary>
        /// generiert das Declaration der Initialize-Methode
        /// </summary>
        public string GenerateInitFbInitializeDeclaration(string stMethodName, bool bImplicit)
        {
            // We need some VAR_INPUT declarations:
            string stEditorDeclaration = GetNumpadKeypadVariables();
            // On V3.4.3 and newer the method carries the attribute that allows instance lazies,
            // which the cellVar and genvInput __LAZY variables rely on.
            string stDeclAttribute = string.Empty;

            if (CompilerVersions.GE_V34_3)
            {
                stDeclAttribute = string.Format("{{attribute '{0}'}}", CompileAttributes.ATTRIBUTE_USESINSTANCELAZIES);
            }

            // Combo box tables point to VisuFbTableComboBox; all others use the library's table
            // block type.
            string tableString = _identifiers.TableIdentifiers.VisuFbElemTable;
            if(_bComboTable)
                tableString = "VisuFbTableComboBox";

            // Placeholder 7 puts the optional attribute before METHOD, and placeholder 6 appends
            // the numpad/keypad or lazy declarations inside the local VAR block.
            return (string.Format(
                "{7}METHOD {0} : BOOL\r\n\r\nVAR_INPUT\r\n" +
                "      pVisElement : POINTER TO BYTE;\r\n" +
                "      parentVis : {1};\r\n" +
                "      dwFlags : DWORD;\r\n" +
                "END_VAR\r\n" +
                "VAR\r\n" +
                "    pTable : POINTER TO {2};\r\n" +
                "    pClientData : POINTER TO {3};\r\n" +
                "    pElementCallParam : POINTER TO {4};\r\n" +
                "    ptMouse : {5};\r\n" +
                "    iRow : INT;\r\n" +
                "    bUnregister : BOOL;\r\n" +
                "    i : INT;\r\n" +
                "    sVariable : STRING;\r\n" +
                "\tiUpperArrayBound : INT;\r\n" +
                "\tiCurrArrayIndex : INT;\r\n" +
                "\t{6}\r\n" +
                "END_VAR\r\n",
                stMethodName,
                _identifiers.Interfaces.IVisualization,
                tableString,
                _identifiers.VisuStructClientData,
                _identifiers.TableIdentifiers.VisuStructElementCallParam,
                _identifiers.VisuStructPoint,
                stEditorDeclaration,
                stDeclAttribute));
        }

        /// <summary>
        /// generiert die Implementierung der Initialize-Methode
        /// </summary>
        public string GenerateInitFbInitializeImplementation(string stMethodName, bool bImplicit)
        {
            StringBuilder sbImpl = new StringBuilder();
            // dwFlags is assigned to the call parameter pointer, and every CASE branch below reads
            // its fields.
            sbImpl.AppendLine("pElementCallParam := dwFlags;");
            
            if (!_bComboTable)
                sbImpl.AppendLine("iUpperArrayBound := pTable^.m_RowHeaderColumn.RowCount + pTable^.m_iFirstRowIndex - 1;");

            sbImpl.AppendLine("CASE pElementCallParam^.iCallType OF");

            sbImpl.Append((Int32)TableCallType.INITIALIZE).AppendLine(":");
            // Branch order matters on the C# side: initialization fills _bArrTemplateUsed for the
            // update branch, and input handling fills the expression dictionary that the register
            // branch reads.
            sbImpl.Append(CreateInitializationStatements());

            sbImpl.Append((Int32)TableCallType.UPDATE).AppendLine(":");
            sbImpl.Append(CreateUpdateStatements());

            sbImpl.Append((Int32)TableCallType.HANDLE_INPUT).AppendLine(":");
            // Expressions referenced by input actions, compared case-insensitively.
            // CreateHandleInputStatements fills it, and CreateRegisterStatements registers every
            // key not already activated as column data.
            Dictionary<string, object> expressions = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            sbImpl.Append(CreateHandleInputStatements(expressions));

            sbImpl.Append((Int32)TableCallType.REGISTER_DATA).AppendLine(":");
            sbImpl.Append(CreateRegisterStatements(expressions));

            sbImpl.AppendLine("END_CASE");

            #region code for pragma
            #region additional varInput attribute parsing

            // Visu.53879: Error If-Clause is missing if table uses pragma attribute
            if(_visuElem is IVisualElem5 && _stVariableName != null)
            {
                IVisualElem5 elem5 = (IVisualElem5)_visuElem;
                object additionalArrayBoundsVariable = elem5.GetAdditionalData("OriginalArrayBounds");

                bool isAdditionalArrayBoundsAvailable = (CompilerVersions.GE_V35_2 || (CompilerVersions.GE_V34_5 && !CompilerVersions.GE_V35)) 
                    && additionalArrayBoundsVariable != null && additionalArrayBoundsVariable is IArrayBoundDescription[];

                object additionalTypeVariable = elem5.GetAdditionalData("ArrayVarType");

                if (additionalTypeVariable != null && additionalTypeVariable is string)
                {
                    string errorMessage = string.Format(Strings.TableArrayTypeMismatch_Error, _stVariableName, _visuElem.InstanceName);

                    if (isAdditionalArrayBoundsAvailable)
                    {
                        IArrayBoundDescription[] boundsDescription = (IArrayBoundDescription[])additionalArrayBoundsVariable;

                        sbImpl.AppendFormat("{{IF NOT (hastype(variable:{0}, {1})", _stVariableName, (string)additionalTypeVariable, errorMessage);

                        for(int i = 0 ; i < boundsDescription.Length ; i++)
                        {
                            sbImpl.AppendFormat(" AND hasconstantvalue({0},{1})", boundsDescription[i].BoundIdentifier, boundsDescription[i].BoundValue);
                        }

                        sbImpl.AppendLine(")}");
                        sbImpl.AppendFormat("{{error '{0}' show_compile}}", errorMessage);
                        sbImpl.AppendLine();
                        sbImpl.AppendLine("{END_IF}");
                    }
                    else
                    {
                        // Without bound information only the type is asserted at compile time,
                        // with the same message.
                        sbImpl.AppendFormat("{{assert(hastype(variable:{0}, {1}), '{2}')}}",
                            _stVariableName, (string)additionalTypeVariable, errorMessage);
                    }
                }
            }
            #endregion
            #endregion

            StringBuilder sbLangImpl = new StringBuilder();
            if (_lstCompileErrors.Count > 0)
            {
                foreach (string stErrorMessage in _lstCompileErrors)
                {
                    sbLangImpl.AppendFormat("{{error '{0}' show_compile}}", stErrorMessage);
                }

                return sbLangImpl.ToString();
            }
            else
            {
                // The table pointer and client data are set up before the CASE, so every branch
                // can dereference them.
                return (string.Format(@"
pTable := pVisElement;
pClientData := pTable^.GetClientData();

{0}
", sbImpl));
            }
        }

        #endregion
	
        #region Helper Methods

        /// <summary>
        ///   <para>Creates the statements for initializing a table.</para>
        /// </summary>
        /// <returns>
        ///   <para>The statements for initializing a table.</para>
        /// </returns>
        private string CreateInitializationStatements()
        {
            StringBuilder sbInitializationSt = new StringBuilder();

            /* Visu.4999
             * The LowerBound attribute may be not 0 */
            int iLowerBound = _tableComplexElementDelegate.GetVisualElemMemberIntValue("FirstRowIndex", 0);
            // The runtime table receives the configured first row index, which may be non-zero;
            // every row offset below is computed from it.
            string stInit = string.Format("pTable^.m_iFirstRowIndex := {0};\n", iLowerBound);
            sbInitializationSt.Append(stInit);


            int iVisibleColumn = -1;
            IStructuredTypeNode cellNode = null;

            string stDataVariable = null;
            string stNextDataVariable = null;

            // Visu.53552: Initialize every available column and not only the number of VisibleColumns
            //             if VisibleColumns are more then available columns
            _bArrTemplateUsed = new bool[_iCountColumns];

            bool bUseToggle = false;
            bool bUseTap = false;

            // Visu.55383
            // Write template variable references for each column
            for (Int32 iCol = 0 ; iCol < _iCountColumns; ++iCol)
            {
                // Same selection order as in GenerateInitFbDeclaration, so iCol here matches the
                // compact index of the declared arrays.
                iVisibleColumn = _tableComplexElementDelegate.GetNextSelectedColumnIndex(iVisibleColumn);

                stInit = string.Format("pTable^.Columns.Column^[{0}].m_arrCells := ADR({1}{2});\n", iCol, SIMPLE_VAR_NAME_PREFIX, iCol);
                sbInitializationSt.Append(stInit);

                stInit = string.Format("pTable^.Columns.Column^[{0}].m_iCountCells := {1};\n", iCol, _iCountVisibleRows);
                sbInitializationSt.Append(stInit);

                // The second cell is the row after the first. On V3.5 and newer it is capped at
                // the column's last row: with lower bound 0 and RowCount 1 it becomes min(1, 0) =
                // 0, so both cells are the same row and the line offset is 0.
                int iNextRow = iLowerBound + 1;

                if (CompilerVersions.GE_V35)
                {
                    int iRowCount = _tableComplexElementDelegate.GetVisualElemMemberIntValue(string.Format("Columns.Column.[{0}].RowCount", iVisibleColumn), 1);
                    iNextRow = Math.Min(iNextRow, iLowerBound + (iRowCount - 1));
                }

                // Expression columns take their cell addresses from the cellVar helpers, because
                // their data has no address of its own. Other columns take the address of the data
                // variable at the first and next row.
                if (CompilerVersions.GE_V34_3 && _htExpressionTextVariables.ContainsKey(iVisibleColumn))
                {
                    stDataVariable = GetCellHelpVar(iVisibleColumn, iLowerBound);

                    stInit = string.Format("pTable^.Columns.Column^[{0}].m_pFirstCellData := ADR({1});\n", iCol, stDataVariable);
                    sbInitializationSt.Append(stInit);

                    stNextDataVariable = GetCellHelpVar(iVisibleColumn, iNextRow);
                }
                else
                {
                    stDataVariable = TypeNodeTreeUtilities.GetColumnDataVariable(
                        iVisibleColumn, iLowerBound, _visuElem, _tableComplexElementDelegate);

                    stInit = string.Format("pTable^.Columns.Column^[{0}].m_pFirstCellData := ADR({1});\n", iCol, stDataVariable);
                    sbInitializationSt.Append(stInit);

                    stNextDataVariable = TypeNodeTreeUtilities.GetColumnDataVariable(
                        iVisibleColumn, iNextRow, _visuElem, _tableComplexElementDelegate);
                }

                stInit = string.Format("pTable^.Columns.Column^[{0}].m_pSecondCellData := ADR({1});\n", iCol, stNextDataVariable);
                sbInitializationSt.Append(stInit);

                // The column type is taken from the second cell's variable, which for expression
                // columns is a helper whose type is __LAZY until it is assigned.
                stInit = string.Format("pTable^.Columns.Column^[{0}].ColumnType := __TYPEOF({1});\n", iCol, stNextDataVariable);
                sbInitializationSt.Append(stInit);

                // The byte distance between the first two cells' data is the stride the runtime
                // uses to reach any row, e.g. 4 for an array of DINT.
                stInit = string.Format("pTable^.Columns.Column^[{0}].m_iLineOffset := pTable^.Columns.Column^[{1}].m_pSecondCellData - pTable^.Columns.Column^[{2}].m_pFirstCellData;\n", iCol, iCol, iCol);
                sbInitializationSt.Append(stInit);

                // ---------- ---------- ---------- ---------- ---------- ---------- ---------- ---------- ---------- ---------- ---------- ---------- ---------- ---------- ---------- ---------- ---------- ---------- 

                stInit = string.Format("pTable^.Columns.Column^[{0}].m_arrVisuFbAnalyzeTextVars := ADR({1}{2});\n", iCol, TEXTVAR_VAR_NAME_PREFIX, iCol);
                sbInitializationSt.Append(stInit);

                if (CompilerVersions.GE_V35_3_40 && VisualOptionsWatcher.Singleton.GeneralPropertySupport)
                {
                    // The base property array address is assigned between {implicit on} and
                    // {implicit off}.
                    sbInitializationSt.Append("{implicit on}");

                    stInit = string.Format("pTable^.Columns.Column^[{0}].m_paBasePropertyInfo := ADR({1}{2});\n", iCol, BASE_PROPERTY_INFO_VAR_NAME_PREFIX, iCol);
                    sbInitializationSt.Append(stInit);

                    sbInitializationSt.Append("{implicit off}");
                }

                // For each visible row create a template instance; if disabled set the EditState to DISABLED
                cellNode = TypeNodeTreeUtilities.GetColumnNode(iVisibleColumn, _visuElem);

                // Any selected template on a selected column marks the column in
                // _bArrTemplateUsed, even if it uses no mapped variable.
                for (int jCount = 0; jCount < VariableInitializationMapping.MAPPINGS.Length; jCount++)
                {
                    if (cellNode != null &&
                        TypeNodeTreeUtilities.IsColumnNodeSelected(cellNode) &&
                        TypeNodeTreeUtilities.IsTemplateSelected(cellNode))
                    {
                        _bArrTemplateUsed[iCol] = true;

                        if (TypeNodeTreeUtilities.IsVariableUsed(
                            cellNode, VariableInitializationMapping.MAPPINGS[jCount].variableST))
                        {
                            for (int iRow = 0; iRow < _iCountVisibleRows; iRow++)
                            {
                                // For each used mapped variable and each visible row this emits
                                // e.g. "mTempElemsSimple1[0].<variableST> :=
                                // ADR(<generated>1[0]);", binding the template member to its
                                // per-row storage.
                                stInit = string.Format("{0}{1}[{2}].{3} := ADR({4}{5}[{6}]);\n",
                                    SIMPLE_VAR_NAME_PREFIX, iCol, iRow,
                                    VariableInitializationMapping.MAPPINGS[jCount].variableST,
                                    VariableInitializationMapping.MAPPINGS[jCount].variableGenerated, iCol, iRow);
                                sbInitializationSt.Append(stInit);
                            }
                        }
                    }
                }

                bUseToggle = _columnComplexInputs.HasComplexInput(ColumnComplexInput.TOGGLE, iVisibleColumn);
                bUseTap = _columnComplexInputs.HasComplexInput(ColumnComplexInput.TAP, iVisibleColumn);

                // Each visible row's toggle and tap instance is initialized once here; toggle
                // takes argument 0, tap none.
                for (int iRow = 0; iRow < _iCountVisibleRows; ++iRow)
                {
                    if (bUseToggle)
                    {
                        stInit = string.Format(
                            "{0}{1}[{2}].Initialize(0);", TOGGLE_VAR_NAME_PREFIX, iCol, iRow);
                        sbInitializationSt.AppendLine(stInit);
                    }

                    if (bUseTap)
                    {
                        stInit = string.Format(
                            "{0}{1}[{2}].Initialize();", TAP_VAR_NAME_PREFIX, iCol, iRow);
                        sbInitializationSt.AppendLine(stInit);
                    }
                }
            }

            // Combo box tables have no row header column, so its cells and labels are wired only
            // for plain tables.
            if (!_bComboTable)
            {
                stInit = "pTable^.m_RowHeaderColumn.m_arrCells := ADR(mTempElemsTextRowHeader);\n";
                sbInitializationSt.Append(stInit);

                stInit = string.Format("pTable^.m_RowHeaderColumn.m_iCountCells := {0};\n", _iCountVisibleRows);
                sbInitializationSt.Append(stInit);

                if (VisualOptionsWatcher.Singleton.UseUnicodeStrings && CompilerVersions.GE_V33_1_0)
                {
                    stInit = "pTable^.m_RowHeaderColumn.m_arrCellLabelsW := ADR(mTempElemsTextRowHeaderText);\n";
                }
                else
                {
                    stInit = "pTable^.m_RowHeaderColumn.m_arrCellLabels := ADR(mTempElemsTextRowHeaderText);\n";
                }

                sbInitializationSt.Append(stInit);
            }

            // additional
            string[] arrAssignments = _textAssignmentList.GetAssignments(_mapColIndex);

            // Every assignment is a format string whose {0} is replaced by each visible row index
            // in turn; with 3 rows one string becomes three statements.
            if (arrAssignments != null)
            {
                for (int i = 0; i < arrAssignments.Length; i++)
                {
                    for (int iRow = 0; iRow < _iCountVisibleRows; iRow++)
                    {
                        stInit = string.Format(arrAssignments[i], iRow);
                        sbInitializationSt.Append(stInit);
                    }
                }
            }

            // Tooltip handlers are attached only if the input initialisation walk produced
            // statements. A column then qualifies when its cell node has a non-empty string value
            // under a path ending in stTooltipIndex, and each of its visible row cells gets the
            // table's input handler.
            if (_inputStatementQueue.Count > 0)
            {
                iVisibleColumn = -1;

                ITypeNode tooltipNode = null;
                IBasicTypeNode tooltipExpr = null;

                for (int iCol = 0; iCol < _iCountColumns; ++iCol)
                {
                    iVisibleColumn = _tableComplexElementDelegate.GetNextSelectedColumnIndex(iVisibleColumn);
                    cellNode = TypeNodeTreeUtilities.GetColumnNode(iVisibleColumn, _visuElem);
                    // Visu.47212
                    // If the tooltipIndexNode is set enable the input handler for the column
                    tooltipNode = TypeNodeTreeUtilities.FindNodeByPathSuffix(cellNode, "stTooltipIndex");
                    if (tooltipNode != null && tooltipNode is IBasicTypeNode)
                    {
                        tooltipExpr = (IBasicTypeNode)tooltipNode;
                        if (tooltipExpr.Value != null && tooltipExpr.Value is string && ((string)tooltipExpr.Value).Length > 0)
                        {
                            for (int iRow = 0; iRow < _iCountVisibleRows; ++iRow)
                            {
                                stInit = string.Format(
                                    "{0}{1}[{2}].m_pInputHandler := pTable^.prvGetInputHandler();",
                                    SIMPLE_VAR_NAME_PREFIX, iCol, iRow);
                                sbInitializationSt.AppendLine(stInit);
                            }
                        }
                    }
                }
            }


            return sbInitializationSt.ToString();
        }

        /// <summary>
        ///   <para>Creates the statements for updating a table.</para>
        /// </summary>
        /// <returns>
        ///   <para>The statements for updating a table.</para>
        /// </returns>
        private string CreateUpdateStatements()
        {
            StringBuilder sbUpdateSt = new StringBuilder();

            // Before V3.4, trace output of the row indexes is emitted, guarded so that it compiles
            // only when VISU_TRACETABLEINPUT is defined.
            if (CompilerVersions.LT_V34)
            {
                sbUpdateSt.AppendLine("{IF defined(VISU_TRACETABLEINPUT)}");
                sbUpdateSt.AppendLine("Visu_Output_4('pTable^.m_iFirstRowIndex = ',INT_TO_STRING(pTable^.m_iFirstRowIndex),', pTable^.m_iFirstVisibleRow = ',INT_TO_STRING(pTable^.m_iFirstVisibleRow));");
                sbUpdateSt.AppendLine("Visu_Output_2('iUpperArrayBound = ', INT_TO_STRING(iUpperArrayBound));");
                sbUpdateSt.AppendLine("{END_IF}");
            }

            // Each expression column gets one assignment per array row, from the first row index
            // to _iLastArrayIndex. Both row tokens are replaced by the literal row number, so
            // column 2 row 3 becomes "cellVar2_3 := <expression for row 3>;".
            if (0 < _htExpressionTextVariables.Count)
            {
                // Visu.4999
                // Iterate the whole array an replace {ROWINDEX} with the actual row index and {ROWCONST} as the actual row index
                // without the index dependent tokens.
                // The tokens are set to HardConstants in the visualization configuration for unambiguous detection
                int iLowerBound = _tableComplexElementDelegate.GetVisualElemMemberIntValue("FirstRowIndex", 0);

                foreach (KeyValuePair<int, string> entry in _htExpressionTextVariables)
                {
                    for (int iRow = iLowerBound; iRow <= _iLastArrayIndex; iRow++)
                    {
                        string st = entry.Value;
                        st = _tableComplexElementDelegate.ReplaceTokenInString(st, StatementQueue.INDEX_SUBSTRING, iRow.ToString());
                        st = _tableComplexElementDelegate.ReplaceTokenInString(st, StatementQueue.ROWCONST_SUBSTRING, iRow.ToString());

                        var stHelpVar = GetCellHelpVar(entry.Key, iRow);

                        sbUpdateSt.AppendLine(string.Format("{0} := {1};", stHelpVar, st ));
                    }
                }
            }

            string simpleVarToLookFor = "mTempElemsSimple";
            int startIndex = 0;
            int length = 0;
            string colIndexString = null;
            int colIndex = 0;
            bool blnIsTemplateUsed = false;

            while (_updateStatementQueue.Count > 0)
            {
                // Statement i of each block belongs to visible row offset i, which is why i is
                // added to the first row index in the guard below.
                string[] rowUpdates = _updateStatementQueue.GetNextStatements(_tableComplexElementDelegate);

                if (rowUpdates != null)
                {
                    for (int i = 0; i < rowUpdates.Length; i++)
                    {
                        blnIsTemplateUsed = false;

                        // Format is mTempElemsSimple0[iFirstRow + 1].m_stVisibility := 5 OF index[0]
                        startIndex = rowUpdates[i].IndexOf(simpleVarToLookFor) + simpleVarToLookFor.Length;
                        length = rowUpdates[i].IndexOf("[") - startIndex;

                        colIndexString = null;

                        if (startIndex >= 0 && length > 0)
                        {
                            colIndexString = rowUpdates[i].Substring(startIndex, length);
                        }

                        if (colIndexString != null)
                        {
                            // An index that does not parse, or that lies outside
                            // _bArrTemplateUsed, leaves blnIsTemplateUsed false; the catch
                            // swallows the parse error, and the statement is dropped.
                            try
                            {
                                colIndex = Int32.Parse(colIndexString);

                                if(colIndex >= 0 && colIndex < _bArrTemplateUsed.Length)
                                {
                                    blnIsTemplateUsed = _bArrTemplateUsed[colIndex];
                                }
                            }
                            catch { }
                        }

                        // Each kept update runs only when its array row lies within the first row
                        // index and iUpperArrayBound. For example, with first index 1, first
                        // visible row 8, i = 2 and upper bound 10, row 11 is skipped.
                        if (blnIsTemplateUsed)
                        {
                            sbUpdateSt.Append("iCurrArrayIndex := pTable^.m_iFirstRowIndex + pTable^.m_iFirstVisibleRow + ").Append(i).AppendLine(";");
                            sbUpdateSt.AppendLine("IF iCurrArrayIndex >= pTable^.m_iFirstRowIndex AND iCurrArrayIndex <= iUpperArrayBound THEN");
                            sbUpdateSt.AppendLine(rowUpdates[i]);
                            sbUpdateSt.AppendLine("END_IF");
                        }
                    }
                }
            }

            // Visu.51090
            sbUpdateSt.AppendLine(CreateComplexInputUpdateStatements());

            return sbUpdateSt.ToString();
        }
        
        private string CreateComplexInputUpdateStatements()
        {
            StringBuilder sbColUpdateStatements = new StringBuilder();

            ColumnComplexInput[] arrColumnComplexInputs = null;

            // For every column that has complex inputs, each input's statements are expanded per
            // row by the overload below.
            int[] arrInpCols = _columnComplexInputs.GetColumns();
            
            if (arrInpCols != null)
            {
                for (int i = 0; i < arrInpCols.Length; ++i)
                {
                    arrColumnComplexInputs = _columnComplexInputs.GetColumnComplexInput(arrInpCols[i]);

                    if (arrColumnComplexInputs != null)
                    {
                        for (int j = 0; j < arrColumnComplexInputs.Length; ++j)
                        {
                            sbColUpdateStatements.AppendLine(
                                this.CreateComplexInputUpdateStatements(arrColumnComplexInputs[j]));
                        }
                    }
                }
            }

            return sbColUpdateStatements.ToString();
        }

        private string CreateComplexInputUpdateStatements(ColumnComplexInput columnComplexInput)
        {
            StringBuilder sb = new StringBuilder();

            string[] arrCxInputs = columnComplexInput.GetStatements();


            string stCxInput = null;
            string stFind = ".Template";
            int idx = 0;

            string stCxInputPrefix = null;
            StringBuilder sbTempCxInput = null;

            //Visu.51090: get correct column index...
            int iVisibleCol = columnComplexInput.GetColIndex();

            // Throws KeyNotFoundException if the input's visual column was not mapped in
            // GenerateInitFbDeclaration.
            int iCol = _mapColIndex[iVisibleCol];
            string stToggleVarTarget = "mTempToggleInput" + iCol;
            string stToggleVarSource = "mTempToggleInput" + iVisibleCol;
            string stTapVarTarget = "mTempTapInput" + iCol;
            string stTapVarSource = "mTempTapInput" + iVisibleCol;

            if (arrCxInputs != null && arrCxInputs.Length > 0)
            {
                for (int i = 0; i < arrCxInputs.Length; ++i)
                {
                    stCxInput = arrCxInputs[i];

                    // Replace the current row index with a index that can be calculated during runtime.
                    stCxInput = stCxInput.Replace("INDEX]", "pTable^.m_iFirstRowIndex + pTable^.m_iFirstVisibleRow + ROWINDEX]");

                    // A statement addressing the column template is re-rooted on the per-row input
                    // array: everything up to and including ".Template" is replaced by
                    // "mTemp<name>Input<visual column>[ROWINDEX]".
                    idx = stCxInput.IndexOf(stFind);

                    if (0 <= idx)
                    {
                        stCxInput = stCxInput.Substring(idx + stFind.Length);
                        stCxInputPrefix = string.Format(
                            "mTemp{0}Input{1}[ROWINDEX]", 
                            columnComplexInput.GetInputName(),
                            columnComplexInput.GetColIndex());
                        sbTempCxInput = new StringBuilder();
                        sbTempCxInput.Append(stCxInputPrefix).Append(stCxInput);
                        stCxInput = sbTempCxInput.ToString();
                    }

                    // The prefix above uses the visual index, and these replacements turn it into
                    // the compact index of the declared arrays. With visual column 5 mapped to 2,
                    // mTempToggleInput5 becomes mTempToggleInput2.
                    stCxInput = stCxInput.Replace(stToggleVarSource, stToggleVarTarget);
                    stCxInput = stCxInput.Replace(stTapVarSource, stTapVarTarget);

                    for (int iRow = 0; iRow < _iCountVisibleRows; ++iRow)
                    {
                        // One copy per visible row. Every ROWINDEX, including the one inserted
                        // into the row offset, becomes the row number, e.g. 0, 1 and 2 for three
                        // rows.
                        sb.AppendLine(stCxInput.Replace("ROWINDEX", "" + iRow));
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        ///   <para>Creates the statements for handling input actions.</para>
        /// </summary>
        /// <returns>
        ///   <para>The statements for handling input actions.</para>
        /// </returns>
        private string CreateHandleInputStatements(Dictionary<string, object> inInputActionUsedExpressions)
        {
            StringBuilder stbInputFunctions = new StringBuilder();

            // Null means no column has input actions, and then only the complex input handling is
            // emitted.
            int[] arrColumns = _columnInputActions.GetColumns();
            ColumnInputAction[] columnInputActions = null;

            int iActionType = 0;
            int iLastActionType = -1;

            int iVisibleColumn = 0;

            if (arrColumns != null)
            {
                stbInputFunctions.AppendLine("iRow := pElementCallParam^.iRow;");

                if (CompilerVersions.LT_V34)
                {
                    stbInputFunctions.AppendLine("{IF defined(VISU_TRACETABLEINPUT)}");

                    if (CompilerVersions.GE_V33_1_20)
                    {
                        stbInputFunctions.AppendLine(
                            string.Format("Visu_Output({0} ({0} ({0} ('ElementCall: iRow ', INT_TO_STRING(iRow)), {0} (', iCol ', INT_TO_STRING(pElementCallParam^.iColumn))), {0} (', iMethod ', DWORD_TO_STRING(pElementCallParam^.iMethod))));", 
                            _identifiers.StandardConcat));
                    }
                    else
                    {
                        stbInputFunctions.AppendLine("Visu_Output(CONCAT (CONCAT (CONCAT ('ElementCall: iRow ', INT_TO_STRING(iRow)), CONCAT (', iCol ', INT_TO_STRING(pElementCallParam^.iColumn))), CONCAT (', iMethod ', DWORD_TO_STRING(pElementCallParam^.iMethod))));");
                    }

                    stbInputFunctions.AppendLine("{END_IF}");
                }
                
                stbInputFunctions.AppendLine("CASE pElementCallParam^.iColumn OF");

                for (Int32 iCol = 0; iCol < arrColumns.Length; iCol++)
                {
                    iVisibleColumn = arrColumns[iCol];
                    // The outer CASE label is the compact index, which is how the runtime numbers
                    // the columns; the action lookup below still uses the visual index.
                    iVisibleColumn = _mapColIndex[iVisibleColumn];

                    stbInputFunctions.Append(iVisibleColumn).AppendLine(": CASE pElementCallParam^.iMethod OF");

                    columnInputActions = _columnInputActions.GetColumnInputAction(arrColumns[iCol]);

                    if (columnInputActions != null)
                    {
                        for (Int32 i = 0; i < columnInputActions.Length; ++i)
                        {
                            iActionType = columnInputActions[i].GetActionType();

                            // Visu.55383 Differentiate between input actions if e.g. they use different visu variables (V3.5.3 andolder versions)
                            // In V3.5.4 and newer, we can differentiate input actions per column input action, thus we can handle duplicate statements
                            if (CompilerVersions.GE_V35_3)
                            {
                                if (iLastActionType != iActionType)
                                {
                                    stbInputFunctions.Append(iActionType).AppendLine(":");
                                }
                            }
                            else
                            {
                                stbInputFunctions.Append(iActionType).AppendLine(":");
                            }

                            stbInputFunctions.AppendLine(AdjustInputStatements(columnInputActions[i]));

                            string[] arrExpressions = columnInputActions[i].GetCollectedExpressions();

                            if (arrExpressions != null)
                            {
                                for (int j = 0; j < arrExpressions.Length; j++)
                                {
                                    if (!inInputActionUsedExpressions.ContainsKey(arrExpressions[j]))
                                    {
                                        // Example: arrgenv10[3] := pTable^.m_iFirstRowIndex ...
                                        // Exclude this statement as it is translated into a constant.
                                        if (!arrExpressions[j].StartsWith("arrgenv", StringComparison.OrdinalIgnoreCase)
                                            || !arrExpressions[j].Contains("["))
                                        {
                                            inInputActionUsedExpressions.Add(arrExpressions[j], null);
                                        }
                                    }
                                }
                            }

                            iLastActionType = iActionType;
                        }
                    }

                    iLastActionType = -1;
                    stbInputFunctions.AppendLine("END_CASE");
                }

                stbInputFunctions.AppendLine("END_CASE");
            }

            stbInputFunctions.AppendLine(CreateHandleInputStatementsComplexInput());

            return stbInputFunctions.ToString();
        }

        private string CreateHandleInputStatementsComplexInput()
        {
            StringBuilder stbInputFunctions = new StringBuilder();

            int[] arrColumns = _columnComplexInputs.GetColumns();

            int iVisibleColumn = 0;
            int iColumn = 0;

            bool bToggle = false;
            bool bTap = false;

            StringBuilder sbCxInputToggle = null;
            StringBuilder sbCxInputTap = null;
            StringBuilder sbCxInputName = null;

            if (arrColumns != null)
            {
                stbInputFunctions.AppendLine("ptMouse := pElementCallParam^.ptMouseCursor;");
                stbInputFunctions.AppendLine("iRow := pElementCallParam^.iRow;");
                stbInputFunctions.AppendLine("CASE pElementCallParam^.iColumn OF");

                for (int iCol = 0; iCol < arrColumns.Length; ++iCol)
                {
                    iVisibleColumn = arrColumns[iCol];
                    // The CASE label and the array names use the compact index, while the complex
                    // input lookups use the visual index.
                    iColumn = _mapColIndex[iVisibleColumn];

                    bToggle = _columnComplexInputs.HasComplexInput(ColumnComplexInput.TOGGLE, iVisibleColumn);
                    bTap = _columnComplexInputs.HasComplexInput(ColumnComplexInput.TAP, iVisibleColumn);

                    sbCxInputToggle = new StringBuilder();
                    sbCxInputToggle.Append("mTempToggleInput").Append(iColumn).Append("[iRow]");

                    sbCxInputTap = new StringBuilder();
                    sbCxInputTap.Append("mTempTapInput").Append(iColumn).Append("[iRow]");

                    sbCxInputName = new StringBuilder();
                    sbCxInputName.Append("mTempElemsSimple").Append(iColumn).Append("[iRow]");

                    // Columns without toggle or tap get no CASE label at all, so their mouse
                    // events fall through the outer CASE.
                    if (bToggle || bTap)
                    {
                        stbInputFunctions.Append(iColumn).AppendLine(":");

                        stbInputFunctions.AppendLine("CASE pElementCallParam^.iMethod OF");
                        stbInputFunctions.Append(ColumnInputAction.EXECUTEMOUSEDOWN).AppendLine(":");

                        if (bToggle)
                        {
                            stbInputFunctions.Append(sbCxInputToggle).Append(".OnDown2(ptMouse, ");
                            stbInputFunctions.Append(sbCxInputName).AppendLine(");");
                        }

                        if (bTap)
                        {
                            string stOnDown = string.Format(@"
{{IF defined(variable:{0})}}
	{1}.OnDown(pClientData, {2});
{{ELSE}}
	{1}.OnDown(pClientData);
{{END_IF}}", _identifiers.VersionIdentifiers.VisuInputs_3_3_2_0, sbCxInputTap.ToString(), sbCxInputName.ToString());
                            stbInputFunctions.Append(stOnDown);
                        }

                        stbInputFunctions.Append(ColumnInputAction.EXECUTEMOUSEENTER).AppendLine(":");

                        if (bToggle)
                        {
                            stbInputFunctions.Append(sbCxInputToggle).Append(".OnEnter2(");
                            stbInputFunctions.Append(sbCxInputName).AppendLine(");");
                        }

                        if (bTap)
                        {
                            string stOnEnter = string.Format(@"
{{IF defined(variable:{0})}}
	{1}.OnEnter(pClientData, {2});
{{ELSE}}
	{1}.OnEnter(pClientData);
{{END_IF}}", _identifiers.VersionIdentifiers.VisuInputs_3_3_2_0, sbCxInputTap.ToString(), sbCxInputName.ToString());
                            stbInputFunctions.Append(stOnEnter);
                        }

                        stbInputFunctions.Append(ColumnInputAction.EXECUTEMOUSELEAVE).AppendLine(":");

                        if (bToggle)
                        {
                            stbInputFunctions.Append(sbCxInputToggle).Append(".OnLeave2(");
                            stbInputFunctions.Append(sbCxInputName).AppendLine(");");
                        }

                        if (bTap)
                        {
                            string stLeaveArgs = string.Empty;
                            // Client data is passed to OnLeave only on V3.5.1 or later, or on
                            // 3.4.5 and later before 3.5, and in both cases only where the
                            // versioned signature is available.
                            if (CompilerVersions.GE_V35_1 || (CompilerVersions.GE_V34_5 && CompilerVersions.LT_V35))
                            {
                                stLeaveArgs = "pClientData, ";
                            }
                            
                            string stOnLeave = string.Format(@"
{{IF defined(variable:{0})}}
	{1}.OnLeave({3}{2});
{{ELSE}}
	{1}.OnLeave();
{{END_IF}}", new object[] { _identifiers.VersionIdentifiers.VisuInputs_3_3_2_0, sbCxInputTap.ToString(), sbCxInputName.ToString(), stLeaveArgs });
                            stbInputFunctions.Append(stOnLeave);
                        }

                        stbInputFunctions.Append(ColumnInputAction.EXECUTEMOUSEUP).AppendLine(":");

                        if (bToggle)
                        {
                            stbInputFunctions.Append(sbCxInputToggle).Append(".OnUp2(ptMouse, ");
                            stbInputFunctions.Append(sbCxInputName).AppendLine(");");
                        }

                        if (bTap)
                        {
                            stbInputFunctions.Append(sbCxInputTap).AppendLine(".OnUp(pClientData);");
                        }

                        stbInputFunctions.AppendLine("END_CASE");
                    }
                }

                stbInputFunctions.AppendLine("END_CASE");

            }

            return stbInputFunctions.ToString();
        }

        /// <summary>
        ///   <para>Creates the statements for registering and unregistering data in the dataserver.</para>
        /// </summary>
        /// <returns>
        ///   <para>The statements for registering and unregistering elements in the dataserver.</para>
        /// </returns>
        private string CreateRegisterStatements(Dictionary<string, object> inInputActionUsedExpressions)
        {
            StringBuilder sbDataServer = new StringBuilder();

            string stDataServerName = string.Empty;
            if (CompilerVersions.GE_V32_1_1)
            {
                stDataServerName = Common.GVL_DATASERVERINTERN + ".";
            }

            if (CompilerVersions.GE_V33_1_10 && _iCountColumns <= 0)
            {
                return string.Empty;
            }

            sbDataServer.AppendLine("{implicit on}");
            sbDataServer.AppendLine(string.Format("{{IF defined(variable:{0}g_DataServer)}}", stDataServerName));
            // Registration runs inside a data configuration block on the data server, for rows
            // iStartRow to iEndRow. bUnregister decides whether each variable is activated or
            // deactivated.
            sbDataServer.AppendLine(string.Format("{0}g_DataServer.BeginDataConfiguration(TRUE);", stDataServerName));
            sbDataServer.AppendLine("bUnregister := pElementCallParam^.bUnregister;");
            sbDataServer.AppendLine("FOR i := pElementCallParam^.iStartRow TO pElementCallParam^.iEndRow DO");

            int iVariableColumn = -1;
            String stVariable = null;
            string stStatement = null;

            Dictionary<string, object> htActivatedDataExpressions = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            // Visu.55383 Register data for all available columns
            for (Int32 i = 0; i < _iCountColumns; i++)
            {
                iVariableColumn = _tableComplexElementDelegate.GetNextSelectedColumnIndex(iVariableColumn);
                // Each column's data variable text is passed with its row token;
                // prvReplaceRowIndex substitutes the loop row i at runtime before the variable is
                // activated.
                stVariable = TypeNodeTreeUtilities.GetColumnDataVariable(iVariableColumn, _visuElem);

                if (!htActivatedDataExpressions.ContainsKey(stVariable))
                {
                    htActivatedDataExpressions.Add(stVariable, null);
                }

                stStatement = string.Format("sVariable := pTable^.prvReplaceRowIndex('{0}', i);", stVariable);

                sbDataServer.AppendLine(stStatement);
                sbDataServer.AppendLine(string.Format("{0}(ADR(sVariable), bUnregister);", _identifiers.Visu_FctActivateDataServerVar));
            }

            // Visu.5116
            // Register activated data variable for expressions
            foreach(string exprVar in inInputActionUsedExpressions.Keys)
                if(!htActivatedDataExpressions.ContainsKey(exprVar))
                {
                    stStatement = string.Format("sVariable := pTable^.prvReplaceRowIndex('{0}', i);", exprVar);

                    sbDataServer.AppendLine(stStatement);
                    sbDataServer.AppendLine(string.Format("{0}(ADR(sVariable), bUnregister);", _identifiers.Visu_FctActivateDataServerVar));
                }

            sbDataServer.AppendLine("END_FOR");

            // Selection variables are registered once per call, outside the row loop, and only
            // when the member holds a string value.
            if (CompilerVersions.GE_V35_2)
            {
                // Register selection variables here, too
                AddRegisterSelectionConfigurationVariable(sbDataServer, "pSelYVariable");
                AddRegisterSelectionConfigurationVariable(sbDataServer, "pSelXVariable");
                AddRegisterSelectionConfigurationVariable(sbDataServer, "pSelXValidVariable");
                AddRegisterSelectionConfigurationVariable(sbDataServer, "pSelYValidVariable");
            }
            
            sbDataServer.AppendLine(string.Format("{0}g_DataServer.EndDataConfiguration();", stDataServerName ));
            sbDataServer.AppendLine("{END_IF}");
            sbDataServer.AppendLine("{implicit off}");

            return sbDataServer.ToString();
        }


        private void AddRegisterSelectionConfigurationVariable(StringBuilder sbAssignments, string stVariable)
        {
            IVisualElemMember configurationMember = _visuElem.GetVisualElemMember(
                        string.Format("m_SelectionConfiguration.{0}", stVariable));

            if (configurationMember != null && configurationMember.Value != null && configurationMember.Value is string)
            {
                sbAssignments.AppendLine(string.Format("sVariable := '{0}';", configurationMember.Value.ToString()));
                sbAssignments.AppendLine(string.Format("{0}(ADR(sVariable), bUnregister);", _identifiers.Visu_FctActivateDataServerVar));
            }
        }

        private string AdjustInputStatements(ColumnInputAction columnInputAction)
        {
            Int32 iVisibleColumn = columnInputAction.GetColIndex();

            // Both prefixes omit the leading "m" on purpose, so the replacement at the end of the
            // SetCallingElement branch matches "mTempElemsSimple<n>" as part of a longer name.
            string stVisibleColumnPrefix = "TempElemsSimple" + iVisibleColumn;

            Int32 iColumn = _mapColIndex[iVisibleColumn];
            string stColumnPrefix = "TempElemsSimple" + iColumn;
            
            String stCode = columnInputAction.GetStatements();

            // Skip wrong statements like:
            // genv3_arrgenv47[87] := 2;
            // genv3_arrgenv41[30] := m_pParentVisu;
            string[] arrStatements = stCode.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            StringBuilder sbStatements = new StringBuilder();

            int startPos = 0;
            int endPos = 0;

            if (arrStatements != null && arrStatements.Length > 0)
            {
                for (int i = 0; i < arrStatements.Length; ++i)
                {
                    startPos = arrStatements[i].IndexOf("genv");
                    endPos = arrStatements[i].IndexOf(":= m_pParentVisu;");

                    if (0 > startPos || 0 > endPos || startPos >= endPos)
                    {
                        sbStatements.AppendLine(arrStatements[i]);
                    }
                }
            }

            stCode = sbStatements.ToString();

            if (CompilerVersions.GE_V35_4)
            {
                string inputFunctionDefinition = "VisuHandleInputEditboxOrDialog";
                string inputFunctionVariable = "tempFlag,";

                int inputFunctionDefinitionStart = stCode.IndexOf(inputFunctionDefinition);

                // In the editbox/dialog call, the argument after "tempFlag," up to the next comma
                // is replaced by the column's cell. "…(x, tempFlag, foo, y)" in compact column 2
                // becomes "…(x, tempFlag,mTempElemsSimple2[iRow], y)".
                if (0 <= inputFunctionDefinitionStart)
                {
                    int inputFunctionVariableStart = stCode.IndexOf(inputFunctionVariable, inputFunctionDefinitionStart + 1);

                    if (0 <= inputFunctionVariableStart)
                    {
                        int inputFunctionVariableEnd = inputFunctionVariableStart + inputFunctionVariable.Length;
                        int paddingEnd = stCode.IndexOf(",", inputFunctionVariableEnd + 1);

                        if (inputFunctionVariableEnd <= paddingEnd)
                        {
                            stCode = stCode.Remove(inputFunctionVariableEnd, paddingEnd - inputFunctionVariableEnd);
                            stCode = stCode.Insert(inputFunctionVariableEnd, "m" + stColumnPrefix + "[iRow]");
                        }
                    }
                }

                const string strRowOffset = "(pTable^.m_iFirstRowIndex + pTable^.m_iFirstVisibleRow + iRow)";
                if (CompilerVersions.GE_V33_1_10)
                {
                    stCode = _tableComplexElementDelegate.ReplaceTokenInString(
                        stCode, "INDEX", strRowOffset);
                }
                else
                {
                    stCode = stCode.Replace("INDEX]", strRowOffset + ']');
                }
            }
            else
            {
                const string strSearchParent = "SetCallingElement(";

                int parentCallingStart = stCode.IndexOf(strSearchParent);

                if (0 <= parentCallingStart)
                {
                    int parentNameStart = parentCallingStart + strSearchParent.Length;
                    int parentNameEnd = stCode.IndexOf("Column.[", parentNameStart);

                    // The path before "Column.[" is cut, and the template reference becomes a row
                    // cell. "SetCallingElement(T.Columns.Column.[3].Template)" turns into
                    // "SetCallingElement(mTempElemsSimple3[iRow])", and with visual 3 mapped to 1
                    // it ends as mTempElemsSimple1[iRow]. These Replace calls affect the whole
                    // text, not just this call.
                    if (parentNameStart <= parentNameEnd)
                    {
                        stCode = stCode.Remove(parentNameStart, parentNameEnd - parentNameStart);

                        stCode = stCode.Replace("Column.[", "mTempElemsSimple");
                        stCode = stCode.Replace("].Template", "[iRow]");

                        stCode = stCode.Replace(stVisibleColumnPrefix, stColumnPrefix);
                    }
                }

                const string strRowOffset = "(pTable^.m_iFirstRowIndex + pTable^.m_iFirstVisibleRow + iRow)";
                if (CompilerVersions.GE_V33_1_10)
                {
                    stCode = _tableComplexElementDelegate.ReplaceTokenInString(
                        stCode, "INDEX", strRowOffset);
                }
                else
                {
                    stCode = stCode.Replace("INDEX]", strRowOffset + ']');
                }

                const string strIn3rdDeprecated = "arrgenv1[";
                const string strIn3rdStruct1 = "dialogStruct1";

                // The dialog variable found in Initialize is renamed to dialogStruct1. When it is
                // absent, any "arrgenv1[…]" reference is rewritten instead.
                // _bDialogStruct1IsNumpad is set by GetNumpadKeypadVariables, so the Initialize
                // declaration has to be generated before this implementation.
                if (_bDialogStruct1IsNumpad && !string.IsNullOrEmpty(_stNumpadVar))
                {
                    stCode = stCode.Replace(_stNumpadVar, strIn3rdStruct1);
                }
                else if (!string.IsNullOrEmpty(_stKeypadVar))
                {
                    stCode = stCode.Replace(_stKeypadVar, strIn3rdStruct1);
                }
                else
                {

                    stCode = this.AdjustInputStatements(stCode, strIn3rdDeprecated, strIn3rdStruct1);
                }

                const string strIn3rdStruct2Deprecated = "arrgenv2[";
                const string strIn3rdStruct2 = "dialogManager";

                stCode = this.AdjustInputStatements(stCode, strIn3rdStruct2Deprecated, strIn3rdStruct2);

                const string strIn3rdStruct3Deprecated = "arrgenv3[";
                const string strIn3rdStruct3 = "visualisationDialog";

                stCode = this.AdjustInputStatements(stCode, strIn3rdStruct3Deprecated, strIn3rdStruct3);

                const string strIn3rdStruct4Deprecated = "arrgenv4[";
                const string strIn3rdStruct4 = "dialogStruct2";

                // The second dialog struct takes whichever of the keypad or numpad variables did
                // not become dialogStruct1, falling back to rewriting "arrgenv4[…]" references.
                if (_bDialogStruct1IsNumpad && !string.IsNullOrEmpty(_stKeypadVar))
                {
                    stCode = stCode.Replace(_stKeypadVar, strIn3rdStruct4);
                }
                else if (!string.IsNullOrEmpty(_stNumpadVar))
                {
                    stCode = stCode.Replace(_stNumpadVar, strIn3rdStruct4);
                }
                else
                {
                    stCode = this.AdjustInputStatements(stCode, strIn3rdStruct4Deprecated, strIn3rdStruct4);
                }
            }

            return stCode;
        }

        /// <summary>
        /// Replaces every occurrence of the prefix through its closing bracket, e.g. with prefix
        /// "arrgenv2[", "arrgenv2[5]^.Open()" becomes "dialogManager^.Open()". The bracket in the
        /// prefix keeps "arrgenv1[" from matching "arrgenv10[". Each match needs a ']' after it,
        /// since the removal length comes from that position.
        /// </summary>
        private string AdjustInputStatements(string stStatements, string stSearchPrefix, string stReplaceWith)
        {
            int startDeviceGen = stStatements.IndexOf(stSearchPrefix);
            int endDeviceGen = 0;

            while (startDeviceGen >= 0)
            {
                endDeviceGen = stStatements.IndexOf("]", startDeviceGen + 1);

                stStatements = stStatements.Remove(startDeviceGen, endDeviceGen - startDeviceGen + 1);

                stStatements = stStatements.Insert(startDeviceGen, stReplaceWith);

                // The search resumes one character past the inserted name's start, in the already
                // modified text.
                startDeviceGen = stStatements.IndexOf(stSearchPrefix, startDeviceGen + 1);
            }

            return stStatements;
        }

        private string GetNumpadKeypadVariables()
        {
            IInputEvent[] arrInputEventElements = null;

            bool bFoundNumpad = false;
            bool bFoundKeypad = false;
            string stNumpad = null;
            string stKeypad = null;

            // Before V3.5.4, the dialog visualizations referenced by the element's input actions
            // decide the dialog struct declarations.
            if (!CompilerVersions.GE_V35_4)
            {
                if (_visuElem is IVisualElem5)
                {
                    arrInputEventElements = ((IVisualElem5)_visuElem).InternalInputEvents;
                }


                if (arrInputEventElements != null && arrInputEventElements.Length > 0)
                {
                    IInputAction[] arrInputActions = null;

                    IInputActionReferencesVisualizations refVis = null;

                    String[] arrReferencedVisus = null;

                    for (int i = 0; i < arrInputEventElements.Length; ++i)
                    {
                        arrInputActions = arrInputEventElements[i].Actions;

                        if (arrInputActions != null && arrInputActions.Length > 0)
                        {
                            for (int j = 0; j < arrInputActions.Length; ++j)
                            {
                                if (arrInputActions[j] is IInputActionReferencesVisualizations)
                                {
                                    refVis = (IInputActionReferencesVisualizations)arrInputActions[j];
                                    arrReferencedVisus = refVis.ReferencedVisuNames;

                                    if (arrReferencedVisus != null && arrReferencedVisus.Length > 0)
                                    {
                                        for (int k = 0; k < arrReferencedVisus.Length; ++k)
                                        {
                                            // The first dialog found determines dialogStruct1's
                                            // type and the flag. If a Keypad reference comes
                                            // first, dialogStruct1 points to
                                            // VisuDialogs.Keypad_VISU_STRUCT and the flag is
                                            // false, even if a Numpad is found later.
                                            if ("VisuDialogs.Numpad".Equals(arrReferencedVisus[k]))
                                            {
                                                bFoundNumpad = true;

                                                if (stNumpad == null)
                                                {
                                                    stNumpad = "VisuDialogs.Numpad";
                                                    stKeypad = "VisuDialogs.Keypad";
                                                    _bDialogStruct1IsNumpad = true;
                                                }
                                            }

                                            if ("VisuDialogs.Keypad".Equals(arrReferencedVisus[k]))
                                            {
                                                bFoundKeypad = true;

                                                if (stNumpad == null)
                                                {
                                                    stNumpad = "VisuDialogs.Keypad";
                                                    stKeypad = "VisuDialogs.Numpad";
                                                    _bDialogStruct1IsNumpad = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            StringBuilder sbEditorDeclaration = new StringBuilder();


            // From V3.5.4 the lines collected in Initialize are emitted unchanged, plus tempFlag
            // when an array declaration was collected.
            if (CompilerVersions.GE_V35_4)
            {
                if (_stArrayVarToUse != null)
                {
                    foreach (string stVariable in _stArrayVarToUse)
                    {
                        sbEditorDeclaration.AppendLine(stVariable);
                    }
                }

                if (_bAddVarsForDefault)
                {
                    sbEditorDeclaration.AppendLine("tempFlag: DWORD;");
                }
            }
            else
            {
                // Any found dialog declares dialogStruct1, dialogManager and visualisationDialog.
                // dialogStruct2 is added only when both numpad and keypad are referenced, typed
                // with whichever dialog came second.
                if (bFoundNumpad || bFoundKeypad)
                {
                    sbEditorDeclaration.AppendFormat("\tdialogStruct1 : POINTER TO {0}_VISU_STRUCT", stNumpad).AppendLine(";");
                    sbEditorDeclaration.AppendLine("\tdialogManager : VisuElems.IDialogManager;");
                    sbEditorDeclaration.AppendLine("\tvisualisationDialog : VisuElems.IVisualisationDialog;");

                    if (bFoundNumpad)
                    {
                        // additionally There is a keypad used in the input configuration.
                        if (bFoundKeypad)
                        {
                            sbEditorDeclaration.AppendFormat("\tdialogStruct2 : POINTER TO {0}_VISU_STRUCT", stKeypad).AppendLine(";");
                        }
                    }
                }
            }

            return sbEditorDeclaration.ToString();
        }

        private string GetCellHelpVar(int iCol, int iRow)
        {
            // Visual column and array row joined into one name; column 2 and row 7 give
            // cellVar2_7. Declaration, initialization and update all use this method, so they
            // produce matching names.
            return string.Format("cellVar{0}_{1}", iCol, iRow);
        }
        
        #endregion
    }
}
