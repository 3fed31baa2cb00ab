/*
 * Holds two small value types: one pairs a gateway driver with parameters set later, and the other
 * carries a target description as event data.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.ResourceEditor
{
	internal class GatewayDriverItem
	{
		private IGatewayDriver _driver;
		/// <summary>
		/// Stays null until a caller assigns it, because the constructor sets only the driver.
		/// </summary>
		private IGatewayParams _params;

		public GatewayDriverItem(IGatewayDriver driver)
		{
			// A null driver is rejected up front because ToString reads its Name.
			if(driver == null)
				throw new ArgumentNullException("driver");

			_driver = driver;
		}

		public IGatewayDriver Driver
		{
			get { return _driver; }
		}

		public IGatewayParams Params
		{
			get { return _params; }
			set { _params = value; }
		}

		public override string ToString()
		{
			return _driver.Name;
		}
	}


	internal class DeviceNodeEventArgs
	{
		private ITargetDescription _description;

		internal DeviceNodeEventArgs(ITargetDescription description)
		{
			_description = description;
		}

		internal ITargetDescription DeviceDescription
		{
			get { return _description; }
		}
	}
}
