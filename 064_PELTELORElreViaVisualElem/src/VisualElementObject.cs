/*
 * Declares the shared enums, delegates and listener interfaces of the visual element editor and of
 * its trace, trend, table and element-editing parts. None of these declarations has a body. Most
 * settings dialogs and controls come as a pair of interfaces. In the first, the model listener,
 * methods push values, enabled states and error texts into a view, keyed by that area's own
 * EditorPosition enum. In the second, the view listener, methods hand edited values back, often as
 * raw strings. Several enums carry a TypeGuidAttribute that binds each type to a fixed GUID
 * separate from its name.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.VisualElem {
    /// <summary>
    /// The GUID is a per-type identifier that does not follow the enum's name, so renaming the enum
    /// leaves it untouched; a new enum needs its own GUID and must not reuse one copied from here.
    /// </summary>
    [PELTELOR.ElreVia.Core.Components.TypeGuidAttribute("{36313871-641B-466F-A38C-D0F629C5FFDD}")]
    public enum AssignType {
        Directly,
        Expression
    }

    [PELTELOR.ElreVia.Core.Components.TypeGuidAttribute("{A418300C-FDEC-47D4-86A4-53B5A5F941FA}")]
    public enum ChangeVisuType {
        /// <summary>
        /// Members are numbered implicitly: Assignment 0, AssignExpression 1, Previous 2, Next 3.
        /// Inserting a member anywhere but the end shifts the numbers of every later one.
        /// </summary>
        Assignment, AssignExpression, Previous, Next
    }

    [PELTELOR.ElreVia.Core.Components.TypeGuidAttribute("{DB81F68B-F091-4287-9583-0D25D85B481A}")]
    public enum FrameSelectionConfigurationType {
        Locally, Globally
    }

    #region Interfaces

    #region ILibrary Interfaces
    /// <summary>
    /// Exposes, as strings, the names of library types and special variables, grouped by the
    /// regions below. It also exposes two nested identifier sets, so an implementation must supply
    /// all three objects.
    /// </summary>
    public interface ILibraryIdentifiers {
        #region Usertype identifiers

        string IVisualisationDialog { get; }
        string IDialogManager { get; }
        string IFrameManager { get; }
        string VisuStructClientData { get; }
        string VisuManagerItf { get; }

        #endregion
        #region Special variable names
        string Visu_InternCommandParameters { get; }
        string Visu_FctInvalidateAll { get; }
        string Visu_FctSetByteFlag { get; }
        string Visu_InputFlags { get; }
        string InternCommandManagerInst { get; }
        string Visu_StateFlags { get; }
        string Visu_DialogResult { get; }
        string EditBoxSuccess { get; }
        string Visu_FctSetLrealEditBoxInputMax { get; }
        string Visu_FctSetLrealEditBoxInputMin { get; }
        string Visu_FctLogoutUser { get; }
        #endregion

        /// <summary>
        /// A separate object for input tag names, so a caller reaches them through this property
        /// rather than through the interface itself.
        /// </summary>
        ILibraryInputTagIdentifiers InputTagIdentifiers { get; }

        ILibraryVersionVariables VersionIdentifiers { get; }
    }

    public interface ILibraryInputTagIdentifiers {

        string ExecuteApplicationOnClient { get; }
        string ExecuteApplicationOnPlc { get; }
        string SelectRecipeDefinition { get; }
        string SelectRecipe { get; }
        string ReadRecipe { get; }
        string WriteRecipe { get; }
        string LoadRecipe { get; }
        string SaveRecipe { get; }
        string CreateRecipe { get; }
        string DeleteRecipe { get; }
        string SaveRecipeAs { get; }
        string LoadRecipeFrom { get; }
        string Print { get; }
    }

    /// <summary>
    /// Each property returns a string tied to one version-named member. Adding another version
    /// means adding a property here and in every implementation of the interface.
    /// </summary>
    public interface ILibraryVersionVariables {
        String VisuElemBase_3_1_2_0 { get; }
        String VisuElemBase_3_1_3_0 { get; }
        String VisuElemBase_3_2_0_0 { get; }
        String VisuElemFct_3_0_2_1 { get; }
        String VisuElemBase_3_3_0_20 { get; }
        String VisuElemBase_3_5_4_0 { get; }
    }
    #endregion

    [PELTELOR.ElreVia.Core.Components.TypeGuidAttribute("{736384F6-DB22-43B1-93C0-D647F94C4FCA}")]
    public enum VisuUserMgmtDialogType {
        /// <summary>
        /// The trailing comma is legal C# and adds no member. The values run Login 0, Logout 1,
        /// ChangeUserPassword 2, OpenUserConfiguration 3.
        /// </summary>
        Login, Logout, ChangeUserPassword, OpenUserConfiguration,
    }

    public static class Heuristics {
        /// <summary>
        /// Because this is a const, every assembly that reads it embeds the value 15 at build time,
        /// so changing it only takes effect in code that is rebuilt.
        /// </summary>
        public const int AvgNamespaceEntryLength = 15;
    }

    internal enum InputEditTypes {
        Default,
        Edit,
        InputWithLimits
    }

    /// <summary>
    /// The values are distinct powers of two, so they can be combined with a bitwise OR:
    /// IF_TYPENODE | IF_PROPERTYNODE gives 5. The enum has no Flags attribute, so 5 formats as "5"
    /// and not as a list of names. A further flag would take the value 8.
    /// </summary>
    public enum InvalidationFlags {
        IF_TYPENODE = 1,
        IF_ELEMMEMBER = 2,
        IF_PROPERTYNODE = 4,
    }

    public static class NamespaceConstants {
        /// <summary>
        /// The prefix already ends in a dot, so appending a bare name gives a qualified name
        /// directly, for example "VisuElems." + "Elem" yields "VisuElems.Elem".
        /// </summary>
        public const string VisuElemsPrefix = "VisuElems.";
    }

    /// <summary>
    /// Converts in two steps: GetConvertedAttribute maps an attribute name alone, while
    /// GetConvertedValue maps a value and also receives the attribute it belongs to.
    /// </summary>
    public interface IAttributeConverter {
        string GetConvertedAttribute(string stAttr);

        string GetConvertedValue(string stAttr, string stValue);
    }

    public interface IImplicitAttributesAdder {
        /// <summary>
        /// Returns an untyped Hashtable built from one attribute and its value, so callers must
        /// cast both keys and values themselves.
        /// </summary>
        System.Collections.Hashtable GetImplicitAttributes(string stAttr, string stValue);
    }

    internal interface INamespacesCache {
        /// <summary>
        /// Looks up a namespace string keyed by both an application GUID and a project id; either
        /// part alone is not enough for the lookup.
        /// </summary>
        string GetNamespace(Guid gdApplication, string stProjectId);
    }
    #region Buttons
    /// <summary>
    /// Both executer interfaces share IButtonActionExecuterBase but differ in their Execute
    /// signature. This one needs the source and target type nodes and the owning element, so a
    /// caller holding only the base type must test which variant it has before calling.
    /// </summary>
    internal interface IButtonActionExecuter : IButtonActionExecuterBase {
        void Execute(ITypeNode typeNodeSource, ITypeNode typeNodeTarget, GenericVisualElem owner);
    }

    internal interface IButtonActionExecuterSimple : IButtonActionExecuterBase {
        void Execute();
    }

    #endregion

    #endregion

    /// <summary>
    /// Follows the usual sender-and-arguments pattern, carrying the changed rectangle in its own
    /// event argument type.
    /// </summary>
    public delegate void VisualElementRectangleChangedHandler(object sender, VisualElementRectangleChangedEventArgs e);

    public delegate void VisualElementDescriptionChangedHandler(object sender, VisualElementDescriptionChangedEventArgs e);

    /// <summary>
    /// The explicit values 0, 1 and 2 fix each tag's number independently of member order.
    /// </summary>
    internal enum PropertyViewItemTag {
        ElementName = 0,
        InputData = 1,
        InputActionData = 2,
    }

    /// <summary>
    /// Unlike the two delegates above, this handler receives only the type node and no sender.
    /// </summary>
    public delegate void FrameReferenceChangeHandler(PELTELOR.ElreVia.VisualElem.IBasicTypeNode tnCounter);   
}

namespace PELTELOR.ElreVia.VisualElem.Trace {
    /// <summary>
    /// The model side of the trace configuration dialog. SetEnabled is keyed by the Trace
    /// namespace's EditorPosition, and SetDialogUsable switches the dialog as a whole.
    /// </summary>
    internal interface ITraceConfigDialogModelListener {
        void SetEnabled(EditorPosition editorPosition, bool bEnable);

        void ShowErrorMessage(string stErrorMessage);

        void SetTableModel(TableModel.RecordSetTreeTableModel tableModel, TableModel.ITraceNode traceNode);

        void TraceNodeSelected(TableModel.ITraceNode selectedNode);

        void SetDialogUsable(bool bUsable);
    }

    internal interface ITraceConfigDialogViewListener {

        void Initialize(Record.IRecordSettingsControlViewListener recordSettingsControlViewListener, Variable.IVariableSettingsControlViewListener variableSettingsControlViewListener);

        void SaveChanges();

        /// <summary>
        /// Receives the selected node together with the number of selected nodes, so the handler
        /// can tell a single selection from a multiple one.
        /// </summary>
        void TraceNodeSelected(TableModel.ITraceNode selectedNode, int iSelectedNodesCount);

        /// <summary>
        /// Takes an already copied variable node; the copy is made before this call, not inside it.
        /// </summary>
        void AddVariable(TableModel.VariableNode copiedVariableNode);

        void DeleteVariable();

        void EnablePopupMenuEntries();

        void CutVariable();

        void CopyVariable();

        void PasteVariable();

        /// <summary>
        /// Gets the key and the state of the Control key as separate arguments, so shortcuts are
        /// decided from both values.
        /// </summary>
        void TreeTableViewKeyDown(System.Windows.Forms.Keys keyCode, bool bControlPressed);

        string GetOnlineHelpUrl();
    }

    /// <summary>
    /// EditorPosition is declared again in several namespaces below. Each is a distinct type, and
    /// the namespace a listener lives in decides which one its methods take.
    /// </summary>
    public enum EditorPosition {
        Undefined,
        AddVariable,
        DeleteVariable,
        CutVariable,
        CopyVariable,
        PasteVariable
    }

    /// <summary>
    /// Stored as a byte, with MilliSeconds as 0 and MicroSeconds as 1.
    /// </summary>
    public enum Resolution : byte {
        MilliSeconds,
        MicroSeconds
    }
}

namespace PELTELOR.ElreVia.VisualElem.Trace.TableModel {
    public interface ITraceNode : PELTELOR.ElreVia.Controls.Controls.ITreeTableNode {
        bool IsRecord();
    }
}

namespace PELTELOR.ElreVia.VisualElem.Trace.Common {
    /// <summary>
    /// None is last, so default(ESignal) and any zero-initialised field read as Variable, not None;
    /// "no signal chosen" must be set explicitly.
    /// </summary>
    public enum ESignal : byte {
        Variable,
        Parameter,
        // No signal chosen yet.
        None
    }
}

namespace PELTELOR.ElreVia.VisualElem.Trace.Copy {
    /// <summary>
    /// The model side of copying settings from another trace: it lists the available trace objects
    /// and shows the one chosen.
    /// </summary>
    internal interface ICopyFromTraceDialogModelListener {
        void SetEnabled(EditorPosition editorPosition, bool bEnable);

        void ShowError(EditorPosition editorPosition, string stErrorMsg);

        void ShowAvailableTraces(System.Collections.Generic.ICollection<PELTELOR.ElreVia.Core.Objects.IObject> availableTraces);

        void ShowTrace(PELTELOR.ElreVia.TraceObject.ITraceObject trace);
    }

    internal interface ICopyFromTraceDialogViewListener {
        /// <summary>
        /// Takes a numeric project handle from which the dialog is set up.
        /// </summary>
        void Initialize(int nProjectHandle);

        void TraceChanged(PELTELOR.ElreVia.TraceObject.ITraceObject trace);

        void ExecuteCopy();
    }

    public enum EditorPosition {
        Undefined,
        AvailableTrace,
        Ok
    }
}

namespace PELTELOR.ElreVia.VisualElem.Trace.Objects {
    /// <summary>
    /// TimeAxis is 0, so a zero-initialised EAxis refers to the time axis.
    /// </summary>
    internal enum EAxis : byte {
        TimeAxis,
        YCommon
    }
}

namespace PELTELOR.ElreVia.VisualElem.Trace.Advanced {
    internal interface IAdvancedSettingsDialogModelListener {
        void ShowBufferSize(uint uiBufferSize);

        void ShowBufferDuration(string stDuration);
        
        /// <summary>
        /// Takes the whole array of cycle steps for the choice list, while ShowCycleStep takes the
        /// single step to show as chosen.
        /// </summary>
        void ShowCycleSteps(uint[] uiCycleSteps);

        void ShowCycleStep(uint uiCycleStep);

        void ShowTimeBetweenSamples(string stDuration);

        void ShowTimeAxisRangeDescription(string stDescription);
    }

    /// <summary>
    /// Serves as the base of the trend advanced-settings view listener, so changes here also change
    /// that interface.
    /// </summary>
    internal interface IAdvancedSettingsDialogViewListener {
        void Initialize();

        void SaveChanges();

        void CycleStepChanged(uint uiCycleStep);
    }
}

namespace PELTELOR.ElreVia.VisualElem.Trace.Appearance.Axis {
    /// <summary>
    /// The model side of one axis control: visibility, enabled state and errors are keyed by the
    /// axis EditorPosition, and the Show methods pass values for display, many of them as
    /// preformatted strings.
    /// </summary>
    internal interface IAxisSettingsControlModelListener {
        void SetVisible(EditorPosition editorPosition, bool bVisible);

        void SetEnabled(EditorPosition editorPosition, bool bEnable);

        void ShowError(EditorPosition editorPosition, string stErrorMsg);

        void ShowDisplayMode(EAxisScaleMode eAxisScaleMode);

        void ShowMinimumValue(string stValue);

        void ShowMaximumValue(string stValue);

        void ShowRange(string stRange);

        void ShowGrid(bool bGrid);

        /// <summary>
        /// Passes both a named style color and a plain integer color, so the view gets both forms
        /// at once.
        /// </summary>
        void ShowGridColor(INamedStyleColor styleColor, int iColor);

        /// <summary>
        /// ShowDescription is overloaded: the bool form sets whether a description exists and the
        /// string form sets its text.
        /// </summary>
        void ShowDescription(bool bDescriptionAvailable);

        void ShowDescription(string stDescriptionText);

        void ShowFixedSpacing(bool bFixedSpacing);

        void ShowTickMarkDistance(string stDistance);

        void ShowTickMarkSubdivisions(int iCountSubdivisions);

        void ShowStyleColors(System.Collections.Generic.ICollection<PELTELOR.ElreVia.VisualStyles.IVisualizationStyleEntry> styleColors);

        void ShowStyleFonts(System.Collections.Generic.ICollection<PELTELOR.ElreVia.VisualStyles.IVisualizationStyleEntry> styleFonts);

        void ShowFont(INamedFontDescription font);
    }

    internal interface IAxisSettingsControlViewListener {
        /// <summary>
        /// The owner reads this before accepting the axis settings.
        /// </summary>
        bool HasValidConfiguration { get; }

        void Initialize(IAxisSettings axisSettings, Objects.EAxis eAxis, ITraceMgrPacket traceMgrPacketWorkingCopy);

        /// <summary>
        /// Raised towards the owner so it can react to edits in this control.
        /// </summary>
        event System.EventHandler ConfigChanged;

        void DisplayModeChanged(EAxisScaleMode eAxisScaleMode);

        /// <summary>
        /// The minimum and maximum handlers both receive both current strings, so a handler can
        /// check the pair, such as whether the minimum lies below the maximum, whichever field was
        /// edited.
        /// </summary>
        void MinimumValueChanged(string stMinimumValue, string stMaximumValue);

        void MaximumValueChanged(string stMinimumValue, string stMaximumValue);

        void LengthChanged(string stLength);

        void GridChanged(bool bGrid);

        void GridColorChanged(INamedStyleColor color);

        void DescriptionChanged(bool bDescriptionAvailable);

        void DescriptionChanged(string stDescriptionText);

        void FontChanged(INamedFontDescription font);

        void FixedSpacingChanged(bool bFixedSpacing);

        void TickMarkDistanceChanged(string stDistance);

        /// <summary>
        /// Receives the subdivision count as the raw text the user typed, whereas
        /// ShowTickMarkSubdivisions sends it as an int, so the text must be turned into a number
        /// here.
        /// </summary>
        void TickMarkSubdivisionsChanged(string stCountSubdivisions);
    }

    public enum EditorPosition {
        Undefined,
        DisplayMode,
        FixedLength,
        Minimum,
        Maximum,
        Length,
        GridColor,
        DescriptionAvailable,
        DescriptionText,
        TickMarks,
        FixedSpacing,
        TickMarkDistance,
        TickMarkSubdivisions
    }
}

namespace PELTELOR.ElreVia.VisualElem.Trace.Appearance {
    internal interface IAppearanceSettingsDialogModelListener {
        void SetEnabled(EditorPosition editorPosition, bool bEnable);

        void ShowUseBackColor(bool bUseBackColor);

        void ShowBackColor(INamedStyleColor styleColor, int iColor);

        /// <summary>
        /// Passes the scaler together with the diagram and both axis configurations in one call, so
        /// the preview is redrawn from one consistent set of values.
        /// </summary>
        void UpdatePreview(FPlot.IAxisScaler scaler, FPlot.PlotDiagramConfig diagramConfig, FPlot.PlotAxisConfig xAxisConfig, FPlot.PlotAxisConfig yAxisConfig);

        void ShowStyleColors(System.Collections.Generic.ICollection<PELTELOR.ElreVia.VisualStyles.IVisualizationStyleEntry> styleColors);
    }

    internal interface IAppearanceSettingsDialogViewListener {
        void Initialize();

        void SaveChanges();

        void UseBackColorChanged(bool bUseBackColor);

        void BackColorChanged(INamedStyleColor color);

        /// <summary>
        /// Reset and UseAsDefault carry no arguments; they act on the state the listener already
        /// holds.
        /// </summary>
        void Reset();

        void UseAsDefault();
    }

    public enum EditorPosition {
        Undefined,
        Ok,
        BackColor
    }
}

namespace PELTELOR.ElreVia.VisualElem.Trace.Record {
    internal interface IRecordSettingsControlModelListener {
        void SetEnabled(EditorPosition editorPosition, bool bEnable);

        void ShowError(EditorPosition editorPosition, string stErrorMsg);

        /// <summary>
        /// The trigger variable and the record condition are each set up with their own input
        /// assistant categories and IntelliSense callback.
        /// </summary>
        void InitializeTriggerVariableSelection(PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] inputAssistantCategories, IECTextEditor.IntelliSenseItemsCallback callback);

        void InitializeRecordConditionSelection(PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] inputAssistantCategories, IECTextEditor.IntelliSenseItemsCallback callback);

        void ShowTriggerSignal(Common.ESignal eSignal);

        void ShowTriggerEnabled(bool bEnabled);

        void ShowTriggerVariable(string stVariable);

        void ShowTriggerLevel(string stValue);

        void ShowRecordCondition(string stVariable);

        void ShowSignal(Common.ESignal eSignal);

        void ShowAutostartOption(bool bAutostart);

        void ShowComment(string stComment);

        void ShowTriggerEdges(System.Collections.Generic.ICollection<TriggerEdge> triggerEdges);

        void ShowTriggerEdge(TriggerEdge eTriggerEdge);

        void ShowResolution(Resolution eResolution);

        void ShowTasks(System.Collections.Generic.ICollection<TaskConfig.ITaskObject> allTasks);

        void ShowTask(TaskConfig.ITaskObject task);

        void ShowPostTrigger(uint uiValue);

        void ShowBufferDuration(string stDuration);
    }

    internal interface IRecordSettingsControlViewListener {
        void TriggerEnabledChanged(bool bEnabled);

        void TriggerSignalChanged(Common.ESignal eTriggerSignal);

        void TriggerVariableChanged(string stVariable);
        void TriggerLevelChanged(string stVariable);
        
        void RecordConditionChanged(string stVariable);

        /// <summary>
        /// Called with the kind of variable about to be selected, so one listener can serve both
        /// the trigger variable and the record condition fields.
        /// </summary>
        void BeforeVariableSelection(EKindOfVariable eKindOfVariable);

        void LauchInputAssistant(System.Windows.Forms.IWin32Window owner, EKindOfVariable eKindOfVariable);

        void OpenAdvancedSettingsDialog(System.Windows.Forms.IWin32Window owner);

        void OpenAppearanceDialog(System.Windows.Forms.IWin32Window owner);

        void CopyFromTrace(System.Windows.Forms.IWin32Window owner);

        /// <summary>
        /// Raised towards the owner after settings have been copied in from another trace.
        /// </summary>
        event System.EventHandler ConfigurationCopied;

        void AutostartOptionChanged(bool bAutostart);

        void CommentChanged(string stComment);

        void TriggerEdgeChanged(TriggerEdge eTriggerEdge);

        void ResolutionChanged(Resolution eResolution);

        void TaskChanged(TaskConfig.ITaskObject task);

        /// <summary>
        /// Receives the post-trigger value as text, while ShowPostTrigger sends it as a uint, so
        /// the text must be turned into a number here.
        /// </summary>
        void PostTriggerChanged(string stValue);
    }

    /// <summary>
    /// Undefined is 0 and is the default value.
    /// </summary>
    public enum EKindOfVariable : byte {
        Undefined,
        TriggerVariable,
        RecordCondition
    }

    public enum EditorPosition {
        Undefined,
        Task,
        Trigger,
        TriggerVariable,
        TriggerEdge,
        PostTrigger,
        TriggerLevel,
        RecordCondition,
    }
}

namespace PELTELOR.ElreVia.VisualElem.Trace.Variable {
    /// <summary>
    /// Each EL_ name is an alias with the same number as its plain member. Enum.GetValues therefore
    /// returns six entries, each value twice, and which name Enum.ToString picks for a shared value
    /// is not specified, so compare values, not names.
    /// </summary>
    public enum ELineType : byte {
        Line,
        Step,
        None,
        // The spellings of the variable settings control.
        EL_Line = Line,
        EL_Step = Step,
        EL_None = None
    }

    /// <summary>
    /// The same alias layout as ELineType applies here, with the same duplicate-value effect on
    /// Enum.GetValues and ToString.
    /// </summary>
    public enum EPointType : byte {
        Dot,
        Cross,
        None,
        // The spellings of the variable settings control.
        EP_Dot = Dot,
        EP_Cross = Cross,
        EP_None = None
    }

    /// <summary>
    /// The model side of one variable's settings. The min and max warning areas each have an
    /// option, a limit shown as text and a color, matching the EditorPosition entries below.
    /// </summary>
    internal interface IVariableSettingsControlModelListener {
        void SetEnabled(EditorPosition editorPosition, bool bEnable);

        void ShowError(EditorPosition editorPosition, string stErrorMsg);

        void InitializeVariableSelection(PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] inputAssistantCategories, IECTextEditor.IntelliSenseItemsCallback callback);

        void ShowVariable(string stVariable);

        void ShowSignal(Common.ESignal eSignal);

        void ShowGraphColor(INamedStyleColor styleColor, int iColor);

        void ShowLineTypes(System.Collections.Generic.ICollection<ELineType> lineTypes);

        void ShowLineType(ELineType eLineType);

        void ShowPointTypes(System.Collections.Generic.ICollection<EPointType> pointTypes);

        void ShowPointType(EPointType ePointType);

        void ShowActivateMinWarningOption(bool bActiveWarning);

        void ShowLowerLimit(string stLimit);

        void ShowMinWarningColor(INamedStyleColor styleColor, int iColor);

        void ShowActivateMaxWarningOption(bool bActiveWarning);

        void ShowUpperLimit(string stLimit);

        void ShowMaxWarningColor(INamedStyleColor styleColor, int iColor);

        void ShowStyleColors(System.Collections.Generic.ICollection<PELTELOR.ElreVia.VisualStyles.IVisualizationStyleEntry> styleColors);
    }

    internal interface IVariableSettingsControlViewListener {
        void SignalChanged(Common.ESignal eSignal);

        void VariableChanged(string stVariable);

        void LauchInputAssistant(System.Windows.Forms.IWin32Window owner);

        void GraphColorChanged(INamedStyleColor color);

        void LineTypeChanged(ELineType eLineType);

        void PointTypeChanged(EPointType ePointType);

        void ActivateMinWarningOptionChanged(bool bActiveWarning);

        void LowerLimitChanged(string stValue);

        void MinWarningColorChanged(INamedStyleColor color);

        void ActivateMaxWarningOptionChanged(bool bActiveWarning);

        void UpperLimitChanged(string stValue);

        void MaxWarningColorChanged(INamedStyleColor color);
    }

    public enum EditorPosition {
        Undefined,
        Variable,
        MinWarningArea,
        MinColor,
        MaxWarningArea,
        MaxColor
    }
}

namespace PELTELOR.ElreVia.VisualElem.Trend.Advanced {
    /// <summary>
    /// The model side of the trend advanced settings: cycle steps as in the trace dialog, plus an
    /// extra runtime buffer length in milliseconds and an error display.
    /// </summary>
    internal interface IAdvancedSettingsDialogModelListener {
        void ShowCycleSteps(uint[] uiCycleSteps);

        void ShowCycleStep(uint uiCycleStep);

        void ShowAdditionalRuntimeBufferForNMilliseconds(uint uiMilliseconds);

        void ShowError(EditorPosition editorPosition, string stErrorMsg);
    }

    /// <summary>
    /// Inherits Initialize, SaveChanges and CycleStepChanged from the trace interface and adds only
    /// the buffer field, which arrives as raw text.
    /// </summary>
    internal interface IAdvancedSettingsDialogViewListener : PELTELOR.ElreVia.VisualElem.Trace.Advanced.IAdvancedSettingsDialogViewListener {
        void AdditionalRuntimeBufferForNMillisecondsChanged(string stMilliseconds);
    }

    public enum EditorPosition {
        Undefined,
        AdditionalRuntimeBufferForNMilliseconds,
    }
}
namespace PELTELOR.ElreVia.VisualElem.Table.TableModel {
    /// <summary>
    /// Extends the read-only table model with setters for the type, the visualization context and
    /// the variable name.
    /// </summary>
    internal interface ITableDataProvider : ITableModel {
        void SetType(PELTELOR.ElreVia.Core.LanguageModel.IType type);

        void SetVisualizationContext(VisualizationContext context);

        void SetVariableName(string aName);
    }

    internal interface ITableModel {
        int GetFirstRowIndex();

        int GetFirstColumnIndex();

        int GetColumnCount();

        int GetRowCount();

        string GetColumnName(int iColumnIndex, bool bFullyQualified);

        PELTELOR.ElreVia.Core.LanguageModel.TypeClass GetColumnType(int iColumnIndex);

        bool HasBaseType();

        ArrayBound[] GetArrayBounds();

        /// <summary>
        /// Answers yes or no and, through the out parameters, also gives the number of dimensions
        /// and the base type.
        /// </summary>
        bool IsArray(out int iCountDimensions, out PELTELOR.ElreVia.Core.LanguageModel.IType baseType);
    }
}
namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common {
    internal interface ICreatorFillingFromElement {
        void Fill(GenericVisualElem elem);
    }
}
namespace PELTELOR.ElreVia.VisualElem.VisualEditActions {    
    /// <summary>
    /// Handles editing of a visual element by mouse and keyboard. The mouse handlers return
    /// undoable actions and report through the ref flag whether the event was consumed, which the
    /// caller uses to decide whether to route the event elsewhere.
    /// </summary>
    internal interface IVisualElemEditHandler {
        bool IsClickedToModify(int x, int y);

        /// <summary>
        /// Picks a cursor for a point and may update the caller's CursorState through the ref
        /// argument.
        /// </summary>
        System.Windows.Forms.Cursor GetCursor(int x, int y, ref CursorState csState);

        PELTELOR.ElreVia.Core.Objects.IUndoableAction[] HandleMouseDown(int x, int y, ref bool bProcessed);

        PELTELOR.ElreVia.Core.Objects.IUndoableAction[] HandleMouseMove(int x, int y, ref bool bProcessed);

        PELTELOR.ElreVia.Core.Objects.IUndoableAction[] HandleMouseUp(int x, int y, ref bool bProcessed);

        bool HandleKeyDown(System.Windows.Forms.Keys key, System.Windows.Forms.Keys modifiers, int iMouseX, int iMouseY);

        bool HandleKeyUp(System.Windows.Forms.Keys key, System.Windows.Forms.Keys modifiers, int iMouseX, int iMouseY);

        void DoAdditionalPainting(System.Drawing.Graphics graphics);
    }
}
namespace PELTELOR.ElreVia.VisualElem.Table.VisualEditActions {
    internal interface IColumnAction {
        /// <summary>
        /// Returns a ColumnConfiguration built from the one passed in, together with the owner and
        /// a Hashtable of new subelements.
        /// </summary>
        ColumnConfiguration Execute(GenericVisualElem owner, ColumnConfiguration columnConfiguration, System.Collections.Hashtable newSubelements);
    }
}
