// Part of the stand-in for the platform: the items of a data source (implemented by part 005, read by 151 and 073).
using System;
using System.Collections;
using System.Drawing;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>An item of a data source: a tree of named items, each with attributes.</summary>
    public interface IDataSourceItem
    {
        string Name { get; set; }

        /// <summary>The name that the item had when it was made (kept when it is renamed).</summary>
        string OriginalName { get; }

        string QualifiedName { get; }

        /// <summary>The guid of the object that the item stands for (device, application, signature), or empty.</summary>
        Guid Guid { get; set; }

        /// <summary>The names from the root down to this item.</summary>
        string Path { get; }

        Icon Icon { get; }

        /// <summary>The type of the item, null or empty where it has none.</summary>
        string Type { get; }

        string HtmlDocumentation { get; }

        IDataSourceItem Parent { get; set; }

        int ChildCount { get; }

        /// <summary>The item belongs to the structured view of its provider.</summary>
        bool Structured { get; set; }

        IDataSourceItem[] GetItems();

        IDataSourceItem GetChild(int nIndex);

        void AddItem(IDataSourceItem item);

        void RemoveItem(IDataSourceItem item);

        void RemoveAllItems();

        /// <summary>The names of the item's attributes.</summary>
        ICollection Attributes { get; }

        bool HasAttribute(string stName);

        /// <summary>The value of the attribute, null where the item has none.</summary>
        string GetAttributeValue(string stName);

        /// <summary>Adds the attribute or replaces its value.</summary>
        void AddAttribute(string stName, string stValue);

        void RemoveAttribute(string stName);

        IDataSourceItem Duplicate();
    }

    /// <summary>The names of the attributes that the data source sets on its items.</summary>
    public static class DataSourceItemAttributes
    {
        /// <summary>The item is no longer found in its source.</summary>
        public const string Invalid = "Invalid";

        /// <summary>The variable is monitored by default.</summary>
        public const string MonitorByDefault = "MonitorByDefault";

        /// <summary>The type that the item had in its source.</summary>
        public const string OriginalDataSourceType = "OriginalDataSourceType";
    }

    public interface IVariableDataSourceItem : IDataSourceItem
    {
        DataSourceAccessRights AccessRight { get; set; }

        TypeClass TypeClass { get; }

        IAddressInfo AddressInfo { get; }
    }

    public interface IArrayDataSourceItem : IDataSourceItem
    {
    }

    public interface IArrayDataSourceDimension
    {
    }

    public interface IDataSourceItemLibraryInfo
    {
        /// <summary>The library that declares the item's type.</summary>
        string LibraryId { get; }
    }

    public interface IDataSourceItemFactory
    {
    }
}
