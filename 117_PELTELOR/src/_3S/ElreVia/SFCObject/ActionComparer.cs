/*
 * Orders SFC action associations by the identifier text that Common.GetIdentifier parses from each
 * association's name, and offers one shared Default instance.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.SFCObject
{
    class ActionComparer : System.Collections.Generic.IComparer<ISFCActionAssociation>
    {
        private static ActionComparer _default = new ActionComparer();

        public ActionComparer()
        {
        }

        public static ActionComparer Default
        {
            get { return _default; }
        }

        public int Compare(ISFCActionAssociation aaA, ISFCActionAssociation aaB)
        {
            if (aaA != null && aaB != null)
            {
                return Common.GetIdentifier(aaA.Name).CompareTo(Common.GetIdentifier(aaB.Name));
            }
            // If either side is null the pair counts as equal, so nulls are not ordered against
            // other entries.
            return 0;
        }
    }
}
