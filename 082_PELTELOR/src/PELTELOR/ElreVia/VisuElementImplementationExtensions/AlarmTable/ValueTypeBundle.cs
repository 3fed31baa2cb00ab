/*
 * Pairs an alarm value with its IEC type code and serves both through ITypedValue. The first
 * constructor parses the configured variable only to learn the resulting type, then registers the
 * alarm manager variable as an online variable and adds it to the caller's list; IsGood later
 * copies that variable's value into the cache. The second constructor holds a fixed value and
 * type.
 */
namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.AlarmTable
{
    using System;
    using System.Collections.Generic;

    using PELTELOR.ElreVia.ConvertedIECCode;
    using PELTELOR.ElreVia.OnlineExpressionInterpreter;
    using PELTELOR.ElreVia.VisuGenerated;
    using PELTELOR.ElreVia.VisuInterfaceExtensions.AlarmTable;

    internal sealed class ValueTypeBundle : ITypedValue
    {
        #region constructors and destructor
        internal ValueTypeBundle(string stConfiguredVariable, string stAlarmManagerVariable,
            Guid gdOnlineApplication, IVisuOnlineManager onlineManager, IOnlineExpressionInterpreter onlineExpressionInterpreter,
            List<IVisuOnlineVariable> allOnlineVariables, IVisualElementIEC pVisElement, IGlobalContext globalContext)
        {
            IOnlineExpression onlineExpression = onlineExpressionInterpreter.Parse(gdOnlineApplication, stConfiguredVariable);
            _lType = (int)onlineExpression.ResultingType;
            _onlineVariable = onlineManager.RegisterVariable(pVisElement, stAlarmManagerVariable, globalContext);
            allOnlineVariables.Add(_onlineVariable);
        }

        internal ValueTypeBundle(object value, long lType)
        {
            _value = value;
            _lType = lType;
        }
        #endregion

        #region methods
        /// <summary>
        /// Returns false for bundles built from a fixed value, since they have no online variable.
        /// A false result leaves the last cached value in place.
        /// </summary>
        internal bool IsGood(IGlobalContext globalContext)
        {
            if (_onlineVariable == null)
            {
                return false;
            }
            bool bSuccess = _onlineVariable.IsGood(globalContext);
            if (bSuccess)
            {
                _value = _onlineVariable.GetValue(globalContext);
            }
            return bSuccess;
        }
        #endregion

        #region ITypedValue Members

        /// <summary>
        /// Returns the cached value, so for an online bundle it is only current after a successful
        /// IsGood; before the first one it is null.
        /// </summary>
        public object GetValue(IGlobalContext globalContext)
        {
            return _value;
        }

        public long GetType(IGlobalContext globalContext)
        {
            return _lType;
        }
        #endregion

        #region static methods
        /// <summary>
        /// Hashes the value read with a null context; a null value hashes as the string "null"
        /// instead of throwing.
        /// </summary>
        internal static long GetChecksum(ITypedValue typedValue)
        {
            object value = typedValue.GetValue(null);
            if (value == null)
            {
                return "null".GetHashCode();
            }
            else
                return value.GetHashCode();
        }
        #endregion

        private IVisuOnlineVariable _onlineVariable;
        private object _value;
        private long _lType;
    }
}
