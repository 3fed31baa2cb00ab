// Part of the stand-in for the platform: the selection of items of a data source (implemented by part 005).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>The items of a source, flat or structured.</summary>
    public interface IDataSource
    {
        IDataSourceItem[] GetItems(bool bStructuredView);
    }

    public interface IDataSourceSelection : IDataSource
    {
        void AddItem(IDataSourceItem item);

        void RemoveItem(IDataSourceItem item);

        IMetaObject MetaObject { get; set; }

        /// <summary>The selected item of the path, null if none.</summary>
        IDataSourceItem FindItemByPath(string stPath);

        /// <summary>The global variable list (name, guid, variables and their types) that the selection declares; false if none.</summary>
        bool GetGlobalVarEntries(out string stGvl, out Guid gvlGuid, out string[] stVariables, out string[] stTypes);

        /// <summary>Writes the selection's part of the textual language model.</summary>
        bool AddLanguageModelSnippet(XmlWriter xmlwriter);

        /// <summary>Takes the current items of the provider over into the selected ones.</summary>
        void UpdateItems(IDataSourceItem[] items);
    }

    public interface IDataSourceSelection2 : IDataSourceSelection
    {
        /// <summary>The types that the selection generates.</summary>
        ArrayList DataTypes { get; }
    }

    public interface IDataSourceSelection3 : IDataSourceSelection2
    {
        /// <summary>Adds the item, which the user inserted as the given one (its extensions are added with it).</summary>
        void AddItem(IDataSourceItem item, IDataSourceItem originallyInsertedItem);
    }

    /// <summary>Adds its part to a structured language model.</summary>
    public interface IStructuredLanguageModelContentProvider
    {
        void AddLanguageModelContent(ILanguageModel languageModel, ILanguageModelBuilder3 lmBuilder);
    }

    /// <summary>Items that a data source adds with (and removes with) the items that name the provider in an attribute.</summary>
    public interface IDataSourceExtensionProvider
    {
        ICollection<IDataSourceItem> GetExtensionToAdd(ICompileContext compileContext, IDataSourceItem applicationItem,
            IDataSourceSelection selection, IDataSourceItemFactory factory, IDataSourceItem insertedItem);

        ICollection<IDataSourceItem> GetExtensionToRemove(IDataSourceItem applicationItem);
    }

    /// <summary>An item whose children are the components of a structure.</summary>
    public interface IStructuralDataSourceItem : IDataSourceItem
    {
    }
}
