using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.ItemSelectionEditor
{
    /// <summary>
    /// Creates the item-selection control for its hosting editor; made by its TypeGuid, which the
    /// symbol configuration editor (part 024) names.
    /// </summary>
    [TypeGuid("{DBDCEEFC-47CC-4406-8DBF-2A90E78EC5DE}")]
    public class ItemSelectionEditorFactory : IItemSelectionEditorFactory
    {
        public IItemSelectionEditorControl3 Create(IItemSelectionParentEditor parentEditor)
        {
            return new ItemSelectionEditor(parentEditor);
        }
    }
}
