// Part of the stand-in for the platform: the interfaces of an object that an archive writer writes
// by its serializable values and an archive reader creates and fills again.
using System;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IArchivable
    {
        /// <summary>The names of the values that are written.</summary>
        string[] SerializableValueNames { get; }

        object GetSerializableValue(string stValueName);

        void SetSerializableValue(string stValueName, object value);

        /// <summary>Called before the values are read for writing.</summary>
        void BeforeSerialize();

        /// <summary>Called once after every stored value has been set.</summary>
        void AfterDeserialize();
    }

    /// <summary>An archivable object whose values depend on the version that is written.</summary>
    public interface IArchivable2 : IArchivable
    {
        string[] GetSerializableValueNames(IArchiveVersionInfo info, IArchiveReporter reporter);

        object GetSerializableValue(string stValueName, IArchiveVersionInfo info, IArchiveReporter reporter);
    }

    public interface IArchivable4 : IArchivable2
    {
        void BeforeSerialize(IArchiveVersionInfo info);
    }

    /// <summary>An archivable object that chooses how its generic collections are written and
    /// creates them again when they are read.</summary>
    public interface IArchivable5 : IArchivable4
    {
        /// <summary>The form of the named collection value, or null where it can't be written.</summary>
        GenericCollectionSerializationMode? GetGenericCollectionSerializationMode(string valueName, IArchiveVersionInfo info, bool forceLegacy, IArchiveReporter reporter);

        /// <summary>Creates the (empty) collection of the named value; nesting is the path of
        /// indices below the value (0 for list items and keys, 1 for values).</summary>
        object CreateSerializableValue(string valueName, byte[] nesting, IArchiveReporter reporter);
    }

    public interface IArchivable6 : IArchivable5
    {
        /// <summary>False where the object is left out of an archive of that version.</summary>
        bool IsSerializableForVersion(IArchiveVersionInfo info);
    }
}
