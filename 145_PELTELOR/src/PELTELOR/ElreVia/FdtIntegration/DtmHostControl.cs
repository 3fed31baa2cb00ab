using System.Windows.Forms;
using OEMFDTContainer.Runtime.Xml;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>
    /// The page control of a DTM function in the device's editor: it hosts the function's user interface, which the
    /// DTM gives; a function without one shows its name.
    /// </summary>
    public class DtmHostControl : UserControl
    {
        private readonly Label _label = new Label();
        private DtmEditor _dtmEditor;
        private DTMFunctionElement _function;

        public DtmHostControl()
        {
            _label.Dock = DockStyle.Top;
            Controls.Add(_label);
        }

        internal void Initialize(DtmEditor dtmEditor, DTMFunctionElement function)
        {
            _dtmEditor = dtmEditor;
            _function = function;
            _label.Text = function.Label != string.Empty ? function.Label : function.Name;
        }

        internal int FunctionId
        {
            get { return _function == null ? -1 : _function.FunctionID; }
        }

        internal DtmEditor DtmEditor
        {
            get { return _dtmEditor; }
        }
    }
}
