using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.PropertyView;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// The editor of an "ActiveX" property: the input assistant text box, offering the ActiveX
	/// controls that are available to the object. The category is created when an editor is
	/// first asked for.
	/// </summary>
	public class InputAssistantActiveXEditorFactory : IPropertyViewEditorFactory
	{
		private readonly int _nProjectHandle;
		private readonly Guid _owningObjectGuid;
		private InputAssistantTextBoxEditorFactory _factory;

		public InputAssistantActiveXEditorFactory(int nProjectHandle, Guid owningObjectGuid)
		{
			_nProjectHandle = nProjectHandle;
			_owningObjectGuid = owningObjectGuid;
		}

		public IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
		{
			if (_factory == null)
			{
				IInputAssistantCategory category = (IInputAssistantCategory)ComponentManager.Singleton.CreateInstance(InputAssistantCategoryGuids.AvailableActiveXControls);
				_factory = new InputAssistantTextBoxEditorFactory(_nProjectHandle, _owningObjectGuid, new IInputAssistantCategory[] { category });
			}
			return _factory.CreatePropertyViewEditor(guid);
		}
	}
}
