using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.PropertyEditor
{
	/// <summary>
	/// The editor of a property accessor: its declaration above, the sub editor of its implementation below.
	/// </summary>
	public interface IPropertyAccessorEditor : IEditorView
	{
		/// <summary>Sets the sub editor of the implementation (none: the declaration only).</summary>
		void Initialize(IEditorView implementationEditorView);
	}
}
