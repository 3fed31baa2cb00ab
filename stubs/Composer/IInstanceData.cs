// Part of the stand-in for the platform: the data that composer extensions keep with a module
// instance (IModuleInstanceDataFactory2 creates it over a stored dictionary of items), read through
// the instance's GetInstanceData(prefix, dataId).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Composer
{
    /// <summary>A stored element of instance data: a dictionary or an item.</summary>
    public interface IModuleDataElem
    {
    }

    /// <summary>One stored value.</summary>
    public interface IModuleDataItem : IModuleDataElem
    {
        object Value { get; }
    }

    public interface IModuleDataDict : IModuleDataElem
    {
        /// <summary>The element stored under the key, or null.</summary>
        IModuleDataElem Get(string stKey);
    }

    public interface IModuleDataDictW : IModuleDataDict
    {
        void Set(string stKey, IModuleDataElem elem);
    }

    /// <summary>Creates the stored elements.</summary>
    public interface IModuleDataElemFactory
    {
        IModuleDataDictW CreateDict();
        IModuleDataItem CreateItem(object value);
    }

    /// <summary>What changes when the module of an instance's data changes.</summary>
    public interface IInstanceDataDiff
    {
        bool NeedsChange { get; }
        string GetDataLossWarning();
        IUndoableAction Apply(IModuleInstance mi);
    }

    public interface IInstanceData
    {
        IInstanceDataDiff Diff(ICompileInfo ci, IModule md);
    }

    public interface IModuleInstanceDataFactory2 : IModuleInstanceDataFactory
    {
        string DataId { get; }
        IModuleDataElem CreateElem(IModuleDataElemFactory def);
        IInstanceData Create(IModuleDataElemFactory def, IModuleDataElem e, bool bIsToModify);
        IDictionary<Guid, SearchableTextBlock[]> GetSearchableTextBlocks(IInstanceData data, IModuleInstanceObject mio);
    }
}
