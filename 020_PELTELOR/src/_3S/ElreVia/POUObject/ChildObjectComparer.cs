/*
 * Sorts object stubs by name, ignoring case and comparing ordinal character values; the shared
 * Singleton instance serves every caller that needs this order.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.POUObject
{
    /// <summary>
    /// Sorted by name.
    /// </summary>
    internal class ChildObjectComparer : IComparer<IMetaObjectStub>
    {
        public static readonly ChildObjectComparer Singleton = new ChildObjectComparer();

        #region IComparer<IMetaObjectStub> Members

        public int Compare(IMetaObjectStub x, IMetaObjectStub y)
        {
            // A null stub on either side throws when its Name is read.
            return string.Compare(x.Name, y.Name, System.StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }

}
