/*
 * Gives editor pages access to the data behind an editor. Parameter and device lookups go through
 * the editor's frame and connector id, so they work only once the editor's ConnectorEditorFrame
 * has been set.
 */
using System;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;


namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	internal class DPEditorPageHelper
	{
		#region member

		protected IConnectorEditor _editor;
		#endregion

		#region CTor
		public DPEditorPageHelper(IConnectorEditor editor)
		{
			this._editor = editor;
		}
		#endregion

        public IDataElement GetComponent(IDataElement father, String identifier)
		{
			if (father == null)
				throw new ArgumentNullException("father");
            
			// Returns null instead of throwing when the element has no sub-elements or the
			// identifier lookup fails.
			if (father.HasSubElements)
			{
				try
				{
					return father.SubElements[identifier];
				}
				catch
				{
				}
			}
			return null;
		}

		public IParameter GetParameter(long id, bool bToModify)
		{
			IParameterSet paramSet = GetParameterSet(bToModify);
			IParameter param = null;

			// A missing connector yields null here rather than an exception.
			if (paramSet != null)
			{
				param = paramSet.GetParameter((uint)id);
			}
			return param;
		}

		public IParameterSet GetParameterSet(bool bToModify)
		{
			IConnector connection = _editor.ConnectorEditorFrame.GetConnector(_editor.ConnectorId, bToModify);

			if (connection == null)
				return null;

			return connection.HostParameterSet;
		}

		public IDeviceObject GetDevice(bool bToModify)
		{
			return _editor.ConnectorEditorFrame.GetAssociatedDeviceObject(bToModify);
		}
	}
}
