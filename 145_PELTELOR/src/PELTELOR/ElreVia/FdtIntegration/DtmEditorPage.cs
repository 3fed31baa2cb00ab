/*
 * Wraps a DtmHostControl, set up with the owning DtmEditor and one DTM function, as an editor page
 * whose control is that host. DtmEditor builds these pages, naming each by the function's Label
 * or, when the label is empty, its Name.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.DeviceEditor;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.FdtIntegration
{
    public class DtmEditorPage : IEditorPage, IEditorPageAppearance2, IEditorPageAppearance
    {
        private String _stName;
        private DtmHostControl _hostControl = new DtmHostControl();
        
        internal DtmEditorPage(DtmEditor dtmEditor, OEMFDTContainer.Runtime.Xml.DTMFunctionElement dtmFunction, string stName)
        {
            // PageName returns this name, and DtmEditor matches it against a function's Label or
            // Name to reuse an open page instead of adding a duplicate.
            _stName = stName;
            _hostControl.Initialize(dtmEditor, dtmFunction);            
        }

        internal int FunctionId
        {
            get { return _hostControl.FunctionId; }
        }

        internal DtmHostControl DtmHostControl
        {
            get { return _hostControl; }
        }

        #region --- IEditorPage Members ---

        /// <summary>
        /// Returns the UserControl.
        /// </summary>
        public Control Control
        {
            get { return _hostControl; }
        }

        public Icon Icon
        {
            get { return null; }
        }

        public String PageName
        {
            get { return _stName; }
        }

        public String PageIdentifier 
        {
            // Every DTM page shares this identifier, so only PageName tells them apart.
            get { return "DtmEditorPage"; }
        }
        
        public bool HasOnlineMode
        {
            get { return true; }
        }

        #endregion

    }
}
