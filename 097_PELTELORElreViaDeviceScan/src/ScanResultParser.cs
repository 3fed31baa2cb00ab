namespace PELTELOR.ElreVia.DeviceScan
{
	using System.Collections.Generic;
	
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.Utilities;
	
	/// <summary>
	/// Parser for the result of the browseConnectors
	/// </summary>
	public class ScanResultParser
	{
		IServiceReader reader;
		
		public ScanResultParser(IServiceReader reader)
		{
			this.reader = reader;
		}
		
		/// <summary>
		/// Read the data from the serivceReader.
		/// </summary>
		/// <param name="usErrorCode">the error code which was read (is set first)</param>
		/// <returns>List of connectors</returns>
		public List<IScanConnector> ReadData(out ushort usErrorCode)
		{
			List<IScanConnector> connectors = new List<IScanConnector>();
			// Stays 0 when the reply has no error tag; if both error tags appear, the later one
			// wins.
			usErrorCode = 0;
			ScanConnector currentConnector = null;
			ScanParameter currentParameter = null;
			foreach(IServiceTagReader tag in reader)
			{
				if(tag.IsDataTag)
				{
					// error code tag found
					if(tag.TagId == 0x0001)
						usErrorCode = tag.ReadUShort(); // read error code
					
					if(tag.TagId == 0xff7f)
						usErrorCode = tag.ReadUShort(); // read error code
				}
				else // complex tag
				{
					if(tag.TagId == 0x81)
					{
						// Each parameter tag must come after a connector tag within the same
						// complex tag, and is added to the latest one.
						currentConnector = null;
						foreach(IServiceTagReader item in tag)
						{
							if(item.IsDataTag)
							{
								switch (item.TagId)
								{
									case 0x02: // connector
										currentConnector = new ScanConnector();
										currentConnector.DeviceType = item.ReadUShort();
										currentConnector.NumParameters = item.ReadUShort();
										connectors.Add(currentConnector);
										break;
									case 0x03: // parameter
										currentParameter = new ScanParameter();
										// Field order is fixed: 4-byte ID, length, data type, then
										// the remaining bytes as the value, decoded with the
										// reply's byte order.
										currentParameter.ParameterID = item.ReadInt();
										currentParameter.Length = item.ReadUShort();
										currentParameter.DataType = item.ReadUShort();
										currentParameter.Data = new ByteData(item.ReadBytes(), (Core.LanguageModel.TypeClass)currentParameter.DataType, reader.ByteOrder);
										currentConnector.parameters.Add(currentParameter);
										break;
								}
							}
						}
					}
				}
			}
			return connectors;
		}
	}
}
