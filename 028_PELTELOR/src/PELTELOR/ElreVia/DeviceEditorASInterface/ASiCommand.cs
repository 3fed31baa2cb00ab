using System;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorASInterface
{
	/// <summary>
	/// Commands to the AS-i master of a device, sent as a fieldbus service (group 23, command 3): an IO mapping
	/// tag (129) holding the master's key (tag 1: module type, connector id) and the command (tag 3: command
	/// byte, its arguments); the reply's IO mapping tag holds the command and its result byte (tag 4, 0: done).
	/// </summary>
	internal class ASiCommand
	{
		internal const long SERVICE_GROUP = 23;
		internal const int SERVICE_ASI_MASTER = 3;
		internal const byte CMD_CHANGE_ADDRESS = 1;

		private IOnlineDevice2 _onlineDevice;

		internal ASiCommand(IOnlineDevice2 onlineDevice)
		{
			_onlineDevice = onlineDevice;
		}

		/// <summary>Gives the slave at the address the new address; an error of the master throws.</summary>
		internal void ChangeSlaveAddress(IConnector5 master, byte slaveAddress, byte newAddress)
		{
			byte[] result = Execute(master, CMD_CHANGE_ADDRESS, new byte[] { slaveAddress, newAddress });
			if (result.Length < 2 || result[0] != CMD_CHANGE_ADDRESS || result[1] != 0)
			{
				throw new OnlineManagerException(Strings.ErrorInvalidAddress);
			}
		}

		private byte[] Execute(IConnector5 master, byte command, byte[] arguments)
		{
			ITaggedServiceWriter writer = _onlineDevice.CreateService(SERVICE_GROUP, SERVICE_ASI_MASTER);
			IComplexNodeWriter mapping = writer.AddComplexTag(129);
			IDataNodeWriter key = mapping.AddDataTag(1, ContentAlignment.Align40);
			key.Write((ushort)master.ModuleType);
			key.Write((uint)master.ConnectorId);
			key.AlignWithFillByte(0);
			IDataNodeWriter request = mapping.AddDataTag(3, ContentAlignment.Align40);
			request.Write(command);
			request.Write(arguments);
			request.AlignWithFillByte(0);

			IServiceReader reader = _onlineDevice.ExecuteService(writer);
			foreach (IServiceTagReader tag in reader)
			{
				if (tag.IsDataTag && (tag.TagId == 0x0001 || tag.TagId == 0xff7f))
				{
					ushort usError = tag.ReadUShort();
					if (usError != 0)
					{
						throw new OnlineManagerException("16#" + usError.ToString("X4"));
					}
				}
				else if (!tag.IsDataTag && tag.TagId == 129)
				{
					foreach (IServiceTagReader item in tag)
					{
						if (item.IsDataTag && item.TagId == 4)
						{
							return item.ReadBytes();
						}
					}
				}
			}
			return new byte[0];
		}
	}
}
