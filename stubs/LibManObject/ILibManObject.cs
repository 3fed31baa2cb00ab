// Part of the stand-in for the platform: the library manager object and its library references
// (implemented by part 027).
using System.Collections;

namespace PELTELOR.ElreVia.LibManObject
{
    /// <summary>Enumerates its items (ILibManItem).</summary>
    public interface ILibManObject : IEnumerable
    {
        ILibManItem this[int nIndex] { get; }
        int Add(ILibManItem item);
        void RemoveAt(int nIndex);
        ILibManItem CreateManagedLibManItem(IManagedLibrary managedLibrary);
        ILibManItem[] GetAllLibraries(bool bRecurse);
    }

    public interface ILibManItem
    {
        string Name { get; }
        void Load();
        ILibManItem[] GetDependencies();
        void Release();
        /// <summary>The item's id in its library manager.</summary>
        long Id { get; }
        /// <summary>The namespace by which the library's names are reached.</summary>
        string Namespace { get; }
    }

    public interface IManagedLibManItem : ILibManItem
    {
        IManagedLibrary ManagedLibrary { get; }
    }

    public interface IPlaceholderLibManItem : ILibManItem
    {
        string DefaultResolution { get; }

        /// <summary>The library that the placeholder resolves to, null where it resolves to none.</summary>
        IManagedLibrary EffectiveResolution { get; }
    }

    public interface IExtendedLibManItemAttributes
    {
        bool PublishSymbolsInContainer { get; }
    }

    public interface IExtendedLibManItemAttributes2 : IExtendedLibManItemAttributes
    {
        /// <summary>The library's names are hidden where it is only a dependency of another library.</summary>
        bool HideWhenReferencedAsDependency { get; }

        /// <summary>The library is a system library (its names are not offered).</summary>
        bool SystemLibrary { get; }
    }

    public interface IExtendedLibManItemAttributes3 : IExtendedLibManItemAttributes2 { }

    public interface IExtendedLibManItemAttributes4 : IExtendedLibManItemAttributes3
    {
        /// <summary>The library's names are reached only with its namespace.</summary>
        bool QualifiedOnly { get; }
    }
}
