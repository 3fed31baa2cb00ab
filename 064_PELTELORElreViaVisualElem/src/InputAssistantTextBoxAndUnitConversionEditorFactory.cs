/*
 * Builds one editor combining input-assistant text entry with unit conversion for a given project,
 * owning object and set of assistant categories. It returns that single instance for every
 * request. Before each hand-out it copies the factory's SupportIndexPlaceholder flag onto the
 * editor, which is off unless set beforehand.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.VisualElem
{
    public class InputAssistantTextBoxAndUnitConversionEditorFactory : IPropertyViewEditorFactory
    {
        private InputAssistantTextBoxTreeTableViewEditor _editor;
        private bool _bSupportIndexPlaceholder = false;

        public InputAssistantTextBoxAndUnitConversionEditorFactory(int nProjectHandle, Guid owningObjectGuid, IInputAssistantCategory[] TextBoxcategory)
        {
            _editor = new InputAssistantTextBoxAndUnitConversionEditorTreeTableViewEditor(nProjectHandle, owningObjectGuid, TextBoxcategory);
        }

        public IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
        {
            // The flag is reapplied on every request, so a value set on the factory after
            // construction reaches the shared editor the next time one is requested.
            _editor.SupportIndexPlaceholder = _bSupportIndexPlaceholder;
            return _editor;
        }
        internal bool SupportIndexPlaceholder
        {
            set
            {
                _bSupportIndexPlaceholder = value;
            }
        }
    }
}
