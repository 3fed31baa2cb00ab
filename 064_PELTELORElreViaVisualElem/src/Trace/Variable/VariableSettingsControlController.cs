/*
 * Edits the trace display settings of one variable: which signal kind and variable it traces, its
 * graph color, its line and point style, and optional lower and upper warning limits with their
 * colors. The constructor pushes fixed style choices, the visualization's style colors and the
 * input-assistant categories to the model listener. Initialize must then be called with a
 * VariableNode before any change handler runs, because every handler writes into the object taken
 * from that node's Variable property. Each view change updates that object directly and reports
 * the result, including error texts, back through the model listener. The graph style is stored as
 * one EGraphType, which is split into a line part and a point part for display and recombined
 * whenever either part changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PELTELOR.ElreVia.VisualElem.Trace.Common;
using PELTELOR.ElreVia.VisualElem.Trace.TableModel;
using PELTELOR.ElreVia.VisualStyles;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Core.Online;

using View = System.Windows.Forms.IWin32Window;

namespace PELTELOR.ElreVia.VisualElem.Trace.Variable
{
    /// <summary>
    /// Model and controller for variable settings. Model and Controller are implemented together because the logic
    /// is simple.
    /// </summary>
    internal sealed class VariableSettingsControlController : AbstractTraceConfigController, IVariableSettingsControlViewListener
    {
        #region Constructors

        internal VariableSettingsControlController(IVariableSettingsControlModelListener variableSettingsControlModelListener, int iProjectHandle, Guid gdApplication, Guid gdVisualization)
            : base(iProjectHandle, gdApplication, gdVisualization)
        {
            // The listener is only checked in debug builds; a null listener fails at its first use
            // below instead.
            Debug.Assert(null != variableSettingsControlModelListener);
            _variableSettingsControlModelListener = variableSettingsControlModelListener;

            // Exactly three line types and three point types are offered, and ConvertToGraphType
            // maps each of the nine pairs to a graph type.
            _variableSettingsControlModelListener.ShowLineTypes(new ELineType[] { ELineType.Line, ELineType.Step, ELineType.None });
            _variableSettingsControlModelListener.ShowPointTypes(new EPointType[] { EPointType.Dot, EPointType.Cross, EPointType.None });

            // If the style supplies no colors, the list stays empty and the user is told why using
            // the error text from the lookup; construction goes on, so the color controls later
            // receive an empty list.
            string stStyleError = null;
            _styleColors = new List<IVisualizationStyleEntry>();
            ICollection<IVisualizationStyleEntry> colors = Utils.GetStyleColors(_iProjectHandle, _gdVisualization, out stStyleError);
            if (colors != null)
            {
                _styleColors.AddRange(colors);
            }
            else
            {
                SystemInstances.Engine.MessageService.Information(string.Format(Strings.StyleNotInstalled_Warning, stStyleError));
            }

            // Slot 0 offers variables restricted to s_PrimitiveTypeClasses, and creating it also
            // decides whether pointers may be picked, which LauchInputAssistant applies later;
            // slot 1 offers parameters.
            _inputAssistantCategories = new IInputAssistantCategory[2];
            _inputAssistantCategories[0] = CreateVarInputCategory(Strings.TraceVariablesCategory, s_PrimitiveTypeClasses, OnInputAssistantVariable, out _bAllowPointerForVariable);
            _inputAssistantCategories[1] = CreateParamInputCategory();

            // The one-element arrays reuse the same category objects, so IntellisenseCategories
            // can offer only the category matching the current signal while the full input
            // assistant shows both.
            _intellisenseCategoriesVariable = new IInputAssistantCategory[1];
            _intellisenseCategoriesVariable[0] = _inputAssistantCategories[0];
            _intellisenseCategoriesParameters = new IInputAssistantCategory[1];
            _intellisenseCategoriesParameters[0] = _inputAssistantCategories[1];
        }
        #endregion

        #region implementation of IVariableSettingsControlViewListener
        /// <summary>
        /// A name that fits one signal kind does not fit the other, so switching kinds clears the
        /// name in the view and in the stored variable; VariableChanged then validates the empty
        /// name against the new kind.
        /// </summary>
        public void SignalChanged(ESignal eSignal)
        {
            _eSignal = eSignal;
            _variableSettingsControlModelListener.ShowVariable(String.Empty);
            VariableChanged(String.Empty);
        }

        /// <summary>
        /// Stores the name in its resolved form but shows the user-readable form, then validates
        /// the stored form. An empty name is stored and validated as it is, without any lookup.
        /// </summary>
        public void VariableChanged(string stVariable)
        {
            bool bIsParamLoc = false;
            if (!string.IsNullOrEmpty(stVariable))
            {
                // For parameter signals the user types a display path; it is replaced by the
                // parameter location when one is found and kept as typed otherwise.
                if (ESignal.Parameter == _eSignal)
                {
                    // retrieve paramLoc from display path
                    string stLocation = ParamHelper.FindParamLocByDisplayPath(_iProjectHandle, _gdApplication, stVariable);
                    if (!String.IsNullOrEmpty(stLocation))
                    {
                        stVariable = stLocation;
                    }
                }
                bIsParamLoc = ParamHelper.IsParamLoc(stVariable);
            }

            // The stored name may differ from what the view shows: a parameter location is stored,
            // while its visible name is displayed.
            _traceMgrVariableWorkingCopy.VariableName = stVariable;

            if (bIsParamLoc)
            {
                stVariable = ParamHelper.VisibleName(stVariable, false);
            }

            _variableSettingsControlModelListener.ShowVariable(stVariable);

            // The node is redrawn with the new name before validation reports any error for the
            // Variable field.
            _variableNode.Invalidate();
            ValidateVariable(_traceMgrVariableWorkingCopy.VariableName);
        }

        /// <summary>
        /// Returns without changes when the assistant yields nothing. Otherwise the signal kind is
        /// derived from the chosen text and shown before VariableChanged, so resolution and
        /// validation use the new kind.
        /// </summary>
        public void LauchInputAssistant(View owner)
        {
            AllowPointers = _bAllowPointerForVariable;
            string stVariable = LauchInputAssistant(owner, _inputAssistantCategories);

            if (!String.IsNullOrEmpty(stVariable))
            {
                _eSignal = DetermineSignal(stVariable);
                _variableSettingsControlModelListener.ShowSignal(_eSignal);
                VariableChanged(stVariable);
            }
        }

        /// <summary>
        /// The color argument is dereferenced unconditionally, so it must not be null. The named
        /// style color is stored only on variables that implement ITraceMgrVariable2, while the
        /// plain ARGB value of its original color is stored on every variable.
        /// </summary>
        public void GraphColorChanged(INamedStyleColor color)
        {
            ITraceMgrVariable2 ext = _traceMgrVariableWorkingCopy as ITraceMgrVariable2;
            if (ext != null)
            {
                ext.GraphStyleColor = color;
            }
            _traceMgrVariableWorkingCopy.GraphColor = color.OriginalColor.ToArgb();
            _variableNode.Invalidate();
        }

        /// <summary>
        /// Keeps the current point part and combines it with the new line part. For example, with
        /// Dots stored and Step picked, the point part is Dot and the result is DotsStep. The
        /// result is echoed back because the pair may change: picking None while no point is shown
        /// gives DotsLine, so the view then shows Line and Dot.
        /// </summary>
        public void LineTypeChanged(ELineType eLineType)
        {
            EPointType ePointType = ConvertToPointType(_traceMgrVariableWorkingCopy.GraphType);
            EGraphType eGraphType = ConvertToGraphType(eLineType, ePointType);
            _traceMgrVariableWorkingCopy.GraphType = eGraphType;

            ShowGraphType(eGraphType);
        }

        /// <summary>
        /// Keeps the current line part and combines it with the new point part; for example, Step
        /// stored and Cross picked gives StepCrosses.
        /// </summary>
        public void PointTypeChanged(EPointType ePointType)
        {
            ELineType eLineType = ConvertToLineType(_traceMgrVariableWorkingCopy.GraphType);
            EGraphType eGraphType = ConvertToGraphType(eLineType, ePointType);
            _traceMgrVariableWorkingCopy.GraphType = eGraphType;

            ShowGraphType(eGraphType);
        }

        /// <summary>
        /// The area and color editors are enabled or disabled together with the option; a stored
        /// limit value is kept while the option is off.
        /// </summary>
        public void ActivateMinWarningOptionChanged(bool bActiveWarning)
        {
            _traceMgrVariableWorkingCopy.ActivateMinWarning = bActiveWarning;

            _variableSettingsControlModelListener.SetEnabled(EditorPosition.MinWarningArea, bActiveWarning);
            _variableSettingsControlModelListener.SetEnabled(EditorPosition.MinColor, bActiveWarning);
        }

        /// <summary>
        /// On a parse failure the previous limit stays stored and an error is shown; on success the
        /// empty message clears any earlier error on this field.
        /// </summary>
        public void LowerLimitChanged(string stValue)
        {
            bool bError = false;
            string stErrorMsg = string.Empty;

            float fValue = Utils.TraceConfigurationUtilities.ConvertFromIEC(stValue, out bError);
            if (bError)
            {
                stErrorMsg = Strings.NumericValueExpected;
            }
            else
            {
                 _traceMgrVariableWorkingCopy.MinWarningArea = fValue;
            }
            _variableSettingsControlModelListener.ShowError(EditorPosition.MinWarningArea, stErrorMsg);
        }

        public void MinWarningColorChanged(INamedStyleColor color)
        {
            ITraceMgrVariable2 ext = _traceMgrVariableWorkingCopy as ITraceMgrVariable2;
            if (ext != null)
            {
                ext.MinStyleColor = color;
            }
            _traceMgrVariableWorkingCopy.MinColor = color.OriginalColor.ToArgb();
        }

        public void ActivateMaxWarningOptionChanged(bool bActiveWarning)
        {
            _traceMgrVariableWorkingCopy.ActivateMaxWarning = bActiveWarning;

            _variableSettingsControlModelListener.SetEnabled(EditorPosition.MaxWarningArea, bActiveWarning);
            _variableSettingsControlModelListener.SetEnabled(EditorPosition.MaxColor, bActiveWarning);
        }

        /// <summary>
        /// Same rules as LowerLimitChanged, applied to the upper limit and its editor.
        /// </summary>
        public void UpperLimitChanged(string stValue)
        {
            bool bError = false;
            string stErrorMsg = string.Empty;
            float fValue = Utils.TraceConfigurationUtilities.ConvertFromIEC(stValue, out bError);
            if (bError)
            {
                stErrorMsg = Strings.NumericValueExpected;
            }
            else
            {
                _traceMgrVariableWorkingCopy.MaxWarningArea = fValue;
            }
            _variableSettingsControlModelListener.ShowError(EditorPosition.MaxWarningArea, stErrorMsg);
        }

        /// <summary>
        /// Like GraphColorChanged, but without redrawing the node.
        /// </summary>
        public void MaxWarningColorChanged(INamedStyleColor color)
        {
            ITraceMgrVariable2 ext = _traceMgrVariableWorkingCopy as ITraceMgrVariable2;
            if (ext != null)
            {
                ext.MaxStyleColor = color;
            }
            _traceMgrVariableWorkingCopy.MaxColor = color.OriginalColor.ToArgb();
        }
        #endregion

        #region private methods
        /// <summary>
        /// For parameter signals only existence is checked; otherwise IsTraceVariable supplies the
        /// message, and the resolved type and the ignored flag are discarded. An empty message
        /// clears the error shown on the Variable field.
        /// </summary>
        private void ValidateVariable(string stVariable)
        {
            string stErrorMsg = string.Empty;
            IType type = null;
            if (ESignal.Parameter == _eSignal)
            {
                if (ParamHelper.ParameterExists(stVariable))
                {
                    stErrorMsg = string.Empty;
                }
                else
                {
                    stErrorMsg = Strings.UnknownTraceParameter;
                }
            }
            else
            {
                bool bIgnored = false;
                IsTraceVariable(stVariable, out type, out stErrorMsg, out bIgnored);
            }
            _variableSettingsControlModelListener.ShowError(EditorPosition.Variable, stErrorMsg);
        }

        private void ShowGraphType(EGraphType eGraphType)
        {
            _variableSettingsControlModelListener.ShowLineType(ConvertToLineType(eGraphType));
            _variableSettingsControlModelListener.ShowPointType(ConvertToPointType(eGraphType));
        }
        /// <summary>
        /// Delegates to the shared helper with the style colors loaded in the constructor, which
        /// may be an empty list.
        /// </summary>
        internal INamedStyleColor DeriveNamedStyleColor(INamedStyleColor color, int iColor)
        {
            return Trace.Common.Utils.DeriveNamedStyleColor(_styleColors, color, iColor);
        }
        
        /// <summary>
        /// Must run before any change handler, since it sets the node and the variable object those
        /// handlers use. The signal kind is determined and shown before VariableChanged so that
        /// resolution and validation use the right kind.
        /// </summary>
        internal void Initialize(VariableNode variableNode)
        {
            _variableNode = variableNode;
            _traceMgrVariableWorkingCopy = variableNode.Variable;
            _variableSettingsControlModelListener.InitializeVariableSelection(_inputAssistantCategories, IntelliSenseItemsCallback);

            _eSignal = DetermineSignal(_traceMgrVariableWorkingCopy.VariableName);
            _variableSettingsControlModelListener.ShowSignal(_eSignal);
            _variableSettingsControlModelListener.ShowVariable(_traceMgrVariableWorkingCopy.VariableName);

            VariableChanged(_traceMgrVariableWorkingCopy.VariableName);

            // These stay null for variables without ITraceMgrVariable2, and the view then only
            // receives the ARGB integers.
            INamedStyleColor graphStyleColor = null;
            INamedStyleColor minStyleColor = null;
            INamedStyleColor maxStyleColor = null;

            int iColorGraph = _traceMgrVariableWorkingCopy.GraphColor;
            int iColorMin = _traceMgrVariableWorkingCopy.MinColor;
            int iColorMax = _traceMgrVariableWorkingCopy.MaxColor;
            
            ITraceMgrVariable2 ext = _traceMgrVariableWorkingCopy as ITraceMgrVariable2;
            if (ext != null)
            {
                graphStyleColor = ext.GraphStyleColor;
                minStyleColor = ext.MinStyleColor;
                maxStyleColor = ext.MaxStyleColor;
            }

            _variableSettingsControlModelListener.ShowStyleColors(_styleColors);
            _variableSettingsControlModelListener.ShowGraphColor(graphStyleColor, iColorGraph);
            ShowGraphType(_traceMgrVariableWorkingCopy.GraphType);

            bool bActiveOption = _traceMgrVariableWorkingCopy.ActivateMinWarning;
            _variableSettingsControlModelListener.ShowActivateMinWarningOption(bActiveOption);
            _variableSettingsControlModelListener.SetEnabled(EditorPosition.MinWarningArea, bActiveOption);
            _variableSettingsControlModelListener.SetEnabled(EditorPosition.MinColor, bActiveOption);

            // Both limits are formatted as LREAL values for display.
            _variableSettingsControlModelListener.ShowLowerLimit(Utils.TraceConfigurationUtilities.ConvertToIEC(_traceMgrVariableWorkingCopy.MinWarningArea, TypeClass.LReal));
            _variableSettingsControlModelListener.ShowMinWarningColor(minStyleColor, iColorMin);

            bActiveOption = _traceMgrVariableWorkingCopy.ActivateMaxWarning;
            _variableSettingsControlModelListener.ShowActivateMaxWarningOption(bActiveOption);
            _variableSettingsControlModelListener.SetEnabled(EditorPosition.MaxWarningArea, bActiveOption);
            _variableSettingsControlModelListener.SetEnabled(EditorPosition.MaxColor, bActiveOption);

            _variableSettingsControlModelListener.ShowUpperLimit(Utils.TraceConfigurationUtilities.ConvertToIEC(_traceMgrVariableWorkingCopy.MaxWarningArea, TypeClass.LReal));
            _variableSettingsControlModelListener.ShowMaxWarningColor(maxStyleColor, iColorMax);
        }

        /// <summary>
        /// Copies every ITraceMgrVariable property assigned here, including the name. The style
        /// colors are copied only when both source and target implement ITraceMgrVariable2;
        /// otherwise the target keeps its own.
        /// </summary>
        internal static void CopyTo(ITraceMgrVariable source, ITraceMgrVariable target)
        {
            target.ActivateMaxWarning = source.ActivateMaxWarning;
            target.ActivateMinWarning = source.ActivateMinWarning;
            target.GraphColor = source.GraphColor;
            target.GraphType = source.GraphType;
            target.MaxColor = source.MaxColor;
            target.MaxWarningArea = source.MaxWarningArea;
            target.MinColor = source.MinColor;
            target.MinWarningArea = source.MinWarningArea;
            target.VariableName = source.VariableName;

            ITraceMgrVariable2 extSource = source as ITraceMgrVariable2;
            ITraceMgrVariable2 extTarget = target as ITraceMgrVariable2;
            if (extSource != null && extTarget != null)
            {
                extTarget.GraphStyleColor = extSource.GraphStyleColor;
                extTarget.MinStyleColor = extSource.MinStyleColor;
                extTarget.MaxStyleColor = extSource.MaxStyleColor;
            }
        }

        /// <summary>
        /// Extracts the line part of a graph type. Dots and Crosses have no line; graph types not
        /// listed fall back to Line.
        /// </summary>
        private static ELineType ConvertToLineType(EGraphType eGraphType)
        {
            ELineType eLineType = ELineType.None;
            switch (eGraphType)
            {
                case EGraphType.DotsLine:
                case EGraphType.Line:
                case EGraphType.LineCrosses:
                    eLineType = ELineType.Line;
                    break;
                case EGraphType.DotsStep:
                case EGraphType.Step:
                case EGraphType.StepCrosses:
                    eLineType = ELineType.Step;
                    break;
                case EGraphType.Dots:
                case EGraphType.Crosses:
                    eLineType = ELineType.None;
                    break;
                default:
                    eLineType = ELineType.Line;
                    break;
            }
            return eLineType;
        }

        /// <summary>
        /// Extracts the point part of a graph type. Graph types not listed, including Line and
        /// Step, give None.
        /// </summary>
        private static EPointType ConvertToPointType(EGraphType eGraphType)
        {
            EPointType ePointType = EPointType.None;
            switch (eGraphType)
            {
                case EGraphType.DotsLine:
                case EGraphType.DotsStep:
                case EGraphType.Dots:
                    ePointType = EPointType.Dot;
                    break;

                case EGraphType.Crosses:
                case EGraphType.LineCrosses:
                case EGraphType.StepCrosses:
                    ePointType = EPointType.Cross;
                    break;

                default:
                    ePointType = EPointType.None;
                    break;
            }
            return ePointType;
        }

        /// <summary>
        /// Combines a line part and a point part, for example Line with Cross gives LineCrosses.
        /// </summary>
        private static EGraphType ConvertToGraphType(ELineType eLineType, EPointType ePointType)
        {
            EGraphType eGraphType = default(EGraphType);
            switch (eLineType)
            {
                case ELineType.None:
                    switch (ePointType)
                    {
                        case EPointType.None:
                            eGraphType = default(EGraphType);
                            break;
                        case EPointType.Dot:
                            eGraphType = EGraphType.Dots;
                            break;
                        case EPointType.Cross:
                            eGraphType = EGraphType.Crosses;
                            break;
                    }
                    break;
                case ELineType.Line:
                    switch (ePointType)
                    {
                        case EPointType.None:
                            eGraphType = EGraphType.Line;
                            break;
                        case EPointType.Dot:
                            eGraphType = EGraphType.DotsLine;
                            break;
                        case EPointType.Cross:
                            eGraphType = EGraphType.LineCrosses;
                            break;
                    }
                    break;
                case ELineType.Step:
                    switch (ePointType)
                    {
                        case EPointType.None:
                            eGraphType = EGraphType.Step;
                            break;
                        case EPointType.Dot:
                            eGraphType = EGraphType.DotsStep;
                            break;
                        case EPointType.Cross:
                            eGraphType = EGraphType.StepCrosses;
                            break;
                    }
                    break;
            }

            // set a default value, if nothing found
            if (eGraphType == default(EGraphType))
            {
                eGraphType = EGraphType.DotsLine;
            }
            return eGraphType;
        }
        #endregion

        #region protected members

        /// <summary>
        /// Used by the base class for IntelliSense: parameter signals get only the parameter
        /// category, and all other signals get only the variable category.
        /// </summary>
        protected override IInputAssistantCategory[] IntellisenseCategories
        {
            get
            {
                if (ESignal.Parameter == _eSignal)
                {
                    return _intellisenseCategoriesParameters;
                }
                return _intellisenseCategoriesVariable;
            }
        }
        #endregion
       
        #region private data
        private IVariableSettingsControlModelListener _variableSettingsControlModelListener;
        /// <summary>
        /// Set by Initialize from the node's Variable property; every change handler writes into
        /// it.
        /// </summary>
        private ITraceMgrVariable _traceMgrVariableWorkingCopy;
        private VariableNode _variableNode;

        private IInputAssistantCategory[] _inputAssistantCategories;
        private IInputAssistantCategory[] _intellisenseCategoriesVariable;
        private IInputAssistantCategory[] _intellisenseCategoriesParameters;
        /// <summary>
        /// Set by CreateVarInputCategory in the constructor and applied each time the input
        /// assistant opens.
        /// </summary>
        private bool _bAllowPointerForVariable;

        /// <summary>
        /// The current signal kind. It controls path resolution, validation and which IntelliSense
        /// category is offered.
        /// </summary>
        private ESignal _eSignal;

        /// <summary>
        /// Never null after construction, and empty when the visualization style supplied no
        /// colors.
        /// </summary>
        private List<IVisualizationStyleEntry> _styleColors;
        #endregion
    }
}
