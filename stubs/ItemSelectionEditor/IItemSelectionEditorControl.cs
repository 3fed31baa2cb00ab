// Part of the stand-in for the platform: the item-selection control (part 119) as its users see it, its
// factory and its selection event (PELTELOR.ElreVia.ItemSelectionEditor).
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.ItemSelectionEditor
{
    public interface IItemSelectionEditorControl
    {
        string ProviderPartTitle { get; set; }
        string SelectionPartTitle { get; set; }
        Control Control { get; }
        bool StructuredView { get; set; }
        bool ShowRefreshProvider { get; set; }
        void DoRefresh(ItemLocation location);
        IItem SelectedProviderItem { get; set; }
        IItem SelectedSelectionItem { get; set; }
        void ExpandItems(ItemLocation location, IItem[] items);
        void Undo();
        void Redo();
        event SelectionChangedEventHandler SelectionChanged;
        bool EnableEditing { get; set; }
    }

    public interface IItemSelectionEditorControl2 : IItemSelectionEditorControl
    {
        bool EnableMultiSelect { get; set; }
        IItem[] SelectedProviderItems { get; set; }
        IItem[] SelectedSelectionItems { get; set; }
    }

    public interface IItemSelectionEditorControl3 : IItemSelectionEditorControl2
    {
        bool EnableButtonAdd { get; set; }
        bool EnableButtonAddAll { get; set; }
        bool EnableButtonRemove { get; set; }
        bool EnableButtonRemoveAll { get; set; }
    }

    /// <summary>Made by its TypeGuid; creates the control for a hosting editor.</summary>
    public interface IItemSelectionEditorFactory
    {
        IItemSelectionEditorControl3 Create(IItemSelectionParentEditor parentEditor);
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(ItemLocation location, IItem[] itemsSelected)
        {
            Location = location;
            ItemsSelected = itemsSelected;
        }

        public ItemLocation Location { get; private set; }
        public IItem[] ItemsSelected { get; private set; }
    }
}
