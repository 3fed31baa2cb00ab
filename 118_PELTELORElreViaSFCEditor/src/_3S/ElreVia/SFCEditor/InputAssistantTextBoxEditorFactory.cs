/*
 * Supplies the property view with an input-assistant text box editor; the constructor builds one
 * editor from the categories, read-only flag, project handle and owning object, and every
 * CreatePropertyViewEditor call returns that same instance.
 */
using System;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.SFCEditor
{
	public class InputAssistantTextBoxEditorFactory : IPropertyViewEditorFactory
	{
		InputAssistantTextBoxTreeTableViewEditor _editor;

		public InputAssistantTextBoxEditorFactory( IInputAssistantCategory[] categories, bool bReadOnly, int nProjectHandle, Guid owningObjectGuid )
		{
			_editor = new InputAssistantTextBoxTreeTableViewEditor(categories, bReadOnly, nProjectHandle, owningObjectGuid);
		}

		/// <summary>
		/// The guid argument is not used, so every node sees the same editor with the same
		/// settings.
		/// </summary>
		public IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
		{
			return _editor;
		}
		
	}
}
