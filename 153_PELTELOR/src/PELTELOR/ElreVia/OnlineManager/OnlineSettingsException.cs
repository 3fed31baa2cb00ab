/*
 * Exception naming the offending setting in its message and keeping the device it belongs to.
 */
using System;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.OnlineManager
{
	internal class OnlineSettingsException: Exception
	{
		public IDeviceObject	m_dev;

		public OnlineSettingsException( IDeviceObject dev, string stSetting, string message )
			: base ("Setting '" + stSetting + "': " + message)
		{
			m_dev		= dev;
		}
	}
}
