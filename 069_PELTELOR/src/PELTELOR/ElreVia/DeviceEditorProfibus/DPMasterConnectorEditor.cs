/*
 * Editor for a DP master connector that offers a single master parameters page, owned by this
 * editor, and hides no parameter.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;


namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    internal class DPMasterConnectorEditor : DPConnectorEditor
	{
        #region CTor

        public DPMasterConnectorEditor(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
		{
			this._pages = new IDPEditorPage[] {new DPMasterParametersPage(this)};
		}
		#endregion

		#region IConnectorEditor Members

		public override bool HideParameter(int nParameterId, String[] componentPath)
		{
			return false;
		}

		#endregion
	}
}
