// Part of the stand-in for the platform: an item of the item-selection control (part 119), a node of the
// provider's or the selection's item tree, and its flags and extra column values
// (PELTELOR.ElreVia.ItemSelectionEditor).
using System;
using System.Collections;
using System.Drawing;

namespace PELTELOR.ElreVia.ItemSelectionEditor
{
    /// <summary>Enumerates its direct children.</summary>
    public interface IItem : IEnumerable
    {
        Icon Icon { get; }
        string Name { get; }
        IItem Parent { get; }
        void AddChild(IItem item);
        void InsertChild(int iIndex, IItem item);
        void RemoveChild(IItem item);
        void RemoveAt(int iIndex);
        int ChildCount { get; }
        IItem GetChildAt(int iIndex);
        void ClearChildren();
        /// <summary>The values of the columns after the name.</summary>
        IObjectArray AdditionalColumnValues { get; }
        ItemFlags Flags { get; }
        IItem Duplicate(bool bWithChildren);
    }

    [Flags]
    public enum ItemFlags
    {
        None = 0,
        /// <summary>The additional column values may be changed.</summary>
        HasWriteAccess = 1
    }

    public interface IObjectArray
    {
        int Count { get; }
        object this[int iIndex] { get; set; }
    }
}
