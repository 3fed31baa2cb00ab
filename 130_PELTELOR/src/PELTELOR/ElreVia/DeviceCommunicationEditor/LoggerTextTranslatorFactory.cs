/*
 * Hands out a LoggerTextTranslator for the given device, or null when no device is given.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Logging;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	[TypeGuid("{9B0A3E3E-17E2-43b7-9915-7E4F7F52D885}")]
	class LoggerTextTranslatorFactory : ILoggerTextTranslatorFactory
	{
		public ILoggerTextTranslator CreateLoggerTextTranslator(IDeviceObject3 device)
		{
			if (device != null)
			{
				return new LoggerTextTranslator(device);
			}
			return null;
		}
	}
	
}
