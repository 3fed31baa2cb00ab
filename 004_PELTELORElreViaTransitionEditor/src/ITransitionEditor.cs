using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.TransitionEditor
{
	/// <summary>
	/// The editor of a transition: a shell around the sub-editor of its implementation (a
	/// transition has no declaration), which editor factories create by its GUID.
	/// </summary>
	public interface ITransitionEditor : IEditorView, IEditor
	{
		void Initialize(IEditorView implementationEditorView);

		IEditorView ImplementationEditorView { get; }
	}
}
