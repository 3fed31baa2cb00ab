// Part of the stand-in for the platform: the editor that hosts an item-selection control (part 119),
// with the item trees it offers (provider) and edits (selection) (PELTELOR.ElreVia.ItemSelectionEditor).
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ItemSelectionEditor
{
    public interface IItemSelectionParentEditor
    {
        IItemProvider Provider { get; }
        IItemSelection Selection { get; }
        /// <summary>The edited object opened for modification, null where it can't be changed.</summary>
        IMetaObject GetObjectToModify();
    }

    /// <summary>A tree of items under an invisible sentinel.</summary>
    public interface IItemContainer
    {
        IItem Sentinel { get; }
    }

    public interface IItemProvider : IItemContainer
    {
        /// <summary>Reads the offered items again.</summary>
        void Refresh();
    }

    public interface IItemSelection : IItemContainer
    {
        /// <summary>Where and how an item of the provider goes into the selection: the parent in the
        /// selection and the index there, or bNeedParents where the item's parents are missing.</summary>
        void GetUpdateTask(IItem item, ref IItem parent, ref int iIndex, ref UpdateTask updateTask, ref bool bNeedParents);
        bool CanRemoveItem(IItem item);
    }

    public enum UpdateTask
    {
        None,
        InsertBefore,
        InsertAfter,
        InsertBeforeWithChildren,
        InsertAfterWithChildren
    }

    public enum ItemLocation
    {
        Provider,
        Selection
    }
}
