using System;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.OnlineManager
{
	internal partial class DownloadCommand
	{
		/// <summary>
		/// Adds the functions that are registered in the runtime: one entry for each signature of
		/// the application carrying register_in_runtime, with the location of its function pointer,
		/// its CRC and its name (the library path plus "." plus the original name). Like the other
		/// parts of a download, it returns false when the service is full; the next call goes on
		/// with the next signature.
		/// </summary>
		protected bool AddRegisterIecFunctions(ITaggedServiceWriter service, DownloadState state, IDownloadInfo dli)
		{
			if (service.AvailableBytes == 0)
				return false;   // service full

			RegisterIecState infoState = state.State as RegisterIecState;
			if (infoState == null)
			{
				infoState = new RegisterIecState();
				state.State = infoState;
				state.Parent = null;
				state.NodeToDelete = -1;
			}
			ICompileContext ccontext = SystemInstances.LanguageModelMgr.GetCompileContext(_app.ApplicationGuid);
			ISignature[] sigs = ccontext == null ? new ISignature[0] : ccontext.AllSignatures;
			try
			{
				IComplexNodeWriter nodeFuncs = service.AddComplexTag((ushort)OnlineObjectTag.RegisterIecFunctions);
				while (infoState.nNextSignature < sigs.Length)
				{
					ISignature item = sigs[infoState.nNextSignature];
					if (item.HasAttribute("register_in_runtime"))
					{
						uint crc = 0;
						uint.TryParse(item.GetAttributeValue(CompileAttributes.ATTRIBUTE_SIGNATURE_CRC), out crc);
						string stName = string.IsNullOrEmpty(item.LibraryPath) ? item.OrgName : item.LibraryPath + "." + item.OrgName;
						IDataNodeWriter nodeFunc = nodeFuncs.AddDataTag((ushort)OnlineObjectTag.RegisterIecFunction, ContentAlignment.Align42);
						nodeFunc.Write((short)item.FPDataLocation.Area);
						nodeFunc.Write(item.FPDataLocation.Offset);
						nodeFunc.Write(crc);
						nodeFunc.Write(stName, Encoding.ASCII);
						nodeFunc.AlignWithFillByte(0);
					}
					infoState.nNextSignature++;
				}
			}
			catch (EndOfBufferException)
			{
				return false;
			}
			return true;
		}
	}
}
