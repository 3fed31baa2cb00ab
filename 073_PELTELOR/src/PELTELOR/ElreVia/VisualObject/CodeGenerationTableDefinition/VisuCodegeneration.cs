/*
 * Turns table-element data into IEC structured-text snippets and reads column settings out of a
 * table's type-node tree. TextAssignmentList gives each text entry a numbered STRING variable
 * declaration and a matching ADR assignment; both use the same position-based names, so the two
 * methods line up only when they run on the same unchanged list. TypeNodeTreeUtilities searches
 * type-node trees depth-first and resolves the column nodes under a table's "Columns" member,
 * along with each column's data variable and selection flags. VariableInitializationMapping keeps
 * two static tables, MAPPINGS and OMITTABLE_VARIABLES, and rebuilds both whenever
 * LibraryIdentifiersFactory reports changed library identifiers.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisualPaintCommands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.OnlineCommands;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;
using LibraryIdentifiersFactory = PELTELOR.ElreVia.VisualObject.CodeGeneration.LibraryIdentifiersFactory;
using ILibraryIdentifiers = PELTELOR.ElreVia.VisualObject.CodeGeneration.ILibraryIdentifiers;

namespace PELTELOR.ElreVia.VisualObject.CodeGenerationTableDefinition
{   
    #region internal class TextAssignmentList : List<TextAssignment>
    /// <summary>
    /// Each TextAssignment is identified only by its index here: entry i yields declaration i and
    /// assignment i, and both refer to the same generated instance name.
    /// </summary>
    internal sealed class TextAssignmentList : List<TextAssignment>
    {
        /// <summary>
        /// Names are 1-based, so index 0 gives "GEN_Instance_1" and index 4 gives "GEN_Instance_5".
        /// </summary>
        private string GetGeneratedInstanceName(int iWhichAssigmnent)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("GEN_Instance_").Append(iWhichAssigmnent + 1);
            return builder.ToString();
        }

        /// <summary>
        /// Returns null, not an empty array, when the list is empty; otherwise it returns one
        /// declaration per entry in list order.
        /// </summary>
        internal string[] GetDeclarations()
        {
            string[] arrDeclarations = null;
            StringBuilder builder = null;
            TextAssignment text = null;
            string sValue = null;
            string sGeneratedInstanceName = null;
            int iCount = this.Count;
            if (0 < iCount)
            {
                arrDeclarations = new string[iCount];
                for (int i = 0; i < iCount; i++)
                {
                    text = this[i];
                    sValue = text.GetValue();
                    builder = new StringBuilder();
                    sGeneratedInstanceName = GetGeneratedInstanceName(i);
                    builder.Append(sGeneratedInstanceName).Append(" : STRING(");    
                    // The STRING size is the length of the raw value, taken before masking; for
                    // example, "abc" at index 0 gives "GEN_Instance_1 : STRING(3) := 'abc';".
                    builder.Append(sValue.Length).Append(") := '");                                        
                    builder.Append(Utilities.MaskIecEscapeCharacters(sValue)).Append("';");
                    arrDeclarations[i] = builder.ToString();                
                }
            }

            return arrDeclarations;
        }
        /// <summary>
        /// Produces one "&lt;element&gt;&lt;path&gt; := ADR(GEN_Instance_n);" line per entry and
        /// returns null on an empty list. The map is read only in the GE_V35_4 branch and turns a
        /// column's index into its index among the selected columns.
        /// </summary>
        internal string[] GetAssignments(Dictionary<int, int> colIdx2colIdxRespectingSelection)
        {
            Debug.Assert(null != colIdx2colIdxRespectingSelection, "colIdx2colIdxRespectingSelection != null");

            string[] arrAssignments = null;
            StringBuilder builder = null;
            TextAssignment text = null;
            string sElementName = null;
            string sGeneratedInstanceName = null;
            int iCount = this.Count;
            if (0 < iCount)
            {
                arrAssignments = new string[iCount];
                for (int i = 0; i < iCount; i++)
                {
                    text = this[i];
                    sElementName = text.GetElementName();
                    builder = new StringBuilder();
                    //************ bis multiple_table_elements_patch **************
                    if (CompilerVersions.GE_V35_4)
                    {
                        // The element name must start with this prefix, which is 16 characters
                        // long, so the column number begins at offset 16.
                        int BEGIN_OF_STRING = "Columns.Column.[".Length;
                        int sizeOfNum = 0;
                        // Collects the digits after the prefix. A name that ends right after its
                        // digits makes the indexer throw, and a name with no digits leaves realNum
                        // empty, which makes Int32.Parse throw.
                        while (Char.IsNumber(sElementName[BEGIN_OF_STRING + sizeOfNum]))
                            sizeOfNum++;
                        string realNum = sElementName.Substring(BEGIN_OF_STRING, sizeOfNum);
                        // The parsed column number must be a key of the selection map, or the
                        // lookup below throws KeyNotFoundException.
                        int nElementName = Int32.Parse(realNum);

                        // nicht fuer jeden column einmal das TempVar-Obj uebergeben, da dort schon alles im Array drinnsteht
                        // desshalb Indizes zusammenzaehlen, die tatsächlich ausgewaehlt sind
                        sElementName = sElementName.Replace("Columns.Column.[" + realNum, "mTempElemsSimple" + colIdx2colIdxRespectingSelection[nElementName].ToString());
                    }
                    else
                    //**************** eis multiple_table_elements_patch *****************
                    {
                        // Here the original column number is kept, so
                        // "Columns.Column.[3].Template" becomes "mTempElemsSimple3].Template"
                        // before the next replacement.
                        sElementName = sElementName.Replace("Columns.Column.[", "mTempElemsSimple");
                    }

                    // Completes the indexing. With the map 3→1, "Columns.Column.[3].Template"
                    // first becomes "mTempElemsSimple1].Template" and then
                    // "mTempElemsSimple1[{0}].". The {0} is left unfilled here.
                    sElementName = sElementName.Replace("].Template", "[{0}].");
                    sGeneratedInstanceName = GetGeneratedInstanceName(i);
                    builder.Append(sElementName).Append(text.GetPath());
                    // The ADR target uses the same index i as GetDeclarations, which pairs each
                    // assignment with its declaration.
                    builder.Append(" := ADR(").Append(sGeneratedInstanceName).Append(");");
                    arrAssignments[i] = builder.ToString();
                }
            }

            return arrAssignments;
        }
    }
    #endregion
    #region internal sealed class TypeNodeTreeUtilities
    /// <summary>
    /// Stateless static helpers over ITypeNode trees. The private constructor prevents instances.
    /// </summary>
    internal sealed class TypeNodeTreeUtilities
    {
        private TypeNodeTreeUtilities() { }
        /// <summary>
        /// Depth-first, pre-order search: the node itself is tested before its children, and the
        /// first match wins. A null node yields null, and null children are skipped.
        /// EndsWith(string) compares using the current culture.
        /// </summary>
        internal static ITypeNode FindNodeByPathSuffix(ITypeNode node, string sPathSuffix)
        {
            ITypeNode result = null;
            if (null != node)
            {
                if (node.CompletePath.EndsWith(sPathSuffix))
                    result = node;
                else
                {
                    int iChildCount = node.ChildCount;
                    int i = 0;
                    bool bFound = false;
                    ITypeNode child = null;
                    // The loop stops as soon as a child subtree returns a match, so later siblings
                    // are never visited.
                    while (!bFound && i < iChildCount)
                    {
                        child = node.GetChild(i);
                        if (null != child)
                            result = FindNodeByPathSuffix(child, sPathSuffix);

                        if (null != result)
                            bFound = true;
                        else
                            i++;
                    }
                }
            }

            return result;
        }        
        /// <summary>
        /// Same traversal as FindNodeByPathSuffix, but a node matches when it carries the named
        /// attribute, whatever the attribute's value.
        /// </summary>
        internal static ITypeNode FindNodeByAttribute(ITypeNode node, string sAttribute)
        {
            ITypeNode result = null;
            if (null != node)
            {
                if (node.Attributes.HasAttribute(sAttribute))
                    result = node;
                else
                {
                    int iChildCount = node.ChildCount;
                    int i = 0;
                    bool bFound = false;
                    ITypeNode child = null;
                    while (!bFound && i < iChildCount)
                    {
                        child = node.GetChild(i);
                        if (null != child)
                            result = FindNodeByAttribute(child, sAttribute);

                        if (null != result)
                            bFound = true;
                        else
                            i++;
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Expects the "Columns" member's value to be a structured node whose first child is a
        /// dynamic array holding one structured node per column. Any missing level, a wrong node
        /// type, or an index at or beyond the column count yields null.
        /// </summary>
        internal static IStructuredTypeNode GetColumnNode(int iColumnIndex, IVisualElem visuElem)
        {
            IStructuredTypeNode result = null;
            IVisualElemMember columnsMember = visuElem.GetVisualElemMember("Columns");
            IStructuredTypeNode columnsMemberNode = null;
            ITypeNode columnsMemberStructNode = null;
            IDynamicArrayNode dynArrColumnNodes = null;

            if (null != columnsMember && null != columnsMember.Value && columnsMember.Value is IStructuredTypeNode)
            {
                columnsMemberNode = (IStructuredTypeNode)columnsMember.Value;
                if (columnsMemberNode.ChildCount > 0)
                    columnsMemberStructNode = columnsMemberNode.GetChild(0);

                if (null != columnsMemberStructNode && columnsMemberStructNode is IDynamicArrayNode)
                    dynArrColumnNodes = (IDynamicArrayNode)columnsMemberStructNode;
            }


            if (null != dynArrColumnNodes)
            {
                int iColumncount = dynArrColumnNodes.ChildCount;
                if (iColumnIndex < iColumncount)
                {
                    columnsMemberStructNode = dynArrColumnNodes.GetChild(iColumnIndex);
                    if (null != columnsMemberStructNode && columnsMemberStructNode is IStructuredTypeNode)
                        result = (IStructuredTypeNode)columnsMemberStructNode;
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike GetColumnNode, this reads the "Columns" member's Value without checking it, so
        /// the element must have that member. It returns null when the column or either candidate
        /// variable node is absent.
        /// </summary>
        internal static string GetColumnDataVariable(int iColumn, IVisualElem visuElem)
        {
            string result = null;
            IVisualElemMember rawColumnMemberOfTable = visuElem.GetVisualElemMember("Columns");
            ITypeNode dynArrayWithAllColumns = rawColumnMemberOfTable.Value as ITypeNode;
            ITypeNode tmpTypeNode                   = null;
            ITypeNode selectionMemberTypeNode       = null;
            ITypeNode extCellProceduresTypeNode     = null;
            ITypeNode internalCellProceduresTypeNode= null;
            bool bExternalCellProceduresEnabled     = false;

            if (null != dynArrayWithAllColumns && dynArrayWithAllColumns.ChildCount > 0)
            {
                dynArrayWithAllColumns = dynArrayWithAllColumns.GetChild(0);
                if (null != dynArrayWithAllColumns && dynArrayWithAllColumns is IDynamicArrayNode)
                {
                    IDynamicArrayNode dynArrColumnNodes = dynArrayWithAllColumns as IDynamicArrayNode;

                    if (null != dynArrColumnNodes && dynArrColumnNodes.ChildCount > iColumn)
                    {
                        tmpTypeNode = dynArrColumnNodes.GetChild(iColumn);
                        // The TemplateSelectionNode flag decides which of the two candidate nodes
                        // found below supplies the variable text.
                        selectionMemberTypeNode   = FindNodeByAttribute(tmpTypeNode, "TemplateSelectionNode");
                        internalCellProceduresTypeNode  = FindNodeByAttribute(tmpTypeNode, "ColumnVariable");
                        extCellProceduresTypeNode = FindNodeByPathSuffix(tmpTypeNode, "m_pTextChanges..pVarText");

                        // Both candidates must exist even though only one is used. If either is
                        // missing, no variable is returned.
                        if (null != extCellProceduresTypeNode && null != internalCellProceduresTypeNode)
                        {
                            if (null != selectionMemberTypeNode && selectionMemberTypeNode is IBasicTypeNode)
                            {
                                IBasicTypeNode selectionTmp = selectionMemberTypeNode as IBasicTypeNode;
                                // A missing or non-bool selection value leaves the flag false, so
                                // the ColumnVariable node is used.
                                if (null != selectionTmp.Value && selectionTmp.Value is bool)
                                    bExternalCellProceduresEnabled = (bool)selectionTmp.Value;
                            }

                            if (bExternalCellProceduresEnabled)
                                tmpTypeNode = extCellProceduresTypeNode;
                            else
                                tmpTypeNode = internalCellProceduresTypeNode;

                            // The chosen node must be a basic node holding a string; otherwise
                            // result stays null.
                            if (tmpTypeNode is IBasicTypeNode)
                            {
                                IBasicTypeNode basicNode = tmpTypeNode as IBasicTypeNode;
                                if (basicNode.Value is string)
                                    result = (string)basicNode.Value;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the column's variable text and substitutes the row number into it. The delegate is
        /// dereferenced only in the GE_V33_1_10 branch, and a null column variable is returned
        /// unchanged.
        /// </summary>
        internal static string GetColumnDataVariable(int iColumn, int iRow, IVisualElem visuElem, ITableComplexElementDelegate tableComplexElementDelegate)
        {
            string result =  GetColumnDataVariable(iColumn, visuElem);
            
            if (null != result)
            {
                    // In this branch, the delegate's ReplaceTokenInString replaces both
                    // StatementQueue tokens with the row number.
                    if (CompilerVersions.GE_V33_1_10)
                {
                    string sRow = iRow.ToString();
                        result = tableComplexElementDelegate.ReplaceTokenInString(
                        result, StatementQueue.INDEX_SUBSTRING, sRow);
                        result = tableComplexElementDelegate.ReplaceTokenInString(
                        result, StatementQueue.ROWCONST_SUBSTRING, sRow);
                }
                else
                {
                    // In this branch, the index token is replaced only where a "]" follows it
                    // directly. For row 5, INDEX_SUBSTRING + "]" becomes "5]", and every
                    // ROWCONST_SUBSTRING becomes "5".
                    StringBuilder temp = new StringBuilder();
                    temp.Append(iRow).Append("]");
                    result = result.Replace(StatementQueue.INDEX_SUBSTRING + ']', temp.ToString());
                    result = result.Replace(StatementQueue.ROWCONST_SUBSTRING, iRow.ToString());
                }
            }

            return result;
        }
        /// <summary>
        /// A node counts as using the variable when its complete path contains sVariable as a
        /// substring (culture-sensitive IndexOf) and it is a basic node with a non-null value. The
        /// search descends into children until the first hit. The root node must not be null.
        /// </summary>
        internal static bool IsVariableUsed(ITypeNode node, string sVariable)
        {
            bool bResult = false;

            // Treffer ?
            if (node.CompletePath.IndexOf(sVariable) >= 0 && node is IBasicTypeNode)
            {
                IBasicTypeNode tmp = (IBasicTypeNode)node;
                bResult = null != tmp.Value;
            }
            // Kind ?
            if (!bResult)
            {
                int iChildCount = node.ChildCount;
                int i = 0;
                ITypeNode child = null;
                while (!bResult && i < iChildCount)
                {
                    child = node.GetChild(i);
                    if (null != child)
                        bResult = IsVariableUsed(child, sVariable);

                    if (!bResult)
                        i++;
                }
            }

            return bResult;
        }

        /// <summary>
        /// Returns true only when a TemplateSelectionNode-attributed node exists, is a basic node,
        /// and holds the bool true. A missing node or a non-bool value gives false.
        /// </summary>
        internal static bool IsTemplateSelected(IStructuredTypeNode columnNode)
        {
            bool bResult = false;
            ITypeNode templateSelection = FindNodeByAttribute(columnNode, "TemplateSelectionNode");
            IBasicTypeNode tmp = null;
            if (null != templateSelection && templateSelection is IBasicTypeNode)
            {
                tmp = (IBasicTypeNode)templateSelection;
                if (null != tmp.Value && tmp.Value is bool)
                    bResult = (bool)tmp.Value;
            }

            return bResult;
        }

        /// <summary>
        /// Reads the selection state from the AssignDest-attributed node. A null value falls back
        /// to the column's ConfigurationDefault attribute, compared case-insensitively with "true"
        /// (so "True" selects the column). A non-bool value, or no AssignDest node at all, gives
        /// false whatever the default.
        /// </summary>
        internal static bool IsColumnNodeSelected(IStructuredTypeNode columnNode)
        {
            ITypeNode assignmentNode = null;
            IBasicTypeNode assignmentBasicNode = null;
            bool bSelected = false;

            bool confDefault = false;
            if (columnNode.Attributes.HasAttribute("ConfigurationDefault"))
            {
                confDefault = "true".Equals(columnNode.Attributes.GetAttributeValue("ConfigurationDefault").ToLowerInvariant());
            }

            assignmentNode = FindNodeByAttribute(columnNode, "AssignDest");
            if (null != assignmentNode && assignmentNode is IBasicTypeNode)
            {
                assignmentBasicNode = (IBasicTypeNode)assignmentNode;
                if (null == assignmentBasicNode.Value)
                    bSelected = confDefault;
                else if (assignmentBasicNode.Value is bool)
                    bSelected = (bool)assignmentBasicNode.Value;
            }

            return bSelected;
        }

    }
    #endregion
    #region internal sealed class VariableInitializationMapping
    /// <summary>
    /// Each instance links a structured-text member name to a generated temporary variable name and
    /// a data type. The static tables hold the fixed set of instances.
    /// </summary>
    internal sealed class VariableInitializationMapping
    {
        #region static MAPPINGS
        #region ctor & dtor
        /// <summary>
        /// The handler is subscribed before the first fill, so every later identifier change
        /// rebuilds both tables from the new identifiers.
        /// </summary>
        static VariableInitializationMapping()
        {
            LibraryIdentifiersFactory.LibraryIdentifersChanged += OnLibraryIdentifiersChanged;
            FillMapping();
        }
        #endregion ctor & dtor
        #region event handler
        private static void OnLibraryIdentifiersChanged(object sender, EventArgs e)
        {
            FillMapping();
        }
        #endregion event handler
        #region methods & helpers
        /// <summary>
        /// Each run assigns fresh arrays instead of editing the old ones. A caller holding a
        /// previously read array keeps the old contents.
        /// </summary>
        private static void FillMapping()
        {
            ILibraryIdentifiers identifiers = LibraryIdentifiersFactory.CreateLibraryIdentifiers(null);
            Debug.Assert(null != identifiers);

            AllVariableInitializationMappings allMappings = new AllVariableInitializationMappings(identifiers);

            // The order here fixes the indexes in OMITTABLE_VARIABLES: entry k there is built from
            // MAPPINGS[k].
            MAPPINGS = new VariableInitializationMapping[]
						{ 
                            allMappings.DynamicColors,
							allMappings.DynamicFonts,
							allMappings.DynamicLook, 
							allMappings.DynamicState, 
							allMappings.DynamicTextList, 
							allMappings.DynamicText,
							allMappings.DynamicTooltip,
                            allMappings.DynamicDeactivateInput
						};

            // The two extra slots are for the cell tooltip paths. With the 8 mappings, the array
            // holds 10 entries: indexes 0–7 are "Template." plus each member name, for example
            // "Template.m_pColorVariables". Because two mappings share "m_pStateVariables",
            // "Template.m_pStateVariables" appears twice.
            int iLenArr = MAPPINGS.Length + 2;
            OMITTABLE_VARIABLES = new string[iLenArr];

            StringBuilder builder = null;
            int k = 0;

            for (k = 0; k < MAPPINGS.Length; k++)
            {
                builder = new StringBuilder();
                builder.Append("Template.");
                builder.Append(MAPPINGS[k]._variableST);
                OMITTABLE_VARIABLES[k] = builder.ToString();
            }

            // After the first loop, k equals MAPPINGS.Length, so these entries fill the last two
            // slots: "m_arrCells..[0].m_pInputHandler" and "m_arrCells..[1].m_pInputHandler".
            for (int i = 0; i <= 1; i++)
            {
                builder = new StringBuilder();
                builder.Append(string.Format("m_arrCells..[{0}].", i));
                builder.Append(allMappings.DynamicTooltip._variableST);
                OMITTABLE_VARIABLES[k + i] = builder.ToString();
            }
        }
        #endregion methods & helpers

        /// <summary>
        /// Both tables are reassigned on every FillMapping run.
        /// </summary>
        internal static VariableInitializationMapping[] MAPPINGS;
        internal static string[] OMITTABLE_VARIABLES;

        #region helper class AllVariableInitializationMappings
        /// <summary>
        /// Builds every mapping from a single ILibraryIdentifiers instance, so all data types in
        /// one MAPPINGS array come from the same identifier set.
        /// </summary>
        private class AllVariableInitializationMappings
        {
            public AllVariableInitializationMappings(ILibraryIdentifiers idents)
            {
                Debug.Assert(null != idents);

                _dynamicColors = new VariableInitializationMapping(
                    "m_pColorVariables",
                    "mTempAnalyzeColorVars",
                    idents.AnimationIdentifiers.VisuFbAnalyzeColorVars);

                _dynamicFonts = new VariableInitializationMapping(
                    "m_pTextPropChanges", 
                    "mTempAnalyzeTextPropertyVars", 
                    idents.AnimationIdentifiers.VisuFbAnalyzeTextPropertyVars);

                _dynamicLook = new VariableInitializationMapping(
                    "m_pLookVariables", 
                    "mTempAnalyzeLookVars", 
                    idents.AnimationIdentifiers.VisuFbAnalyzeLookVars);
                
                _dynamicState = new VariableInitializationMapping(
                    "m_pStateVariables", 
                    "mTempAnalyzeStateVars", 
                    idents.AnimationIdentifiers.VisuFbAnalyzeStateVars);
                
                _dynamicTextList = new VariableInitializationMapping(
                    "m_pDynamicText",
                    "mTempStructDynamicTexts",
                    idents.VisuStructDynamicTexts);
                
                _dynamicText = new VariableInitializationMapping(
                    "m_pTextChanges",
                    "mTempAnalyzeTextVar",
                    idents.AnimationIdentifiers.VisuFbAnalyzeTextVars); 

                _dynamicTooltip = new VariableInitializationMapping(
                    "m_pInputHandler", 
                    "mTempInputHandler",
                    "Visu TODO @@ OFFEN");

                // Shares its member name and data type with DynamicState; only the generated
                // variable name differs.
                _dynamicDeactivateInput = new VariableInitializationMapping(
                    "m_pStateVariables",
				"mTempAnalyzeStateVarsInp",
                    idents.AnimationIdentifiers.VisuFbAnalyzeStateVars);
            }
            
            public VariableInitializationMapping DynamicColors
            {
                get { return _dynamicColors; }
            }
    
            public VariableInitializationMapping DynamicFonts
            {
                get { return _dynamicFonts; }
            }

            public VariableInitializationMapping DynamicLook
            {
                get { return _dynamicLook; }
            }

            public VariableInitializationMapping DynamicState
            {
                get { return _dynamicState; }
            }
            
            public VariableInitializationMapping DynamicTextList
            {
                get { return _dynamicTextList; }
            }

            public VariableInitializationMapping DynamicText
            {
                get { return _dynamicText; }
            }
            
            public VariableInitializationMapping DynamicTooltip
            {
                get { return _dynamicTooltip; }
            }

            public VariableInitializationMapping DynamicDeactivateInput
            {
                get { return _dynamicDeactivateInput; }
            } 

            private VariableInitializationMapping _dynamicColors;
            private VariableInitializationMapping _dynamicFonts;
            private VariableInitializationMapping _dynamicLook;
            private VariableInitializationMapping _dynamicState;
            private VariableInitializationMapping _dynamicTextList;
            private VariableInitializationMapping _dynamicText;
            private VariableInitializationMapping _dynamicTooltip;
            private VariableInitializationMapping _dynamicDeactivateInput;
        }
        #endregion helper class AllVariableInitializationMappings
        #endregion static MAPPINGS
        #region ctor
        /// <summary>
        /// Private, so instances exist only as the entries built by
        /// AllVariableInitializationMappings.
        /// </summary>
        private VariableInitializationMapping(
            string sVariableST, 
            string sVariableGenerated,
            string sDataType)
        {
            _variableST = sVariableST;
            _variableGenerated = sVariableGenerated;
            _dataType = sDataType;
        }
        #endregion ctor
        #region props
        internal string variableST
        {
            get { return _variableST; }
        }
        internal string variableGenerated
        {
            get { return _variableGenerated; }
        }
        internal string dataType
        {
            get { return _dataType; }
        }
        #endregion props

        /// <summary>
        /// Set once in the constructor and exposed read-only through the properties above.
        /// </summary>
        private string _variableST;
        private string _variableGenerated;
        private string _dataType;
    }

    #endregion
}
