using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Drawing;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisuGenerated.Assignments;
using PELTELOR.ElreVia.VisuGenerated.VisualElement.TypeNode;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisuGenerated.VisualElement;

namespace PELTELOR.ElreVia.VisuGenerated.VisualElement.TypeNode
{
    /// <summary>
    /// Base class for all classes that should be used to collect paths and values for the type node of a <see cref="PELTELOR.ElreVia.VisualElem.IVisualElem"></see>.
    /// </summary>
    public abstract class TypeNodeCollector : ITypeNodeVisitor, ITypeNodeCollector 
    {
        #region fields
        /// <summary>
        /// Holds all <see cref="IUpdateAssignment"/>s collected by this visitor.
        /// </summary>
        protected List<IUpdateAssignment> _updateAssignments;
        /// <summary>
        /// Holds all <see cref="IAssignment"/>s collected by this visitor.
        /// </summary>
        protected List<IAssignment> _initializeAssignments;
        /// <summary>
        /// Data holding all arguments being provided to <see cref="PELTELOR.ElreVia.VisuGenerated.Visualisation.VisualisationFactory.Create(PELTELOR.ElreVia.VisualElem.IVisualElem, IVisualisationFactoryCreateArguments)"/>.
        /// </summary>
        protected VisualisationFactoryCreateArguments _createArguments;
        /// <summary>
        /// Determines whether the visitor should collect initialization or update assignments.
        /// </summary>
        AssignmentType _assignmentType;
        /// <summary>
        /// Saved comletely here so it can be provided to nested factories.
        /// </summary>
        private IDynamicArrayProcessorDelegate _dynamicArrayProcessorDelegate;
        /// <summary>
        /// ID number identifying the error position.
        /// </summary>
        int _iTopLevelPositionOrID;
        /// <summary>
        /// Valid flag helper which takes <see cref="IVariableWithValidFlag"/> VisualElements into account.
        /// </summary>
        private IValidFlagHelper _validFlagHelper;
        /// <summary>
        /// Determines whether errors of online expressions should be ignored.
        /// </summary>
        protected bool _bIgnoreOnlineExpressionErrors;
        /// <summary>
        /// Saved to determine the style handler.
        /// </summary>
        private IVisualisationIEC _visualisation;
        /// <summary>
        /// All visualisation elements used during collection.
        /// </summary>
        private Dictionary<string, IVisualElementIEC> _htAllVisualisationElements;
        /// <summary>
        /// The type node tree currently being collected.
        /// </summary>
        private ITypeNodeTree _typeNodeTree;
        /// <summary>
        /// The visual element currently being collected.
        /// </summary>
        private IVisualElem _visualElem;
        /// <summary>
        /// Generator for writing the Web Visualization XML file or <c>null</c>.
        /// </summary>
        private IWebVisualizationXmlGenerator2 _webVisualizationXmlGenerator;
        #endregion fields

        #region construction
        #region methods
        /// <summary>
        /// List of all obsolete paths. obsolete path -> migrated crc Id number.
        /// </summary>
        private static Dictionary<string, long> s_dictObsoleteAndWrongPaths;
        /// <summary>
        /// Called by derived classes to set necessary fields.
        /// </summary>
        /// <param name="createArguments">The provided arguments.</param>
        /// <param name="dynamicArrayProcessorDelegate"></param>
        /// <exception cref="ArgumentNullException"/>
        protected void Initialize(IVisualisationFactoryCreateArguments createArguments, IDynamicArrayProcessorDelegate dynamicArrayProcessorDelegate)
        {
            // The null check comes first, so a failed call leaves every field as it was.
            if (dynamicArrayProcessorDelegate == null)
            {
                throw new ArgumentNullException("dynamicArrayProcessorDelegate");
            }
            // The arguments are rebuilt into the concrete VisualisationFactoryCreateArguments type
            // held by the field.
            _createArguments = new VisualisationFactoryCreateArguments(createArguments);
            _validFlagHelper = ComponentManagerAccess.ValidFlagHelper;
            _dynamicArrayProcessorDelegate = dynamicArrayProcessorDelegate;
            // The version is taken from the profile active at this moment. It stays fixed for all
            // later attribute checks until Initialize runs again.
            _currentLanguageModelVersion = DeriveLanguageModelVersion();
        }
        #endregion methods

        #region fields
        /// <summary>
        /// The current language model version.
        /// </summary>
        private uint _currentLanguageModelVersion;
        #endregion fields

        /// <summary>
        /// Ctor of the static class obsolete paths.
        /// </summary>
        static TypeNodeCollector()
        {
            // keep backward compatibility for visualization CRC Id changes 

            s_dictObsoleteAndWrongPaths = new Dictionary<string, long>();
            // Maps an obsolete complete path to the CRC id that is expected for it.
            // CheckForWrongIds recalculates a node's id when its stored id differs from this
            // value. The values exceed the int range, so the map holds long.
            s_dictObsoleteAndWrongPaths.Add("m_References.iCount", 87295452);
            s_dictObsoleteAndWrongPaths.Add("m_StaticPosition.iPointCount", 2567711679);
            s_dictObsoleteAndWrongPaths.Add("Columns.iColumnCount", 1217457711);
        }

        private uint DeriveLanguageModelVersion()
        {
            var prof = Utilities.VisualProfileManager.ActiveProfile as IVisualizationProfile3;
            IVersionInfo versionInfo = prof != null ? prof.ProfileInfo2.LanguageModelVersionInfo : null;
            if (versionInfo != null)
            {
                // Packs the version into one 32-bit word, major in the high 16 bits and minor in
                // the low 16. For example, 3.5 gives 0x00030005 (196613). The ushort casts keep
                // only the low 16 bits of each part.
                uint uiLMDword = (ushort) versionInfo.MajorVersion;
                uiLMDword = uiLMDword << 16;
                uiLMDword = uiLMDword | (ushort) versionInfo.MinorVersion;
                return uiLMDword;
            }
            // With no IVisualizationProfile3 or no version info, the version is 0. The attribute
            // checks in the Handle* helpers then run against version 0.
            return 0;
        }

        #endregion construction

        #region properties
        /// <summary>
        /// Provides the arguments this collector has been initialized with.
        /// </summary>
        protected IVisualisationFactoryCreateArguments CreateArguments
        {
            get { return _createArguments; }
        }
        /// <summary>
        /// Provides the position of the top level variable.
        /// </summary>
        protected int TopLevelPosition
        {
            get { return _iTopLevelPositionOrID; }
        }
        #endregion properties

        #region methods
        #region methods (ITypeNodeVisitor)
        /// <summary>
        /// Called by type nodes implementing <see cref="IStructuredTypeNode"/>.
        /// </summary>
        /// <param name="node">The calling type node.</param>
        public void visit(IStructuredTypeNode node)
        {
            // A true result from the hook skips the node's children entirely.
            if (StructuredTypeNodeSpecialHandling(node))
            {
                return;
            }
            TraverseChilds(node);
        }
        /// <summary>
        /// Called by type nodes implementing <see cref="IArrayTypeNode"/> which should be thrown away anyway.
        /// </summary>
        /// <param name="node"></param>
        public void visit(IArrayTypeNode node)
        { }
        /// <summary>
        /// Called by type nodes implementing <see cref="IPointerTypeNode"/>.
        /// </summary>
        /// <param name="node">The calling type node.</param>
        public void visit(IPointerTypeNode node)
        {
            if (node.IsPointerToAnimation)
            {
                ITypeNode typeNode = node;
                // A pointer to an animation switches its whole subtree to update assignments. This
                // happens when only init assignments are collected, or when the node lacks the
                // ieccodeconversion_datatype attribute.
                if (IsCollectingInitAssignmentsOnly() || !typeNode.Attributes.HasAttribute("ieccodeconversion_datatype"))
                {
                    _assignmentType = AssignmentType.Update;
                }
            }
            TraverseChilds(node);
            // The mode always goes back to Initialize after the children, not to the mode that
            // held before this visit. A pointer nested in another pointer therefore leaves the
            // rest of the outer subtree in Initialize mode.
            _assignmentType = AssignmentType.Initialize;
        }
        /// <summary>
        /// Called by type nodes implementing <see cref="IBasicTypeNode"/>.
        /// </summary>
        /// <param name="node">The calling type node.</param>
        public void visit(IBasicTypeNode node)
        {
            ITypeNode typeNode = node;
            object value = node.Value;
            if (value != null)
            {
                // A value whose text is empty is skipped, unless the editor type is Application or
                // ImageWithDefaultValue. Those two go on even with empty text, so they can still
                // be assigned or resolved.
                bool bEmptyStylesDefValue = (!string.IsNullOrEmpty(value.ToString()) ||
                            ((typeNode.Attributes.HasAttribute("EditorType") && "Application".Equals(typeNode.Attributes.GetAttributeValue("EditorType"))) ||
                            typeNode.Attributes.HasAttribute("EditorType") && typeNode.Attributes.GetAttributeValue("EditorType").Equals("ImageWithDefaultValue")
                            ));

                if (bEmptyStylesDefValue)
                {
                    /// <see cref="IVariableWithValidFlag">For variable with valid flag members the flag observation must be prepared.</see>
                    _validFlagHelper.OptionalCalculateFlagValue(node);

                    // Enumeration nodes skip BasicTypeNodeSpecialHandling and are always resolved
                    // through the enum lookup.
                    if (!Utilities.IsEnumBasicTypeNode(node))
                    {
                        bool bHandled = BasicTypeNodeSpecialHandling(node);
                        if (!bHandled)
                        {
                            // Nodes with either of these two CRC ids never get a normal value
                            // assignment. Only the first one yields an error.
                            if (1285906596L == typeNode.CRCIdNumber || 3184209983L == typeNode.CRCIdNumber)
                            {
                                if (1285906596L == typeNode.CRCIdNumber)
                                {
                                    string stText = "Dynamic polygon arrays are currently not supported";
                                    // The visualization data must be the concrete
                                    // VisualizationData type.
                                    VisualizationData vd = (VisualizationData) _createArguments.VisualizationInstance.VisualizationData;
                                    // The error is registered with the visualization data,
                                    // reported at the node's source position, and turned into an
                                    // ErrorUpdateAssignment.
                                    uint uiErrorNum = vd.ErrorHandling.RegisterErrorMessage(stText);
                                    long lSourcePosition = DetermineSourcePosition(node);
                                    _createArguments.VisuMessageManager.AddError(stText, lSourcePosition);
                                    ErrorUpdateAssignment assignment = new ErrorUpdateAssignment();
                                    assignment.Initialize(uiErrorNum, lSourcePosition, vd);
                                    // This goes straight into the update list, whatever
                                    // _assignmentType is. It bypasses AddAssignment and its id
                                    // check.
                                    _updateAssignments.Add(assignment);
                                }
                            }
                            else if (node.Value is IVariableWithConversion)
                            {
                                IVariableWithConversion var = node.Value as IVariableWithConversion;
                                AddAssignment(node, var);
                            }
                            else
                            {
                                // It is not an enumeration node, so just add an assignment with 
                                // the value of the node:
                                AddAssignment(node, node.Value);
                            }
                        }
                    }
                    else
                    {
                        // It is an enumeration type node - we need to lookup the corresponding RTS enum value
                        // for the provided enumeration string:

                        object oRtsEnumValue = _createArguments.EnumValueLookup.GetEnumValue(typeNode.Type.Name, node.Value.ToString());

                        // If the lookup fails, an error is reported and no assignment is made. The
                        // valid flag below is still evaluated.
                        if (oRtsEnumValue == null)
                        {
                            // The enum value could not be found:

                            long lSourcePosition = DetermineSourcePosition(node);
                            // The message names both the enumeration type and the text that failed
                            // to resolve.
                            string s = string.Format(StringsVisuGenerated.EnumValueLookupFailed_Error, typeNode.Type.Name, node.Value.ToString());
                            _createArguments.VisuMessageManager.AddError(s, lSourcePosition);
                        }
                        else
                        {
                            // Everything is fine:

                            AddAssignment(node, oRtsEnumValue);
                        }
                    }
                }
            }

            // The valid flag is read for every basic node, including nodes with a null value and
            // nodes skipped above. A nonzero flag adds an unchecked update assignment with the
            // node's stored CRC id, without CheckForWrongIds. The ushort cast keeps only the low
            // 16 bits of the flag.
            int iFlagValue = _validFlagHelper.GetCurrentFlagValue(node);
            if (iFlagValue != 0)
            {
                long lSourcePosition = DetermineSourcePosition(node);
                AddUpdateAssignmentIfNecessaryUnchecked(node, typeNode.CRCIdNumber, typeNode.CompletePath, (ushort) iFlagValue, lSourcePosition);
            }
        }
        /// <summary>
        /// Handles <see cref="IDynamicArrayNode"/> type nodes.
        /// </summary>
        /// <param name="node"></param>
        public void visit(IDynamicArrayNode node)
        {
            ITypeNode typeNode = node;
            int iCount = typeNode.ChildCount;
            // An empty dynamic array produces nothing, not even an assignment of 0 to its counter
            // node.
            if (0 < iCount)
            {
                ITypeNode firstChild = typeNode.GetChild(0);
                string stBaseClass = firstChild.Type.Name;
                object oDynamicArray = null;
                bool bPreventAssignment = false;

                // Only the first child's type is inspected. All elements are created with its type
                // name as base class.
                if (firstChild is IVisualizationNode)
                {
                    // The derived class provides the data for a dynamic array of visualization nodes:

                    oDynamicArray = GetVisualizationNodeInDynamicArrayAssignments(node, out bPreventAssignment);
                }
                else
                {
                    // Handle special cases first:

                    if (DynamicArrayNodeSpecialHandling(node))
                    {
                        // A derived class that handles the array itself also takes over the
                        // counter. Neither the array nor the count is assigned here.
                        return;
                    }

                    // Use the dynamic array processor:

                    oDynamicArray = _dynamicArrayProcessorDelegate.CreateArray(stBaseClass, iCount);
                    // One PathCollector is reused for every element of this array.
                    PathCollector pathCollector = new PathCollector(_createArguments);
                    for (int i = 0; i < iCount; i++)
                    {
                        firstChild = typeNode.GetChild(i);
                        TypeNodePathComponent[] paths = pathCollector.DeterminePaths(firstChild);
                        object oElement = _dynamicArrayProcessorDelegate.CreateArrayElement(oDynamicArray, i, stBaseClass);
                        // IDynamicArrayProcessorDelegate3 is tested before
                        // IDynamicArrayProcessorDelegate2, so a delegate implementing both
                        // receives the whole path component. Only the base-interface branch below
                        // builds user-defined and array values itself.
                        if (_dynamicArrayProcessorDelegate is IDynamicArrayProcessorDelegate3)
                        {
                            IDynamicArrayProcessorDelegate3 dynamicArrayProcessorDelegate3 = (IDynamicArrayProcessorDelegate3) _dynamicArrayProcessorDelegate;

                            for(int i1 = 0; i1 < paths.Length; ++i1)
                            {
                                dynamicArrayProcessorDelegate3.InitializeArrayElement(oElement, paths[i1], _webVisualizationXmlGenerator);
                            }
                        }
                        else if (_dynamicArrayProcessorDelegate is IDynamicArrayProcessorDelegate2)
                        {
                            IDynamicArrayProcessorDelegate2 dynamicArrayProcessorDelegate2 = (IDynamicArrayProcessorDelegate2) _dynamicArrayProcessorDelegate;

                            for (int i1 = 0; i1 < paths.Length; ++i1)
                            {
                                dynamicArrayProcessorDelegate2.InitializeArrayElement(oElement, paths[i1].Path, paths[i1].Value, _webVisualizationXmlGenerator);
                            }
                        }
                        else
                        {
                            for (int i1 = 0; i1 < paths.Length; ++i1)
                            {
                                object oValue = null;

                                UserDefinedTypeNodePathComponent userDefinedTypeNodePathComponent = paths[i1] as UserDefinedTypeNodePathComponent;

                                if (userDefinedTypeNodePathComponent != null)
                                {
                                    // The class named by the path component is expected to
                                    // implement IGenericSetterProvider. If it does not, generator
                                    // is null and SetValueGeneric throws NullReferenceException.
                                    IGenericSetterProvider generator = _createArguments.AssemblyObjectFactory.CreateInstance(userDefinedTypeNodePathComponent.ClassName, _createArguments.GlobalContext) as IGenericSetterProvider;

                                    ITypeNodePathComponent[] tnpcSubpaths = userDefinedTypeNodePathComponent.Values;

                                    foreach (ITypeNodePathComponent tnpc in tnpcSubpaths)
                                    {
                                        generator.SetValueGeneric(tnpc.Path, tnpc.Value);
                                    }

                                    oValue = generator;
                                }
                                else if (paths[i1] is ArrayTypeNodePathComponent)
                                {
                                    ArrayTypeNodePathComponent arrayTypeNodePathComponent = (ArrayTypeNodePathComponent) paths[i1];

                                    int sizeOfArrayingStruct = arrayTypeNodePathComponent.Size;

                                    // A size of 0 or less leaves oValue null, so the element
                                    // member is initialized with null.
                                    if (sizeOfArrayingStruct > 0)
                                    {
                                        // Arraying structs

                                        object[] oInner = (object[])_createArguments.AssemblyObjectFactory.CreateArray(arrayTypeNodePathComponent.BaseClassName, sizeOfArrayingStruct, _createArguments.GlobalContext);

                                        ITypeNodePathComponent[][] tnpcSubpathsArray = arrayTypeNodePathComponent.Values;

                                        for (int j = 0; j < tnpcSubpathsArray.Length; ++j)
                                        {
                                            IGenericSetterProvider generator = _createArguments.AssemblyObjectFactory.CreateInstance(arrayTypeNodePathComponent.BaseClassName, _createArguments.GlobalContext) as IGenericSetterProvider;

                                            for(int k = 0; k < tnpcSubpathsArray[j].Length; ++k)
                                            {
                                                ITypeNodePathComponent tnpc = tnpcSubpathsArray[j][k];

                                                generator.SetValueGeneric(tnpc.Path, tnpc.Value);
                                            }

                                            oInner[j] = generator;
                                        }

                                        oValue = oInner;
                                    }
                                }
                                else
                                {
                                    oValue = paths[i1].Value;
                                }

                                _dynamicArrayProcessorDelegate.InitializeArrayElement(oElement, paths[i1].Path, oValue);
                            }
                        }
                    }
                    // Finished is called once, after every element has been initialized and before
                    // the array is assigned.
                    _dynamicArrayProcessorDelegate.Finished(oDynamicArray);
                }

                // Only the visualization-node branch can set bPreventAssignment. When it is set,
                // DynamicArrayNodeHandled is not called either.
                if (!bPreventAssignment)
                {
                    // The hook runs before the assignments, with the fully built array.
                    DynamicArrayNodeHandled(node, oDynamicArray);
                    AddAssignment(node, oDynamicArray);
                    // The counter node gets the element count as an int. For example, three
                    // children assign 3.
                    AddAssignment(node.CounterNode, iCount);
                }
            }
        }

        /// <summary>
        /// Called by type nodes implementing <see cref="IVisualizationNode"/>.
        /// </summary>
        /// <param name="node">The calling type node.</param>
        public void visit(IVisualizationNode node)
        {
            throw new Exception("visit(IVisualizationNode node) implementieren");
            /*VisualizationNodes should already be filtered and settled in the arrays for the
             * dynamic visualization nodes, so they don't need to be handled here.*/
        }
        #endregion methods (ITypeNodeVisitor)

        #region overrideables
        #region overrideables (non pure)
        /// <summary>
        /// Called before traversing all <see cref="ITypeNode"/>s of an <see cref="IVisualElem"/> and aggregating its <see cref="IAssignment"/>s and <see cref="IUpdateAssignment"/>s.
        /// </summary>
        protected virtual void BeforeCollection()
        { }
        /// <summary>
        /// Called after traversing all <see cref="ITypeNode"/>s of an <see cref="IVisualElem"/> and aggregating its <see cref="IAssignment"/>s and <see cref="IUpdateAssignment"/>s.
        /// </summary>
        protected virtual void AfterCollection()
        { }
        /// <summary>
        /// Called after a <see cref="IDynamicArrayNode"/> in the <see cref="ITypeNodeTree"/> has been converted into a dynamic array.
        /// </summary>
        /// <param name="node">The <see cref="IDynamicArrayNode"/> of the <see cref="ITypeNodeTree"/>.</param>
        /// <param name="array">Fully initialized, ready to be used dynamic array.</param>
        protected virtual void DynamicArrayNodeHandled(IDynamicArrayNode node, object array)
        { }
        /// <summary>
        /// Called the moment a <see cref="IDynamicArrayNode"/> in the <see cref="ITypeNodeTree"/> is about to be converted to some target format.
        /// </summary>
        /// <param name="node">The <see cref="IDynamicArrayNode"/> of the <see cref="ITypeNodeTree"/>.</param>
        /// <returns>Return <i>true</i> to cancel the standard handling, return <i>false</i> to not cancel the standard handling.</returns>
        protected virtual bool DynamicArrayNodeSpecialHandling(IDynamicArrayNode node)
        {
            return false;
        }
        /// <summary>
        /// Called the moment a <see cref="IStructuredTypeNode"/> of the <see cref="ITypeNodeTree"/> is about to be converted.
        /// </summary>
        /// <param name="node">The current <see cref="IStructuredTypeNode"/>.</param>
        /// <returns>Return <i>true</i> to cancel the standard handling, return <i>false</i> to not cancel the standard handling.</returns>
        protected virtual bool StructuredTypeNodeSpecialHandling(IStructuredTypeNode node)
        {
            return false;
        }
        #endregion overrideables (non pure)
        #region overrideables (pure)
        /// <summary>
        /// Provides the data for a dynamic array of visualization nodes.
        /// </summary>
        /// <param name="tnVisuNodeParent">Parenting typenode of a dynamic array visualization node.</param>
        /// <param name="bPreventAssignment">Set to <i>true</i> to prevent the assignment of the returned data.</param>
        /// <returns>Data representing a visualization node.</returns>
        protected abstract object GetVisualizationNodeInDynamicArrayAssignments(ITypeNode tnVisuNodeParent, out bool bPreventAssignment);
        /// <summary>
        /// Special handling of <see cref="IBasicTypeNode"/>s.
        /// </summary>
        /// <param name="node">The <see cref="IBasicTypeNode"/> of the <see cref="ITypeNodeTree"/>.</param>
        /// <returns>Return <i>true</i> to cancel the standard handling, return <i>false</i> to not cancel the standard handling.</returns>
        protected abstract bool BasicTypeNodeSpecialHandling(IBasicTypeNode node);
        /// <summary>
        /// Determines whether to collect initialize <see cref="IAssignment"/>s or <see cref="IUpdateAssignment"/>s.
        /// </summary>
        /// <returns>Return <i>true</i> to collect initialize <see cref="IAssignment"/>s only, return <i>false</i> to collect <see cref="IUpdateAssignment"/>s.</returns>
        protected abstract bool IsCollectingInitAssignmentsOnly();
        /// <summary>
        /// Called depending on the result of <see cref="IsCollectingInitAssignmentsOnly"/>.
        /// </summary>
        /// <param name="typeNode">The current <see cref="ITypeNode"/> from the <see cref="ITypeNodeTree"/>.</param>
        /// <param name="lId">A 64 bit uint (CRC Id) generated from the <see cref="ITypeNode.CompletePath"/> string of the <see cref="ITypeNode"/>.</param>
        /// <param name="stCompletePath">The <see cref="ITypeNode"/>'s complete path.</param>
        /// <param name="value">The assigned value. Depends on the concrete <see cref="ITypeNode"/> within the <see cref="ITypeNodeTree"/>.</param>
        /// <param name="lSourcePosition">Source position of the type node (represented by the used IVisualObject.)</param>
        protected abstract void AddUpdateAssignmentIfNecessary(ITypeNode typeNode, long lId, string stCompletePath, object value, long lSourcePosition);
        /// <summary>
        /// Called depending on the result of <see cref="IsCollectingInitAssignmentsOnly"/>.
        /// </summary>
        /// <param name="typeNode">The current <see cref="ITypeNode"/> from the <see cref="ITypeNodeTree"/>.</param>
        /// <param name="lId">A 32 bit uint (CRC Id) generated from the <see cref="ITypeNode.UnreferencedCompletePath"/> string of the <see cref="ITypeNode"/>.</param>
        /// <param name="stCompletePath">The <see cref="ITypeNode"/>'s complete path.</param>
        /// <param name="value">The assigned value. Depends on the concrete <see cref="ITypeNode"/> within the <see cref="ITypeNodeTree"/>.</param>
        /// <param name="lSourcePosition">Source position of the type node (represented by the used IVisualObject.)</param>
        protected abstract void AddUpdateAssignmentIfNecessaryUnchecked(ITypeNode typeNode, long lId, string stCompletePath, object value, long lSourcePosition);
        #endregion overrideables (pure)
        #endregion overrideables

        #region helpers
        #region helpers (handle specific <see cref="IBasicTypeNode"/> cases)
        /// <summary>
        /// Handles specific <see cref="IBasicTypeNode"/> assignments (type (and most of the time the editortype) is checked)
        /// </summary>
        /// <param name="node"><see cref="IBasicTypeNode"/> or null.</param>
        /// <param name="bIssueErrors">Wether or not errors should be issued if a lookup fails etc..</param>
        /// <returns>Return <i>true</i> if the case has been handled, e.g. a certain attribute and editortype exists, return <i>false</i> to regularly handle the <see cref="IBasicTypeNode"/>.</returns>
        protected bool HandleNamedColorIf(IBasicTypeNode node, bool bIssueErrors)
        {
            Debug.Assert(node != null, "node != null");
            //
            object value = node.Value;
            INamedStyleColor namedColor = value as INamedStyleColor;
            // The attribute check depends on the language model version derived at Initialize.
            // GetAttributeValue returns a string, so == compares contents.
            if (null != namedColor && Utilities.NodeHasAttribute(node, CommonAttributes.IECCodeConversionDataType, _currentLanguageModelVersion, "EditorType") && "Color" == ((ITypeNode) node).Attributes.GetAttributeValue("EditorType"))
            {
                // it should be a color with editor type "Color" (DWord Type)
                value = DetermineNamedColorAssignmentValue(node, namedColor, bIssueErrors);
                AddAssignment(node, value);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Determines the value to be assigned for a named style color and issues a warning if requested.
        /// </summary>
        /// <param name="node">The <see cref="IBasicTypeNode"/> holding the color.</param>
        /// <param name="namedColor">The named style color.</param>
        /// <param name="bIssueErrors">Wether or not warnings should be issued if the lookup fails.</param>
        /// <returns>The value to be assigned.</returns>
        private object DetermineNamedColorAssignmentValue(IBasicTypeNode node, INamedStyleColor namedColor, bool bIssueErrors)
        {
            string stWarnMsg;
            // A warning message is produced when the style lookup does not resolve the name. The
            // returned value is assigned either way. Only the warning depends on bIssueErrors.
            object value = Utilities.DetermineNamedColorAssignmentValue(namedColor, _createArguments, out stWarnMsg);
            if (null != stWarnMsg)
            {
                if (bIssueErrors)
                {
                    _createArguments.VisuMessageManager.AddWarning(stWarnMsg, DetermineSourcePosition(node));
                }
            }
            return value;
        }
        /// <summary>
        /// Handles specific <see cref="IStructuredTypeNode"/> assignments (type and contained <see cref="IBasicTypeNode"/> are checked)
        /// </summary>
        /// <param name="node">The <see cref="IStructuredTypeNode"/> containing the <see cref="IFontDescription"/> (with <see cref="INamedStyleFont"/> support).</param>
        /// <param name="bIssueErrors">Wether or not errors should be issued if a lookup fails etc..</param>
        /// <returns>Return <i>true</i> if the case has been handled, e.g. a certain attribute and editortype exists, return <i>false</i> to regularly handle the <see cref="IStructuredTypeNode"/>.</returns>
        protected bool HandleFontDescriptionIf(IStructuredTypeNode node, bool bIssueErrors)
        {
            // The font handler only applies when the structured node carries a non-empty ArrayList
            // value whose first entry is an IFontDescription.
            IStructuredTypeNodeHasValue stnHasValue = node as IStructuredTypeNodeHasValue;
            if (null == stnHasValue)
            {
                return false;
            }
            ArrayList value = stnHasValue.Value as ArrayList;
            if (null == value || value.Count == 0)
            {
                return false;
            }
            IFontDescription font = value[0] as IFontDescription;
            if (null != font && Utilities.NodeHasAttribute(node, CommonAttributes.IECCodeConversionDataType, _currentLanguageModelVersion, "EditorType") && "Font" == ((ITypeNode) node).Attributes.GetAttributeValue("EditorType"))
            {
                // It should be a font with editor type "Font":
                IFontDescription fontToAssign = font;
                INamedStyleFont namedFont = font as INamedStyleFont;
                if (null != namedFont)
                {
                    IVisualizationStyleProvidesFontInfo styleWithFontInfo = GetStyleIfAvailable() as IVisualizationStyleProvidesFontInfo;

                    // A null message means no warning is issued for this font.
                    string stWarnMsg = null;
                    if (null != styleWithFontInfo)
                    {
                        LongWrapper returnCode = new LongWrapper();
                        fontToAssign = styleWithFontInfo.GetFont(namedFont.CanonicalName, namedFont.FontColor, (IFontDescription) namedFont.FallbackValue, returnCode, _createArguments.GlobalContext);
                        // A nonzero return code counts as a failed style lookup. fontToAssign
                        // still keeps whatever GetFont returned.
                        if (returnCode.value != 0)
                        {
                            stWarnMsg = string.Format(StringsVisuGenerated.StyleFontNotFoundNoStyleActive, namedFont.CanonicalName);
                        }
                    }
                    else
                    {
                        // Without a style that provides font info, the named font's fallback value
                        // is used and a warning is prepared.
                        stWarnMsg = string.Format(StringsVisuGenerated.StylFontNotFound, namedFont.CanonicalName);
                        fontToAssign = (IFontDescription) namedFont.FallbackValue;
                    }
                    if (null != stWarnMsg)
                    {
                        if (bIssueErrors)
                        {
                            _createArguments.VisuMessageManager.AddWarning(stWarnMsg, DetermineSourcePosition(node));
                        }
                    }
                }

                // Set font name, size, style and color:
                Debug.Assert(fontToAssign != null, "fontToAssign != null");

                // With fewer than five children nothing is assigned, yet the node still counts as
                // handled and its children are not visited. Child 3 has no case and never gets an
                // assignment here.
                if (((ITypeNode) node).ChildCount >= 5)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        IBasicTypeNode child = ((ITypeNode) node).GetChild(i) as IBasicTypeNode;
                        if (null != child)
                        {
                            object newValue;
                            switch (i)
                            {
                                case 0:
                                    AddAssignment(child, fontToAssign.Name);
                                    break;
                                case 1:
                                    AddAssignment(child, fontToAssign.Size);
                                    break;
                                case 2:
                                    // The font style becomes a flag word cast to ushort.
                                    AddAssignment(child, (ushort) Utilities.FontStyleFlagsFromFontStyle(fontToAssign.Style));
                                    break;
                                case 4:
                                    {
                                        INamedStyleColor method = fontToAssign.Color as INamedStyleColor;
                                        if (null != method)
                                        {
                                            newValue = DetermineNamedColorAssignmentValue(child, method, bIssueErrors);
                                        }
                                        else
                                        {
                                            // A colour that is not a named style colour must be a
                                            // boxed System.Drawing.Color. Any other type throws
                                            // InvalidCastException. ToArgb gives a signed int; for
                                            // example, opaque red (0xFFFF0000) is -65536.
                                            newValue = ((System.Drawing.Color) fontToAssign.Color).ToArgb();
                                        }
                                        AddAssignment(child, newValue);
                                    }
                                    break;
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Handles specific <see cref="IBasicTypeNode"/> assignments (type (and most of the time the editortype) is checked)
        /// </summary>
        /// <param name="node">The <see cref="IStructuredTypeNode"/> containing the gradient color (all colors can be <see cref="INamedStyleColor"/>s).</param>
        /// <param name="bIssueErrors">Wether or not errors should be issued if a lookup fails etc..</param>
        /// <returns>Return <i>true</i> if the case has been handled, e.g. a certain attribute and editortype exists, return <i>false</i> to regularly handle the <see cref="IStructuredTypeNode"/>.</returns>
        protected bool HandleNamedColorForGradient(IStructuredTypeNode node, bool bIssueErrors)
        {
            IStructuredTypeNodeHasValue stnHasValue = node as IStructuredTypeNodeHasValue;
            if (null == stnHasValue)
            {
                return false;
            }
            ArrayList value = stnHasValue.Value as ArrayList;
            if (null == value || value.Count == 0)
            {
                return false;
            }
            // Exactly nine children are required. Any other count leaves the node to regular
            // handling.
            if (null == node || !Utilities.NodeHasAttribute(node, CommonAttributes.IECCodeConversionDataType, _currentLanguageModelVersion, "EditorType") || "GradientColor" != ((ITypeNode) node).Attributes.GetAttributeValue("EditorType") || 9 != ((ITypeNode) node).ChildCount)
            {
                // It should be a gradient color with 9 members
                return false;
            }
            // Assign all members of the gradient color:
            for (int i = 0; i < 9; ++i)
            {
                // Children that are not basic type nodes are skipped, but the gradient still
                // counts as handled.
                IBasicTypeNode child = ((ITypeNode) node).GetChild(i) as IBasicTypeNode;
                if (null != child)
                {
                    // Special case for named colors:
                    if (child.Value is INamedStyleColor)
                    {
                        INamedStyleColor method = child.Value as INamedStyleColor;
                        if (null != method)
                        {
                            object named = DetermineNamedColorAssignmentValue(child, method, bIssueErrors);
                            AddAssignment(child, named);
                        }
                    }
                    else
                    {
                        // default case
                        AddAssignment(child, child.Value);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Handles specific <see cref="IBasicTypeNode"/> assignments (type (and most of the time the editortype) is checked)
        /// </summary>
        /// <param name="node"><see cref="IBasicTypeNode"/> or null.</param>
        /// <returns>Return <i>true</i> if the case has been handled, e.g. a certain attribute and editortype exists, return <i>false</i> to regularly handle the <see cref="IBasicTypeNode"/>.</returns>
        protected bool HandleApplication(IBasicTypeNode node)
        {
            bool enabledApp = false;
            // Only the Name of the INameGuidObject is assigned. A value of any other type returns
            // false, so regular handling assigns it unchanged.
            if (((ITypeNode) node).Attributes.HasAttribute("EditorType") && "Application".Equals(((ITypeNode) node).Attributes.GetAttributeValue("EditorType"))) {
                // It can either be 'Application' or 'Visualization' - both are handled here:
                INameGuidObject method = node.Value as INameGuidObject;
                if (null != method) {
                    AddAssignment(node, method.Name);
                    enabledApp = true;
                }
            }
            return enabledApp;
        }
        /// <summary>
        /// Handles specific <see cref="IBasicTypeNode"/> assignments (type (and most of the time the editortype) is checked)
        /// </summary>
        /// <param name="node"><see cref="IBasicTypeNode"/> or null.</param>
        /// <returns>Return <i>true</i> if the case has been handled, e.g. a certain attribute and editortype exists, return <i>false</i> to regularly handle the <see cref="IBasicTypeNode"/>.</returns>
        protected bool HandleAttachedElementInstance(IBasicTypeNode node)
        {
            bool enabled = false;
            // All three attributes must be present, and the editor type must be
            // AttachedElementInstance.
            if (((ITypeNode)node).Attributes.HasAttribute("AttachedInstanceType") && ((ITypeNode)node).Attributes.HasAttribute("AttachedInstanceVariable") && ((ITypeNode)node).Attributes.HasAttribute("EditorType") && "AttachedElementInstance".Equals(((ITypeNode)node).Attributes.GetAttributeValue("EditorType")))
            {
                // It is a string with type "AttachedInstanceType" with the instance variable name within the attribute "AttachedInstanceVariable":
                string ainstancename = node.Value as string;
                string stTransformedInstance = ((ITypeNode)node).Attributes.GetAttributeValue("AttachedInstanceVariable");
                // An empty or non-string value returns false, so regular handling assigns the
                // empty value.
                if(!string.IsNullOrEmpty(ainstancename))
                { 
                    // With a null dictionary (no cache) the node is treated as handled, with no
                    // assignment and no error.
                    if (_htAllVisualisationElements != null)
                    {
                        // search for the corresponding visualization instance inside the current visualisation:
                        IVisualElementIEC animinstance = null;
                        // The key is the instance name held in the node's value.
                        if (_htAllVisualisationElements.TryGetValue(ainstancename, out animinstance))
                        {
                            // Find the variable with the right name (if any):
                            ITypeNode theCorrespondingTypeNode = null;
                            bool bFound = false;
                            int n = 0;
                            // The target variable is a sibling named by AttachedInstanceVariable.
                            // Top-level nodes search the tree's top-level nodes; others search
                            // their parent's children.
                            if (null == ((ITypeNode) node).Parent)
                            {
                                // It is a top level type node, so we have to iterate over the type node tree members:
                                ITypeNode[] typeNodes = _typeNodeTree.TypeNodes;
                                while (!bFound && n < typeNodes.Length)
                                {
                                    theCorrespondingTypeNode = typeNodes[n];
                                    // Names are compared with ordinal, case-sensitive Equals.
                                    bFound = theCorrespondingTypeNode.Name.Equals(stTransformedInstance);
                                    if (!bFound)
                                    {
                                        n++;
                                    }
                                }
                            }
                            else
                            {
                                // Some arbitrary-level type node - first get its parent:
                                ITypeNode tnParent = ((ITypeNode) node).Parent;

                                // Iterate over its children:
                                int iChildCount = tnParent.ChildCount;
                                while (!bFound && n < iChildCount)
                                {
                                    theCorrespondingTypeNode = tnParent.GetChild(n);
                                    bFound = theCorrespondingTypeNode.Name.Equals(stTransformedInstance);
                                    if (!bFound)
                                    {
                                        n++;
                                    }
                                }
                            }
                            if (bFound)
                            {
                                // Finally add an assignment for the found variable:
                                AddAssignment(theCorrespondingTypeNode, animinstance);
                            }
                            else
                            {
                                // The message names the missing variable and the type of the
                                // current visual element.
                                string stErrorMessage = string.Format(StringsVisuGenerated.AttachedVisualElementMemberNotFound_Error, 
                                    stTransformedInstance, _visualElem.TypeName);
                                _createArguments.VisuMessageManager.AddError(stErrorMessage, DetermineSourcePosition(node));
                            }
                        }
                        else
                        {
                            string stErrorMessage = string.Format(StringsVisuGenerated.AttachedVisualElementInstanceNotFound_Error, ainstancename);
                            _createArguments.VisuMessageManager.AddError(stErrorMessage, DetermineSourcePosition(node));
                        }
                    }

                    enabled = true;
                }
            }
            return enabled;
        }
        #endregion helpers (handle specific <see cref="IBasicTypeNode"/> cases)
        /// <summary>
        /// Determines an <see cref="ITypeNode"/>s source position.
        /// </summary>
        /// <param name="typeNode">The <see cref="ITypeNode"/> in question.</param>
        /// <returns></returns>
        protected long DetermineSourcePosition(ITypeNode typeNode)
        {
            IVisualSourcePosition2 vsp2 = ComponentManagerAccess.VisualSourcePosition2;
            // The element number is cast to short, so positions above 32767 wrap. For example,
            // 40000 becomes -25536.
            vsp2.SetElementNumber((short) _iTopLevelPositionOrID);
            vsp2.SetTypeNodeId(typeNode.IdNumber);
            // Position is read right after both setters, so it reflects this element and this type
            // node.
            IVisualSourcePosition vsp = (IVisualSourcePosition) vsp2;
            return vsp.Position;
        }
        /// <summary>
        /// Provides access to the profiles style if available, otherwise it returns null.
        /// </summary>
        private IVisualizationStyle GetStyleIfAvailable()
        {
            return PELTELOR.ElreVia.VisuGenerated.Utilities.GetStyleIfAvailable(_createArguments);
        }

        /// <summary>
        /// Checks a type node for having a wrong lId and replaces the lId with a new one if necessary.
        /// </summary>
        /// <param name="typeNode"></param>
        /// <param name="stCompletePath"></param>
        /// <param name="lId"></param>
        private void CheckForWrongIds(ITypeNode typeNode, string stCompletePath, ref long lId)
        {
            Debug.Assert(typeNode != null);
            // Both arguments are assumed non-null; only debug builds check this.
            Debug.Assert(stCompletePath != null);

            ITypeNode2 typeNode2 = typeNode as ITypeNode2;
            if (null != typeNode2)
            {
                long lObsoleteId = 0;
                bool bWrongId = false;

                // Only paths listed in s_dictObsoleteAndWrongPaths are compared. A nonzero id that
                // differs from the listed one is treated as outdated. An id of 0 is always
                // recalculated, whatever the path.
                if (0 != lId && s_dictObsoleteAndWrongPaths.ContainsKey(stCompletePath))
                {
                    lObsoleteId = s_dictObsoleteAndWrongPaths[stCompletePath];
                    bWrongId = lId != lObsoleteId;
                }

                // The CRC Id was not set or is outdated, so recalculate it:
                if (lId == 0 || bWrongId)
                {
                    // Recalculating changes the node's own CRCIdNumber, so later reads of the node
                    // see the new id, not just this assignment. Nodes that are not ITypeNode2 keep
                    // the id they came with, even 0.
                    typeNode2.UpdateCRCIdNumber();
                    lId = typeNode.CRCIdNumber;
                }
            }
        }

        /// <summary>
        /// Adds the code to generate an assignment for an <see cref="ITypeNode"/> depending on the value provided by <see cref="IsCollectingInitAssignmentsOnly"/>.
        /// </summary>
        /// <param name="typeNode">The <see cref="ITypeNode"/> to be assigned.</param>
        /// <param name="value">The value to be assigned; depends on the corresponding <see cref="ITypeNode"/> implementation.</param>
        protected void AddAssignment(ITypeNode typeNode, object value)
        {
            // The id may be replaced by CheckForWrongIds before use. Assignments then carry the
            // corrected id, not the node's original one.
            long lId = typeNode.CRCIdNumber;
            string stCompletePath = typeNode.CompletePath;

            CheckForWrongIds(typeNode, stCompletePath, ref lId);

            long lSourcePosition = DetermineSourcePosition(typeNode);

           
            // Only these two modes add anything. Any other AssignmentType value adds nothing.
            switch (_assignmentType)
            {
                case AssignmentType.Initialize:
                    bool expressionAllowed = this.IsExpressionAllowed(typeNode);
                    // Add initialize assignment, provided  lSourceposition
                    Assignment assignment = new Assignment();
                    assignment.Initialize(lId, value, stCompletePath, expressionAllowed, lSourcePosition, typeNode.Type.Name);
                    // ExactType is null when the node has no ExactType attribute.
                    assignment.ExactType = this.GetExactType(typeNode);
                    _initializeAssignments.Add(assignment);
                    return;
                case AssignmentType.Update:
                    AddUpdateAssignmentIfNecessary(typeNode, lId, stCompletePath, value, lSourcePosition);
                    return;
            }
        }

        /// <summary>
        /// Checks if typeNode has attribute ExpressionAllowed.
        /// </summary>
        /// <param name="typeNode">The <see cref="ITypeNode"/> to be assigned.</param>
        protected bool IsExpressionAllowed(ITypeNode typeNode)
        {
            return typeNode.Attributes.HasAttribute("ExpressionAllowed");
        }

        /// <summary>
        /// Gets value of attribute ExactType.
        /// </summary>
        /// <param name="typeNode">The <see cref="ITypeNode"/> to be assigned.</param>
        protected string GetExactType(ITypeNode typeNode)
        {
            string exactType = null;
            if (typeNode.Attributes.HasAttribute("ExactType"))
            {
                exactType = typeNode.Attributes.GetAttributeValue("ExactType");
            }

            return exactType;
        }

        /// <summary>
        /// Is called whenever a type node must traverse its child type nodes (pointer and structured type nodes).
        /// </summary>
        /// <param name="typeNode">The calling type node.</param>
        protected void TraverseChilds(ITypeNode typeNode)
        {
            // The child count is read once before the loop.
            for (int c = typeNode.ChildCount, i = 0; i < c; ++i)
            {
                typeNode.GetChild(i).Accept(this);
            }
        }

        /// <summary>
        /// Collects assignments (<see cref="IAssignment"/> or <see cref="IUpdateAssignment"/>) for initializing or updating members of a Visualization's <see cref="PELTELOR.ElreVia.VisualElem.IVisualElem"/> instance.
        /// </summary>
        /// <param name="typeNodeTree">The <see cref="ITypeNodeTree"/> of a <see cref="IVisualElem"/>.</param>
        /// <param name="iTopLevelPosition"><see cref="TopLevelPosition"/>'s position.</param>
        /// <param name="initializeAssignments">Output parameter. Return the collected (initialize / init) <see cref="IAssignment"/>s.</param>
        /// <param name="updateAssignments">Output parameter. Retunr the collected (update / cycl) <see cref="IUpdateAssignment"/>s.</param>
        /// <exception cref="Exception"/>
        public virtual void CollectAssignments(ITypeNodeTree typeNodeTree, int iTopLevelPosition, out IAssignment[] initializeAssignments, out IUpdateAssignment[] updateAssignments)
        {
            CollectAssignments(typeNodeTree, iTopLevelPosition, out initializeAssignments, out updateAssignments, null);
        }

        /// <summary>
        /// Collects assignments (<see cref="IAssignment"/> or <see cref="IUpdateAssignment"/>) for initializing or updating members of a Visualization's <see cref="PELTELOR.ElreVia.VisualElem.IVisualElem"/> instance.
        /// </summary>
        /// <param name="typeNodeTree">The <see cref="ITypeNodeTree"/> of the <see cref="IVisualElem"/>.</param>
        /// <param name="iTopLevelPosition"><see cref="TopLevelPosition"/>'s position.</param>
        /// <param name="initializeAssignments">Output parameter. Return the collected (initialize / init) <see cref="IAssignment"/>s.</param>
        /// <param name="updateAssignments">Output parameter. Retunr the collected (update / cycl) <see cref="IUpdateAssignment"/>s.</param>
        /// <param name="webVisualizationXmlGenerator">Generator for writing the Web Visualization XML file or <c>null</c>.</param>
        /// <exception cref="Exception"/>
        public virtual void CollectAssignments(ITypeNodeTree typeNodeTree, int iTopLevelPosition, out IAssignment[] initializeAssignments, out IUpdateAssignment[] updateAssignments, IWebVisualizationXmlGenerator2 webVisualizationXmlGenerator)
        {
            // The generator, possibly null, is kept for the dynamic-array delegates reached during
            // this traversal.
            _webVisualizationXmlGenerator = webVisualizationXmlGenerator;

            // Collection over a whole tree reports online expression errors. The parent-node
            // overload sets this to true instead.
            _bIgnoreOnlineExpressionErrors = false;

            // Fresh lists on every call, so one collector can be reused for successive elements,
            // but not by two collections at the same time.
            _initializeAssignments = new List<IAssignment>();
            _updateAssignments = new List<IUpdateAssignment>();

            _iTopLevelPositionOrID = iTopLevelPosition;
            _typeNodeTree = typeNodeTree;

            BeforeCollection();

            foreach (ITypeNode tn in typeNodeTree.TypeNodes)
            {
                // The mode is reset before each top-level node, so an Update mode set by a pointer
                // visit cannot carry over to the next one.
                _assignmentType = AssignmentType.Initialize;
                tn.Accept(this);
            }

            AfterCollection();

            // The results are copied to arrays, so later collections do not change arrays already
            // handed out.
            initializeAssignments = _initializeAssignments.ToArray();
            updateAssignments = _updateAssignments.ToArray();
        }

        /// <summary>
        /// Collects only the initialization assignments. Old method, kept for compatibility reasons.
        /// <seealso cref="CollectAssignments(ITypeNodeTree,int,out IAssignment[],out IUpdateAssignment[])"/>.
        /// </summary>
        /// <param name="typeNodeTree">The <see cref="ITypeNodeTree"/> of a <see cref="IVisualElem"/>.</param>
        /// <param name="iTopLevelPosition"><see cref="TopLevelPosition"/>'s position.</param>
        /// <returns>Return the collection initialization <see cref="IAssignment"/>s.</returns>
        public IAssignment[] CollectAssignments(ITypeNodeTree typeNodeTree, int iTopLevelPosition)
        {
            // Only the init assignments are returned, and the update assignments collected in the
            // same pass are dropped.
            IUpdateAssignment[] uals = null;
            IAssignment[] ias = null;
            CollectAssignments(typeNodeTree, iTopLevelPosition, out ias, out uals);
            return ias;
        }

        /// <summary>
        /// Collect all assignments for initializing and updating a visualisation element instance.
        /// </summary>
        /// <param name="visualisationElement">Must refer to top level visualisation element!</param>
        /// <returns>Return the <see cref="IAssignment"/>s and <see cref="IUpdateAssignment"/>s (depending on what the underlying <see cref="TypeNodeCollector"/> is supposed to do) within a bundle.</returns>
        public IAssignmentsBundle CollectAssignments(IVisualisationElement visualisationElement)
        {
            return CollectAssignments(visualisationElement, null, null);
        }

        /// <summary>
        /// Collect all assignments for initializing and updating a visualisation element instance containing all <see cref="IAssignment"/>s and <see cref="IUpdateAssignment"/>s.
        /// </summary>
        /// <param name="visualisationElement">Must refer to top level visualisation element!</param>
        /// <param name="visualisation">Not null if the visualization is available and if this visualization instance is used, otherwise null.</param>
        /// <param name="visualObject"><see cref="IVisualObject"/> the <see cref="IAssignmentsBundle"/> should be assigned to</param>
        /// <returns>Return the <see cref="IAssignment"/>s and <see cref="IUpdateAssignment"/>s (depending on what the underlying <see cref="TypeNodeCollector"/> is supposed to do) within a bundle.</returns>
        public IAssignmentsBundle CollectAssignments(IVisualisationElement visualisationElement, IVisualisationIEC visualisation, IVisualObject visualObject)
        {
            // No cache is passed, so attached element instances are skipped rather than looked up.
            return CollectAssignments(visualisationElement, visualisation, visualObject, null);
        }

        /// <summary>
        /// Collect all assignments for initializing and updating a visualisation element instance containing all <see cref="IAssignment"/>s and <see cref="IUpdateAssignment"/>s.
        /// </summary>
        /// <param name="visualisationElement">Must refer to top level visualisation element!</param>
        /// <param name="visualisation">Not null, if the visualisation instance is available and if this visualisation instance is used, otherwise null.</param>
        /// <param name="visualObject"><see cref="IVisualObject"/> the <see cref="IAssignmentsBundle"/> should be assigned to.</param>
        /// <param name="htAllVisualisationElements">Passes a cache of all prepared <see cref="IVisualisationElement"/>s for later re-use. Key = unique name (from visualisation) or move path (from profile).</param>
        /// <returns>Return the <see cref="IAssignment"/>s and <see cref="IUpdateAssignment"/>s (depending on what the underlying <see cref="TypeNodeCollector"/> is supposed to do) within a bundle.</returns>
        public IAssignmentsBundle CollectAssignments(IVisualisationElement visualisationElement, IVisualisationIEC visualisation, IVisualObject visualObject, Dictionary<string, IVisualElementIEC> htAllVisualisationElements)
        {
            _visualisation = visualisation;
            _htAllVisualisationElements = htAllVisualisationElements;
            _visualElem = visualisationElement.VisualElem;

            IAssignment[] initAssignments = null;
            IUpdateAssignment[] updateAssignments = null;

            // The element must be a VisualElement; any other implementation throws
            // InvalidCastException. _visualisation, the dictionary and _visualElem must be set
            // before this call, because the traversal reads them.
            CollectAssignments(((VisualElement) visualisationElement).DescriptionTree, visualisationElement.TopLevelPosition, out initAssignments, out updateAssignments);

            return new AssignmentsBundle(initAssignments, updateAssignments);
        }

        /// <summary>
        /// Bundles the two result arrays as given, with no copying.
        /// </summary>
        private class AssignmentsBundle : IAssignmentsBundle
        {
            private IAssignment[] _initializeAssignments;
            private IUpdateAssignment[] _updateAssignments;

            internal AssignmentsBundle(IAssignment[] initializeAssignments, IUpdateAssignment[] updateAssignments)
            {
                _initializeAssignments = initializeAssignments;
                _updateAssignments = updateAssignments;
            }

            #region IAssignmentsBundle Members

            public IAssignment[] InitializeAssignments
            {
                get { return _initializeAssignments; }
            }

            public IUpdateAssignment[] UpdateAssignments
            {
                get { return _updateAssignments; }
            }

            #endregion
        }

        /// <summary>
        /// Collects assignments (<see cref="IAssignment"/>) for initializing members of an arbitrary parent node's <see cref="ITypeNode"/> sub tree.
        /// </summary>
        /// <param name="parentNode">An arbitrary parent <see cref="ITypeNode"/>.</param>
        /// <param name="iTopLevelPosition">position of top level variable (used for compiler messages)</param>
        /// <param name="initializeAssignments">Output parameter. Return the collected (initialize / init) <see cref="IAssignment"/>s.</param>
        /// <param name="updateAssignments">Output parameter. Retunr the collected (update / cycl) <see cref="IUpdateAssignment"/>s.</param>
        /// <exception cref="Exception"/>
        public virtual void CollectAssignments(ITypeNode parentNode, int iTopLevelPosition, out IAssignment[] initializeAssignments, out IUpdateAssignment[] updateAssignments)
        {
            // This overload does not set _typeNodeTree or _webVisualizationXmlGenerator. They keep
            // the values from any earlier tree collection.
            _bIgnoreOnlineExpressionErrors = true;

            _initializeAssignments = new List<IAssignment>();
            _updateAssignments = new List<IUpdateAssignment>();

            // The error position of every message in this pass comes from this value.
            _iTopLevelPositionOrID = iTopLevelPosition;

            BeforeCollection();

            // Only the children are visited, never parentNode itself.
            int childCount = parentNode.ChildCount;
            ITypeNode typeNode = null;
            for (int c = 0; c < childCount; ++c)
            {
                typeNode = parentNode.GetChild(c);
                _assignmentType = AssignmentType.Initialize;
                typeNode.Accept(this);
            }

            AfterCollection();

            initializeAssignments = _initializeAssignments.ToArray();
            updateAssignments = _updateAssignments.ToArray();
        }
        #endregion helpers
        #endregion methods
     }
}
