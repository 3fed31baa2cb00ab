/*
 * Builds and maintains the column subtree of a table's type-node description from a data-array
 * variable, and keeps the owning element's members and template subelements in step with it.
 * BuildTree evaluates the variable into a table model, empties the dynamic array node, adds one
 * child per column and fills titles, variables, widths, alignment, row count, array indices and
 * the first row index, writing every value both into the type node and into the matching member of
 * the member provider. When the variable is unchanged it keeps the still-valid column
 * configuration, merges it back and refreshes the template nodes from the per-column template
 * subelements. HideNodes prepares the same tree for display by hiding template, cell and internal
 * members. InsertInputNodes and CreateTemplateSubelement create or reuse one template subelement
 * per column template key, and Execute copies a selection colour into every column template's
 * alarm fill colour.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Text;

using PELTELOR.ElreVia.VisualElem.Table.TableModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualElem.Table.Merge;
using PELTELOR.ElreVia.VisualElem.Table.VisualEditActions;
using PELTELOR.ElreVia.VisualElem.Table.ComplexPropertyChangeListener;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualElem.Table
{
    // Build the tree of TableDataColumn elements
    internal sealed class TreeBuilder : IButtonActionExecuter
    {        
        /// <summary>
        /// Member path created on every new template subelement; the same suffix marks the
        /// variable-text nodes that receive column names by default.
        /// </summary>
        internal static readonly string TEXT_VARIABLE_PATTERN = ("m_pTextChanges..pVarText");
        /// <summary>
        /// Width written into each column's ColumnWidth node when BuildTree is not told to skip
        /// column initialisation.
        /// </summary>
        static readonly int DEFAULT_COLUMN_WIDTH = 40;
        /// <summary>
        /// Written into a column template's static text only while that text is null or empty, so a
        /// text the user already set is kept.
        /// </summary>
        static readonly string DEFAULT_FORMAT_STRING = "%s";        
        /// <summary>
        /// Attribute that marks a column template node; most searches in this class look for it.
        /// </summary>
        static readonly string ATTRIBUTE_COLUMN_TEMPLATE = "ColumnTemplate";
        /// <summary>
        /// Attribute of the node whose boolean member decides whether the paired column template is
        /// shown; read by HideTemplateNodes.
        /// </summary>
        public static readonly string ATTRIBUTE_COLUMN_TEMPLATE_SELECTION_NODE = "TemplateSelectionNode";
        static readonly string ATTRIBUTE_COLUMN_TITLE = "ColumnTitle";
        static readonly string ATTRIBUTE_COLUMN_WIDTH = "ColumnWidth";
        static readonly string ATTRIBUTE_COLUMN_CELLS = "ColumnCells";
        static readonly string ATTRIBUTE_COLUMN_VARIABLE = "ColumnVariable";
        static readonly string ATTRIBUTE_I18N = "I18n";
        /// <summary>
        /// Path suffixes of template members that HideUnusedTemplateMembers hides for good,
        /// together with their whole subtrees.
        /// </summary>
        static readonly string[] INVISIBLE_TEMPLATE_MEMBERS = { "m_StaticPosition", "m_StaticCenter", "m_pAbsoluteAnimation", "m_pRelativeAnimation" };
        /// <summary>
        /// Path start of every column entry; SetTemplateVisible reads the column index that follows
        /// the bracket.
        /// </summary>
        static readonly string COLUMNS_PREFIX = "Columns.Column.[";
        /// <summary>
        /// Lazily created by Instance and shared by every caller afterwards.
        /// </summary>
        static TreeBuilder _instance = null;

        // methods /////////////////////////////////////////////////////////////////////////////////

        private TreeBuilder()
        {
        }

        /// <summary>
        /// Creates the single instance on first access and returns that same object on every later
        /// access.
        /// </summary>
        internal static TreeBuilder Instance
        {
            get
            {
                if (null == _instance)
                {
                    _instance = new TreeBuilder();
                }
                return _instance;
            }
        }

        // public methods /////////////////////////////////////////////////////////////////////////////////


        internal IDynamicArrayNode FindDynamicArrayNode(ITypeNode typeNodeColumnRoot) 
        {
            IDynamicArrayNode resultNode = null;
            foreach (ITypeNode node in typeNodeColumnRoot)
            {
                if (node is IDynamicArrayNode)
                {
                    resultNode = (IDynamicArrayNode)node;
                    break;
                }
            }
            return resultNode;
        }


        /// <summary>
        /// Empties the dynamic array node under the column root and returns it so the caller can
        /// refill it; returns null, changing nothing, when the root holds no dynamic array node.
        /// </summary>
        internal IDynamicArrayNode RemoveTree(ITypeNode typeNodeColumnRoot) 
        {
            IDynamicArrayNode dynamicArrayNode = FindDynamicArrayNode(typeNodeColumnRoot);
            if (dynamicArrayNode != null) 
            {                      
                // The count is read again after every removal, so the loop ends exactly when the
                // node has no children left, whatever RemoveChild does to the indices.
                int nCount = dynamicArrayNode.ChildCount;
                while (nCount > 0)
                {
                    dynamicArrayNode.RemoveChild(0);
                    nCount = dynamicArrayNode.ChildCount;
                }
            }
            return dynamicArrayNode;
        }


        /// <summary>
        /// Builds a new variable by replacing nLength characters at nPositionOffset with
        /// stReplacement, e.g. "PLC.arr" with offset 4, length 3 and "tab" gives "PLC.tab", then
        /// writes the column names of the resulting table model into the title and variable nodes.
        /// </summary>
        internal void Replace(string stCurrVariable, int nPositionOffset, int nLength, string stReplacement, ITypeNode typeNodeColumnRoot, 
            VisualizationContext context, IVisualElemMemberProvider visualElemMemberProvider)
        {
            string stVariable = stCurrVariable;
            stVariable = stVariable.Remove(nPositionOffset, nLength);
            stVariable = stVariable.Insert(nPositionOffset, stReplacement);

            // If the new term cannot be evaluated, the model of the current term is used instead
            // and, when it is a data provider, renamed to the new term, so titles and variables
            // can still be written.
            ITableModel tableModel = DataVariableEvaluator.Instance.Evaluate(stVariable, context);
            if (null == tableModel)
            {
                tableModel = DataVariableEvaluator.Instance.Evaluate(stCurrVariable, context);
                if (tableModel is ITableDataProvider)
                {
                    ITableDataProvider tableDataProvider = (ITableDataProvider)tableModel;
                    tableDataProvider.SetVariableName(stVariable);
                }
            }
            // Neither term evaluated; nothing in the tree or the members is touched.
            if (null == tableModel)
            {
                return;
            }

            // set the variable name into the colum title and column variable nodes
            IDynamicArrayNode dynamicArrayNode = FindDynamicArrayNode(typeNodeColumnRoot);
            SetVariableNames(dynamicArrayNode, visualElemMemberProvider, ATTRIBUTE_COLUMN_TITLE, tableModel);
            SetVariableNames(dynamicArrayNode, visualElemMemberProvider, ATTRIBUTE_COLUMN_VARIABLE, tableModel);
            // Passes the table information, with the declaration of the new variable, to the array
            // type member so later comparisons see the new variable.
            DataVariableInformation tableInfo = new DataVariableInformation(tableModel);
            tableInfo.DataArrayType = DataVariableEvaluator.Instance.GetVariableDeclarationInfo(stVariable, context);
            visualElemMemberProvider.GetVisualElemMember(DataArrayComplexPropertyChangeListener.ARRAY_TYPE_MEMBER, true, tableInfo);
        }

        // typeNodeColumnRoot: the root node of "Columns" type node
        internal Boolean BuildTree(string sVariable, ITypeNode typeNodeColumnRoot, VisualizationContext context, IVisualElemMemberProvider visualElemMemberProvider, ITypeNodeTree typeNodeTree,
            Boolean bOmitColumnInitialisation, Boolean bSameArrayVariable)
        {
            // Stays true unless the variable cannot be evaluated; the column tree is otherwise
            // rebuilt even when no dynamic array node is found, and the result is still true.
            Boolean bSuccess = true;

            ITableModel tableModel = DataVariableEvaluator.Instance.Evaluate(sVariable, context);
            if (null == tableModel)
            {
                // cannot evaluate the data array 
                bSuccess = false;                       
                // Reports the variable in the error message and returns false without touching the
                // tree.
                string stErrorMsg = string.Format(Strings.InvalidArrayVariable_Message, sVariable);
                SystemInstances.Engine.MessageService.Error(stErrorMsg);
            }
            else 
            {                    
                // The column count decides how many array children are created and how many nodes
                // every later setter writes to.
                int nColCount = tableModel.GetColumnCount();
                int nRowCount = tableModel.GetRowCount();
                IColumnAction[] preserveableColumnConfiguration = null;
                GenericVisualElem genericVisualElem = null;
                // The old configuration is only inspected when the variable term is unchanged and
                // the provider is a GenericVisualElem, since the merger works on that type.
                if ((bSameArrayVariable) && (visualElemMemberProvider is GenericVisualElem))
                {
                    genericVisualElem = visualElemMemberProvider as GenericVisualElem;
                    //In case the whole variable term is unchanged, let's check which parts of the column configuration are still valid                    
                    preserveableColumnConfiguration = DeterminePreservableColumnConfiguration(genericVisualElem, sVariable, context, tableModel);                    
                }
                                
                // The column root is looked up again through the provider by its CRC id, so the
                // node that is rebuilt is the provider's own instance of the root.
                typeNodeColumnRoot = (ITypeNode)visualElemMemberProvider.GetVisualElemMember(typeNodeColumnRoot.CRCIdNumber, string.Empty, false, null).Value;
                
                System.Diagnostics.Debug.Assert(typeNodeColumnRoot != null, "typeNodeColumnRoot != null");

                // All old columns are removed before the new ones are added, so the children
                // always end up as exactly nColCount fresh entries.
                IDynamicArrayNode dynamicArrayNode = RemoveTree(typeNodeColumnRoot);                

                if (dynamicArrayNode != null)                 
                {
                    dynamicArrayNode.AddChildren(nColCount);                                        
                    // Runs before the column initialisation, so empty template texts receive
                    // defaults even when bOmitColumnInitialisation is true.
                    SetDefaultTemplateFormatString(dynamicArrayNode, visualElemMemberProvider, tableModel);
                    
                    // When true, titles, variables, widths and alignments of the new columns are
                    // not written here.
                    if (!bOmitColumnInitialisation)
                    {
                        // set the variable names into the colum title and column variable nodes
                        SetVariableNames(dynamicArrayNode, visualElemMemberProvider, ATTRIBUTE_COLUMN_TITLE, tableModel);
                        SetVariableNames(dynamicArrayNode, visualElemMemberProvider, ATTRIBUTE_COLUMN_VARIABLE, tableModel);

                        // initialize nodes with column width and column alignment
                        SetBasicTypeNodeValue(dynamicArrayNode, visualElemMemberProvider, nColCount, ATTRIBUTE_COLUMN_WIDTH, DEFAULT_COLUMN_WIDTH);
                        SetBasicTypeNodeValue(dynamicArrayNode, visualElemMemberProvider, nColCount, "ColumnAlignment", "HCENTER");
                    }

                    // Every column node receives the same total row count of the table model.
                    SetBasicTypeNodeValue(dynamicArrayNode, visualElemMemberProvider, nColCount, "RowCount", nRowCount);
                    int nFirstColIndex = tableModel.GetFirstColumnIndex();
                    // Array indices are numbered consecutively from the model's first column
                    // index, e.g. first index 1 with three columns gives 1, 2 and 3.
                    SetBasicTypeNodeValueIncrementing(dynamicArrayNode, visualElemMemberProvider, nColCount, "ArrayIndex", nFirstColIndex);
                    SetFirstRowIndex(visualElemMemberProvider, typeNodeTree, tableModel);
                    
                    DisableInvalidColumns(dynamicArrayNode, visualElemMemberProvider, nColCount, tableModel);

                    // Non-null only when DeterminePreservableColumnConfiguration found old array
                    // information; by then it has already cleared the old column configuration.
                    if ((genericVisualElem != null) && (preserveableColumnConfiguration != null))
                    {
                        Hashtable dummyTable = new Hashtable();

                        //Correctly assign the templates with the updated variable names
                        ColumnConfigurationMerger.Instance.ChangeSubelementKeys(genericVisualElem, preserveableColumnConfiguration);

                        ColumnConfigurationMerger.Instance.MergeColumnConfiguration(genericVisualElem, preserveableColumnConfiguration,dummyTable);
                        
                    }                    

                    //Create the corresponding compare data
                    DataVariableInformation dvi = new DataVariableInformation(tableModel);
                    // The declaration info is attached before the information is stored, so the
                    // array type member carries both the model data and the variable's
                    // declaration.
                    dvi.DataArrayType = DataVariableEvaluator.Instance.GetVariableDeclarationInfo(sVariable, context);                        
                    IVisualElemMember tableArrayInfo = visualElemMemberProvider.GetVisualElemMember(DataArrayComplexPropertyChangeListener.ARRAY_TYPE_MEMBER, true, dvi);
                    // The information is assigned explicitly, so the member holds dvi whether it
                    // was just created or already existed.
                    if (tableArrayInfo != null)
                    {
                        tableArrayInfo.Value = dvi;
                    }
                    
                    // Runs for every GenericVisualElem on the same-variable path, even when
                    // nothing was preserved, and merges with whatever
                    // preserveableColumnConfiguration holds.
                    if (genericVisualElem != null)
                    {
                        //Write back the complete twin structure                        
                        Hashtable dummyAssignments = new Hashtable();
                        ColumnConfigurationMerger.Instance.MergeColumnConfiguration(genericVisualElem, preserveableColumnConfiguration, dummyAssignments);

                        // Template nodes are refreshed last, after both merges, so they show the
                        // subelement values that are now in force.
                        this.UpdateTemplateNodes(dynamicArrayNode, genericVisualElem);
                    }
                    
                }
            }
                           
            return (bSuccess);
        }

        /// <summary>
        /// Hide the unused type nodes which are part of the tableColumns type
        /// </summary>
        public void HideNodes(ITypeNodeTree tnt, IVisualElemMemberProvider visualElemMemberProvider) 
        {
            // Walks only the top-level nodes of the tree; each one carrying the TableColumns
            // attribute is treated as its own column structure.
            Debug.Assert(tnt != null, "tnt != null");
            Debug.Assert(visualElemMemberProvider != null, "visualElemMemberProvider != null");

            foreach (ITypeNode tn in tnt.TypeNodes)
            {
                // there could be more than one tableColumns structure in the typeNodeTree (e.g. NamedColumns and Colums) 
                if (tn.Attributes.HasAttribute("TableColumns"))
                {                    
                    // Template visibility follows each column's selection node; the dynamic array
                    // pass below then hides internal template members and the cell description
                    // nodes.
                    HideTemplateNodes(tn, visualElemMemberProvider);
                    HideDynamicArrayNodes(tn);

                    // hide the non-data cell templates
                    ITypeNode[] foundNodes = Utilities.FindTypeNodesByAttribute(tn, ATTRIBUTE_COLUMN_TEMPLATE);
                    for (int i = 0; i < foundNodes.Length; i++)
                    {
                        HideUnusedTemplateMembers(foundNodes[i]);
                    }

                    // hide the first/second cell and textVar node                    
                    string[] invisibleAttributes = { "FirstCell", "SecondCell", "ColumnTextVar" };
                    for (int i = 0; i < invisibleAttributes.Length; i++)
                    {
                        foundNodes = Utilities.FindTypeNodesByAttribute(tn, invisibleAttributes[i]);
                        if (foundNodes != null)
                        {
                            for (int j = 0; j < foundNodes.Length; j++)
                            {
                                Utilities.SetNodeVisible(foundNodes[j], false);
                            }
                        }
                    }

                    // hide the tableColumns node itself if it's Visible attribute is false
                    if (tn.Attributes.HasAttribute("Visible") && "false".Equals(tn.Attributes.GetAttributeValue("Visible").ToLowerInvariant()))
                    {
                        Utilities.SetNodeVisible(tn, false);
                    }
                }
            }            
        }


        #region private methods
        /// <summary>
        /// Permanently hides the internal members of every column template below the given node and
        /// hides its first cell, second cell and text-variable nodes.
        /// </summary>
        private void HideDynamicArrayNodes(ITypeNode dynamicArrayNodeParent) 
        {
            ITypeNode[] foundNodes = Utilities.FindTypeNodesByAttribute(dynamicArrayNodeParent, ATTRIBUTE_COLUMN_TEMPLATE);
            int i;
            for (i = 0; i < foundNodes.Length; i++)
            {
                HideUnusedTemplateMembers(foundNodes[i]);
            }


            // hide the cell description nodes
            string[] invisibleAttributes = { "FirstCell", "SecondCell", "ColumnTextVar" };
            for (int j = 0; j < invisibleAttributes.Length; j++)
            {
                foundNodes = Utilities.FindTypeNodesByAttribute(dynamicArrayNodeParent, invisibleAttributes[j]);
                if (foundNodes != null)
                {
                    for (i = 0; i < foundNodes.Length; i++)
                    {
                        Utilities.SetNodeVisible(foundNodes[i], false);
                    }
                }
            }
        }


        /// <summary>
        /// Maps a node inside a column entry to that column's template, e.g. a selection node at
        /// "Columns.Column.[3].UseTemplate" leads to "Columns.Column.[3].Template", and shows or
        /// hides that template with all its children.
        /// </summary>
        internal void SetTemplateVisible(ITypeNode templateSelectionNode, ITypeNode rootNode, Boolean bVisible)
        {
            string stCompletePath = templateSelectionNode.CompletePath;
            // Nodes whose path is empty or does not start with the column prefix are ignored.
            if (string.IsNullOrEmpty(stCompletePath) == false && (stCompletePath.StartsWith(COLUMNS_PREFIX)))
            {
                int nSequenceIndex = COLUMNS_PREFIX.Length;
                int nArraySnippetEnd = stCompletePath.IndexOf("]", nSequenceIndex);
                // The text between the prefix and the first following "]" is the column index,
                // kept as text.
                string stSequenceIndex = stCompletePath.Substring(nSequenceIndex, nArraySnippetEnd - nSequenceIndex);                
                StringBuilder sb = new StringBuilder();
                sb.Append(COLUMNS_PREFIX).Append(stSequenceIndex).Append("].Template");
                stCompletePath = sb.ToString();
                ITypeNode[] foundNodes = Utilities.FindTypeNodesByPath(rootNode, stCompletePath);
                // Only the first node found for the template path is changed.
                if (foundNodes != null && foundNodes.Length > 0 && foundNodes[0] != null)
                {
                    Utilities.SetNodeAndChildrenVisible(foundNodes[0], bVisible);
                }
            }
        }

        /// <summary>
        /// Returns a new table from key to template subelement for every column template node in
        /// htPropertyViewNodes, reusing the element stored under the same key in htPrevMappings and
        /// creating a new one otherwise.
        /// </summary>
        internal Hashtable InsertInputNodes(Hashtable htPropertyViewNodes, Guid visualizationObjectGuid, Hashtable htPrevMappings, GenericVisualElem caller)
        {
            Hashtable htTemplateVEMappings = new Hashtable();
            int i = 0;
            ITypeNode typeNode = null;
            IPropertyViewNode templateNode = null;

            GenericVisualElem visualElem = null;
            string stKey = null;
            bool bCreate = false;

            List<IPropertyViewNode> templateNodes = new List<IPropertyViewNode>();

            // Only keys that are type nodes with the ColumnTemplate attribute and map to a
            // property view node are collected; the order follows the Hashtable's enumeration.
            foreach (object key in htPropertyViewNodes.Keys)
            {
                if (key is ITypeNode)
                {
                    typeNode = (ITypeNode)key;
                    if (typeNode.Attributes.HasAttribute(ATTRIBUTE_COLUMN_TEMPLATE))
                    {
                        templateNode = htPropertyViewNodes[typeNode] as IPropertyViewNode;
                        if (templateNode != null)
                        {
                            templateNodes.Add(templateNode);
                        }
                    }
                }
            }

                        
            for (i = 0; i < templateNodes.Count; i++)
            {
                templateNode = templateNodes[i];
                stKey = Utilities.GetKey(templateNode);
                // Without a key the template cannot be matched to a subelement, so a warning is
                // stored and the node is skipped.
                if (string.IsNullOrEmpty(stKey))
                {
                    // can't handle undeterminable key, skip this node
                    IMessageCategory category = (IMessageCategory)ComponentManager.Singleton.CreateInstance(Guids.VisualMessageCategory);
                    SystemInstances.MessageStorage.AddMessage(category, new VisualMessage(Severity.Warning, "Could not determine Identification for Property Nodes. Input configuration of table cells might cause problems afterwards!"));
                    continue;
                }

                // With no previous mappings every template gets a new subelement; otherwise only
                // keys missing from the old table do.
                if (null == htPrevMappings)
                {
                    bCreate = true;
                }
                else 
                {
                    visualElem = (GenericVisualElem)htPrevMappings[stKey];
                    bCreate = (null == visualElem);
                }
                if (bCreate)
                {
                    visualElem = CreateTemplateSubelement(visualizationObjectGuid, stKey);
                }

                // Creation can yield null, in which case the key is not added to the result.
                if (visualElem != null)
                {
                    // Hashtable.Add throws on a key that is already present, so each template key
                    // must occur once.
                    htTemplateVEMappings.Add(stKey, visualElem);
                    if (templateNode != null)
                    {
                        visualElem.AddInputPropertyViewNodes(templateNode, true);
                    }
                }                
            }
            return htTemplateVEMappings;
        }
        /// <summary>
        /// Creates a template subelement for the given key from the column template init data;
        /// returns null when the created object is not a GenericVisualElem.
        /// </summary>
        internal GenericVisualElem CreateTemplateSubelement(System.Guid visualizationObjectGuid, string stKey)
        {
            GenericVisualElem visualElem = null;

            IVisualElemInitData2 initData = TableColumnTemplateInitData.GetInstance(visualizationObjectGuid, stKey);
            IVisualElem templateVEbase = InputUtilities.GetObjectByType(initData.TypeName, initData.SubElementType.EnumValue, stKey, visualizationObjectGuid, true);
            if (null != templateVEbase && templateVEbase is GenericVisualElem)
            {
                visualElem = (GenericVisualElem)templateVEbase;
                //Create animation pattern template member
                visualElem.GetVisualElemMember(TEXT_VARIABLE_PATTERN, true, string.Empty);
                // Init runs while the parent path is the key followed by a dot; the path is reset
                // to empty right after, so later member lookups are not prefixed.
                visualElem.SetParentPath(stKey+".");                                                   
                visualElem.Init(initData);                
                visualElem.SetParentPath(string.Empty);                
            }
            return visualElem;
        }

        /// <summary>
        /// Gets or creates the member for the node's CRC id and path, then assigns value so the
        /// member holds it whether it was new or already there.
        /// </summary>
        private void SetVisualElemMember(IVisualElemMemberProvider visualElemMemberProvider, ITypeNode typeNode, object value)
        {
            IVisualElemMember visElemMember = visualElemMemberProvider.GetVisualElemMember(typeNode.CRCIdNumber, typeNode.CompletePath, true, value);
            if (visElemMember != null)
            {
                visElemMember.Value = value;
            }
        }

        /// <summary>
        /// Formats sVariable with the column index, e.g. "Columns.Column.[{0}].Var" with 2 gives
        /// "Columns.Column.[2].Var", and fills the first node found at that path; returns true
        /// whenever a node is found, even if it is not a basic node and so is left unchanged.
        /// </summary>
        private bool SetColumnVariableValue(IDynamicArrayNode dynamicArrayNode, IVisualElemMemberProvider visualElemMemberProvider, string sVariable, int iColIndex, string sVariableValue)
        {
            bool bSuccess = false;
            IBasicTypeNode basicTypeNode = null;
            string stVariable = String.Format(sVariable, iColIndex);
            ITypeNode[] listTypeNode = Utilities.FindTypeNodesByPath(dynamicArrayNode, stVariable);
            if (listTypeNode != null && listTypeNode.Length > 0)
            {
                if (listTypeNode[0] is IBasicTypeNode)
                {
                    basicTypeNode = (IBasicTypeNode)listTypeNode[0];                    
                    SetColumnVariableValue(basicTypeNode, visualElemMemberProvider, sVariableValue);
                }
                bSuccess = true;
            }
            return bSuccess;
        }

        /// <summary>
        /// Writes sVariableValue into the node and into the member found by its complete path, but
        /// only while the node's value is null or an empty string, so existing values are never
        /// overwritten.
        /// </summary>
        private void SetColumnVariableValue(IBasicTypeNode basicTypeNode, IVisualElemMemberProvider visualElemMemberProvider, string sVariableValue)
        {
            if (basicTypeNode.Value == null || (basicTypeNode.Value is String && ((String)basicTypeNode.Value).Length == 0))
            {
                basicTypeNode.Value = sVariableValue;
                string stCompletePath = basicTypeNode.CompletePath;
                IVisualElemMember visElemMember = visualElemMemberProvider.GetVisualElemMember(stCompletePath, true, sVariableValue);
                if (visElemMember != null)
                {
                    visElemMember.Value = sVariableValue;
                }
            }
        }

        /// <summary>
        /// Gives each column template empty defaults: the format string for static texts and the
        /// column's name for variable texts.
        /// </summary>
        private void SetDefaultTemplateFormatString(IDynamicArrayNode dynamicArrayNode, IVisualElemMemberProvider visualElemMemberProvider, ITableModel tableModel)
        {           
            ITypeNode[] listTypeNode = Utilities.FindTypeNodesByPathSuffix(dynamicArrayNode, "].Template.m_StaticTexts.pstText");
            if (listTypeNode != null)
            {
                for (int i = 0; i < listTypeNode.Length; i++)
                {
                    if (listTypeNode[i] is IBasicTypeNode)
                    {
                        SetColumnVariableValue((IBasicTypeNode)listTypeNode[i], visualElemMemberProvider, DEFAULT_FORMAT_STRING);                                         
                    }
                }
            }

            // The i-th variable-text node found receives the name of column i, so the search is
            // expected to return these nodes in column order.
            listTypeNode = Utilities.FindTypeNodesByPathSuffix(dynamicArrayNode, "].Template.m_pTextChanges..pVarText");
            string stColumnName = null;
            if (listTypeNode != null)
            {
                for (int i = 0; i < listTypeNode.Length; i++)
                {
                    if (listTypeNode[i] is IBasicTypeNode)
                    {                       
                        stColumnName = tableModel.GetColumnName(i, true);
                        SetColumnVariableValue((IBasicTypeNode)listTypeNode[i], visualElemMemberProvider, stColumnName);
                    }
                }
            }
        }

        /// <summary>
        /// Pairs the i-th template selection node with the i-th template node and shows the
        /// template only when the selector member holds the boolean true; a missing or non-boolean
        /// member hides it.
        /// </summary>
        private void HideTemplateNodes(ITypeNode typeNodeColumnParent, IVisualElemMemberProvider visualElemMemberProvider)
        {
            ITypeNode[] templateSelectionNodes = Utilities.FindTypeNodesByAttribute(typeNodeColumnParent, ATTRIBUTE_COLUMN_TEMPLATE_SELECTION_NODE);
            ITypeNode[] templateNodes = Utilities.FindTypeNodesByAttribute(typeNodeColumnParent, ATTRIBUTE_COLUMN_TEMPLATE);
            IVisualElemMember visElemMemberSelector = null;
            Boolean useTemplateSelectionNode = false;
            int i;

            // When the two counts differ or a search returns null, no template visibility is
            // changed at all.
            if (templateNodes != null && templateSelectionNodes !=null && templateSelectionNodes.Length == templateNodes.Length)
            {
                for (i = 0; i < templateNodes.Length; i++)
                {
                    // A member that does not yet exist is created with false, so a new selector
                    // starts with its template hidden.
                    visElemMemberSelector = visualElemMemberProvider.GetVisualElemMember(templateSelectionNodes[i].CompletePath, true, false);
                    useTemplateSelectionNode = false;
                    if (visElemMemberSelector != null)
                    {
                        if (visElemMemberSelector.Value != null && visElemMemberSelector.Value is Boolean)
                        {
                            useTemplateSelectionNode = (Boolean)visElemMemberSelector.Value;
                        }
                    }

                    Utilities.SetNodeAndChildrenVisible(templateNodes[i], useTemplateSelectionNode);
                }
            }

            // All nodes marked ColumnCells are hidden in every case.
            ITypeNode[] cellNodes = Utilities.FindTypeNodesByAttribute(typeNodeColumnParent, ATTRIBUTE_COLUMN_CELLS);
            if (cellNodes != null)
            {
                for (i = 0; i < cellNodes.Length; i++)
                {
                    Utilities.SetNodeVisible(cellNodes[i], false);
                }
            }
        }

        /// <summary>
        /// Marks the node permanently invisible and hidden, then recurses into its children; a node
        /// whose attributes are not a TypeNodeAttributes is left alone and its children are not
        /// visited.
        /// </summary>
        private void PermanentlyHideNode(ITypeNode node)
        {                        
            if (node.Attributes is TypeNodeAttributes)
            {
                TypeNodeAttributes nodeAttributes = node.Attributes as TypeNodeAttributes;
                nodeAttributes.AddAttribute(Utilities.ATTRIBUTE_PERMANENTLY_INVISIBLE, "true");
                nodeAttributes.AddAttribute("Visible", "false");                                

                int nChildCount = node.ChildCount;
                for (int i = 0; i < nChildCount; i++)
                {
                    PermanentlyHideNode(node.GetChild(i));
                }
            }
        }
        /// <summary>
        /// Walks the subtree depth first; a node whose complete path ends with one of the invisible
        /// member names is permanently hidden with its whole subtree, and any other node only has
        /// its children examined.
        /// </summary>
        private   void HideUnusedTemplateMembers(ITypeNode node)
        {             
            string stCompletePath = node.CompletePath;
            bool bIsIgnoredMember = false;
            int i = 0;
            // Stops at the first matching suffix, so each node is checked against at most four
            // names.
            while (!bIsIgnoredMember && i < INVISIBLE_TEMPLATE_MEMBERS.Length)
            {
                if (stCompletePath.EndsWith(INVISIBLE_TEMPLATE_MEMBERS[i]))
                {
                    bIsIgnoredMember = true;
                }
                else
                {
                    i++;
                }
            }

            if (bIsIgnoredMember)
            {                                
                PermanentlyHideNode(node);                
            }
            else 
            {                
                int nChildCount = node.ChildCount;
                for (i = 0; i < nChildCount; i++)
                {
                    HideUnusedTemplateMembers(node.GetChild(i));
                }
            }            
        }


        /// <summary>
        /// Writes column i's name into the i-th node carrying the attribute, for the number of
        /// columns in the table model; the search must return at least that many nodes, in column
        /// order.
        /// </summary>
        private void SetVariableNames(IDynamicArrayNode dynamicArrayNode, IVisualElemMemberProvider visualElemMemberProvider, string sAttributeName, ITableModel tableModel)
        {
            int columnCount = tableModel.GetColumnCount();
            ITypeNode[] resultNodes = Utilities.FindTypeNodesByAttribute(dynamicArrayNode, sAttributeName);
            
            IStructuredTypeNode stNode = null;
            ITypeNode node = null;
            IBasicTypeNode basicNode = null;
            IVisualElemMember vem = null;
            string stColumnName = null;

            for (int i = 0; i < columnCount; i++)
            {
                // A basic node takes the name directly, in the type node and in its member.
                if (resultNodes[i] is IBasicTypeNode)
                {
                    stColumnName = tableModel.GetColumnName(i, true);
                    ((IBasicTypeNode)resultNodes[i]).Value = stColumnName;
                    SetVisualElemMember(visualElemMemberProvider, resultNodes[i], stColumnName);
                }
                else if (resultNodes[i] is IStructuredTypeNode && resultNodes[i].Attributes.HasAttribute(ATTRIBUTE_I18N))
                {
                    stNode = (IStructuredTypeNode)resultNodes[i];
                    if (stNode.ChildCount > 0)
                    {
                        node = stNode.GetChild(0);
                        if (node != null && node is IBasicTypeNode)
                        {
                            basicNode = (IBasicTypeNode)node;
                            if (basicNode.CompletePath.EndsWith("pstColumnTitle"))
                            {
                                stColumnName = tableModel.GetColumnName(i, true);
                                basicNode.Value = stColumnName;
                                vem = visualElemMemberProvider.GetVisualElemMember(basicNode.CompletePath, true, stColumnName);
                                if (vem != null)
                                {
                                    vem.Value = stColumnName;
                                }
                            }
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Writes the model's first row index into the FirstRowIndex member and into the first
        /// top-level basic node with the FirstRowIndex attribute, together with that node's member.
        /// </summary>
        private void SetFirstRowIndex(IVisualElemMemberProvider visualElemMemberProvider, ITypeNodeTree optimizedDescriptionTree, ITableModel myTableModel)
        {
            IVisualElemMember vem = visualElemMemberProvider.GetVisualElemMember("FirstRowIndex", true, null);
            int nFirstRowIndex = myTableModel.GetFirstRowIndex();
            if (vem != null) 
            {
                vem.Value = (nFirstRowIndex);
            }

            bool bFound = false;
            int i = 0;
            ITypeNode[] tn = optimizedDescriptionTree.TypeNodes;
            if (tn != null) 
            {
                // The scan stops at the first match; a tree without such a node leaves only the
                // FirstRowIndex member updated.
                while (!bFound && (i < tn.Length))
                {
                    if (tn[i].Attributes.HasAttribute("FirstRowIndex") && tn[i] is IBasicTypeNode)
                    {
                        bFound = true;
                        ((IBasicTypeNode)tn[i]).Value = nFirstRowIndex;
                        vem = visualElemMemberProvider.GetVisualElemMember(tn[i].CRCIdNumber, tn[i].CompletePath, true, nFirstRowIndex);
                        if (vem != null)
                        {
                            vem.Value = (nFirstRowIndex);
                        }
                    }
                    else
                    {
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the same value into the first iColCount nodes carrying the attribute and into
        /// their members; nodes that are not basic are skipped.
        /// </summary>
        private void SetBasicTypeNodeValue(IDynamicArrayNode dynamicArrayNode, IVisualElemMemberProvider visualElemMemberProvider, int iColCount, string stAttribute, object value)
        {
            ITypeNode[] resultNodes = Utilities.FindTypeNodesByAttribute(dynamicArrayNode, stAttribute);
            for (int i = 0; i < iColCount; i++)
            {
                if (resultNodes[i] is IBasicTypeNode)
                {                    
                    ((IBasicTypeNode)resultNodes[i]).Value = value;
                    SetVisualElemMember(visualElemMemberProvider,resultNodes[i],value);
                }
            }
        }

        /// <summary>
        /// Like SetBasicTypeNodeValue, but the value grows by one per written node; a non-basic
        /// node is skipped without using a number, so the numbers stay consecutive.
        /// </summary>
        private void SetBasicTypeNodeValueIncrementing(IDynamicArrayNode dynamicArrayNode, IVisualElemMemberProvider visualElemMemberProvider, int iColCount, string stAttribute, int iValue)
        {
            int iCount = iValue;
            ITypeNode[] resultNodes = Utilities.FindTypeNodesByAttribute(dynamicArrayNode, stAttribute);
            for (int i = 0; i < iColCount; i++)
            {
                if (resultNodes[i] is IBasicTypeNode)
                {
                    ((IBasicTypeNode)resultNodes[i]).Value = iCount;
                    SetVisualElemMember(visualElemMemberProvider, resultNodes[i], iCount);
                    iCount++;
                }
            }
        }

        /// <summary>
        /// For each column, searches that column's ColumnConfiguration node, taken by position, for
        /// AssignDest nodes and writes true into the member of the first one found.
        /// </summary>
        private void DisableInvalidColumns(IDynamicArrayNode dynamicArrayNode, IVisualElemMemberProvider visualElemMemberProvider, int iColCount, ITableModel myTableModel)
        {            
            ITypeNode[] allColumnConfigurationNodes = Utilities.FindTypeNodesByAttribute(dynamicArrayNode, "ColumnConfiguration");
            for (int i = 0; i < iColCount; i++)
            {
                bool bValid = true;
                
                //Sets the assignment destination inhibition
                ITypeNode[] targetNodes = Utilities.FindTypeNodesByAttribute(allColumnConfigurationNodes[i], "AssignDest");
                if (targetNodes != null && targetNodes.Length > 0)
                {
                    SetVisualElemMember(visualElemMemberProvider, targetNodes[0], bValid);
                }                
            }
        }

        /// <summary>
        /// Compares the array information stored on the owner with information built for the
        /// current variable and lets the merger choose which column actions can be kept; returns
        /// null when the owner holds no stored information.
        /// </summary>
        private IColumnAction[] DeterminePreservableColumnConfiguration(GenericVisualElem owner, string sVariable, VisualizationContext context, ITableModel tableModel)
        {
            IColumnAction[] resultArray = null;

            //Create a new DataVariableInformation instance
            DataVariableInformation dvi = new DataVariableInformation(tableModel);
            dvi.DataArrayType = DataVariableEvaluator.Instance.GetVariableDeclarationInfo(sVariable, context);

            //Retrieve the original DataVariableInformation instance.
            DataVariableInformation originalDVI = null;
            IVisualElemMember info = owner.GetVisualElemMember(DataArrayComplexPropertyChangeListener.ARRAY_TYPE_MEMBER);
            if (info != null && info.Value != null && info.Value is DataVariableInformation)
            {
                originalDVI = (DataVariableInformation)info.Value;

                //Determine the preservable column configuration                 
                resultArray = ColumnConfigurationMerger.Instance.DeterminePreservableColumnConfiguration(owner, originalDVI, dvi);
            }

            // Once a preservable set exists, the old configuration is cleared over the old column
            // count, so BuildTree's later merge starts from an empty configuration.
            if (resultArray != null && originalDVI != null)
            {
                ColumnConfigurationMerger.Instance.ClearColumnConfiguration(owner, originalDVI.ColumnCount);
            }
       
            return resultArray;
        }

        /// <summary>
        /// For every column template node, copies the values of the subelement stored under the
        /// template's complete path into the tree, or resets the template's values when no such
        /// subelement exists.
        /// </summary>
        internal void UpdateTemplateNodes(ITypeNode typeNodeColumnRoot, GenericVisualElem genericVisualElem)
        {
            ITypeNode[] templateNodes = Utilities.FindTypeNodesByAttribute(typeNodeColumnRoot, ATTRIBUTE_COLUMN_TEMPLATE);
            string completePath = null;
            GenericVisualElem subElement = null;            
            for (int i = 0; i < templateNodes.Length; i++)
            {
                completePath = templateNodes[i].CompletePath;
                subElement = genericVisualElem.GetSubelement(completePath);
                if (subElement == null)
                {
                    ClearTemplateNode(templateNodes[i]);
                    continue;
                }
                UpdateTemplateNode(templateNodes[i], subElement);
            }
        }

        /// <summary>
        /// Copies the subelement member found by each basic node's complete path into that node,
        /// using the first element when the member holds an ArrayList, then recurses into all
        /// children.
        /// </summary>
        private void UpdateTemplateNode(ITypeNode typeNode, GenericVisualElem subElement)
        {
            if (typeNode is IBasicTypeNode)
            {
                string stCompletePath = typeNode.CompletePath;
                IVisualElemMember member = subElement.GetVisualElemMember(stCompletePath);
                if (member != null && member.Value != null)
                {
                    IBasicTypeNode basicTypeNode = (IBasicTypeNode)typeNode;
                    if (member.Value is ArrayList)
                    {
                        ArrayList memberValues = (ArrayList)member.Value;
                        // An empty list or a null value leaves the node's current value unchanged.
                        if (memberValues.Count > 0)
                        {
                            basicTypeNode.Value = (memberValues[0]);                            
                        }
                    }                    
                    else 
                    {
                        basicTypeNode.Value = (member.Value);
                    }
                }
            }

            int nChildCount = typeNode.ChildCount;
            for (int i = 0; i < nChildCount; i++)
            {
                UpdateTemplateNode(typeNode.GetChild(i), subElement);
            }
        } 

        /// <summary>
        /// Resets every non-null basic value below the node except template static texts and
        /// variable texts, which keep their values; integer and Int16 values become the boxed int
        /// 0, and others take GetDefaultValue.
        /// </summary>
        private void ClearTemplateNode(ITypeNode typeNode)
        {
            if (typeNode is IBasicTypeNode)
            {
                IBasicTypeNode basicTypeNode = (IBasicTypeNode)typeNode;
                if (basicTypeNode.Value != null)
                {
                    bool isStaticText = typeNode.CompletePath.StartsWith("Columns.Column.[") && typeNode.CompletePath.EndsWith("].Template.m_StaticTexts.pstText");
                    bool isVarText = typeNode.CompletePath.StartsWith("Columns.Column.[") && typeNode.CompletePath.EndsWith("].Template.m_pTextChanges..pVarText");
                    if (!isStaticText && !isVarText)
                    {
                        if (basicTypeNode.Value is Int16 || basicTypeNode.Value is int)
                        {
                            basicTypeNode.Value = 0;
                        }
                        else
                        {
                            basicTypeNode.Value = GetDefaultValue(basicTypeNode);
                        }
                    }
                }
            }
            int nChildCount = typeNode.ChildCount;
            for (int i = 0; i < nChildCount; i++)
            {
                ClearTemplateNode(typeNode.GetChild(i));
            }            
        }

        /// <summary>
        /// Returns the reset value for a template member by its name; members called Name, Height,
        /// Flags, CharSet or Color count only when their parent node is named Font, and any other
        /// name gives null.
        /// </summary>
        private object GetDefaultValue(IBasicTypeNode typeNode)
        {
            Object defaultVal = null;            
            switch (typeNode.Name)
            {
                case "m_StaticType":
                    defaultVal = "VISU_ST_RECTANGLE";
                    break;
                case "dwFrameColor":
                    defaultVal = (uint)0xff000000;//Black
                    break;
                case "dwFillColor":
                    defaultVal = uint.MaxValue;//White
                    break;
                case "iLineWidth":
                    defaultVal = 1;
                    break;
                case "dwFillFlags":
                    defaultVal = "BS_SOLID";
                    break;
                case "dwFrameFlags":
                    defaultVal = "PS_SOLID";
                    break;
                case "HorizontalAlignment":
                    defaultVal = "HCENTER";
                    break;
                case "VerticalAlignment":
                    defaultVal = "VCENTER";
                    break;                    
                default:
                    ITypeNode parent = typeNode.Parent;
                    if (parent != null && "Font".Equals(parent.Name))
                    {
                        switch (typeNode.Name)
                        {
                            case "Name":
                                defaultVal = "Arial";
                                break;
                            case "Height":
                                defaultVal = 10;
                                break;
                            case "Flags":                                
                            case "CharSet":
                            case "Color":
                                defaultVal = 0;
                                break;
                        }
                    }
                    break;
            }            

            return defaultVal;
        }
        #endregion


        #region IButtonActionExecuterBase Members

        /// <summary>
        /// Copies a selection colour into the alarm fill colour of every column template under the
        /// target, both in the tree and in each column's template subelement on the owner.
        /// </summary>
        public void Execute(

            ITypeNode typeNodeSource, 
            ITypeNode typeNodeTarget, 
            GenericVisualElem owner)
        {
            // Starts as true, so only the two checks below can stop the copy.
            bool isSuccess = true;
            ITypeNode[] templateNodes = Utilities.FindTypeNodesByAttribute(typeNodeTarget, ATTRIBUTE_COLUMN_TEMPLATE);
            StringBuilder sbTemplatePath = null;
            
            IVisualElemMember vemBuiltincolor = owner.GetVisualElemMember("m_SelectionConfiguration.dwSelectionColor");
            // A non-empty list on the owner's selection colour member overrides the source node's
            // value with its first element.
            if (vemBuiltincolor != null && typeNodeSource is IBasicTypeNode && vemBuiltincolor.Value!=null && vemBuiltincolor.Value is ArrayList)
            {
                ArrayList arrBuiltInColor = (ArrayList)vemBuiltincolor.Value;
                if (arrBuiltInColor.Count > 0)
                {
                    ((IBasicTypeNode)typeNodeSource).Value = arrBuiltInColor[0];
                }
            }

            if (isSuccess) 
            {
                // Without any column template under the target there is nothing to colour, so an
                // error is shown.
                if (templateNodes == null || templateNodes.Length == 0)
                {
                    string stMsg = Strings.NoDataArray_Color_Error;
                    SystemInstances.Engine.MessageService.Error(stMsg);
                    isSuccess = false;
                }
            }

            // A source node that still has no value after the override yields an error and nothing
            // is copied.
            if (isSuccess && typeNodeSource is IBasicTypeNode && ((IBasicTypeNode)typeNodeSource).Value == null)
            {
                string stMsg = Strings.NoSelectionColor_Color_Error;                
                SystemInstances.Engine.MessageService.Error(stMsg);
                isSuccess = false;
            }

            if (isSuccess) 
            {                
                ITypeNode[] typeNodesTemplateStaticAlarmColor = null;
                Object sourceValue = null;
                GenericVisualElem genericVisualElem = null;
                ArrayList memberValues = null;
                for (int i = 0; i < templateNodes.Length; i++)
                {                    
                    sbTemplatePath = new StringBuilder();
                    // Template i is assumed to belong to column i, since the loop index is placed
                    // into the column path, e.g. i = 2 gives
                    // "Columns.Column.[2].Template.m_StaticColors.AlarmColors.dwFillColor".
                    sbTemplatePath.Append("Columns.Column.[").Append(i).Append("].Template.m_StaticColors.AlarmColors.dwFillColor");
                    typeNodesTemplateStaticAlarmColor = Utilities.FindTypeNodesByPath(templateNodes[i], sbTemplatePath.ToString());
                    if (typeNodesTemplateStaticAlarmColor != null && typeNodesTemplateStaticAlarmColor.Length > 0
                        && typeNodesTemplateStaticAlarmColor[0] is IBasicTypeNode)
                    {
                        sourceValue = ((IBasicTypeNode)typeNodeSource).Value;
                        // Update template member value aswell
                        if (owner != null)
                        {                                                        
                            sbTemplatePath = new StringBuilder();
                            sbTemplatePath.Append("Columns.Column.[").Append(i).Append("].Template");
                            genericVisualElem = owner.GetSubelement(sbTemplatePath.ToString());
                            if (genericVisualElem != null)
                            {
                                // Gets or creates the subelement member for the node's CRC id,
                                // passing the colour as the value to use on creation.
                                vemBuiltincolor = genericVisualElem.GetVisualElemMember(typeNodesTemplateStaticAlarmColor[0].CRCIdNumber, string.Empty, true, sourceValue);
                                if (vemBuiltincolor != null && vemBuiltincolor.Value != null)
                                {
                                    if (vemBuiltincolor.Value is ArrayList)
                                    {
                                        memberValues = (ArrayList)vemBuiltincolor.Value;
                                        // A list member is only replaced when it holds exactly one
                                        // entry; lists of any other length are left as they are,
                                        // while a non-list value is overwritten.
                                        if (1 == memberValues.Count)
                                        {
                                            memberValues.Clear();                                            
                                            memberValues.Add(sourceValue);
                                        }
                                    }
                                    else
                                    {
                                        vemBuiltincolor.Value = sourceValue;
                                    }
                                }                                
                            }
                        }

                        ((IBasicTypeNode)typeNodesTemplateStaticAlarmColor[0]).Value = sourceValue;
                    }
                }
            }

            
        }
         #endregion
    }
}
