/*
 * Implements both trace type helper interfaces by forwarding each call unchanged to static TOU
 * methods, so the class holds no state and adds no logic of its own.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TraceObject
{
    [TypeGuid("{300BD1EC-C424-4866-9450-25E331FF1ADE}")]
    class TraceTypeHelper : ITraceTypeHelper2, ITraceTypeHelper
	{

        #region ITraceTypeHelper2 Members

        /// <summary>
        /// Passes the expression and gdApp straight to TOU without checking either, so empty or
        /// null input behaves exactly as TOU handles it.
        /// </summary>
        public IIECExprInfo GetIECExprInfo(string stExpression, Guid gdApp)
        {
            return TOU.GetIECExprInfo(stExpression, gdApp);
        }

        #endregion

        #region ITraceTypeHelper Members

        /// <summary>
        /// TOU assigns stPointerExp, as the out parameter requires, whatever the returned result.
        /// </summary>
        public bool IsPointerDeref(string stExp, out string stPointerExp)
        {
            return TOU.IsPointerDeref(stExp, out stPointerExp);
        }

        public bool ContainsPointerDeref(string stExp)
        {
            return TOU.ContainsPointerDeref(stExp);
        }

        #endregion
    }
}
