// Part of the stand-in for the platform: the providers of a data source's items (implemented by part 005).
using System;
using System.Collections;
using System.Drawing;
using System.Xml;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>A node of the tree of possible sources of a provider (devices, applications).</summary>
    public interface IDataSourceProviderSourceNode
    {
        string Name { get; }

        Icon Icon { get; }

        bool Selectable { get; }

        IDataSourceProviderSourceNode Parent { get; }

        IDataSourceProviderSourceNode[] Children { get; }
    }

    public interface IDataSourceProvider : IDataSource
    {
        IMetaObject MetaObject { get; set; }

        IDataSourceCommunication Communication { get; }

        /// <summary>The name of the kind of provider, shown by the editor.</summary>
        string TypeName { get; }

        DataSourceStructuredProvider StructuredView { get; }

        /// <summary>The editor page of the communication settings.</summary>
        IDataSourceEditorPage CreateCommunicationPage(IEditor editor);

        /// <summary>Writes the provider's part of the textual language model.</summary>
        bool AddLanguageModelSnippet(XmlWriter xmlwriter);
    }

    public interface IDataSourceProvider2 : IDataSourceProvider
    {
        IDataSourceProviderSourceNode[] GetPossibleProviderSources(int nProjectHandle, Guid guidObject);

        IDataSourceProviderSourceNode ProviderSource { set; }
    }

    public interface IPlcDataSourceProvider : IDataSourceProvider
    {
        /// <summary>The items of the PLC's symbols, with their address information where asked.</summary>
        IDataSourceItem[] GetItems(bool bStructuredView, bool bWithAddressInfo);
    }

    /// <summary>A provider made from batch arguments.</summary>
    public interface IParameterizableDataSourceProvider
    {
        void Initialize(string[] stArguments);
    }

    public interface IParameterizableDataSourceProvider2 : IParameterizableDataSourceProvider
    {
        /// <summary>The arguments that make this provider again.</summary>
        string[] ConfigurationArguments { get; }
    }

    /// <summary>A provider told when its data source object was made.</summary>
    public interface IDataSourceProviderNotifyCreated
    {
        void ObjectCreated(int nProjectHandle, Guid guidObject);
    }

    /// <summary>A provider whose items are fetched in two steps on a refresh (e.g. after a compile).</summary>
    public interface IComplexRefreshProvider
    {
        /// <summary>False with a message where the refresh cannot be done; the tag goes to GetItemsDuringRefresh.</summary>
        bool BeforeRefreshing(out object tag, out string stMessage);

        IDataSourceItem[] GetItemsDuringRefresh(bool bStructuredView, object tag);
    }

    /// <summary>Whether a provider shows its items flat (False), structured (True), both (the user
    /// chooses) or gives no choice.</summary>
    public enum DataSourceStructuredProvider
    {
        False,
        True,
        SupportsBoth,
        NoOption
    }

    /// <summary>A provider whose source needs other objects (e.g. libraries) in the project.</summary>
    public interface IDataSourceProviderWithDependencies
    {
        /// <summary>The names of the objects that are missing, null or empty where none is.</summary>
        string[] GetMissingDependencies();
    }
}
