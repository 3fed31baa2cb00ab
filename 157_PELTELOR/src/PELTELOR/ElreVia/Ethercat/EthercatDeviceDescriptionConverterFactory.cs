/*
 * Creates EtherCAT device description converters for the host. Name and FileFilter look up their
 * display text in the engine's resource manager under fixed keys, so changing that text only needs
 * the resource entries.
 */
using System.Text;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Ethercat
{
	/// <summary>
	/// Factory for creating Ethercat device description converter
	/// </summary>
	[TypeGuid("{3992C588-7BDB-4A7C-908D-F444808D8CD2}")]
	public class EthercatDeviceDescriptionConverterFactory : IDeviceDescriptionConverterFactory
	{
		#region IDeviceDescriptionConverterFactory Members

		/// <summary>
		/// Name of Ethercat device desription converter factory
		/// </summary>
		public string Name
		{
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EthercatDeviceDescriptionConverter_Name"); }
		}

        /// <summary>
        /// The factory holds no fields, so each call returns a new converter that shares no state
        /// with earlier ones.
        /// </summary>
        public IDeviceDescriptionConverter Create()
        {
            return new EthercatDeviceDescriptionConverter();
        }

        public string FileFilter
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EthercatDeviceDescriptionConverter_Filter"); }
        }
        #endregion
	}
}
