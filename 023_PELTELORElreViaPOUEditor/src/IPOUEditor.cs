using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.POUEditor
{
	/// <summary>
	/// The editor of a POU: its declaration above, the sub editor of its implementation below.
	/// </summary>
	public interface IPOUEditor : IEditorView
	{
		/// <summary>Sets the sub editor of the implementation; must be called before the editor is used.</summary>
		void Initialize(IEditorView implementationEditorView);

		IEditorView ImplementationEditorView { get; }
	}
}
