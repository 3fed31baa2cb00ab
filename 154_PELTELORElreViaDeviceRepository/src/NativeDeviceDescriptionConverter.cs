/*
 * Handles files already in the repository's own format. Import copies the input into memory and
 * loads it as a device description only to check it, then keeps the raw bytes and the device name.
 * After a successful import DeviceDescriptionCount is 1, and GetDeviceDescription(0, ...) writes
 * the same bytes back unchanged. A failed import leaves the count at 0 and adds an error to
 * Messages. The factory hands out a new converter on each Create.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceRepository
{
	/// <summary>
	/// The converter of the repository's own format: a file that reads as a device description is
	/// handed on unchanged; any other gives an error message and no description.
	/// </summary>
	[TypeGuid("{134D9BB0-6272-43d5-B377-D47899D6A0AB}")]
	public class NativeDeviceDescriptionConverter : IDeviceDescriptionConverter2, IDeviceDescriptionConverterMessages
	{
		private byte[] _description;
		private string _stDeviceName;
		private List<ConverterMessage> _liMessages = new List<ConverterMessage>();

		public bool Import(Stream stream, string stStreamName)
		{
			return Import(stream, stStreamName, null);
		}

		public bool Import(Stream stream, string stStreamName, DeviceConverterNotificationHandler handler)
		{
			// Clears the previous result, so a failed import reports no description.
			_description = null;
			_stDeviceName = null;
			MemoryStream memory = new MemoryStream();
			// The copy lets the same bytes be parsed and then kept. The position is reset below
			// because CopyTo leaves it at the end.
			stream.CopyTo(memory);
			try
			{
				memory.Position = 0;
				IDeviceDescription desc = DeviceDescriptionFile.LoadDeviceDescription(memory, null);
				_description = memory.ToArray();
				_stDeviceName = desc.DeviceInfo.Name;
				return true;
			}
			catch (Exception e)
			{
				// Messages accumulate across imports; neither Import nor CleanUp clears them.
				_liMessages.Add(new ConverterMessage(DeviceDescriptionMessageSeverity.Error, e.Message, stStreamName));
				return false;
			}
		}

		public void CleanUp()
		{
			_description = null;
			_stDeviceName = null;
		}

		public int DeviceDescriptionCount
		{
			get { return _description == null ? 0 : 1; }
		}

		/// <summary>Writes the description read by Import; returns the name of its device.</summary>
		public string GetDeviceDescription(int nIndex, Stream stream)
		{
			// Index 0 is the only valid index, and only after a successful import.
			if (nIndex != 0 || _description == null)
				throw new ArgumentOutOfRangeException("nIndex");
			stream.Write(_description, 0, _description.Length);
			return _stDeviceName;
		}

		public List<ConverterMessage> Messages
		{
			get { return _liMessages; }
		}
	}

	[TypeGuid("{CB35C029-0091-40c3-AAEA-3DC7D41356F4}")]
	public class NativeDeviceDescriptionConverterFactory : IDeviceDescriptionConverterFactory
	{
		public string Name
		{
			get { return Strings.NativeDeviceDescriptionConverter_Name; }
		}

		public IDeviceDescriptionConverter Create()
		{
			// Each call returns a new instance, so imported data and messages aren't shared
			// between callers.
			return new NativeDeviceDescriptionConverter();
		}

		public string FileFilter
		{
			get { return Strings.NativeDeviceDescriptionConverter_Filter; }
		}
	}
}
