/*
 * Adapts a local visualization variable to the online variable reference interface and pairs it
 * with a global context that is passed on in every call. State is always Good. Value reads, writes
 * through PreparedValue and the monitoring calls all go to the variable, and the variable's
 * Changed event is raised again as this reference's Changed. Initialize accepts only the concrete
 * LocalVisualizationVariable and must run before use, either through the two-argument constructor
 * or called explicitly after the parameterless one.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisuGenerated.Online.LocalVar
{
    [TypeGuid("{2AC1BA18-BE6C-4715-BF81-FF53F692A52B}")]
    sealed class LocalVisualizationVarRef : IOnlineVarRef, ILocalVisualizationVarRef2
    {
        public LocalVisualizationVarRef()
        {
        }

        public LocalVisualizationVarRef(ILocalVisualizationVariable localVisualizationVariable, IGlobalContext globalContext)
        {
            this.Initialize(localVisualizationVariable, globalContext);
        }

        public IExpression Expression
        {
            get { return _expr; }
        }

        public DateTime Timestamp
        {
            get { return DateTime.MinValue; }
        }

        /// <summary>
        /// Reports Good without asking the variable, and LocalVisualizationVariable.GetState also
        /// always returns Good.
        /// </summary>
        public VarRefState State
        {
            get { return (VarRefState.Good); }
        }

        public bool Forced
        {
            get { return false; }
        }

        public object Value
        {
            get
            {
                return _localVisualizationVariable.GetValue(_globalContext);
            }
        }

        public byte[] RawValue
        {
            get { return null; }
        }

        public object PreparedValue
        {
            // The prepared value and the current value are the same thing. The getter reads the
            // live value, and the setter writes it immediately, which raises Changed through the
            // variable whenever the new value differs.
            get { return _localVisualizationVariable.GetValue(_globalContext); }
            set { _localVisualizationVariable.WriteValue(value, _globalContext); }
        }

        public byte[] PreparedRawValue
        {
            get { return null; }
        }

        public void SuspendMonitoring()
        {
            _localVisualizationVariable.Suspend(_globalContext);
        }

        public void ResumeMonitoring()
        {
            _localVisualizationVariable.Resume(_globalContext);
        }

        public string GetStateMessage()
        {
            return null;
        }
        public void Release()
        {
            _localVisualizationVariable.Release(_globalContext);
        }
        public event OnlineVarRefEventHandler Changed;

        public IVisuOnlineVariable Variable
        {
            get { return _localVisualizationVariable; }
        }

        public void Initialize(ILocalVisualizationVariable localVisualizationVariable, IGlobalContext globalContext)
        {
            if (localVisualizationVariable == null)
                throw new ArgumentNullException("localVisualizationVariable");
            // Only the concrete class is accepted, since it provides the Changed event subscribed
            // below. Any other implementation throws ArgumentException.
            LocalVisualizationVariable lcl = localVisualizationVariable as LocalVisualizationVariable;
            if (lcl == null)
                throw new ArgumentException("localVisualizationVariable: Only implementations of LocalVisualizationExpressionVariable supported");
            lcl.Changed += OnBaseVariableChanged;

            _localVisualizationVariable = lcl;
            // A null globalContext is not checked; it is handed unchanged to every call on the
            // variable.
            _globalContext = globalContext;
            
            // The dummy expression is built from the variable's type and instance path, so
            // Expression describes the variable's path.
            _expr = new DummyExpression(_localVisualizationVariable.Type, _localVisualizationVariable.InstancePath);
        }

        private void OnBaseVariableChanged(object sender, EventArgs e)
        {
            this.RaiseChanged();
        }
          
        private void RaiseChanged()
        {
            if (this.Changed != null)
                this.Changed(this);
        }

        LocalVisualizationVariable _localVisualizationVariable;
        IGlobalContext _globalContext;
        IExpression _expr;
    }
}
