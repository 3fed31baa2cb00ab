// Part of the stand-in for the platform: the storage attribute StorageDefaultValueEmptyCollection (a collection
// member that is not written while it is empty).
using System;
using System.Collections;

namespace PELTELOR.ElreVia.Core.Objects
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class StorageDefaultValueEmptyCollectionAttribute : StorageDefaultValueBaseAttribute
    {
        /// <summary>No single default value: any empty collection (or null) is the default.</summary>
        public override object DefaultValue
        {
            get { return null; }
        }

        public static bool IsEmptyCollection(object value)
        {
            ICollection collection = value as ICollection;
            return value == null || (collection != null && collection.Count == 0);
        }
    }
}
