/*
 * Implements an input action that switches the frame shown by a visualization, in one of two modes
 * chosen by _type. In local mode a frame element of the owning visualization is set to a fixed
 * index through a pointer to the parent visualization's function block. In global mode the frame
 * manager switches to a visualization given by name (a quoted literal or an expression) and an
 * index expression. Load fills a FrameSelectionControl and Save copies its values back. The
 * declaration methods declare the pointer or frame-manager variable that GenerateSTCode then uses.
 * Execute performs the same switch at run time, using the variables built by GetVariables.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.Utilities;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using System.Collections;
using PELTELOR.ElreVia.VisualObject;
using System.Text;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// Input-Action to change the displayed frame
    /// </summary>
    [TypeGuid("{4DF7DF60-C933-4318-97D1-72BCD264F510}")]
    [StorageVersionAttribute("3.3.0.0")]
    public class FrameSelectionChangeInputAction : GenericObject2, IInputActionHasDeclaration, IInputActionHasDeclaration2, IInputAction, IFindReplace,
        IInputActionHasCodeOncePerVisualization, IIntegratedVisuInputAction, IInputActionHasDeclaration3, IInputAction2, IInputAction3, IInputAction4
    {
        /// <summary>
        /// Name of member variable pointing to parent visu
        /// </summary>
        private const string VISUMEMBERVAR = "m_pParentVisu";

        /// <summary>
        /// Name of variable pointing to parent visu
        /// </summary>
        private const string VISUPARENTVAR = "pParentVisu";

        /// <summary>
        /// Default name of the frame-manager variable in global mode; GenerateDeclarationSnippet
        /// declares it and GetGlobalSelectionCode uses it unless the generation data supplies a
        /// declared variable name.
        /// </summary>
        private const string FRAMEMANTEMPVAR = "locframes";

        private const sbyte INDEX_ASSIGN = 0;

        private const sbyte INDEX_INDEX = 1;

        /// <summary>
        /// Local-mode configuration holding the frame element guid and the index. The default
        /// constructor leaves it null, and code generation and ToString use it only when it is
        /// non-null and Valid.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Value)]
        [DefaultSerialization("Selection")]
        [StorageVersionAttribute("3.3.0.0")]
        private SelectedFrameInfo _selection;

        /// <summary>
        /// Selects local or global behaviour. Nearly every generating and executing method branches
        /// on it, some testing for Locally and others for Globally.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Value)]
        [DefaultSerialization("SelType")]
        [StorageVersionAttribute("3.3.0.0")]
        private FrameSelectionConfigurationType _type;

        /// <summary>
        /// Global-mode configuration, created here so that global-mode members can dereference it
        /// even on an instance built by the default constructor.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Value)]
        [DefaultSerialization("GlobSel")]
        [StorageVersionAttribute("3.3.0.0")]
        private GlobalFrameSelection _globalSelection = new GlobalFrameSelection();


        /// <summary>
        /// Creates a new instance of the <c>FrameSelectionChangeInputAction</c> class.
        /// </summary>
        public FrameSelectionChangeInputAction()
            : base()
        {
        }

        /// <summary>
        /// Creates a new instance of the <c>FrameSelectionChangeInputAction</c> class.
        /// </summary>
        /// <param name="type">The type of the frame selection</param>
        /// <param name="localConfiguration">The configuration of the local frame selection type</param>
        /// <param name="globalConfiguration">The configuration of the global frame selection type</param>
        public FrameSelectionChangeInputAction(FrameSelectionConfigurationType type, ILocalFrameSelectionChange localConfiguration, IGlobalFrameSelectionChange globalConfiguration) :
            base()
        {
            // Replaces the initializer's instance, so a global configuration passed in is copied
            // into a fresh object rather than stored by reference.
            _globalSelection = new GlobalFrameSelection();
            _type = type;
            // A local configuration is copied only when supplied; without one, _selection stays
            // null and local code generation returns an empty string.
            if (null != localConfiguration)
            {
                _selection = new SelectedFrameInfo();
                _selection.FrameElement = localConfiguration.FrameElement;
                _selection.SelectedIndex = localConfiguration.SelectedIndex;
            }
            if (null != globalConfiguration)
            {
                // The global values are copied field by field through the properties, so later
                // changes to globalConfiguration do not reach this action.
                _globalSelection.Type = globalConfiguration.Type;
                _globalSelection.AssignDirectly = globalConfiguration.AssignDirectly;
                _globalSelection.AssignExpression = globalConfiguration.AssignExpression;
                _globalSelection.IndexExpression = globalConfiguration.IndexExpression;
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // In global mode the text is "name, index". For example, Directly with the name Main
            // and the index expression 2 gives "'Main', 2". An assignType other than Directly or
            // Expression leaves the name part empty.
            if (_type == FrameSelectionConfigurationType.Globally)
            {
                String stName = string.Empty;
                switch (_globalSelection.assignType)
                {
                    case AssignType.Directly:
                        stName = String.Format("'{0}'", _globalSelection.stAssignDirectly);
                        break;
                    case AssignType.Expression:
                        stName = _globalSelection.stAssignExpression;
                        break;
                }
                return String.Format("{0}, {1}", stName, _globalSelection.stIndexExpression);
            }
            else
            {
                // In local mode only the selected index is shown, and only for a valid selection;
                // every other case falls through to an empty string.
                if (_selection != null && _selection.Valid)
                {
                    return String.Format("{0}", _selection.selectedindex);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Creates code for executing this input action
        /// </summary>
        /// <param name="data">Data required for code generation</param>
        /// <returns>The IEC code generated for the element</returns>
        public string GenerateSTCode(IInputCodeGenerationData data)
        {
            // Local mode needs the guid of the object that owns the element, to look up the frame
            // element inside it.
            if (FrameSelectionConfigurationType.Locally == _type)
            {
                // The owning object from IInputCodeGenerationData5 is preferred, then the
                // element's OwningObjectGuid; with neither available no code can be produced.
                IInputCodeGenerationData5 data5 = data as IInputCodeGenerationData5;
                Guid gdOwningObject;
                if (null != data5)
                {
                    gdOwningObject = data5.OwningObject;
                }
                else if (null != data.Element)
                {
                    gdOwningObject = data.Element.OwningObjectGuid;
                }
                else
                {
                    throw new InvalidOperationException("The code generation for the frame selection is not possible with the given arguments");
                }
                // The cast yields null when data lacks IInputCodeGenerationData2, and
                // GetLocalSelectionCode then falls back to its default variable names.
                return GetLocalSelectionCode(gdOwningObject, data as IInputCodeGenerationData2);
            }
            else
            {
                return GetGlobalSelectionCode(data);
            }
        }

        /// <summary>
        /// Loads this IPropertyEditorControl with the data of this instance.
        /// </summary>
        /// <param name="control">The control to use to display this instance.</param>
        /// <param name="elem">The element which contains this action.</param>
        public void Load(Control control, IVisualElem elem)
        {
            // elem is checked here because the overload below needs its OwningObjectGuid; the
            // primary project handle is used for the intellisense setup.
            if (null == elem)
            {
                throw new ArgumentNullException("elem");
            }
            Load(control, Core.SystemInstances.Engine.Projects.PrimaryProject.Handle, elem.OwningObjectGuid, elem);

        }

        /// <summary>
        /// Save the data of the IPropertyEditorControl in this instance.
        /// </summary>
        /// <param name="control">Control to save data from.</param>
        public void Save(Control control)
        {
            // Only a FrameSelectionControl can be read; any other control is rejected before the
            // cast.
            if (null == control)
            {
                throw new ArgumentNullException("control");
            }
            if (!(control is FrameSelectionControl))
            {
                throw new ArgumentException("control");
            }
            FrameSelectionControl setting = (FrameSelectionControl)control;
            // The control's selection object is taken over as is, not copied.
            _selection = setting.LocalSelection.Selection;
            _globalSelection.stAssignDirectly = setting.GlobalSelection.AssignDirectlyValue;
            _globalSelection.stAssignDirectlyOld = null;
            _globalSelection.stAssignExpression = setting.GlobalSelection.AssignExpressionValue;
            _globalSelection.stIndexExpression = setting.GlobalSelection.AssignIndexValue;
            _globalSelection.assignType = setting.GlobalSelection.AssignType;
            _type = setting.ConfigurationType;
        }

        /// <summary>
        /// Serach for a framelement by guid
        /// </summary>
        /// <param name="gElem">The guid of the framelement</param>
        /// <param name="gObject">The guid of the object containing the element</param>
        /// <returns>The frame element or null, if the element could not be found</returns>
        private IVisualElem FindFrameElementByGuid(Guid gElem, Guid gObject)
        {
            // Find the object used to find the elements
            IEnumerable AllElements = GetElementsByObjectGuid(gObject, false);
            // The lookup runs with bThrowIfNotFound false, so an owning object that cannot be
            // found yields null instead of an exception.
            if (null == AllElements)
            {
                return null;
            }

            // Try to find the specified frame
            foreach (IVisualElem Elem in AllElements)
            {
                if (Elem.Identification == gElem)
                {
                    return Elem;
                }
            }
            return null;
        }

        /// <summary>
        /// Get an enumeration of all elements belonging to the object specified by the given guid
        /// </summary>
        /// <param name="gObject">The objects guid</param>
        /// <returns>All visu's elements</returns>
        private IEnumerable GetElementsByObjectGuid(Guid gObject)
        {
            // The throwing variant, used by Load, where a missing owning object is an error.
            return GetElementsByObjectGuid(gObject, true);
        }

        /// <summary>
        /// Get an enumeration of all elements belonging to the object specified by the given guid
        /// </summary>
        /// <param name="gObject">The objects guid</param>
        /// <param name="bThrowIfNotFound">Throw an exception if the element cannot be found</param>
        /// <returns>All visu's elements</returns>
        private IEnumerable GetElementsByObjectGuid(Guid gObject, bool bThrowIfNotFound)
        {
            // The stub is searched across all open projects, not only the primary one.
            IMetaObjectStub stub = Utilities.FindMetaObjectStubInAllProjects(gObject);
            if (null == stub)
            {
                if (bThrowIfNotFound)
                {
                    throw new ArgumentException("Cannot find visual object", "gObject");
                }
                return null;
            }
            // The object is opened for reading, and its payload is cast to IVisualObject; the cast
            // throws if the object is of another kind.
            IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(stub.ProjectHandle, stub.ObjectGuid);
            Debug.Assert(null != metaObj);
            IVisualObject finder = (IVisualObject)metaObj.Object;
            Debug.Assert(null != finder);

            // Returns a flat element list where possible, so nested elements such as frames inside
            // groups are found by the searches above.
            return InputUtilities.GetElementListFlatIfPossible(finder);
        }

        /// <summary>
        /// Generate necessary declarations
        /// </summary>
        /// <param name="elem">The element having this action</param>
        /// <returns>The generated code snippet</returns>
        public string GenerateDeclarationSnippet(IVisualElem elem)
        {
            if (FrameSelectionConfigurationType.Locally == _type)
            {
                IMetaObjectStub stub = Utilities.FindMetaObjectStubInAllProjects(elem.OwningObjectGuid);
                StringBuilder st = new StringBuilder();
                if (null != stub)
                {
                    st.Append("{implicit on}\r\n");
                    st.AppendFormat("{0} : POINTER TO {1};", VISUPARENTVAR, stub.Name + Constants.VISU_FB_EXTENSION);
                    st.Append("{implicit off}\r\n");
                }
                return st.ToString();
            }
            else
            {
                // Global mode declares the frame-manager variable with the library's frame-manager
                // interface type.
                ILibraryIdentifiers libids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                Debug.Assert(null != libids);
                return string.Format("{0} : {1};", FRAMEMANTEMPVAR, libids.IFrameManager);
            }

        }

        /// <summary>
        /// Create a list of variables which should be declared. Usually instance variables defined by this act
        /// </summary>
        /// <param name="elem">The visual element containing this action</param>
        /// <returns>The variables to declare</returns>
        public IVariableToDeclare[] GetVariablesToDeclare(IVisualElem elem)
        {
            // Delegates to the IInputActionHasDeclaration3 overload with -1 as the project handle;
            // that overload resolves the owning object by guid only.
            return GetVariablesToDeclare(-1, elem.OwningObjectGuid, elem);
        }

        /// <summary>
        /// Retrieves the splitted values of the action
        /// </summary>
        /// <returns>Splitted values of the action</returns>
        public SearchableTextBlock[] GetSearchableTextBlocks()
        {
            // iValue becomes the second PositionIds entry: 0 for the direct name, 1 for the name
            // expression and 2 for the index expression. These are the ids that Replace switches
            // on.
            int iValue = 0;
            if (_type == FrameSelectionConfigurationType.Globally)
            {
                // Block 0 carries whichever name source is active, and block 1 carries the index
                // expression; block 0 stays null for any other assignType.
                SearchableTextBlock[] blocks = new SearchableTextBlock[2];
                String stVal;

                switch (_globalSelection.assignType)
                {
                    case AssignType.Directly:
                        blocks[0] = new SearchableTextBlock();
                        // An empty value is stored as a single space, so the block still has text.
                        blocks[0].Text = _globalSelection.stAssignDirectly.Length > 0 ? _globalSelection.stAssignDirectly : " ";
                        blocks[0].PositionIds = new long[] { -1L, iValue };
                        blocks[0].PositionOffsets = new int[2];
                        break;
                    case AssignType.Expression:
                        iValue = 1;
                        blocks[0] = new SearchableTextBlock();
                        blocks[0].Text = _globalSelection.stAssignExpression.Length > 0 ? _globalSelection.stAssignExpression : " ";
                        blocks[0].PositionIds = new long[] { -1L, iValue };
                        blocks[0].PositionOffsets = new int[2];
                        break;
                }

                iValue = 2;
                stVal = _globalSelection.stIndexExpression;
                blocks[1] = new SearchableTextBlock();
                blocks[1].Text = stVal.Length > 0 ? stVal : " ";
                blocks[1].PositionIds = new long[] { -1L, iValue };
                blocks[1].PositionOffsets = new int[2];

                return blocks;
            }
            // Local mode has no editable text, so find and replace sees nothing in it.
            return new SearchableTextBlock[0];
        }

        /// <summary>
        /// Replaces string
        /// </summary>
        /// <param name="nPosition">Position as yielded by GetSearchableTextBlocks</param>
        /// <param name="nLength">Length of string to replace(inside one searchable block). May exceed string length.</param>
        /// <param name="stReplacement">Replacement for string at given position</param>
        public void Replace(long nPosition, int nLength, string stReplacement)
        {
            long NameId;
            short sPosition;

            // The combined position is split into the block id set by GetSearchableTextBlocks and
            // the character offset inside that block.
            PositionHelper.SplitPosition(nPosition, out NameId, out sPosition);

            // Only the low six bits select the field; for example, an id of 2 masks to 2 and picks
            // the index expression.
            int nNameId = ((int)NameId) & 0x3f;

            String updated = String.Empty;

            // Any other id leaves updated empty, and nothing is written back by the second switch.
            switch (nNameId)
            {
                case 0:
                    updated = _globalSelection.stAssignDirectly;
                    break;
                case 1:
                    updated = _globalSelection.stAssignExpression;
                    break;
                case 2:
                    updated = _globalSelection.stIndexExpression;
                    break;
            }

            // The removal length is clamped to the characters left after the offset. For example,
            // "abcdef" with offset 2, length 10 and replacement "X" removes min(10, 4) = 4
            // characters, leaving "ab", and the insert then gives "abX".
            updated = updated.Remove(sPosition, Math.Min(nLength, updated.Length - sPosition));
            updated = updated.Insert(sPosition, stReplacement);

            // The edited text goes back to the same field it was read from.
            switch (nNameId)
            {
                case 0:
                    _globalSelection.stAssignDirectly = updated;
                    break;
                case 1:
                    _globalSelection.stAssignExpression = updated;
                    break;
                case 2:
                    _globalSelection.stIndexExpression = updated;
                    break;
            }
        }

        #region Privates
        /// <summary>
        /// Builds the local-mode IEC code that sets the selected index on the chosen frame element
        /// through the parent visualization pointer.
        /// </summary>
        private string GetLocalSelectionCode(Guid gdOwningObject, IInputCodeGenerationData2 data)
        {
            // A missing or invalid selection produces no code at all.
            if (_selection != null && _selection.Valid)
            {
                ILibraryIdentifiers libids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                Debug.Assert(null != libids);
                IVisualElem framegroup = FindFrameElementByGuid(_selection.guidFrameElement, gdOwningObject);
                if (framegroup != null)
                {
                    string parentVisuVariable = VISUPARENTVAR;
                    string visuMemberVariable = VISUMEMBERVAR;
                    string clientDataVariable = "pClientData";
                    // With generation data, the names come from it. The asserts expect exactly one
                    // declared variable: the pointer that GetVariablesToDeclare requests.
                    if (null != data)
                    {
                        Debug.Assert(data.DeclaredVariables.Length == 1);
                        Debug.Assert(data.DeclaredVariables[0].Count == 1);
                        parentVisuVariable = data.DeclaredVariables[0].VariableNames[0];
                        visuMemberVariable = data.SpecialVariables.ParentVisuVariable;
                        clientDataVariable = data.SpecialVariables.ClientDataVariable;
                    }

                    StringBuilder builder = new StringBuilder(400);
                    // Singleton code is the default. It is produced when data is null or lacks
                    // IInputCodeGenerationData3, or when that interface asks for it.
                    Boolean IsSingleton = !(data is IInputCodeGenerationData3) || ((IInputCodeGenerationData3)data).GenerateSingletonCode;
                    if (IsSingleton)
                    {
                        // If the library version identifier variable is not defined, the compiler
                        // shows a warning and skips the call in the ELSE branch. The guard is
                        // closed by the END_IF below.
                        builder.AppendLine("{IF NOT defined(variable:" + libids.VersionIdentifiers.VisuElemFct_3_0_2_1 + ")}");
                        string warnTxt = Strings.OldLibraryVersionWithVersion_Pattern;
                        warnTxt = string.Format(warnTxt, "VisuElems.library", "3.0.2.1");
                        builder.AppendLine("{warning '" + warnTxt + "' show_compile}");
                        builder.AppendLine("{ELSE}");
                    }
                    // Example output: pParentVisu := m_pParentVisu; followed by
                    // pParentVisu^.Frame1.SETVISUINDEX(pClientData, 3); for a frame instance named
                    // Frame1 and index 3.
                    builder.AppendFormat("{0} := {1};\r\n", parentVisuVariable, visuMemberVariable);
                    builder.AppendFormat("{0}^.{1}.{2}({3}, {4});\r\n", parentVisuVariable, framegroup.InstanceName, "SETVISUINDEX", clientDataVariable, _selection.selectedindex);
                    if (IsSingleton)
                    {
                        builder.AppendLine("{END_IF}");
                    }
                    return builder.ToString();
                }
                else
                {
                    return string.Format("{{warning '{0}'}}", Strings.InvalidFrameElementSelected_Warning);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds the global-mode code, which fetches the frame manager and calls SwitchToVisu with
        /// the name and the index expression.
        /// </summary>
        private string GetGlobalSelectionCode(IInputCodeGenerationData data)
        {
            StringBuilder builder = new StringBuilder(400);
            // The direct name is chosen by compiler version rather than read straight from
            // stAssignDirectly.
            string stDirectly = CompilerVersionDependentGlobalAssignDirectly;
            if (_globalSelection.stIndexExpression == null || _globalSelection.stIndexExpression.Trim().Length == 0
                || ((_globalSelection.assignType == AssignType.Directly && (stDirectly == null || stDirectly.Trim().Length == 0)))
                    || (_globalSelection.assignType == AssignType.Expression && (_globalSelection.stAssignExpression == null || _globalSelection.stAssignExpression.Trim().Length == 0)))
            {
                builder.AppendFormat("{{warning '{0}'}}", Strings.InvalidFrameSelectionConfig_Warning);
            }
            else
            {
                // Get frame mgr
                string frameManager = FRAMEMANTEMPVAR;
                string clientDataVariable = "pClientData";
                ILibraryIdentifiers libids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                Debug.Assert(null != libids);
                // When the data declares the frame-manager variable, its name replaces the
                // default; the asserts expect exactly one declared variable.
                if (data is IInputCodeGenerationData2)
                {
                    IInputCodeGenerationData2 data2 = (IInputCodeGenerationData2)data;
                    Debug.Assert(data2.DeclaredVariables.Length == 1);
                    Debug.Assert(data2.DeclaredVariables[0].Count == 1);
                    frameManager = data2.DeclaredVariables[0].VariableNames[0];
                    clientDataVariable = data2.SpecialVariables.ClientDataVariable;
                }
                // The frame manager is re-fetched from the visualization manager interface each
                // time the code runs, before it is used.
                builder.AppendFormat("{0} := {1}.GetFrameManager();\r\n", frameManager, libids.VisuManagerItf);

                string stAssign = string.Empty;
                switch (_globalSelection.assignType)
                {
                    case AssignType.Directly:
                        // A direct name is emitted as a string literal; for example, Main becomes
                        // 'Main'.
                        stAssign = String.Format("'{0}'", stDirectly);
                        break;
                    case AssignType.Expression:
                        stAssign = _globalSelection.stAssignExpression;
                        break;
                }


                // Example output: locframes.SwitchToVisu('Main', pClientData, 2); where the index
                // expression is inserted verbatim.
                builder.AppendFormat("{0}.SwitchToVisu({1}, {2}, {3});\r\n", frameManager, stAssign, clientDataVariable, _globalSelection.stIndexExpression);
            }
            return builder.ToString();
        }

        /// <summary>
        /// A filter to substitute the AssignDirectly property according to the compiler version in use
        /// </summary>
        private String CompilerVersionDependentGlobalAssignDirectly
        {
            get
            {
                // Selects the direct visualization name that matches the compiler version in use.
                Version version = (Version)CompilerVersionManager.CompilerVersionToUse();
                if (version < new Version(3, 3, 0, 0) ||
                    (_globalSelection.stAssignDirectly == String.Empty && !String.IsNullOrEmpty(_globalSelection.stAssignDirectlyOld)))
                {
                    return _globalSelection.stAssignDirectlyOld != null ? _globalSelection.stAssignDirectlyOld : String.Empty;
                }
                return _globalSelection.stAssignDirectly;
            }
        }

        #endregion

        #region IInputActionHasCodeOncePerVisualization Members

        /// <summary>
        /// Create code which should be executed once per instance of visualization in visu's task
        /// </summary>
        /// <returns>generated code</returns>
        public string GenerateSTCodeOncePerVisu()
        {
            // Emits only the library-version guard with its compile warning and no ELSE branch, so
            // a visualization instance gets the warning once even when its actions emit no
            // singleton guard.
            ILibraryIdentifiers libids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
            Debug.Assert(null != libids);

            StringBuilder builder = new StringBuilder(200);
            builder.AppendLine("{IF NOT defined(variable:" + libids.VersionIdentifiers.VisuElemFct_3_0_2_1 + ")}");
            string warnTxt = Strings.OldLibraryVersionWithVersion_Pattern;
            warnTxt = string.Format(warnTxt, "VisuElems.library", "3.0.2.1");
            builder.AppendLine("{warning '" + warnTxt + "' show_compile}");
            builder.AppendLine("{END_IF}");
            return builder.ToString();
        }

        #endregion

        #region IIntegratedVisuInputAction Members

        /// <summary>
        /// Initialize this integrated visu action with the necessary data
        /// </summary>
        /// <param name="visualElem">The visual element containing this action</param>
        /// <param name="variablePreprocessor">Helper used to transform input variables</param>
        /// <param name="guidApplication">Application guid</param>
        public void Initialize(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
        {
        }

        /// <summary>
        /// The action is offered without restriction, and Message gives no explanation text.
        /// </summary>
        public IIntegratedVisuInputActionAvailability Available
        {
            get { return IIntegratedVisuInputActionAvailability.Always; }
        }

        public string Message
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Get all variables used by this input action
        /// </summary>
        /// <param name="visualElem">The visual element containing this action</param>
        /// <param name="variablePreprocessor">Helper used to transform input variables</param>
        /// <param name="guidApplication">Application guid</param>
        /// <returns>The visu elements input variables</returns>
        public IInputVariable[] GetVariables(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
        {
            // Local mode returns null. Global mode returns two variables in fixed order, the
            // visualization name as a string at index 0 and the index as an integer at index 1,
            // which Execute reads by position.
            IInputVariable[] variables = null;
            if (FrameSelectionConfigurationType.Globally == _type)
            {
                variables = new IInputVariable[2];
                String stVal = null;

                if (AssignType.Directly == _globalSelection.assignType)
                {
                    // As in code generation, a direct name is quoted so it is evaluated as a
                    // string literal.
                    stVal = String.Format("'{0}'", _globalSelection.stAssignDirectly);
                }
                else
                {
                    stVal = _globalSelection.stAssignExpression;
                }
                variables[0] = new InputVariable(stVal, InputVariableType.StdLengthStringType, variablePreprocessor);
                variables[1] = new InputVariable(_globalSelection.stIndexExpression, InputVariableType.AnyIntType, variablePreprocessor);
            }
            return variables;
        }

        /// <summary>
        /// Do a final check (possibly an online check) of the variables
        /// </summary>
        /// <param name="variables">The variables to use</param>
        /// <param name="variablePreprocessor">Preprocessor used to transform some input variable</param>
        /// <returns>True if the check found errors</returns>
        public bool FinalCheckHasErrors(IInputVariable[] variables, IVariablePreprocessor variablePreprocessor)
        {
            // No extra check is done, so the variables returned by GetVariables are always
            // accepted.
            return false;
        }

        /// <summary>
        /// Execute the input action within the given arguments
        /// </summary>
        /// <param name="arguments">arguments for execution</param>
        /// <param name="variables">the input variables for use</param>
        /// <param name="variablePreprocessor">preprocessor used to transform some input variable</param>
        /// <param name="onlineManager">Manager for data exchange with plc</param>
        public void Execute(IIntegratedVisuInputActionExecuteArguments arguments, IInputVariable[] variables, IVariablePreprocessor variablePreprocessor, IIntegratedVisuOnlineManager onlineManager)
        {
            // Local execution needs a visualization that gives access to its frame instances;
            // otherwise an IntegratedVisuInputActionException is thrown.
            if (FrameSelectionConfigurationType.Locally == _type)
            {
                if (arguments.Visualisation is IVisualisationIECFrameAccess)
                {
                    IVisualisationIECFrameAccess visualisation = (IVisualisationIECFrameAccess)arguments.Visualisation;

                    // A null selection is treated the same as a frame that cannot be found.
                    IFrameElementBase frameInstance = null != _selection ? visualisation.FindFrameInstance(_selection.guidFrameElement) : null;
                    if (null == frameInstance)
                    {
                        throw new IntegratedVisuInputActionException(Strings.FrameNotFound_Error);
                    }
                    else
                    {
                        // The stored index is cast to short before being set on the frame instance
                        // for the calling client.
                        frameInstance.SetVisuIndex(arguments.ClientData, (short)_selection.selectedindex, arguments.GeneratedVisualizationInstance.GlobalContext);
                    }
                }
                else
                {
                    throw new IntegratedVisuInputActionException(Strings.NoIVisualisationIECFrameAccess_Error);
                }
            }
            else
            {
                // Global execution reads the online values of the variables from GetVariables. The
                // name must be a string, or the cast throws, and Convert.ToInt16 throws
                // OverflowException for an index outside -32768 to 32767.
                ConvertedIECCode.IGlobalContext context = arguments.GeneratedVisualizationInstance.GlobalContext;
                IFrameManagerBase frameManager = arguments.GeneratedVisualizationInstance.VisuManager.GetFrameManagerBase(context);
                String stName = (String)variables[0].OnlineVarRef.Value;
                Int16 sIndex = Convert.ToInt16(variables[1].OnlineVarRef.Value);
                frameManager.SwitchToVisu(stName, arguments.ClientData, sIndex, context);
            }
        }

        #endregion

        #region IInputActionHasDeclaration2 Members

        /// <summary>
        /// Loads this IPropertyEditorControl with the data of this instance.
        /// </summary>
        /// <param name="control">The control to use to display this instance.</param>
        /// <param name="nProjectHandle">The project handle of the project containing the calling object</param>
        /// <param name="gdOwningObject">The object's guid which contains the calling element</param>
        /// <param name="elem">The element which contains this action.</param>
        public void Load(Control control, int nProjectHandle, Guid gdOwningObject, IVisualElem elem)
        {
            // Validates the control exactly as Save does, since both read and write
            // FrameSelectionControl members.
            if (null == control)
            {
                throw new ArgumentNullException("control");
            }
            if (!(control is FrameSelectionControl))
            {
                throw new ArgumentException("control");
            }
            FrameSelectionControl setting = (FrameSelectionControl)control;
            // The throwing lookup is used, so an unknown owning object raises ArgumentException
            // before the control is touched.
            IEnumerable flat = GetElementsByObjectGuid(gdOwningObject);
            List<IVisualElem> elems = new List<IVisualElem>();
            // Only elements reporting IsFrame are offered as choices for the local selection.
            foreach (IVisualElem el in flat)
            {
                if (el.IsFrame)
                {
                    elems.Add(el);
                }
            }
            setting.LocalSelection.FrameElements = elems.ToArray();
            // The control receives the same selection object, which Save later takes back.
            setting.LocalSelection.Selection = _selection;
            setting.GlobalSelection.AssignDirectlyValue = _globalSelection.stAssignDirectly;
            setting.GlobalSelection.AssignExpressionValue = _globalSelection.stAssignExpression;
            setting.GlobalSelection.AssignIndexValue = _globalSelection.stIndexExpression;
            setting.GlobalSelection.AssignType = _globalSelection.assignType;
            setting.ConfigurationType = _type;
            setting.CallingObject = gdOwningObject;
            // Intellisense is initialized last, after all values and the calling object have been
            // set on the control.
            setting.InitializeIntellisense(nProjectHandle, gdOwningObject);
        }

        #endregion

        #region IInputActionHasDeclaration3 Members

        /// <summary>
        /// No element instance is needed, because the code reaches the frame through the parent
        /// visualization pointer or the frame manager.
        /// </summary>
        public bool RequiresElementInstance
        {
            get { return false; }
        }

        public string LocalizedName
        {
            get { return Strings.FrameSelectionInput_Name; }
        }

        /// <summary>
        /// Local mode requests a pointer to the owning visualization's function block, or POINTER
        /// TO BYTE when the owning object cannot be found. Global mode requests one frame-manager
        /// interface variable. The code generators expect exactly one declared variable.
        /// </summary>
        public IVariableToDeclare[] GetVariablesToDeclare(int nProjectHandle, Guid gdOwningObject, IVisualElem optionalElem)
        {
            if (FrameSelectionConfigurationType.Locally == _type)
            {
                IMetaObjectStub stub = Utilities.FindMetaObjectStubInAllProjects(gdOwningObject);
                return (new IVariableToDeclare[]
                    { new InputVariableToDeclare(String.Format("POINTER TO {0}",
                            null != stub ? stub.Name + Constants.VISU_FB_EXTENSION : "BYTE")) });
            }
            else
            {
                ILibraryIdentifiers libids = LibraryIdentifiersFactory.CreateLibraryIdentifiers();
                Debug.Assert(null != libids);

                return (new IVariableToDeclare[]
                    { new InputVariableToDeclare(libids.IFrameManager)});
            }
        }

        #endregion
       
        #region IInputAction4 Members

        /// <summary>
        /// Only global mode exposes editable ST snippets: tag 1 for the name expression and tag 2
        /// for the index expression, matching SetSnippetValue.
        /// </summary>
        public IEnumerable<IInputCodeSnippet> STSnippets
        {
            get
            {
                if (_type == FrameSelectionConfigurationType.Globally)
                {
                    return new IInputCodeSnippet[] {
                        new InputCodeSnippet(_globalSelection.AssignExpression, 1, false), 
                        new InputCodeSnippet(_globalSelection.IndexExpression, 2, false)
                    };
                }
                else return new IInputCodeSnippet[0];
            }
        }

        /// <summary>
        /// Writes a snippet back by its tag; it returns false in local mode or for any tag other
        /// than 1 or 2.
        /// </summary>
        public bool SetSnippetValue(String stSnippet, Byte btTag)
        {
            if (_type == FrameSelectionConfigurationType.Globally)
            {
                if (btTag == 1)
                {
                    _globalSelection.AssignExpression = stSnippet;
                    return true;
                }
                else if (btTag == 2)
                {
                    _globalSelection.IndexExpression = stSnippet;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Generate the configuration data xml snippet
        /// </summary>
        /// <param name="visualElem">The element holding this action</param>
        /// <param name="xmlGenerator">Generator dealing with IEC constructs</param>
        /// <param name="xmlwriter">The xmlwriter to add information to the configuration xml</param>
        public ICollection<string> AppendConfigurationXmlSnippet(IVisualElem visualElem, IWebVisualizationXmlGenerator xmlGenerator, XmlTextWriter xmlwriter)
        {
            // The configuration type is written first in both modes, before the mode-specific
            // elements.
            xmlwriter.WriteElementString("ConfigurationType", _type.ToString());
            if (FrameSelectionConfigurationType.Globally == _type)
            {
                String stValue = null;
                // A direct name is quoted as a literal. An expression is normalized by the
                // generator when it supports IWebVisualizationXmlGenerator2 and is otherwise
                // passed through unchanged.
                if (AssignType.Directly == _globalSelection.assignType)
                {
                    stValue = String.Format("'{0}'", _globalSelection.stAssignDirectly);
                }
                else
                {
                    stValue = _globalSelection.stAssignExpression;

                    IWebVisualizationXmlGenerator2 generator2 = xmlGenerator as IWebVisualizationXmlGenerator2;
                    if (null != generator2)
                    {
                        stValue = generator2.AddNormalizedComplexVariable(stValue);
                    }
                }
                // The name and the index are written as RPN under the Assign and Index tags; an
                // empty value writes no element.
                AppendRpn(xmlGenerator, xmlwriter, "Assign", stValue);
                AppendRpn(xmlGenerator, xmlwriter, "Index", _globalSelection.stIndexExpression);
            }
            else
            {
                // For local mode the guid and index are written whenever a selection exists,
                // without checking Valid.
                if (null != _selection)
                {
                    xmlwriter.WriteElementString("FrameElement", _selection.guidFrameElement.ToString());
                    xmlwriter.WriteElementString("Index", System.Xml.XmlConvert.ToString(_selection.selectedindex));
                }
            }
            return null;
        }

        /// <summary>
        /// Writes an expression as an element that holds its RPN snippets in the order the
        /// generator returns them.
        /// </summary>
        private void AppendRpn(IWebVisualizationXmlGenerator xmlGenerator, XmlTextWriter xmlwriter, String stTag, String stExpression)
        {
            // An empty or null expression is skipped entirely, so no empty element is written.
            if (!string.IsNullOrEmpty(stExpression))
            {
                xmlwriter.WriteStartElement(stTag);
                ICollection<IXmlSnippet> snippets = xmlGenerator.GetRPN(stExpression);
                foreach (IXmlSnippet snippet in snippets)
                {
                    snippet.AppendXmlSnippet(xmlwriter);
                }
                xmlwriter.WriteEndElement();
            }
        }
        #endregion
    }
}
