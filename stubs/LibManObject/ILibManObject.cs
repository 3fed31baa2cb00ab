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
}
