// Part of the stand-in for the platform: the library manager object and its library references
// (implemented by part 027).
using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.LibManObject
{
    /// <summary>Enumerates its items (ILibManItem).</summary>
    public interface ILibManObject : IEnumerable, IObject
    {
        ILibManItem this[int nIndex] { get; }
        /// <summary>The number of direct items.</summary>
        int Count { get; }
        int Add(ILibManItem item);
        void RemoveAt(int nIndex);
        ILibManItem CreateManagedLibManItem(IManagedLibrary managedLibrary);
        ILibManItem[] GetAllLibraries(bool bRecurse);
        /// <summary>The item of that id, or null.</summary>
        ILibManItem Find(long nItemId);
        void Remove(ILibManItem item);

        /// <summary>Removes the item of the id.</summary>
        void Remove(long nItemId);

        bool Contains(ILibManItem item);
        ILibManItem CreateUnmanagedLibManItem(string stPath);
        ILibManItem CreateConvertedLibManItem(string stPath, Guid projectConverterFactoryGuid);

        /// <summary>The content of an item has changed (it was loaded again).</summary>
        event LibManItemEventHandler ItemContentChanged;
    }

    public interface ILibManItem : ICloneable
    {
        /// <summary>The library project file that the item refers to, once loaded.</summary>
        IFileReference FileReference { get; }
        bool SystemLibrary { get; }
        event EventHandler Changed;
        event EventHandler ContentChanged;
        string Name { get; }
        void Load();
        ILibManItem[] GetDependencies();
        void Release();
        /// <summary>The item's id in its library manager.</summary>
        long Id { get; }
        /// <summary>The namespace by which the library's names are reached.</summary>
        string Namespace { get; set; }
    }

    public interface IManagedLibManItem : ILibManItem
    {
        IManagedLibrary ManagedLibrary { get; }
    }

    public interface IPlaceholderLibManItem : ILibManItem
    {
        string PlaceholderName { get; }
        string DefaultResolution { get; set; }

        /// <summary>The library that the placeholder resolves to, null where it resolves to none.</summary>
        IManagedLibrary EffectiveResolution { get; }
    }

    public interface IExtendedLibManItemAttributes
    {
        bool PublishSymbolsInContainer { get; set; }
        bool HideWhenReferencedAsDependency { get; set; }
    }

    public interface IExtendedLibManItemAttributes2 : IExtendedLibManItemAttributes
    {
        /// <summary>The library is a system library (its names are not offered).</summary>
        new bool SystemLibrary { get; set; }
    }

    public interface IExtendedLibManItemAttributes3 : IExtendedLibManItemAttributes2
    {
        /// <summary>All of the library's content is linked, called or not.</summary>
        bool LinkAllContent { get; set; }
    }

    public interface ILibManObject2 : ILibManObject
    {
        ILibManItem CreateManagedLibManItem(string stName, long nItemId);
        ILibManItem CreateUnmanagedLibManItem(string stPath, long nItemId);
        ILibManItem CreateConvertedLibManItem(string stPath, Guid projectConverterFactoryGuid, long nItemId);
    }

    public interface ILibManObject3 : ILibManObject2
    {
        ILibManItem CreatePlaceholderLibManItem(string stPlaceholderName, string stDefaultResolution, long nItemId);
    }

    public interface ILibManObject4 : ILibManObject3 { }

    public interface ILibManObject5 : ILibManObject4
    {
        IPlaceholderRedirection PlaceholderRedirection { get; }
    }
    public interface ILibManObject6 : ILibManObject5
    {
        /// <summary>The referenced libraries as a tree (a library's own references below it).</summary>
        System.Collections.Generic.IEnumerable<ILibManNode> GetLibraryHierarchy();
    }
    public interface ILibManObject7 : ILibManObject6 { }

    public interface ILibManItem2 : ILibManItem
    {
        /// <summary>Loads the library; the exception where that failed, else null.</summary>
        Exception TryLoad();
    }

    public interface ILibManItem3 : ILibManItem2
    {
        /// <summary>The values given to the library's parameters, by parameter name.</summary>
        Dictionary<string, IExpression> GetParameterValues();
    }

    public interface ILibManItem4 : ILibManItem3
    {
        Exception TryLoad(ILibraryResolutionContext ctx);
        Dictionary<string, IExpression> GetParameterValues(ILibraryResolutionContext ctx);
    }

    public interface ILibManItem5 : ILibManItem4
    {
        ILibManItem[] GetDependencies(ILibraryResolutionContext ctx);
        object Clone(ILibraryResolutionContext ctx);
    }

    public interface IManagedLibManItem2 : IManagedLibManItem
    {
        IManagedLibrary GetManagedLibrary(ILibraryResolutionContext ctx);
    }

    public interface IPlaceholderLibManItem2 : IPlaceholderLibManItem
    {
        /// <summary>The resolver plug-in that resolves the placeholder.</summary>
        Guid ResolverGuid { get; set; }
    }
    public interface IPlaceholderLibManItem3 : IPlaceholderLibManItem2
    {
        /// <summary>The placeholder needs no library (only a licence check).</summary>
        bool ResolutionNotRequired { get; }
    }

    public interface IPlaceholderLibManItem4 : IPlaceholderLibManItem3
    {
        /// <summary>The library the placeholder resolves to without the application's redirections.</summary>
        string EffectiveResolutionIgnoreRedirection { get; }
        /// <summary>What resolved the placeholder.</summary>
        string ResolutionInfo { get; }
    }

    /// <summary>A reference to a library project by its file (not installed in a repository).</summary>
    public interface IUnmanagedLibManItem : ILibManItem
    {
        string Path { get; }
    }

    /// <summary>A reference to a library converted from an older format.</summary>
    public interface IConvertedLibManItem : ILibManItem
    {
        string Path { get; }
        Guid ProjectConverterFactoryGuid { get; }
    }

    public interface IExtendedLibManItemAttributes4 : IExtendedLibManItemAttributes3
    {
        /// <summary>The library's names are reached only with its namespace.</summary>
        bool QualifiedOnly { get; set; }
    }
}
