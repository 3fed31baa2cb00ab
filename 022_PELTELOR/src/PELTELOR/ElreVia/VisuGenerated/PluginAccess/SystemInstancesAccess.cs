/*
 * Exposes the message storage system instance to this plugin's code through a static class that
 * cannot be instantiated.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.VisuGenerated.PluginAccess
{

	internal sealed class SystemInstancesAccess
	{

		internal static IMessageStorage MessageStorage
		{
			get { return SystemInstances.MessageStorage; }
		}

		private SystemInstancesAccess()
		{
		}
	}
}
