using System;

using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
    /// <summary>
    /// Function delegate acting as "GetConnector"-function. Specifies a function
    /// to retrieve a connector in writable or read-only mode.
    /// </summary>
    /// <param name="bWrite">True if the caller wants to set parameters.</param>
    /// <returns>Connector instance</returns>
    public delegate IConnector GetConnectorT(bool bWrite);

    /// <summary>
    /// The editor calls ReadParams on every page after Reload and again on each parameter change.
    /// The online hooks are called in page-list order.
    /// </summary>
    internal interface ISMEditorPage : IEditorPage
    {
        /// <summary>
        /// Called repeatedly for the same page, so it must cope with reading into controls that are
        /// already filled.
        /// </summary>
        void ReadParams();
        bool AllNeededParamsPresent();
        #region Online Erledigt
        void BeforeLogin();
        void AfterLogin();
        void BeforeLogout();
        #endregion Online erledigt
    }

    /// <summary>
    /// Provides the information of the device/connector context server like the editor and the edited parameters.
    /// </summary>
    internal interface ISMDeviceContext
    {
        /// <summary>
        /// Gets the application id of the connected cnc channel.
        /// </summary>
        /// <returns>a guid or Guid.Empty</returns>
        Guid GetAppGuid();
        /// <summary>
        /// Gets the host device of the connector associated to the edited connector parameter set (see <see cref="IConnectorEditorFrame.GetConnector"/>).
        /// </summary>
        /// <param name="bToModify">true to open to modify</param>
        /// <returns>an <see cref="IDeviceObject"/></returns>
        IDeviceObject GetDevice(bool bToModify);
        /// <summary>
        /// Gets the writable <see cref="IConnector3"/> associated to the edited parameter set.
        /// Writing to the connector will result in writing all values to the underlying
        /// <see cref="IParameterSet3"/>.
        /// </summary>
        /// <param name="bToModify">in case the call doesn't happen from editor page loading it must be set to true</param>
        /// <returns>an <see cref="IConnector3"/></returns>
        IConnector3 GetConnector(bool bToModify);
        /// <summary>
        /// Gets the editor.
        /// </summary>
        IConnectorEditorFrame GetConnectorEditorFrame();
    }

    /// <summary>
    /// Services provided to SM mapping tables.
    /// </summary>
    internal interface ISoftMotionService
    {
        void RequestWritableConnector();
        IConnector Connector { get;}
        int SetMappingTable(string sTableName, uint uiParamBase, DataGridView dgv);
        /// <summary>
        /// The input and output counts are handed back through the ref parameters.
        /// </summary>
        void UpdateMappingTable(DataGridView dgvInputs
                              , DataGridView dgvOutputs
                              , ref int iNumberInputs
                              , ref int iNumberOutputs);
        void ReadParamsFromMappingTable(int iNumberParams, uint uiParamBase, DataGridView dgv);
        void ReadMappingParamsFromConfig(int iNumberParams, uint uiParamBase, DataGridView dgv);
        void DoAutoMapping();
    }
}
