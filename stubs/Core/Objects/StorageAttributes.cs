// Part of the stand-in for the platform: the storage attributes that say from which version a type
// or member is stored, and how a member is stored (ignorable, default value, collection form).
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.Objects
{
    /// <summary>
    /// The storage version of a type or member. The version text is one version ("3.3.0.0"), or
    /// several ranges separated by ';', each "from-to" (an open end is left empty, e.g. "3.3.0.0-").
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class StorageVersionAttribute : Attribute
    {
        private readonly string _stVersion;
        private readonly List<KeyValuePair<Version, Version>> _ranges = new List<KeyValuePair<Version, Version>>();

        public StorageVersionAttribute(string stVersion)
        {
            if (stVersion == null)
                throw new ArgumentNullException("stVersion");
            _stVersion = stVersion;
            foreach (string stRange in stVersion.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = stRange.Split('-');
                Version from = ParseVersion(parts[0]);
                Version to = parts.Length > 1 ? ParseVersion(parts[1]) : null;
                _ranges.Add(new KeyValuePair<Version, Version>(from, to));
            }
        }

        private static Version ParseVersion(string st)
        {
            st = st.Trim();
            return st.Length == 0 ? null : new Version(st);
        }

        public string Version
        {
            get { return _stVersion; }
        }

        /// <summary>The version text as given (part 038 dumps it).</summary>
        public string VersionRangeList
        {
            get { return _stVersion; }
        }

        /// <summary>The first version from which the type or member is stored.</summary>
        public Version MinimalVersion
        {
            get { return _ranges.Count == 0 ? null : _ranges[0].Key; }
        }

        /// <summary>
        /// True if the version lies in one of the ranges. A single version without '-' is the start
        /// of an open range. A null version (no target version known) is in every range.
        /// </summary>
        public bool IsVersionInVersionRangeList(Version version)
        {
            if (version == null)
                return true;
            foreach (KeyValuePair<Version, Version> range in _ranges)
            {
                if ((range.Key == null || version >= range.Key) && (range.Value == null || version <= range.Value))
                    return true;
            }
            return false;
        }
    }

    /// <summary>A stored member that a reader may miss without a warning.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class StorageIgnorableAttribute : Attribute
    {
    }

    /// <summary>A member that is not written while it holds its default value.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public abstract class StorageDefaultValueBaseAttribute : Attribute
    {
        public abstract object DefaultValue { get; }

        public bool IsDefaultValue(object value)
        {
            return Equals(value, DefaultValue);
        }
    }

    public class StorageDefaultValueAttribute : StorageDefaultValueBaseAttribute
    {
        private readonly object _defaultValue;

        public StorageDefaultValueAttribute(object defaultValue)
        {
            _defaultValue = defaultValue;
        }

        public override object DefaultValue
        {
            get { return _defaultValue; }
        }
    }

    /// <summary>A generic list member that is stored as an array of its item type.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class StorageSaveAsArrayAttribute : Attribute
    {
    }

    /// <summary>A generic collection member that is stored as ArrayList/Hashtable up to the given version.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class StorageSaveAsNonGenericCollectionAttribute : Attribute
    {
        private readonly string _stVersion;

        public StorageSaveAsNonGenericCollectionAttribute()
        {
        }

        public StorageSaveAsNonGenericCollectionAttribute(string stVersion)
        {
            _stVersion = stVersion;
        }

        /// <summary>Stored as ArrayList/Hashtable from the first version up to (not including) the second.</summary>
        public StorageSaveAsNonGenericCollectionAttribute(string stFromVersion, string stToVersion)
        {
            _stVersion = stToVersion;
        }

        public string Version
        {
            get { return _stVersion; }
        }
    }

    /// <summary>A generic collection member that is stored in the legacy generic form.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class StorageSaveAsLegacyGenericCollectionAttribute : Attribute
    {
    }
}
