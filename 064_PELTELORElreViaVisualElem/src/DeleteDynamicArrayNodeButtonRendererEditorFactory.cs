/*
 * Supplies the property view with one delete button object, built from the caller and member id,
 * and hands that same instance back as both renderer and editor for any guid.
 */
using System;
using System.Windows;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.PropertyView;

namespace PELTELOR.ElreVia.VisualElem
{
	internal sealed class DeleteDynamicArrayNodeButtonRendererEditorFactory : IPropertyViewRendererFactory, IPropertyViewEditorFactory
	{
		private DeleteDynamicArrayNodeButtonRendererEditor _rendererEditor;
		internal DeleteDynamicArrayNodeButtonRendererEditorFactory(GenericVisualElem caller, long lMemberId)
		{
			// Created once here, so every request to this factory returns this object and any
			// state it keeps is shared between them.
			_rendererEditor = new DeleteDynamicArrayNodeButtonRendererEditor(caller, lMemberId);
		}

		#region "IPropertyViewRendererFactory Members"
		public IPropertyViewRenderer CreatePropertyViewRenderer(Guid guid)
		{
			return _rendererEditor;
		}

		#endregion

		#region "IPropertyViewEditorFactory Members"
		public IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
		{
			return _rendererEditor;
		}

		#endregion
	}
}
