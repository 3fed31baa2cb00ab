/*
 * Variable reference for a variable that could not be resolved. It always reports the INVALID
 * state along with a localized state message, and it exposes an ErrorVariable and a placeholder
 * expression. Every value accessor throws InvalidOperationException, so callers have to check
 * State before reading. Suspend, resume and release do nothing.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using System;

namespace PELTELOR.ElreVia.VisuGenerated.Online.LocalVar
{
    internal class ErrorVarRef : ILocalVisualizationVarRef
    {
        ErrorVariable _errorVar = new ErrorVariable();
        /// <summary>
        /// Captured when the object is constructed, so Timestamp returns this same time for the
        /// object's whole lifetime.
        /// </summary>
        DateTime _dtCreation = DateTime.Now;
        /// <summary>
        /// The expression has no type, only the text "ErrorVarRef" for display.
        /// </summary>
        DummyExpression _expression = new DummyExpression(null, "ErrorVarRef");
        #region IOnlineVarRef Members

        public IVisuOnlineVariable Variable
        {
            get { return _errorVar; }
        }

        public void SuspendMonitoring()
        {
        }

        public void ResumeMonitoring()
        {
        }

        public IExpression Expression
        {
            get { return _expression; }
        }

        public DateTime Timestamp
        {
            get { return _dtCreation; }
        }

        public VarRefState State
        {
            get { return VarRefState.INVALID; }
        }

        public bool Forced
        {
            get { return false; }
        }

        public object Value
        {
            get { throw new System.InvalidOperationException("Accessing the value forbidden"); }
        }

        public byte[] RawValue
        {
            get { throw new System.InvalidOperationException("Accessing the RawValue forbidden"); }
        }

        public object PreparedValue
        {
            get { throw new System.InvalidOperationException("Accessing the PreparedValue forbidden"); }
            set { throw new System.InvalidOperationException("Accessing the PreparedValue forbidden"); }
        }

        public byte[] PreparedRawValue
        {
            get { throw new System.InvalidOperationException("Accessing the PreparedValue forbidden"); }
        }

        public string GetStateMessage()
        {
            return StringsVisuGenerated.OnlineVarRef_InvalidVarRef;
        }

        public void Release()
        {
        }

        /// <summary>
        /// Nothing in this class raises the event, so subscribers receive no change notifications
        /// from it.
        /// </summary>
        public event OnlineVarRefEventHandler Changed;

        #endregion
    }
}
