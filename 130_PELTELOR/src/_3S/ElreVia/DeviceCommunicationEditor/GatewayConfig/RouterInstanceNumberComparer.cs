/*
 * Orders CmpRouterInstance objects by InstanceNr in ascending order; SINGLETON lets callers share
 * one stateless instance.
 */
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    class RouterInstanceNumberComparer : IComparer<CmpRouterInstance>
    {
        internal static readonly IComparer<CmpRouterInstance> SINGLETON = new RouterInstanceNumberComparer();

        #region IComparer<CmpRouterInstance> Members

        public int Compare(CmpRouterInstance inst1, CmpRouterInstance inst2)
        {
            // For example, instance numbers 5 and 2 give 1, 2 and 5 give -1, and equal numbers
            // give 0.
            if (inst1.InstanceNr > inst2.InstanceNr)
                return 1;
            else
                if (inst1.InstanceNr < inst2.InstanceNr)
                    return -1;

            return 0;
        }
        #endregion

    }
}
