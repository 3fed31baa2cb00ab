/*
 * Builds default parameter byte images from a parsed GSD file. Constant blocks are copied at their
 * offsets first, then the default of each referenced parameter is written at its own offset, with
 * bitfields merged into the byte already there. The result is padded to a minimum length, and an
 * empty image becomes null. For the slave's own user parameters of a DPV1 slave, the first three
 * bytes then get flag bits taken from GSD properties, touching only bits whose keyword the file
 * defines.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	class UserPrmDataFactory
	{
		GsdFile _gsdfile;
		ErrorLog _errorlog;
		private byte[] fprmData;

		internal UserPrmDataFactory(GsdFile gsdfile, ErrorLog errorlog)
		{
			_gsdfile = gsdfile;
			_errorlog = errorlog;
		}

		internal byte[] GetFPrmData()
		{
			fprmData = CreateExtPrmData(_gsdfile.F_ExtUserPrmDataConst, _gsdfile.F_ExtUserPrmDataRef, 0);
			return fprmData;
		}

		private byte[] CreateExtPrmData(List<ExtUserPrmDataConst> extUserPrmDataConsts, List<ExtUserPrmDataRef> extUserPrmDataRefs, int minSize)
		{
			byte[] constdata = CreateExtUserPrmDataConst(extUserPrmDataConsts);
			byte[] refdata = CreateExtUserPrmDataRef(constdata, extUserPrmDataRefs);
			// Short images are padded with zeros, e.g. 5 bytes with a minimum of 8 gain three
			// trailing zero bytes.
			if(refdata.Length < minSize)
			{
				Array.Resize(ref refdata, minSize);
			}
			// An empty image is returned as null, so callers must allow for it.
			if(refdata.Length > 0)
			{
				return refdata;
			}

			return null;
		}

		internal byte[] GetModuleUsrPrmData(Module module)
		{
			byte[] moduleprmdata = CreateExtPrmData(module.ExtUserPrmDataConst, module.ExtUserPrmDataRef, (int)module.MaxExtPrmDataLen);
			return moduleprmdata;
		}

		internal byte[] GetModuleFPrmData(Module module)
		{
			byte[] modulefprmdata = CreateExtPrmData(module.F_ExtUserPrmDataConst, module.F_ExtUserPrmDataRef, (int)module.F_ParamDataLen);
			return modulefprmdata; 
		}

		internal byte[] GetUsrPrmData()
		{
			byte[] data = null;
			if(!_gsdfile.HasExtUserPrmData)
			{
				//V3, unused bytes are left unchanged => no way to make something considerd as unused for values overlapping bytes!
				data = _gsdfile.UserPrmData;
			}
			else
			{
				data = CreateExtPrmData(_gsdfile.ExtUserPrmDataConst, _gsdfile.ExtUserPrmDataRef, 0);
			}

			if(_gsdfile.IsDPV1Slave)
			{
				// The DPV1 flags need three bytes, so a missing or shorter image is first extended
				// with zeros.
				if(data == null)
				{
					data = new byte[3];
				}
				if(data.Length < 3)
				{
					Array.Resize(ref data, 3);
				}
				data = SetDPV1Data(data);
			}
			return data;
		}

		private byte[] CreateExtUserPrmDataRef(byte[] extUserPrmDataConst, List<ExtUserPrmDataRef> extUserPrmDataRefs)
		{
			System.IO.MemoryStream data = new System.IO.MemoryStream();
			data.Write(extUserPrmDataConst, 0, extUserPrmDataConst.Length);
			foreach(ExtUserPrmDataRef r in extUserPrmDataRefs)
			{
				ExtUserPrmData prmData = null;
				// Reference numbers absent from the GSD are skipped silently; a definition that is
				// present but null is logged and skipped.
				if(_gsdfile.ExtUserPrmData.TryGetValue((ushort)r.lRefNumber, out prmData))
				{
					if(prmData == null)
					{
						_errorlog.AddError(_gsdfile, new GsdException("Invalid Data Ref: " + r.lRefNumber));
						continue;
					}

					// Seeking past the end and then writing fills the gap with zeros; because
					// constants are written first, a reference at the same offset overwrites them.
					data.Seek(r.lOffset, System.IO.SeekOrigin.Begin);
					this.SetUserPrmData(data, prmData);
				}
			}
			
			return data.ToArray();
		}

		private void SetUserPrmData(System.IO.MemoryStream data, ExtUserPrmData prmData)
		{
			DataType type = prmData.DataType;
			if(type.IsBitfield)
			{
				int iBuf = 0;
				int iMask = 0;

				int iValue = (int)prmData.Default;

				// Reading or writing one byte both advance the position, so the seek back lands on
				// that byte for the merged rewrite.
				if(data.Position >= data.Length)
				{
					data.WriteByte(0x00);
				}
				else
				{
					iBuf = data.ReadByte();
				}

				data.Seek(-1, System.IO.SeekOrigin.Current);

				iMask = PrmDataUtil.CreateBitMask(type.FirstBit, type.LastBit);

				iBuf &= ~iMask;

				// E.g. bits 1 to 3, default 5, existing byte 0xF1: mask 0x0E, cleared byte 0xF1,
				// result 0xFB.
				iBuf |= (iValue << type.FirstBit) & iMask;

				System.Diagnostics.Debug.Assert((iBuf <= byte.MaxValue));
				data.WriteByte((byte)iBuf);
			}
			else
			{						
				int buffer = (int)prmData.Default;
				// The default is written most significant byte first, e.g. 0x1234 of size 2 as
				// 0x12 then 0x34.
				for(int i = (type.Size - 1); i >= 0; i--)
				{
					int iMask = (0x000000FF << (i * 8));
					int iSet = buffer & iMask;
					data.WriteByte((byte)((iSet >> (i * 8)) & 0x000000FF));		
				}
			}
		}

		private byte[] CreateExtUserPrmDataConst(IList<ExtUserPrmDataConst> extUserPrmDataConst)
		{
			System.IO.MemoryStream data = new System.IO.MemoryStream();
			foreach(ExtUserPrmDataConst c in extUserPrmDataConst)
			{
				// Each block is placed at its own offset, and a later overlapping block overwrites
				// earlier bytes.
				data.Seek(c.lOffset, System.IO.SeekOrigin.Begin);
				data.Write(c.data, 0, c.data.Length);
			}

			return data.ToArray();
		}

		private byte[] SetDPV1Data(byte[] data)
		{
			// Each nByte holds the wanted bits, and each nMask holds the bits whose keyword the
			// GSD defines.
			byte nByte1 = 0x00;
			bool bDPV1 = _gsdfile.IsDPV1Slave && _gsdfile.GetBoolProperty("c1_read_write_supp", false);
			if(bDPV1)
			{
				nByte1 |= 0x80;
			}
			if(_gsdfile.WatchDogBase1ms)
			{
				nByte1 |= 0x04;
			}
			if(_gsdfile.FailSafe)
			{
				nByte1 |= 0x40;
			}

			byte nMask1 = 0x00;
			if(_gsdfile.HasProperty("dpv1_slave") || _gsdfile.HasProperty("c1_read_write_supp"))
			{
				nMask1 |= 0x80;
			}
			if(_gsdfile.HasProperty("wd_base_1ms_supp"))
			{
				nMask1 |= 0x04;
			}
			if(_gsdfile.HasProperty("publisher_supp"))
			{
				nMask1 |= 0x20;
			}
			if(_gsdfile.HasProperty("fail_safe"))
			{
				nMask1 |= 0x40;
			}

			byte nByte2 = 0x00;
			if(_gsdfile.CheckCfgMode)
			{
				nByte2 |= 0x01;
			}
			if(_gsdfile.AlarmSupport.bUpdate)
			{
				nByte2 |= 0x04;
			}
			if(_gsdfile.AlarmSupport.bStatus)
			{
				nByte2 |= 0x08;
			}
			if(_gsdfile.AlarmSupport.bManufacturerSpecific)
			{
				nByte2 |= 0x10;
			}
			if(_gsdfile.AlarmSupport.bDiagnostic)
			{
				nByte2 |= 0x20;
			}
			if(_gsdfile.AlarmSupport.bProcess)
			{
				nByte2 |= 0x40;
			}
			if(_gsdfile.AlarmSupport.bPullPlug)
			{
				nByte2 |= 0x80;
			}

			byte nMask2 = 0x00;
			if(_gsdfile.HasProperty("check_cfg_mode"))
			{
				nMask2 |= 0x01;
			}
			if(_gsdfile.AlarmSupportDefined.bUpdate)
			{
				nMask2 |= 0x04;
			}
			if(_gsdfile.AlarmSupportDefined.bStatus)
			{
				nMask2 |= 0x08;
			}
			if(_gsdfile.AlarmSupportDefined.bManufacturerSpecific)
			{
				nMask2 |= 0x10;
			}
			if(_gsdfile.AlarmSupportDefined.bDiagnostic)
			{
				nMask2 |= 0x20;
			}
			if(_gsdfile.AlarmSupportDefined.bProcess)
			{
				nMask2 |= 0x40;
			}
			if(_gsdfile.AlarmSupportDefined.bPullPlug)
			{
				nMask2 |= 0x80;
			}

			byte nByte3 = 0x00;
			if(_gsdfile.PrmStructure)
			{
				nByte3 |= 0x08;
			}
			if(_gsdfile.IsochronModeRequired)
			{
				nByte3 |= 0x10;
			}

			byte nMask3 = 0x00;
			if(_gsdfile.HasProperty("prm_block_structure_supp"))
			{
				nMask3 |= 0x08;
			}
			if(_gsdfile.HasProperty("isochron_mode_required"))
			{
				nMask3 |= 0x10;
			}

			// Only masked bits are replaced, e.g. data[0] of 0x01 with mask 0x84 and wanted bits
			// 0x80 becomes 0x81.
			data[0] = (byte)((data[0] & ~nMask1) | (nMask1 & nByte1));
			data[1] = (byte)((data[1] & ~nMask2) | (nMask2 & nByte2));
			data[2] = (byte)((data[2] & ~nMask3) | (nMask3 & nByte3));

			return data;
		}
	}
}
