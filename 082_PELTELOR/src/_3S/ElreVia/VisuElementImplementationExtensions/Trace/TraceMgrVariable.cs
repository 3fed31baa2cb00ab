/*
 * Adapts a visual element's trace variable to the core online trace interfaces and the visu trace
 * interface at once. Most properties read and write straight through to the wrapped variable. The
 * three colour getters of the online interface first try a style colour resolved by
 * TraceComplexElementCall2 and fall back to the stored colour. The Y axis index and handle live
 * only in this adapter, and it owns two buffers for timestamps and values that callers fill in
 * place. The older Get methods read stored values directly and ignore their context argument.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.VisuInterfaceExtensions.Trace;
using VisualElem = PELTELOR.ElreVia.VisualElem;
using ConvertedCode = PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace
{
    internal sealed class TraceMgrVariable : Core.Online.ITraceMgrVariable3, Core.Online.ITraceMgrVariable2,
        Core.Online.ITraceMgrVariable, VisuInterfaceExtensions.Trace.ITraceMgrVariable2,
        VisuInterfaceExtensions.Trace.ITraceMgrVariable
    {
        private VisualElem.ITraceMgrVariable _traceMgrVariable;
        private VisualElem.ITraceMgrVariable2 _traceMgrVariable2;
        private Core.Objects.IMetaObjectStub _mosApplication;
        private VisuGenerated.IComplexElementCallInitializeParameters _initParams;
        private VisualElem.IVisualElem _visualElem;
        private List<ulong> _lstTimeStamps;
        private List<object> _lstValues;
        private int _nHandle;
        private int _nYAxis;

        private TraceComplexElementCall2 _traceComplexElementCall2;

        /// <summary>
        /// The second interface is obtained with an 'as' cast, so it is null when the wrapped
        /// variable does not implement VisualElem.ITraceMgrVariable2. Every style-colour lookup
        /// checks for that null before use.
        /// </summary>
        internal TraceMgrVariable(VisualElem.ITraceMgrVariable traceMgrVariable, Core.Objects.IMetaObjectStub mosApplication,
            VisuGenerated.IComplexElementCallInitializeParameters initParams, VisualElem.IVisualElem visualElem,
            TraceComplexElementCall2 traceComplexElementCall2)
        {
            _traceMgrVariable = traceMgrVariable;
            _traceMgrVariable2 = traceMgrVariable as VisualElem.ITraceMgrVariable2;
            _mosApplication = mosApplication;
            _initParams = initParams;
            _visualElem = visualElem;
            _traceComplexElementCall2 = traceComplexElementCall2;

            // Both buffers start empty and belong to this instance. They are never replaced, so
            // references handed out by the buffer properties stay valid for the instance's
            // lifetime.
            _lstTimeStamps = new List<ulong>();
            _lstValues = new List<object>();
        }

        #region ITraceMgrVariable3 Members

        public string stVariableName
        {
            get
            {
                return _traceMgrVariable.VariableName;
            }
            set
            {
                _traceMgrVariable.VariableName = value;
            }
        }

        /// <summary>
        /// A new TraceMgrInfo is built on every read from the current variable name and the
        /// application's ObjectGuid, so the application stub must be non-null when this is read.
        /// The empty setter discards assignments.
        /// </summary>
        public Core.Online.ITraceMgrInfo tmiVariableInfo
        {
            get
            {
                return new TraceMgrInfo(_traceMgrVariable.VariableName, _mosApplication.ObjectGuid,
                    _initParams, _visualElem);
            }
            set
            {
            }
        }

        public int nGraphColor
        {
            get
            {
                // When the variable offers a GraphStyleColor, that style is resolved in the
                // visualization's global context. A non-null result wins; otherwise the stored
                // GraphColor is used, so a style that resolves to null returns GraphColor
                // unchanged. Resolving needs _initParams and its VisualizationInstance to be set.
                if (_traceMgrVariable2 != null && _traceMgrVariable2.GraphStyleColor != null)
                {
                    int? nGraphColor =
                        _traceComplexElementCall2.RetrieveStyleColorValue(_traceMgrVariable2.GraphStyleColor,
                        _initParams.VisualizationInstance.GlobalContext);
                    if (nGraphColor != null)
                        return (int)nGraphColor;
                }
                return _traceMgrVariable.GraphColor;
            }
            set
            {
                // Writes only the stored colour. If a style colour resolves, the getter keeps
                // returning the style value, and this assignment is not visible through it.
                _traceMgrVariable.GraphColor = value;
            }
        }

        public int nGraphType
        {
            get
            {
                return (int)_traceMgrVariable.GraphType;
            }
            set
            {
                // The enum cast accepts any int without a range check, so values with no named
                // EGraphType member are stored as they are.
                _traceMgrVariable.GraphType = (VisualElem.EGraphType)value;
            }
        }

        public float fMaxWarningArea
        {
            get
            {
                return _traceMgrVariable.MaxWarningArea;
            }
            set
            {
                _traceMgrVariable.MaxWarningArea = value;
            }
        }

        public bool bActivateMaxWarning
        {
            get
            {
                return _traceMgrVariable.ActivateMaxWarning;
            }
            set
            {
                _traceMgrVariable.ActivateMaxWarning = value;
            }
        }

        public int nMaxColor
        {
            get
            {
                // Uses the same resolution as nGraphColor, with MaxStyleColor in place of the
                // graph style and MaxColor as the fallback.
                if (_traceMgrVariable2 != null && _traceMgrVariable2.MaxStyleColor != null)
                {
                    int? nMaxColor =
                        _traceComplexElementCall2.RetrieveStyleColorValue(_traceMgrVariable2.MaxStyleColor,
                        _initParams.VisualizationInstance.GlobalContext);
                    if (nMaxColor != null)
                        return (int)nMaxColor;
                }
                return _traceMgrVariable.MaxColor;
            }
            set
            {
                _traceMgrVariable.MaxColor = value;
            }
        }

        public float fMinWarningArea
        {
            get
            {
                return _traceMgrVariable.MinWarningArea;
            }
            set
            {
                _traceMgrVariable.MinWarningArea = value;
            }
        }

        public bool bActivateMinWarning
        {
            get
            {
                return _traceMgrVariable.ActivateMinWarning;
            }
            set
            {
                _traceMgrVariable.ActivateMinWarning = value;
            }
        }

        public int nMinColor
        {
            get
            {
                // Uses the same resolution as nGraphColor, with MinStyleColor in place of the
                // graph style and MinColor as the fallback. The setter below writes only MinColor.
                if (_traceMgrVariable2 != null && _traceMgrVariable2.MinStyleColor != null)
                {
                    int? nMinColor =
                        _traceComplexElementCall2.RetrieveStyleColorValue(_traceMgrVariable2.MinStyleColor,
                        _initParams.VisualizationInstance.GlobalContext);
                    if (nMinColor != null)
                        return (int)nMinColor;
                }
                return _traceMgrVariable.MinColor;
            }
            set
            {
                _traceMgrVariable.MinColor = value;
            }
        }

        /// <summary>
        /// Kept only in this adapter and never passed to the wrapped variable. It starts at 0 until
        /// assigned.
        /// </summary>
        public int nYAxis
        {
            get
            {
                return _nYAxis;
            }
            set
            {
                _nYAxis = value;
            }
        }

        /// <summary>
        /// Like nYAxis, this is a local value starting at 0 that the wrapped variable never sees.
        /// </summary>
        public int nHandle
        {
            get
            {
                return _nHandle;
            }
            set
            {
                _nHandle = value;
            }
        }

        public object[] Times
        {
            get
            {
                throw new NotImplementedException("Times");
            }
            set
            {

            }
        }

        public object[] Values
        {
            get
            {
                throw new NotImplementedException("Values");
            }
            set
            {

            }
        }

        public System.Collections.Hashtable htPlotLib
        {
            get
            {
                throw new NotImplementedException("Hashtable");
            }
            set
            {

            }
        }

        public bool bVisible
        {
            get
            {
                throw new NotImplementedException("bVisible");
            }
            set
            {

            }
        }

        /// <summary>
        /// gets the timestamp buffer used to store all timestamps gathererd
        /// due to trace continuation.
        /// </summary>
        public List<ulong> TimeStampBuffer
        {
            // The same list instance is returned on every call, and callers append to it directly.
            // Nothing here keeps its length in step with ValueBuffer.
            get { return _lstTimeStamps; }
        }

        /// <summary>
        /// gets the value buffer used to store all values gathererd
        /// due to trace continuation. 
        /// </summary>
        public List<object> ValueBuffer
        {
            get { return _lstValues; }
        }
        #endregion

        #region ITraceMgrVariable Members

        /// <summary>
        /// Unlike nGraphColor, this returns the stored GraphColor without consulting any style
        /// colour, and the context argument is not used.
        /// </summary>
        public int GetGraphColor(ConvertedCode.IGlobalContext globalContext)
        {
            return _traceMgrVariable.GraphColor;
        }

        public short GetGraphType(ConvertedCode.IGlobalContext globalContext)
        {
            return (short)_traceMgrVariable.GraphType;
        }

        public float GetMinWarningArea(ConvertedCode.IGlobalContext globalContext)
        {
            return _traceMgrVariable.MinWarningArea;
        }

        public int GetMinColor(ConvertedCode.IGlobalContext globalContext)
        {
            // Reads the stored colour directly, as GetMaxColor below also does. Both can therefore
            // differ from nMinColor and nMaxColor when a style colour resolves.
            return _traceMgrVariable.MinColor;
        }

        public bool IsActivateMinWarning(ConvertedCode.IGlobalContext globalContext)
        {
            return _traceMgrVariable.ActivateMinWarning;
        }

        public float GetMaxWarningArea(ConvertedCode.IGlobalContext globalContext)
        {
            return _traceMgrVariable.MaxWarningArea;
        }

        public int GetMaxColor(ConvertedCode.IGlobalContext globalContext)
        {
            return _traceMgrVariable.MaxColor;
        }

        public bool IsActivateMaxWarning(ConvertedCode.IGlobalContext globalContext)
        {
            return _traceMgrVariable.ActivateMaxWarning;
        }

        #endregion

        #region ITraceMgrVariable Members


        /// <summary>
        /// Returns the same name as stVariableName. The context argument is not used.
        /// </summary>
        public string GetVariableName(ConvertedCode.IGlobalContext globalContext)
        {
            return _traceMgrVariable.VariableName;
        }

        #endregion
    }
}
