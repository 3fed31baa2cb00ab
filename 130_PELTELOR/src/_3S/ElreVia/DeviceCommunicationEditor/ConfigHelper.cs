using System.Text;

using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Helper class to read or write the configuration of one device. 
	/// </summary>
	public static class ConfigHelper
	{
		#region Read config

		/// <summary>
		/// Read a configuration value of type string from a device.
		/// </summary>
		/// <param name="onlinedevice">The online device to use.</param>
		/// <param name="stComponent">The component that holds the configuration item.</param>
		/// <param name="stItem">The configuration item name.</param>
		/// <returns>The configuration value as a string. Returns null on errors.</returns>
		public static string ReadConfigString(IOnlineDevice5 onlinedevice, string stComponent, string stItem)
		{
			// The request carries the component in tag 16 and the item in tag 17, each as ASCII
			// text padded with zero bytes to the tag's alignment.
			ITaggedServiceWriter writerService = onlinedevice.CreateService(6, 3);
			IComplexNodeWriter op = writerService.AddComplexTag(129);
			IDataNodeWriter n = op.AddDataTag(16, ContentAlignment.Align42);
			 n.Write(stComponent, Encoding.ASCII);
			 n.AlignWithFillByte(0);
			 n = op.AddDataTag(17, ContentAlignment.Align42);
			 n.Write(stItem, Encoding.ASCII);
			 n.AlignWithFillByte(0);
        
			IServiceReader readerService = onlinedevice.ExecuteService(writerService);
			// Only a reply in group 134 that echoes command 3 is read. Any other reply, a missing
			// tag 1 or a nonzero result code yields null.
			if (readerService.Header.CommandGroup == 134 && readerService.Header.Command == 3)
			{
				foreach (IServiceTagReader tagReader in readerService)
				{
					if (tagReader.TagId == 1)
					{
						ushort result = tagReader.ReadUShort();
						if (result == 0)
						{
							return tagReader.ReadString(Encoding.ASCII);
						}
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Read a configuration value of type int from a device.
		/// </summary>
		/// <param name="onlinedevice">The online device to use.</param>
		/// <param name="stComponent">The component that holds the configuration item.</param>
		/// <param name="stItem">The configuration item name.</param>
		/// <returns>The configuration value as an int. Returns 0 on errors.</returns>
		public static int ReadConfigInt(IOnlineDevice5 onlinedevice, string stComponent, string stItem)
		{
			// Same request layout as ReadConfigString, sent as command 1.
			ITaggedServiceWriter writerService = onlinedevice.CreateService(6, 1);
			IComplexNodeWriter op = writerService.AddComplexTag(129);
			IDataNodeWriter n = op.AddDataTag(16, ContentAlignment.Align42);
			 n.Write(stComponent, Encoding.ASCII);
			 n.AlignWithFillByte(0);
			 n = op.AddDataTag(17, ContentAlignment.Align42);
			 n.Write(stItem, Encoding.ASCII);
			 n.AlignWithFillByte(0);
        
			IServiceReader readerService = onlinedevice.ExecuteService(writerService);
			if (readerService.Header.CommandGroup == 134 && readerService.Header.Command == 1)
			{
				foreach (IServiceTagReader tagReader in readerService)
				{
					if (tagReader.TagId == 1)
					{
						ushort result = tagReader.ReadUShort();
						if (result == 0)
						{
							return tagReader.ReadInt();
						}
					}
				}
			}
			// A failed read and a stored value of 0 both return 0, so callers cannot tell them
			// apart.
			return 0;
		}
		#endregion

		#region Write config

		/// <summary>
		/// Write a configuration value of type string into a device.
		/// </summary>
		/// <param name="onlinedevice">The online device to use.</param>
		/// <param name="stComponent">The component that holds the configuration item.</param>
		/// <param name="stItem">The configuration item name.</param>
		/// <param name="stValue">The new value of the configuration item.</param>
		/// <returns>Result of the write operation. 0 signals success; 65407 a failure without error code; other values are the error code returned by the device</returns>
		public static ushort WriteConfigString(IOnlineDevice5 onlinedevice, string stComponent, string stItem, string stValue)
		{
			ushort errorIfPresent;
			
			#region Prepare writing the configuration item
			// Service 5 goes first with component and item only, and its result decides whether
			// the write below runs.
			ITaggedServiceWriter writerService = onlinedevice.CreateService(6, 5);
			
			IComplexNodeWriter op = writerService.AddComplexTag(129);
			IDataNodeWriter n = op.AddDataTag(16, ContentAlignment.Align42);
			 n.Write(stComponent, Encoding.ASCII);
			 n.AlignWithFillByte(0);
			 n = op.AddDataTag(17, ContentAlignment.Align42);
			 n.Write(stItem, Encoding.ASCII);
			 n.AlignWithFillByte(0);
        
			IServiceReader readerService = onlinedevice.ExecuteService(writerService);
			// If this reply's header does not match, no result is checked and the write below
			// still runs.
			if (readerService.Header.CommandGroup == 134 && readerService.Header.Command == 5)
			{
				#region Check results
				foreach (IServiceTagReader tagReader in readerService)
				{
					if (tagReader.TagId == 1)
					{
						errorIfPresent = tagReader.ReadUShort();
						if (errorIfPresent == 0x10 /* error 16 is ignored, the value is written below anyway */ 
						    || errorIfPresent == 0 /* no error */
						    )
						{
							continue;
						}
						else
						{
							return errorIfPresent; // any other error code aborts the whole operation
						}
					}
					else
					{
						// Any tag other than 1 in this reply ends the operation with 65407.
						errorIfPresent = 65407; // a reply without an error tag means something went wrong
						return errorIfPresent;
					}
				}
				#endregion
			}
			#endregion
                        
            #region Write the new value of the configuration item
			// The new value goes in tag 19, after the same component and item tags as above.
			writerService = onlinedevice.CreateService(6, 4);
			
			op = writerService.AddComplexTag(129);
			n = op.AddDataTag(16, ContentAlignment.Align42);
			 n.Write(stComponent, Encoding.ASCII);
			 n.AlignWithFillByte(0);
			 n = op.AddDataTag(17, ContentAlignment.Align42);
			 n.Write(stItem, Encoding.ASCII);
			 n.AlignWithFillByte(0);
			 n = op.AddDataTag(19, ContentAlignment.Align42);
			 n.Write(stValue, Encoding.ASCII);
			 n.AlignWithFillByte(0);
        
			readerService = onlinedevice.ExecuteService(writerService);
			if (readerService.Header.CommandGroup == 134 && readerService.Header.Command == 4)
			{
				#region Check results
				// The first tag 1 holds the device's result code, which is returned as is.
				foreach (IServiceTagReader tagReader in readerService)
				{
					if (tagReader.TagId == 1)
					{
						errorIfPresent = tagReader.ReadUShort();
                        return errorIfPresent; // return error code of the write service
                    }
				}
				#endregion
			}
			#endregion
			
			// Reached when the header does not match or the reply holds no tag 1.
			errorIfPresent = 65407; // signal a failure without error code as something really went bad		
        	return errorIfPresent;
		}
		#endregion
	}
}
