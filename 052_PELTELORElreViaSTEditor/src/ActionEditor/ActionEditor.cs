using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.STEditor;

namespace PELTELOR.ElreVia.ActionEditor
{
	/// <summary>
	/// The editor of an action: the sub editor of its implementation (an action has no declaration).
	/// </summary>
	public interface IActionEditor : IEditorView
	{
		void Initialize(IEditorView implementationEditorView);
	}

	[TypeGuid("{6C3D9A14-0F5B-4E7A-8C21-5B9E2F4D7A63}")]
	public class ActionEditor : SubEditorHost, IActionEditor
	{
		public ActionEditor()
			: base(null)
		{
		}

		protected override ImplementationObject.IImplementationObject GetImplementation()
		{
			return ((IActionObject)GetObjectToRead().Object).Implementation;
		}
	}
}
