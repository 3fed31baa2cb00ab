/*
 * Holds, per member, the data needed to read, write or copy that member through delegates.
 * SerializableMemberAccess pairs a storage tag name and storage-related attributes with the
 * member's type and getter and setter delegates. CloneableMemberAccess pairs a DuplicationMethod
 * with the same type and accessors. Both are sealed and keep every value in readonly fields set
 * once by the constructor, so an instance cannot change after it is built.
 */
using System;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.ObjectManager
{
    internal sealed class SerializableMemberAccess
    {
        public readonly string TagName;
        public readonly StorageVersionAttribute StorageVersion;

        public readonly bool Ignorable;

        public readonly StorageDefaultValueBaseAttribute DefaultValue;

        public readonly StorageSaveAsArrayAttribute SaveAsArray;

        public readonly StorageSaveAsNonGenericCollectionAttribute SaveAsNonGenericCollection;

        public readonly StorageSaveAsLegacyGenericCollectionAttribute SaveAsLegacyGenericCollection;

        public readonly Type Type;

        public readonly GetterDelegate Getter;

        public readonly SetterDelegate Setter;

        /// <summary>
        /// Every argument is stored exactly as passed, with no null checks, so callers reading the
        /// attribute, type or delegate fields must allow for null.
        /// </summary>
        public SerializableMemberAccess(string stTagName, StorageVersionAttribute storageVersion, bool bIgnorable, StorageDefaultValueBaseAttribute defaultValue, StorageSaveAsArrayAttribute saveAsArray, StorageSaveAsNonGenericCollectionAttribute saveAsNonGenericCollection, StorageSaveAsLegacyGenericCollectionAttribute saveAsLegacyGenericCollection, Type type, GetterDelegate getter, SetterDelegate setter)
        {
            TagName = stTagName;
            StorageVersion = storageVersion;
            Ignorable = bIgnorable;
            DefaultValue = defaultValue;
            SaveAsArray = saveAsArray;
            SaveAsNonGenericCollection = saveAsNonGenericCollection;
            SaveAsLegacyGenericCollection = saveAsLegacyGenericCollection;
            Type = type;
            Getter = getter;
            Setter = setter;
        }
    }

    internal sealed class CloneableMemberAccess
    {
        public readonly DuplicationMethod Duplication;

        public readonly Type Type;

        public readonly GetterDelegate Getter;

        public readonly SetterDelegate Setter;

        /// <summary>
        /// Like the serializable variant, this copies its arguments into readonly fields unchecked,
        /// so any field may be null.
        /// </summary>
        public CloneableMemberAccess(DuplicationMethod duplication, Type type, GetterDelegate getter, SetterDelegate setter)
        {
            Duplication = duplication;
            Type = type;
            Getter = getter;
            Setter = setter;
        }
    }
}
