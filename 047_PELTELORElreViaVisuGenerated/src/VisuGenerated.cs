/*
 * Declares the contracts between generated visualization code and the runtime that hosts it, plus
 * a few enums and constants; the only values fixed here are constant and enum values, and all
 * behavior lives in implementers. Many methods take an IGlobalContext as their last argument.
 * Element and visualization interfaces cover painting, input, text and lifecycle, and factory and
 * argument interfaces create visualizations. Parameter-access and data interfaces resolve frame
 * parameters and map elements back to their visualization. Several contracts come in numbered
 * generations, each inheriting the earlier ones, so holding the newest gives every older member
 * and implementing it means supplying all of them.
 */
using System;

namespace PELTELOR.ElreVia.VisuGenerated
{
    #region IVisualElementIEC
    /// <summary>
    /// Per-element contract: hit testing, painting, text, bounds, client data, input and lifecycle.
    /// IVisualisationIEC and IVisualisationDialogIEC both inherit it, so a visualization answers
    /// exactly the same calls as a single element and can be handled wherever an element is
    /// expected.
    /// </summary>
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers((PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal)0)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualElementIEC
    {
        /// <summary>
        /// GetClientData and SetClientData exchange the same IVisuStructClientData type; Set
        /// reports through its bool, while Get has only the returned reference to signal that
        /// nothing is available.
        /// </summary>
        IVisuStructClientData GetClientData(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        bool SetClientData(IVisuStructClientData pClientData, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        bool ContainsPoint(IVisuStructPoint pt, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        /// <summary>
        /// The flags arrive as a 64-bit long with no enum attached, so the shown code gives no
        /// meaning to individual bits.
        /// </summary>
        bool Paint(long dwFlags, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        /// <summary>
        /// Alignment and flags are passed as LongWrapper objects, not plain long values, unlike
        /// dwFlags in Paint; the bool result is separate from them.
        /// </summary>
        bool GetTextProperties(IVisuStructFont font, PELTELOR.ElreVia.ConvertedIECCode.LongWrapper dwOptAlignment, PELTELOR.ElreVia.ConvertedIECCode.LongWrapper dwFlags, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        IVisuStructSimpleRectangle GetSurroundingRect(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        /// <summary>
        /// Unlike its neighbours this returns a short instead of a bool, so a caller cannot treat
        /// it as a plain success test.
        /// </summary>
        short ElementInfo(IVisu_StructElementInfo pData, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        bool Destruct(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        bool Update(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        /// <summary>
        /// The parent is typed IVisualisationIEC, which itself extends this interface, so the same
        /// type can appear as both parent and child.
        /// </summary>
        bool Initialize(IVisualisationIEC parentVisu, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        /// <summary>
        /// Text and tooltip come back as char arrays, not strings; a caller that needs a string
        /// builds one, for example with new string(chars).
        /// </summary>
        char[] GetText(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        bool SetStaticState(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        /// <summary>
        /// The index is a 16-bit short, so it can range only from -32768 to 32767.
        /// </summary>
        bool GetUpdateRects(short elemIndex, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        char[] GetTooltip(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        bool HandleInput(IVisuStructEvent pEvent, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
    }
    #endregion
    
    #region IVisualElementIEC2
    /// <summary>
    /// Stands alone rather than extending IVisualElementIEC, so code holding an element must test
    /// for it with is or as before calling its member.
    /// </summary>
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers((PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal)100)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualElementIEC2
    {
        int GetAdditionalClientDataSize(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
    }
    #endregion
    
    #region IVisualElementIECGenericAccess
    /// <summary>
    /// Joins the element contract with IGenericAccess, so an implementer must satisfy both member
    /// sets.
    /// </summary>
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualElementIECGenericAccess : IVisualElementIEC, IGenericAccess
    {
        /// <summary>
        /// The ids tables are non-generic Hashtable instances, so keys and values are object and
        /// every read needs a cast that can fail at run time.
        /// </summary>
        void CreateAnimationInstances(System.Collections.Hashtable ids, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        void CreateMultipleUsageInstances(System.Collections.Hashtable ids, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        /// <summary>
        /// The error setters are the only members here without an IGlobalContext argument, so they
        /// can be called where no context is available.
        /// </summary>
        void SetErrorState(long dwErrorCode);
        void SetErrorText(string stError);
    }
    #endregion
    
    #region IVisualElementStaticIEC
    /// <summary>
    /// A separate one-member interface, not derived from IVisualElementIEC; callers reach it only
    /// by a type test on an element.
    /// </summary>
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers((PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal)12100)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualElementStaticIEC
    {
        bool IsStaticElement(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
    }
    #endregion
    
    #region IVisualisationDialogIEC
    /// <summary>
    /// Combines a visualization with the element contract; because IVisualisationIEC already
    /// extends IVisualElementIEC, listing it again adds no members.
    /// </summary>
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers((PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal)900)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualisationDialogIEC : IVisualisationIEC, IVisualElementIEC
    {
        bool SetDialogInterface(IDialogInterface pInterface, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        int GetDialogInterfaceSize(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        /// <summary>
        /// GetInstance is typed object, so the caller must cast its result to whatever type it
        /// expects.
        /// </summary>
        object GetInstance(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        bool GetDialogInterface(IDialogInterface pInterface, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        /// <summary>
        /// SetResult and GetResult exchange a short, the same type UpdateOutputParameters receives
        /// as its result argument.
        /// </summary>
        bool SetResult(short result, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        short GetResult(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
    }
    #endregion

    #region IVisualisationDialogOutputWriter
    /// <summary>
    /// Single-member interface that receives an output-info list together with a short result and
    /// the global context.
    /// </summary>
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers((PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal)1000)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualisationDialogOutputWriter
    {
        void UpdateOutputParameters(IVisuStructDialogOutputInfoList pOutputInfolist, short result, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
    }
    #endregion
    
    #region IVisualisationElement
    /// <summary>
    /// Read-only bundle tying an element to its VisualElem, top-level position and input
    /// configuration; CreateInstances receives an array of these.
    /// </summary>
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualisationElement
    {
        IVisualElementIEC VisualElementIEC{ get; }
        PELTELOR.ElreVia.VisualElem.IVisualElem VisualElem{ get; }
        int TopLevelPosition{ get; }
        PELTELOR.ElreVia.VisualElem.IInputConfiguration InputConfiguration{ get; }
    }
    #endregion
    
    #region IVisualisationFactory
    /// <summary>
    /// IVisualisationDialogIEC extends IVisualisationIEC, so the dialog factory's result can be
    /// used wherever the plain factory's result is.
    /// </summary>
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualisationFactory
    {
        IVisualisationIEC CreateVisualization(IVisualisationFactoryCreateArguments arguments);
        IVisualisationDialogIEC CreateVisualizationDialog(IVisualisationFactoryCreateArguments arguments);
    }
    #endregion
    
    #region IVisualisationFactoryCreateArguments
    /// <summary>
    /// Every member is get-only, so this interface gives no way to change an argument set after it
    /// is built.
    /// </summary>
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualisationFactoryCreateArguments
    {
        int OnlineApplicationProjectHandle{ get; }
        int VisuContainingProjectHandle{ get; }
        System.Guid VisualObject{ get; }
        System.Guid OnlineApplication{ get; }
        System.Guid VisuSearchApplication{ get; }
        IGeneratedVisualizationInstance VisualizationInstance{ get; }
        IGeneratedElementObjectFactory ElementObjectFactory{ get; }
        PELTELOR.ElreVia.ConvertedIECCode.IGeneratedAssemblyObjectFactory AssemblyObjectFactory{ get; }
        PELTELOR.ElreVia.ConvertedIECCode.IEnumValueLookup EnumValueLookup{ get; }
        PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext GlobalContext{ get; }
        IVisuOnlineManager VisuOnlineManager{ get; }
        IVisuMessageManager VisuMessageManager{ get; }
    }
    #endregion
    
    #region IVisualisationFactoryCreateArgumentsBuilder
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualisationFactoryCreateArgumentsBuilder
    {
        /// <summary>
        /// The base builder takes one project handle and two Guids; the derived builder adds a
        /// four-argument overload.
        /// </summary>
        IVisualisationFactoryCreateArguments CreateInstance(int nProjectHandle, System.Guid gdVisu, System.Guid gdApplication);
    }
    #endregion
    
    #region IVisualisationFactoryCreateArgumentsBuilder2
    /// <summary>
    /// Implementers must supply both CreateInstance overloads, the inherited three-argument one and
    /// this four-argument one, because interface inheritance carries the base member along.
    /// </summary>
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualisationFactoryCreateArgumentsBuilder2 : IVisualisationFactoryCreateArgumentsBuilder
    {
        IVisualisationFactoryCreateArguments CreateInstance(int nProjectHandle, System.Guid gdVisu, System.Guid gdApplication, System.Guid gdVisuSearchApplication);
    }
    #endregion
    
    #region IVisualisationIEC
    /// <summary>
    /// A visualization is an element too (it inherits IVisualElementIEC), adding size, child
    /// access, translation and naming.
    /// </summary>
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers((PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal)300)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualisationIEC : IVisualElementIEC
    {
        bool SetVisuFlagsInternal(long dwFlags, long dwParam, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        IVisuStructPoint GetSize(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        /// <summary>
        /// Element and id arrays each take their count as a ShortWrapper object, not a plain short;
        /// both arrays are indexed with the same kind of argument.
        /// </summary>
        IVisualElementIEC[] GetElementArray(PELTELOR.ElreVia.ConvertedIECCode.ShortWrapper nElementCount, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        short[] GetElementIdArray(PELTELOR.ElreVia.ConvertedIECCode.ShortWrapper nElementCount, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        IVisuTextTranslator GetTranslator(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        /// <summary>
        /// The bool chooses between two name forms; GetNamespace is a separate call.
        /// </summary>
        string GetName(bool bFullName, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        string GetNamespace(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
    }
    #endregion
    
    #region IVisualisationIECCreateArgumentsAccess
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualisationIECCreateArgumentsAccess
    {
        IVisualisationFactoryCreateArguments CreateArguments{ get; }
    }
    #endregion
    
    #region IVisualisationIECFrameAccess
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualisationIECFrameAccess
    {
        /// <summary>
        /// Looks up a frame element by Guid; the signature gives no other way to report a missing
        /// frame than the returned reference.
        /// </summary>
        IFrameElementBase FindFrameInstance(System.Guid elementIdentification);
    }
    #endregion
    
    #region IVisualisationIECInstanceCreator
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualisationIECInstanceCreator
    {
        /// <summary>
        /// Takes all element descriptors plus three helper services and returns a single
        /// IInputDelegate.
        /// </summary>
        IInputDelegate CreateInstances(IVisualisationElement[] allVisualElements, ITypeNodeCollector typeNodeCollector, IInputVariablesChecker inputVariablesChecker, IVariablePreprocessor variablePreprocessor, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
    }
    #endregion
    
    #region IVisualisationIECParameterAccess
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualisationIECParameterAccess
    {
        /// <summary>
        /// Set-only property: there is no getter, so this interface cannot read the assigned
        /// parameters back.
        /// </summary>
        IVisualisationParameters FrameParameters{ set; }
        /// <summary>
        /// These Obsolete attributes carry only a message, so callers get compiler warnings, not
        /// errors, and every implementer of this interface or its descendants must still provide
        /// these members.
        /// </summary>
        [System.Obsolete("No longer in use. Replaced by IVisualisationIECParameterAccess3.ResolveParameters(IOnlineVarRefCreateArguments)")]
        string ResolveParameters(string stExpression);
        [System.Obsolete("No longer in use. Replaced by IVisualisationIECParameterAccess3.ResolveParameters(IOnlineVarRefCreateArguments, out VisualisationParameterType)")]
        string ResolveParameters(string stExpression, out VisualisationParameterType parameterType);
        [System.Obsolete("No longer in use. Replaced by IVisualisationIECParameterAccess3.ResolveParameters(IVisualisationParameters, IVisualisationIEC)")]
        IVisualisationParameters ResolveParameters(IVisualisationParameters parameters);
        [System.Obsolete("No longer in use. Replaced by IVisualisationIECParameterAccess3.GetVarRef(IOnlineVarRefCreateArguments)")]
        PELTELOR.ElreVia.Core.Online.IOnlineVarRef GetVarRef(string stVariableName);
        [System.Obsolete("No longer in use. Replaced by IVisualisationIECParameterAccess3.GetVariable(IOnlineVarRefCreateArguments)")]
        IVisuOnlineVariable GetVariable(string stVariableName);
    }
    #endregion
    
    #region IVisualisationIECParameterAccess2
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualisationIECParameterAccess2 : IVisualisationIECParameterAccess
    {
        /// <summary>
        /// Takes no arguments and returns nothing, so any result shows up only through other
        /// members of the implementer.
        /// </summary>
        void DetermineVisualizationParameters();
    }
    #endregion
    
    #region IVisualisationIECParameterAccess3
    /// <summary>
    /// Listing IVisualisationIECParameterAccess again beside its own descendant is legal and adds
    /// nothing. With a bare null argument, ResolveParameters does not compile, because the string,
    /// IVisualisationParameters and IOnlineVarRefCreateArguments overloads all match; cast the null
    /// to pick one.
    /// </summary>
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualisationIECParameterAccess3 : IVisualisationIECParameterAccess2, IVisualisationIECParameterAccess
    {
        IVisualisationParameters3 VisualisationParameters{ get; }
        PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineVarRefCreateArguments ResolveParameters(PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineVarRefCreateArguments expression);
        PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineVarRefCreateArguments ResolveParameters(PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineVarRefCreateArguments expression, out VisualisationParameterType parameterType);
        /// <summary>
        /// Two-argument form taking the child visualization as well, distinct from the obsolete
        /// one-argument overload.
        /// </summary>
        IVisualisationParameters ResolveParameters(IVisualisationParameters parameters, IVisualisationIEC child);
        PELTELOR.ElreVia.VisualObject.IVisualObject GetVisualObject();
    }
    #endregion
    
    #region IVisualisationParameters2
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualisationParameters2 : IVisualisationParameters
    {
        /// <summary>
        /// Exposes assignments as an array, so callers get no read-only guarantee from the type
        /// alone.
        /// </summary>
        IFrameParameterAssignment[] Assignments{ get; }
    }
    #endregion
    
    #region IVisualisationParameters3
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualisationParameters3 : IVisualisationParameters2, IVisualisationParameters
    {
        /// <summary>
        /// Three Initialize overloads: assignments only, message manager with visualization data,
        /// and all three together.
        /// </summary>
        void Initialize(IFrameParameterAssignment[] assignments);
        void Initialize(IVisuMessageManager messageManager, IVisualizationData visualizationData);
        void Initialize(IFrameParameterAssignment[] assignments, IVisuMessageManager messageManager, IVisualizationData visualizationData);
        /// <summary>
        /// Set-only string property; this interface offers no getter for it.
        /// </summary>
        string ReferencedVisualization{ set; }
        void CheckAssignments(PELTELOR.ElreVia.VisualObject.IVisualObject visualObject, int iOnlineApplicationProjectHandle, System.Guid gdOnlineApplication, PELTELOR.ElreVia.VisualObject.GetVariablesRequest variablesRequest);
        int GetCount();
        /// <summary>
        /// The value is typed object, so value types passed here are boxed.
        /// </summary>
        void SetValue(string stVariableName, object value, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        bool HasVariable(string stVariableName);
        /// <summary>
        /// The only resolver here that also takes the project handle, application Guid and visual
        /// object explicitly; parameterType is an out argument the implementation must assign.
        /// </summary>
        PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineVarRefCreateArguments ResolveParameters(PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineVarRefCreateArguments expression, int iOnlineApplicationProjectHandle, System.Guid gdOnlineApplication, PELTELOR.ElreVia.VisualObject.IVisualObject visualObject, out VisualisationParameterType parameterType, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        IVisualisationParameters ResolveParameters(PELTELOR.ElreVia.VisualObject.IVisualObject parent, PELTELOR.ElreVia.VisualObject.IVisualObject child, IVisualisationParameters parameters);
        /// <summary>
        /// SuspendMonitoring and ResumeMonitoring form a pair with no argument or return value.
        /// </summary>
        void SuspendMonitoring();
        void ResumeMonitoring();
        IVisuOnlineVariable GetVariable(PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineVarRefCreateArguments variableName);
        /// <summary>
        /// bAnythingReplaced is an out bool, so the caller learns whether the returned expression
        /// differs from its input without comparing them.
        /// </summary>
        PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineVarRefCreateArguments ReplaceVisuLocalVariables(PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineVarRefCreateArguments expression, out bool bAnythingReplaced);
    }
    #endregion
    
    #region IVisualizationData
    /// <summary>
    /// Maps each element to its visualization, top-level position and VisualElem; error text and
    /// code convert in both directions through GetErrorMessage and GetErrorCode.
    /// </summary>
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers((PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal)6000)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualizationData
    {
        /// <summary>
        /// This AddMapping and the IVisualizationData2 overload differ only in their second
        /// parameter type, so a bare null second argument is ambiguous and needs a cast.
        /// </summary>
        void AddMapping(IVisualElementIEC visualElementIEC, IVisualisationIEC visualisationIEC);
        int GetTopLevelPosition(IVisualElementIEC visualElementIEC);
        IVisualisationIEC GetVisualization(IVisualElementIEC visualElementIEC);
        PELTELOR.ElreVia.VisualElem.IVisualElem GetVisualElem(IVisualElementIEC visualElementIEC);
        IVisuStructClientData ClientData{ get; }
        string GetErrorMessage(long lErrorCode);
        long GetErrorCode(string stErrorMessage);
        IElementErrorHandling ErrorHandling{ get; }
        IInputVariablesChecker InputVariablesChecker{ get; }
        IAssignmentTools AssignmentTools{ get; }
    }
    #endregion
    
    #region IVisualizationData2
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers((PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal)6100)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualizationData2 : IVisualizationData
    {
        /// <summary>
        /// Overload taking an IVisualElem as the mapping target instead of a visualization.
        /// </summary>
        void AddMapping(IVisualElementIEC visualElementIEC, PELTELOR.ElreVia.VisualElem.IVisualElem elem);
    }
    #endregion
    
    #region IVisualizationData3
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers((PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal)6200)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualizationData3 : IVisualizationData2, IVisualizationData
    {
        /// <summary>
        /// The factory setter and getter are plain methods rather than a property.
        /// </summary>
        void SetOnlineVarRefCreateArgumentsFactory(PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineVarRefCreateArgumentsFactory factory);
        PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineVarRefCreateArgumentsFactory GetOnlineVarRefCreateArgumentsFactory();
    }
    #endregion
    
    #region IVisualizationData4
    /// <summary>
    /// Each later data interface lists every ancestor again; the repetition is legal, and an
    /// IVisualizationData5 reference converts implicitly to any of them.
    /// </summary>
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers((PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal)10400)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualizationData4 : IVisualizationData3, IVisualizationData2, IVisualizationData
    {
        /// <summary>
        /// Read-write, unlike the get-only members of the base data interface.
        /// </summary>
        IVisualizationStyle VisualizationStyle{ get; set; }
    }
    #endregion
    
    #region IVisualizationData5
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers((PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal)11300)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualizationData5 : IVisualizationData4, IVisualizationData3, IVisualizationData2, IVisualizationData
    {
        /// <summary>
        /// Read-write int with no range stated by the type.
        /// </summary>
        int CurrentClientID{ get; set; }
    }
    #endregion
    
    #region IVisualizationNodeProcessorDelegate
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualizationNodeProcessorDelegate
    {
        /// <summary>
        /// Receives the factory and its create arguments before the array methods are used.
        /// </summary>
        void Initialize(IVisualisationFactory visualisationFactory, IVisualisationFactoryCreateArguments createArguments);
        /// <summary>
        /// Array handles are typed object throughout, so nothing at compile time ties CreateArray's
        /// result to the array argument of CreateArrayElement or StoreArrayElement; implementers
        /// must cast and check it themselves.
        /// </summary>
        object CreateArray(int iChildCount);
        object CreateArrayElement(object array, int iIndex, int iProjectHandle, System.Guid gdVisualObject, string stVisualizationName);
        /// <summary>
        /// The referenced visualization is typed object, while the referencing one is an
        /// IVisualisationIEC.
        /// </summary>
        void ProcessVisualizationParameters(IVisualisationIEC referencingVisualisation, object referencedVisualisation, IVisualisationParameters2 visualisationParameters);
        void StoreArrayElement(object array, int iIndex, object arrayElement);
    }
    #endregion
    
    #region IVisualizationStyle
    /// <summary>
    /// Each getter pairs a style key with a default of its own result type (string, long color,
    /// font, int, long), plus a LongWrapper and the global context.
    /// </summary>
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers((PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal)10300)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualizationStyle
    {
        string GetString(string stStyleKey, string stDefault, PELTELOR.ElreVia.ConvertedIECCode.LongWrapper optResult, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        long GetColor(string stStyleKey, long uiDefault, PELTELOR.ElreVia.ConvertedIECCode.LongWrapper optResult, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        IVisuStructFont GetFont(string stStyleKey, IVisuStructFont defaultFont, PELTELOR.ElreVia.ConvertedIECCode.LongWrapper optResult, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        /// <summary>
        /// Combines a font key with a separate color key and a long color default.
        /// </summary>
        IVisuStructFont GetFontWithColor(string stStyleKey, IVisuStructFont defaultFont, string stColorStyleKey, long uiColorDefault, PELTELOR.ElreVia.ConvertedIECCode.LongWrapper optResult, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        int GetDINT(string stStyleKey, int iDefault, PELTELOR.ElreVia.ConvertedIECCode.LongWrapper optResult, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
        long GetUDINT(string stStyleKey, long uiDefault, PELTELOR.ElreVia.ConvertedIECCode.LongWrapper optResult, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
    }
    #endregion
    
    #region IVisualizationStyleProvidesFontInfo
    /// <summary>
    /// Its GetFont differs in signature from IVisualizationStyle.GetFont, so a class implementing
    /// both ends up with two overloads.
    /// </summary>
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers((PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal)10500)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IVisualizationStyleProvidesFontInfo
    {
        /// <summary>
        /// The font color is typed object, so no particular color representation is enforced here.
        /// </summary>
        PELTELOR.ElreVia.VisualElem.IFontDescription GetFont(string stStyleKey, object fontColor, PELTELOR.ElreVia.VisualElem.IFontDescription defaultFont, PELTELOR.ElreVia.ConvertedIECCode.LongWrapper optResult, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
    }
    #endregion

    #region InputVariableFlags
    /// <summary>
    /// Flag values are powers of two and combine with bitwise or: Writable|Readable is 3, and all
    /// three flags together are 7. HasFlag(None) is always true, so test a flag with (value &amp;
    /// Writable) != 0 instead.
    /// </summary>
    [Flags()]
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    public enum InputVariableFlags : int
    {
        [PELTELOR.ElreVia.Core.Components.ReleasedEnumMember()]
        None = 0,
        [PELTELOR.ElreVia.Core.Components.ReleasedEnumMember()]
        Writable = 1,
        // Part 022's flags: the variable is read; it may be used in the visualization.
        Readable = 2,
        InVisualizationAllowed = 4
    }
    #endregion

    #region LogMessageEventHandler
    /// <summary>
    /// Follows the standard sender-and-args event pattern; when several handlers are attached, an
    /// exception in one stops the remaining ones from running.
    /// </summary>
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers((PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal)6400)]
    [PELTELOR.ElreVia.Core.Components.ReleasedDelegate()]
    public delegate void LogMessageEventHandler(
        object sender, LogMessageEventArgs e);
    #endregion
    
    #region SpecialCaseVariableIDs
    /// <summary>
    /// Four consecutive long constants sitting 14, 13, 12 and 11 below Int64.MaxValue. Because they
    /// are const, their values are compiled into calling assemblies, so changing one requires
    /// rebuilding every caller.
    /// </summary>
    [PELTELOR.ElreVia.Core.Components.ReleasedClass()]
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    public static class SpecialCaseVariableIDs
    {
        public const long INPUT_HANDLER = 9223372036854775793L;
        public const long CHILD_ELEMENT_LIST_ELEMENT_ARRAY = 9223372036854775794L;
        public const long CHILD_ELEMENT_LIST_ARRAY_SIZE = 9223372036854775795L;
        public const long CHILD_ELEMENT_LIST_ELEMENT_ID_ARRAY = 9223372036854775796L;
    }
    #endregion
    
    #region VisualisationParameterType
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    public enum VisualisationParameterType : int
    {
        [PELTELOR.ElreVia.Core.Components.ReleasedEnumMember()]
        Undefined = 0,
        [PELTELOR.ElreVia.Core.Components.ReleasedEnumMember()]
        VarInput = 1,
        [PELTELOR.ElreVia.Core.Components.ReleasedEnumMember()]
        VarInout = 2,
        [PELTELOR.ElreVia.Core.Components.ReleasedEnumMember()]
        VarLocal = 3,
        // The kinds that part 022 resolves a parameter to: none, a visualization's, a local one, a local variable,
        // a variable, a variable reference, an expression, a cached in-out variable, a cached read-only local one.
        None = Undefined, Visualisation = 4, Local = 5, LocalVariable = 6, Variable = 7, VarRef = 8, Expression = 9,
        /// <summary>
        /// None is an alias of Undefined, so both are 0: putting case None and case Undefined in
        /// one switch is a duplicate-label compile error, and ToString on 0 may print either name.
        /// Defined values run from 0 to 11; any other int still casts silently.
        /// </summary>
        CachedVariableInout = 10, CachedLocalVariableReadonly = 11
    }
    #endregion
}
namespace PELTELOR.ElreVia.VisuGenerated.VisualElement
{
    #region IInitializeAssignmentsCollector
    /// <summary>
    /// Lives in a nested namespace, yet names such as IVisualisationFactoryCreateArguments resolve
    /// unqualified because C# lookup searches the enclosing namespace.
    /// </summary>
    [PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiers(false)]
    [PELTELOR.ElreVia.Core.Components.ReleasedInterface()]
    public interface IInitializeAssignmentsCollector
    {
        /// <summary>
        /// Takes the create arguments together with a type-node tree.
        /// </summary>
        void Initialize(IVisualisationFactoryCreateArguments createArguments, PELTELOR.ElreVia.VisualElem.ITypeNodeTree typeNodes);
        /// <summary>
        /// Get-only array property, so callers can still change the array's elements; nothing here
        /// ties it to Initialize.
        /// </summary>
        IAssignment[] InitializeAssignments{ get; }
    }
    #endregion
}
