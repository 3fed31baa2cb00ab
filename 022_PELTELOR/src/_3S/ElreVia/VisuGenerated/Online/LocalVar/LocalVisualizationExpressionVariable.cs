/*
 * Exposes an online expression through the visualization variable interface in read-only form,
 * ignoring every IGlobalContext argument. State and value come from the expression, and the double
 * and string readers convert that same object. Writes do nothing. Suspend and Resume forward to
 * the expression's monitoring calls, and Release and Dispose both call the expression's Release.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisuGenerated.Online.LocalVar
{
    sealed class LocalVisualizationExpressionVariable : IVisuOnlineVariable
    {
        internal LocalVisualizationExpressionVariable(IOnlineExpression onlineExpression, ICompiledType type)
        {
            _onlineExpression = onlineExpression;
            _type = type;
        }

        public bool IsGood(IGlobalContext globalContext)
        {
            return VarRefState.Good == this.GetState(globalContext);
        }

        public VarRefState GetState(IGlobalContext globalContext)
        {
            return _onlineExpression.State;
        }

        public object GetValue(IGlobalContext globalContext)
        {
            return _onlineExpression.Value;
        }

        /// <summary>
        /// Goes through GetValue, so the double and string views always reflect the same current
        /// expression value.
        /// </summary>
        public double GetValueAsDouble(IGlobalContext globalContext)
        {
            object value = this.GetValue(globalContext);
            return Utilities.ConvertToDouble(value);
        }

        public string GetValueAsString(IGlobalContext globalContext)
        {
            var value = this.GetValue(globalContext);
            return System.Convert.ToString(value);
        }

        /// <summary>
        /// Any exception from resuming is swallowed and reported as false instead of propagating to
        /// the caller.
        /// </summary>
        public bool Resume(IGlobalContext globalContext)
        {
            try {
                _onlineExpression.ResumeMonitoring();
                return true;
            } catch {
                // IGlobalContext is not used
                return false;
            }
        }

        public void Release(IGlobalContext globalContext)
        {
            // IGlobalContext is not used
            _onlineExpression.Release();
        }

        public void Suspend(IGlobalContext globalContext)
        {
            // IGlobalContext is not used
            _onlineExpression.SuspendMonitoring();
        }

        public void WriteValue(object obj, IGlobalContext globalContext)
        {
            // NOP
        }

        public void WriteValueAsDouble(double obj, IGlobalContext globalContext)
        {
            // NOP
        }

        public void WriteValueAsString(string obj, IGlobalContext globalContext)
        {
            // NOP
        }

        /// <summary>
        /// Gives callers a cheap way to notice a change. In Good state it hashes the value;
        /// otherwise it hashes the state itself, so a change of state alone also changes the
        /// result. Two distinct values can still produce the same hash.
        /// </summary>
        public long GetChecksum(IGlobalContext globalContext)
        {
            if (_onlineExpression.State == VarRefState.Good)
                return _onlineExpression.Value.GetHashCode();
            else
                return _onlineExpression.State.GetHashCode();
        }

        public void Dispose()
        {
            _onlineExpression.Release();
        }

        public ICompiledType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// There is no owning element and no instance path, so both properties return null.
        /// </summary>
        public IVisualElementIEC OwningElement
        {
            get { return null; }
        }

        public string InstancePath
        {
            get { return null; }
        }
        
        IOnlineExpression _onlineExpression;
        ICompiledType _type;
    }
}
