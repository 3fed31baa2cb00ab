/*
 * A connector editor whose pages are built from an IOLinkEditorEnvironment. The constructor
 * ignores its arguments. The frame and connector id must be set through the properties before
 * Reload, which creates the environment, a shared ProcessDataManager and the four pages. Pages
 * returns only the pages that exist. Save hands its work to the environment.
 */
using System.Collections;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;

using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    public class IOLinkEditorPages : IConnectorEditor, IBaseDeviceEditor
    {
        private ParameterPage parameterPage;
        private DeviceInfoPage deviceInfoPage;
        private DebugPage debugPage;
        
        private ProcessDataEditor genericDevicePage;
        
        private int connectorId;
        private IConnectorEditorFrame connectorEditorFrame;
        private IOLinkEditorEnvironment environment;
        private ProcessDataManager processDataManager;
        
        public IOLinkEditorPages(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
        {
        }

        #region IConnectorEditor Member

        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get
            {
                return connectorEditorFrame;
            }
            set
            {
                connectorEditorFrame = value;
            }
        }

        public int ConnectorId
        {
            get
            {
                return connectorId;
            }
            set
            {
                connectorId = value;
            }
        }
        
        public HideParameterDelegate GetParameterFilter()
        {
            return null;
        }

        public bool HideGenericEditor
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The order is fixed: device info, parameters, debug, then the process data editor. Before
        /// the first successful Reload all of them are null and the array is empty.
        /// </summary>
        public IEditorPage[] Pages
        {
            get
            {
                ArrayList arrayList = new ArrayList();

                if (deviceInfoPage != null)
                {
                    arrayList.Add(deviceInfoPage);
                }

                if (parameterPage != null)
                {
                    arrayList.Add(parameterPage);
                }
                
                if (debugPage != null)
                {
                    arrayList.Add(debugPage);
                }
                
                if (genericDevicePage != null)
                {
                    arrayList.Add(genericDevicePage);
                }
                
                IEditorPage[] iEditorPageArray = new IEditorPage[arrayList.Count];
                arrayList.CopyTo(iEditorPageArray);
                return iEditorPageArray;
            }
        }

        public void Reload()
        {
            // ConnectorEditorFrame and ConnectorId must already be set, because building the IODD
            // calls GetConnector on the frame.
            environment = IOLinkEditorEnvironment.getInstance(ConnectorEditorFrame, ConnectorId);
            if (environment == null)
            {
                // After a failed reload the environment is null but pages from an earlier reload
                // remain in Pages, while Save does nothing.
                return;
            }
            processDataManager = new ProcessDataManager(environment);
            // The process data is updated before the pages are built, and the parameter page and
            // the process data editor share this one manager.
            processDataManager.UpdateProcessData();

            deviceInfoPage = new DeviceInfoPage(environment);
            parameterPage = new ParameterPage(environment, processDataManager);
            debugPage = new DebugPage(environment);

            genericDevicePage = new ProcessDataEditor(environment, processDataManager);
        }

        public void Save(bool bCommit)
        {
            // Writes only when the last Reload produced an environment.
            if (environment != null)
            {
                environment.Save();
            }
        }
        #endregion
    }
}
