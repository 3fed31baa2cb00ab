/*
 * Connector editor for the J1939 manager device. It has a single database page, which is
 * registered once on the first Reload and unregistered when that page is disposed. Each Reload
 * refreshes the page and shows any exception as an information message. Save passes the call
 * through only when bCommit is true.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    internal class J1939ManagerConnectorEditor : J1939EditorBase
    {
        private DatabaseEditorPage _databasepage = new DatabaseEditorPage();
        private bool _bInit = false;

        public override IEditorPage[] Pages
        {
            get
            {
                return new IEditorPage[] { _databasepage };
            }
        }

        public override void Reload()
        {
            try
            {
                // The flag keeps the page registration and the Disposed handler from being
                // repeated on later reloads.
                if (_bInit == false)
                {
                    _databasepage.register(this);
                    _databasepage.Disposed += delegate(object sender, System.EventArgs aArgs)
                    {
                        _databasepage.unregister();
                    };
                    _bInit = true;
                }

                _databasepage.Reload();
            }
            catch (System.Exception e)
            {
                SystemInstances.Engine.MessageService.Information(e.ToString());
            }
        }

        public override void Save(bool bCommit)
        {
            if (bCommit == true)
            {
                if (_databasepage != null)
                {
                    _databasepage.Save(bCommit);
                }
            }
        }
    }
}
