using System;
using System.Xml.Serialization;
using System.IO;
using System.Xml;

using PELTELOR.ElreVia.CodeMeter;
using PELTELOR.ElreVia.Core;
using System.Drawing;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls;
namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	#region LicenseHelper class

	/// <summary>
	/// License helper for communication with device
	/// </summary>
	internal class LicenseHelper
	{
		internal static Color COLOR_EGG = Color.FromArgb(255, 255, 225);

		#region Protocol

		// Service identifiers 
		internal const ushort SERVICE_GROUP_LICENSE = 0x7A;
		internal const ushort COMMAND_GET_LICENSE_FILE_INFO = 0x1;
		internal const ushort COMMAND_SET_LICENSE_FILE_INFO = 0x2;
		internal const ushort TAG_LIC_FIRMCODES = 0x10;
		internal const ushort TAG_LIC_FILE_NAME = 0x11;
		internal const ushort TAG_LIC_SERVICE_RESULT = 0x2;
		internal const ushort TAG_GLOBAL_ERROR = 0xff7f;

		internal const ushort ERROR_OK = 0;
		internal const ushort ERROR_GENERAL_FAILURE = 1;
		internal const ushort ERROR_NO_DONGLE = 2;
		#endregion

		/// <summary>
		/// Create file name where firmcode file from last download is stored
		/// </summary>
		/// <param name="stFileName">Filename with extension, without path</param>
		/// <returns>Full path to temporary file name for the given user session</returns>
		internal static string GetTemporaryAbsoluteFilename(string stFileName)
		{
			string stTempFilename = null;
			stTempFilename = Path.GetTempPath();
			stTempFilename = Path.Combine(stTempFilename, SystemInstances.Engine.OEMCustomization.ProductPathComponent);
			stTempFilename = Path.Combine(stTempFilename, LicenseHelper.GUID_DIRECTORY.ToString());
			FileSystemHelper.CreateDirectoryIfNotExisting(stTempFilename);
			string stDirectory = Path.GetFullPath(stTempFilename);
			stTempFilename = Path.GetFullPath(Path.Combine(stDirectory, Path.GetFileName(stFileName)));
			if (!string.Equals(Path.GetDirectoryName(stTempFilename), stDirectory, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("Invalid file name.", "stFileName");

			return stTempFilename;
		}

		/// <summary>
		/// Remove the temporary directory from the file system if download and login has succeeded. 
		/// </summary>
		internal static void DeleteTemporaryFiles()
		{
			try
			{
				string stTempFilename = Path.GetTempPath();
				stTempFilename = Path.Combine(stTempFilename, SystemInstances.Engine.OEMCustomization.ProductPathComponent);
				stTempFilename = Path.Combine(stTempFilename, LicenseHelper.GUID_DIRECTORY.ToString());
				if (Directory.Exists(stTempFilename))
				{
					string[] fileNames = Directory.GetFiles(stTempFilename);
					foreach (string fileName in fileNames)
					{
						File.SetAttributes(fileName, FileAttributes.Normal);
						File.Delete(fileName);
					}

					Directory.Delete(stTempFilename);
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Error while cleaning temporary files: " + ex.Message);
			}
		}

		internal static Guid GUID_DIRECTORY = new Guid("{1DDA4C30-5300-43F9-896B-D656AD766D59}");
		internal static UInt32 FIRMCODE_RTS = 101599;
		internal static UInt32 FIRMCODE_3S_ACCESS_PROTECTION = 101598;
		internal static UInt32 FIRMCODE_3S_FEATURE_LICENSES = 101597;

		internal static readonly uint[] FIRMCODES_3S = { FIRMCODE_RTS, FIRMCODE_3S_ACCESS_PROTECTION, FIRMCODE_3S_FEATURE_LICENSES };
		internal static readonly string LICENSE_SERVER_3S = Strings.LicenseServer3S;
	}
	#endregion

	#region Logger classes

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public partial class LoggerEntries {
    
		private LoggerEntriesLogger loggerField;
    
		public LoggerEntriesLogger Logger {
			get {
				return this.loggerField;
			}
			set {
				this.loggerField = value;
			}
		}
	}
    
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	public partial class LoggerEntriesLogger {
        
		private LoggerEntriesLoggerEntry[] entryField;
    
		private string nameField;
    
		[System.Xml.Serialization.XmlElementAttribute("Entry")]
		public LoggerEntriesLoggerEntry[] Entry {
			get {
				return this.entryField;
			}
			set {
				this.entryField = value;
			}
		}
    
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string name {
			get {
				return this.nameField;
			}
			set {
				this.nameField = value;
			}
		}
	}
    
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	public partial class LoggerEntriesLoggerEntry {
        
		private string severityField;
    
		private string componentField;
    
		private string userField;
    
		private string timestampField;
    
		private string valueField;
    
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string severity {
			get {
				return this.severityField;
			}
			set {
				this.severityField = value;
			}
		}
    
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string component {
			get {
				return this.componentField;
			}
			set {
				this.componentField = value;
			}
		}
    
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string user {
			get {
				return this.userField;
			}
			set {
				this.userField = value;
			}
		}
    
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string timestamp {
			get {
				return this.timestampField;
			}
			set {
				this.timestampField = value;
			}
		}
    
		[System.Xml.Serialization.XmlTextAttribute()]
		public string Value {
			get {
				return this.valueField;
			}
			set {
				this.valueField = value;
			}
		}
	}
    
    	#endregion
}
