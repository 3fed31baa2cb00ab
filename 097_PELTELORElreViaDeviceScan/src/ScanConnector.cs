namespace PELTELOR.ElreVia.DeviceScan
{
	using System.Collections.Generic;
	using PELTELOR.ElreVia.Utilities;
	
	/// <summary>
	/// One connector from the scan reply with its device type and the parameters that followed it.
	/// </summary>
	public class ScanConnector : IScanConnector
	{
		private int deviceType;
		/// <summary>
		/// Device type of this connector
		/// </summary>
		public int DeviceType
		{
			get { return deviceType; }
			internal set { deviceType = value; }
		}
		
		/// <summary>
		/// List of parameters of connecotor
		/// </summary>
		public LList<ScanParameter> parameters = new LList<ScanParameter>();
		
		/// <summary>
		/// Number of parameters
		/// </summary>
		private ushort numParameters;
		/// <summary>
		/// Number of parameters
		/// </summary>
		public ushort NumParameters
		{
			get { return numParameters; }
			internal set { numParameters = value; }
		}
		
		/// <summary>
		/// First parameter with this ID, or null; searched linearly.
		/// </summary>
		public IScanParameter GetParameter(int parameterID)
		{
			foreach(ScanParameter currentParameter in parameters)
			{
				if(currentParameter.ParameterID == parameterID)
					return currentParameter;
			}
			return null;
		}
	}
}
