using System;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.ExternalConverter.GSDData
{
	/// <summary>
	/// Makes the data that external converters get of a module: its I/O lengths and channels (from
	/// the identifier bytes of its configuration) and its user and F parameter bytes.
	/// </summary>
	internal static class GSDDataFactory
	{
		internal static IGSDData CreateData(GsdFile gsdfile, Module module, byte[] usrdata, byte[] usrdataF)
		{
			GSDData data = new GSDData();
			byte[] config = module.Config ?? new byte[0];
			for (int i = 0; i < config.Length; i++)
			{
				byte byId = config[i];
				uint nInBytes = 0, nOutBytes = 0;
				if ((byId & 0x30) == 0)
				{
					// Special identifier format: length bytes follow for output (bit 7) and input (bit 6),
					// then the vendor bytes (low nibble).
					int nVendor = byId & 0x0F;
					if ((byId & 0x80) != 0 && i + 1 < config.Length)
						nOutBytes = LengthBytes(config[++i]);
					if ((byId & 0x40) != 0 && i + 1 < config.Length)
						nInBytes = LengthBytes(config[++i]);
					i += nVendor;
				}
				else
				{
					uint nLen = (uint)(byId & 0x0F) + 1;
					if ((byId & 0x40) != 0)
						nLen *= 2;
					if ((byId & 0x10) != 0)
						nInBytes = nLen;
					if ((byId & 0x20) != 0)
						nOutBytes = nLen;
				}
				AddChannel(data.ioChannelInfo.inChannels, ChannelType.Input, ref data.ioChannelInfo.inputBitLength, nInBytes * 8);
				AddChannel(data.ioChannelInfo.outChannels, ChannelType.Output, ref data.ioChannelInfo.outputBitLength, nOutBytes * 8);
			}
			if (usrdata != null)
			{
				data.AddUParameterInfo();
				Fill(data.UParameterInfo, usrdata);
			}
			if (usrdataF != null)
			{
				data.AddFParameterInfo();
				Fill(data.FParameterInfo, usrdataF);
			}
			return data;
		}

		/// <summary>Bits 0..5 of a length byte give the length less one, bit 6 counts words.</summary>
		private static uint LengthBytes(byte byLen)
		{
			uint nLen = (uint)(byLen & 0x3F) + 1;
			return (byLen & 0x40) != 0 ? nLen * 2 : nLen;
		}

		private static void AddChannel(System.Collections.Generic.List<IChannelData> channels, ChannelType type, ref uint nBitLength, uint nBits)
		{
			if (nBits == 0)
				return;
			ChannelData channel = new ChannelData();
			channel.channelType = type;
			channel.bitOffset = nBitLength;
			channel.bitLength = nBits;
			channels.Add(channel);
			nBitLength += nBits;
		}

		private static void Fill(ParameterInfo info, byte[] data)
		{
			info.parameterLength = (uint)data.Length;
			ConstData constData = new ConstData();
			constData.byteOffset = 0;
			constData.data = data;
			info.constParameters.Add(constData);
		}
	}
}
