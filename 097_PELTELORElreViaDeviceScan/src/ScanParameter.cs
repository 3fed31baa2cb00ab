namespace PELTELOR.ElreVia.DeviceScan
{
	using System;
	
	/// <summary>
	/// One parameter entry from the scan reply, attached to the connector read before it.
	/// </summary>
	public class ScanParameter : IScanParameter
	{
		private long parameterID;
		/// <summary>
		/// ID of parameter
		/// </summary>
		public long ParameterID
		{
			get { return parameterID; }
			internal set { parameterID = value; }
		}
		
		private ushort length;
		/// <summary>
		/// Length of parameter in bytes
		/// </summary>
		public ushort Length
		{
			get { return length; }
			internal set { length = value; }
		}
		
		private ushort dataType;
		/// <summary>
		/// Type of data
		/// </summary>
		public ushort DataType
		{
			get { return dataType; }
			internal set { dataType = value; }
		}
		
		private ByteData data;
		/// <summary>
		/// Data in binary format
		/// </summary>
		public IByteData Data
		{
			get { return data; }
			// Anything that is not a ByteData, including null, is stored as null.
			internal set { data = value as ByteData; }
		}
	}
}
