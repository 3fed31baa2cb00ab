/*
 * Simple holder for one scan result's device and target details, implementing IScanInformation
 * through seven read-write string properties. Each field starts as an empty string, so an object
 * built with the parameterless constructor returns empty text rather than null. The full
 * constructor sets all seven fields at once in parameter order, and each setter can replace a
 * value later.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	class LocalScanInfo : IScanInformation
	{
		string _stDeviceName = string.Empty;
		string _stIPAddressAndPort = string.Empty;
		string _stTargetID = string.Empty;
		string _stTargetName = string.Empty;
		string _stTargetType = string.Empty;
		string _stTargetVendor = string.Empty;
		string _stTargetVersion = string.Empty;

		internal LocalScanInfo() { }

		/// <summary>
		/// Arguments are stored exactly as passed, null included, with no checks or trimming.
		/// </summary>
		internal LocalScanInfo(string stDeviceName, string stIPAddressAndPort, string stTargetID, string stTargetName, string stTargetType, string stTargetVendor, string stTargetVersion)
		{
			_stDeviceName = stDeviceName;
			_stIPAddressAndPort= stIPAddressAndPort;
			_stTargetID = stTargetID;
			_stTargetName = stTargetName;
			_stTargetType = stTargetType;
			_stTargetVendor = stTargetVendor;
			_stTargetVersion = stTargetVersion;
		}

		#region IScanInformation Members
		public string DeviceName
		{
			get { return _stDeviceName; }
			set { _stDeviceName = value; }
		}

		public string IPAddressAndPort
		{
			get { return _stIPAddressAndPort; }
			set { _stIPAddressAndPort = value; }
		}

		public string TargetID
		{
			get { return _stTargetID; }
			set { _stTargetID = value; }
		}

		public string TargetName
		{
			get { return _stTargetName; }
			set { _stTargetName = value; }
		}

		public string TargetType
		{
			get { return _stTargetType; }
			set { _stTargetType = value; }
		}

		public string TargetVendor
		{
			get { return _stTargetVendor; }
			set { _stTargetVendor = value; }
		}

		public string TargetVersion
		{
			get { return _stTargetVersion; }
			set { _stTargetVersion = value; }
		}
		#endregion
	}
}
