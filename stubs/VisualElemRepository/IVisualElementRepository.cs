// Part of the stand-in for the platform: the visual element repository's interfaces (its system
// instance is part 122's), as far as the repository tool installs and checks visual elements.
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    /// <summary>The result of comparing a profile's public element interface with the previous one's.
    /// The second set of names is the one the repository's own check uses.</summary>
    public enum CheckPublicElementInterfaceResult
    {
        CheckSuccesful,
        IncompatibleVersions,
        UpdateRequired,
        IncompatibleInterface,
        PublicPartsCombatible = CheckSuccesful,
        VisualElementRepositoryPublicPartsCombatibleNewerVersion = IncompatibleVersions,
        NewElementInterfaceInvalid = UpdateRequired,
        VisualElementRepositoryPublicPartsNotCombatible = IncompatibleInterface
    }

    public interface IVisualElementRepository
    {
        IRepositorySourceCollection Sources { get; }
        event RepositorySourceEventHandler RepositorySourceAdded;
        event RepositorySourceEventHandler RepositorySourceRemoved;
        event RepositorySourceUpdatedEventHandler RepositorySourceUpdated;
        void BeginUpdate();
        void EndUpdate();
        void EndUpdate(PercentageLongRunningCallback callback);
        void InstallElement(IRepositorySource repository, string stVisualizationProfile, string stLibrary, string stMainLibrary, string stElementPouName);
        void UninstallElement(IRepositorySource repository, IVisualizationProfile profile, IVisualElementIdentification identification);

        /// <summary>The elements installed for the active visualization profile.</summary>
        IVisualElementIdentification[] AllInstalledElements { get; }

        /// <summary>The installed element of the type name; null where none is installed.</summary>
        IVisualElementIdentification FindInstalledElement(string stTypeName);

        /// <summary>The installed complex input of the name; null where none is installed.</summary>
        PELTELOR.ElreVia.VisualElem.IVisualElementInputInformation FindInstalledInput(string stInputName);
    }

    public interface IVisualElementRepository2 : IVisualElementRepository
    {
        /// <summary>The namespaces of the element types' libraries, for the generated code.</summary>
        ICodegenerationTypesMap GetTypesMap();
    }

    public interface IVisualElementRepository3 : IVisualElementRepository2
    {
        void InstallElementInExtension(IRepositorySource repository, string stProfileNameToLink, string stCompany, string stExtension, string stVersion, string stLibrary, string stMainLibrary, string stElementPouName);
        /// <summary>The folder of an installed extension (the package engine's visualization extension items).</summary>
        string GetExtensionDirectory(string stRepository, string stCompany, string stExtension, string stVersion);
        void InstallExtensionFromPackage(string stRepository, string stCompany, string stExtension, string stVersion, string stTempFolder);
        void UninstallExtensionFromPackage(string stRepository, string stCompany, string stExtension, string stVersion);
    }

    public interface IVisualElementRepository4 : IVisualElementRepository3
    {
        CheckPublicElementInterfaceResult CheckPublicElementInterface(IRepositorySource repository, string stProfile, string stPrevProfile);
        string CreatePublicElementInterface(IRepositorySource repository, string stProfile, string stPrevProfile);
    }

    public interface IVisualElementRepository5 : IVisualElementRepository4
    {
        bool CheckProfile(IRepositorySource repository, string stProfile, out IEnumerable<IMessage> messages);

        /// <summary>The names of the predefined property categories (localized by the profile).</summary>
        IPredefinedPropertyCategories PredefinedCategories { get; }
    }

    /// <summary>The names of the property categories that the repository predefines.</summary>
    public interface IPredefinedPropertyCategories
    {
        string HotkeyRootCategory { get; }

        string ConfiguredInputActionsCategory { get; }
    }

    public interface IVisualElementRepository6 : IVisualElementRepository5
    {
        void UninstallElementFromExtension(IRepositorySource repository, IVisualizationProfile3 profileToLink, IVisualizationExtension extension, IVisualElementIdentification identification);
    }

    /// <summary>The repository locations, in their search order.</summary>
    public interface IRepositorySourceCollection : ICollection
    {
        IRepositorySource this[int nIndex] { get; }
        IRepositorySource AddRepositorySource(string stName, string stRootfolder, bool bInternal);
        void RemoveRepositorySource(IRepositorySource src, bool bDestroy);
        void MoveRepositorySource(IRepositorySource src, int iNewIndex);
    }

    public interface IRepositorySource
    {
        string Name { get; }

        string RootFolder { get; set; }
        bool Internal { get; }
    }

    public interface IRepositorySource2 : IRepositorySource
    {
        IRepositoryProfile[] AvailableProfiles { get; }
    }

    public interface IRepositorySource3 : IRepositorySource2
    {
        IRepositoryProfile[] AvailableExtensions { get; }
    }

    /// <summary>A visualization profile with the elements installed for it in one repository.</summary>
    public interface IRepositoryProfile
    {
        IVisualizationProfile Profile { get; }
        IRepositoryContent2 Content { get; }
    }

    public interface IRepositoryContent
    {
        IVisualElementIdentification[] Elements { get; }

        PELTELOR.ElreVia.VisualElem.IVisualElementInputInformation[] Inputs { get; }
    }

    public interface IRepositoryContent2 : IRepositoryContent
    {
        /// <summary>The path of the content's jar file (for the web visualization).</summary>
        string ContentJarFile { get; }

        string ContentAssembly { get; }
    }

    public interface IVisualElementIdentification
    {
        string TypeName { get; }
        string InstallationLibrary { get; }

        /// <summary>The element's name in the toolbox.</summary>
        string Name { get; }

        PELTELOR.ElreVia.VisualElem.IVisualElementInputInformation[] AvailableInputs { get; }
        VisualElementType ElementType { get; }
        string[] SubElementTypes { get; }
        System.Drawing.Icon[] SmallIcons { get; }

        /// <summary>The member that selects the sub-element type (where SubElementTypes has any).</summary>
        string SubElementMember { get; }

        /// <summary>The tree of type nodes of the element's type (its generic description).</summary>
        PELTELOR.ElreVia.VisualElem.ITypeNodeTree GenericElementTree { get; }

        System.Drawing.Icon[] LargeIcons { get; }
        IRepositorySource Source { get; }
    }
}
