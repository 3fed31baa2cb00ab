/*
 * Wraps an online expression as a read-only online variable reference. State, value and the
 * monitoring calls pass straight to the expression, while writes, raw bytes, timestamps and
 * forcing are stubbed out. Initialize hooks the expression's Changed event so that each change is
 * raised again as this reference's Changed. It also builds a companion variable over the same
 * expression for the Variable property. Either constructor path must reach Initialize before use,
 * because every delegating member reads _onlineExpression.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisuGenerated.Online.LocalVar
{
    [TypeGuid("{2BDFE745-0800-4580-BB8F-5058A3C4F704}")]
    public sealed class LocalVisualizationExpressionVarRef : IOnlineVarRef, ILocalVisualizationExpressionVarRef, ILocalVisualizationVarRef
    {
        public LocalVisualizationExpressionVarRef()
        {
        }
        internal LocalVisualizationExpressionVarRef(IOnlineExpression onlineExpression, ICompiledType type, string stExpression)
        {
            this.Initialize(onlineExpression, type, stExpression);
        }

        public void Initialize(IOnlineExpression onlineExpression, ICompiledType type, string stExpression)
        {
            if (onlineExpression == null)
                throw new ArgumentNullException("onlineExpression");
            if (stExpression == null)
                throw new ArgumentNullException("stExpression");
            _onlineExpression = onlineExpression;
            _onlineExpression.Changed += OnBaseExpressionChanged;
            
            // The variable and this reference share one expression, so Release or a monitoring
            // call made through either one affects both.
            _localVisualizationExpressionVariable = new LocalVisualizationExpressionVariable(onlineExpression, type);
            // The expression text only feeds the DummyExpression returned by Expression; it is not
            // evaluated here.
            _expr = new DummyExpression(type, stExpression);
        }
        
        public IExpression Expression
        {
            get { return _expr; }
        }

        /// <summary>
        /// No timestamp is tracked, so callers always get DateTime.MinValue.
        /// </summary>
        public DateTime Timestamp
        {
            get { return DateTime.MinValue; }
        }

        public VarRefState State
        {
            get { return _onlineExpression.State; }
        }

        public bool Forced
        {
            get { return false; }
        }

        public object Value
        {
            get
            {
                return _onlineExpression.Value;
            }
        }

        public byte[] RawValue
        {
            get { return null; }
        }

        /// <summary>
        /// Writing through this reference has no effect: the getter returns null and the setter
        /// discards the value.
        /// </summary>
        public object PreparedValue
        {
            get { return null; }
            set { /* NOP */ }
        }

        public byte[] PreparedRawValue
        {
            get { return null; }
        }

        public void SuspendMonitoring()
        {
            _onlineExpression.SuspendMonitoring();
        }

        public void ResumeMonitoring()
        {
            _onlineExpression.ResumeMonitoring();
        }

        public string GetStateMessage()
        {
            return null;
        }
        public void Release()
        {
            _onlineExpression.Release();
        }
        public event OnlineVarRefEventHandler Changed;

        public IVisuOnlineVariable Variable
        {
            get { return _localVisualizationExpressionVariable; }
        }

        private void OnBaseExpressionChanged(IOnlineExpression onlineExpression)
        {
            this.RaiseChanged();
        }

        /// <summary>
        /// Changed carries only this reference as its argument, so handlers read Value themselves
        /// to get the new value.
        /// </summary>
        private void RaiseChanged()
        {
            if (this.Changed != null)
                this.Changed(this);
        }

        IOnlineExpression _onlineExpression;
        LocalVisualizationExpressionVariable _localVisualizationExpressionVariable;
        IExpression _expr;
    }
}
