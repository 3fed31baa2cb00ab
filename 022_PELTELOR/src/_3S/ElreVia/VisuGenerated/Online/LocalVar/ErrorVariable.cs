/*
 * Online variable that is never in a usable state. IsGood and Resume return false, GetState
 * reports INVALID, and every read or write throws InvalidOperationException, whether as object,
 * double or string. Suspend, Release and Dispose have nothing to free and do nothing. ErrorVarRef
 * hands out an instance of this class as its Variable.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ConvertedIECCode;

namespace PELTELOR.ElreVia.VisuGenerated.Online.LocalVar
{
    internal class ErrorVariable : IVisuOnlineVariable
    {
        #region IVisuOnlineVariable Members

        /// <summary>
        /// Every member ignores the global context, so the answer is the same for any context,
        /// including null.
        /// </summary>
        public bool IsGood(IGlobalContext globalContext)
        {
            return false;
        }

        public VarRefState GetState(IGlobalContext globalContext)
        {
            return VarRefState.INVALID;
        }

        public object GetValue(IGlobalContext globalContext)
        {
            throw new System.InvalidOperationException("Accessing the value forbidden");
        }

        public double GetValueAsDouble(IGlobalContext globalContext)
        {
            throw new System.InvalidOperationException("Accessing the value forbidden");
        }

        public string GetValueAsString(IGlobalContext globalContext)
        {
            throw new System.InvalidOperationException("Accessing the value forbidden");
        }

        /// <summary>
        /// Returning false signals that monitoring cannot be resumed for this variable.
        /// </summary>
        public bool Resume(IGlobalContext globalContext)
        {
            return false;
        }

        public void Release(IGlobalContext globalContext)
        {
        }

        public void Suspend(IGlobalContext globalContext)
        {
        }

        public void WriteValue(object obj, IGlobalContext globalContext)
        {
            throw new System.InvalidOperationException("Accessing the value forbidden");
        }

        public void WriteValueAsDouble(double obj, IGlobalContext globalContext)
        {
            throw new System.InvalidOperationException("Accessing the value forbidden");
        }

        public void WriteValueAsString(string obj, IGlobalContext globalContext)
        {
            throw new System.InvalidOperationException("Accessing the value forbidden");
        }

        #endregion

        #region IOnlineVariable Members

        public long GetChecksum(IGlobalContext globalContext)
        {
            // Returns the same fixed value on every call, so checksum comparisons between two
            // instances of this class always match.
            return 0x12345678;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
