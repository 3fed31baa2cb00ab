/*
 * Writes a download image to the given writer as Intel HEX text. Each code piece goes at its area
 * start plus offset, in data records of up to 16 bytes, with an extended linear address record
 * whenever the upper 16 address bits change; _usLastHiAddress tracks these bits. The boot project
 * follows in the first long-memory area behind two 8-byte header records, and then the end-of-file
 * record.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.BuildCommands
{
	public class HexFile
	{		
		#region constructor HexFile(IDownloadInfo dli, ICompileContext comcon, Guid guidApplication, TextWriter tw)
		public HexFile(IDownloadInfo dli, ICompileContext comcon, Guid guidApplication, TextWriter tw)
		{
			_dli = dli;
			_comcon = comcon as ICompileContext6;
			_guidApplication = guidApplication;
			_tw = tw;
		}
		#endregion

		#region bool Dump()
		/// <summary>
		/// Returns false on missing input or at the first failing step, without writing the end
		/// record.
		/// </summary>
		public bool Dump()
		{
			if(_dli == null || _dli.CodePieces == null || _tw == null)
				return false;
			for(int i=0; i<_dli.CodePieces.Length; i++)
			{
				ICodePiece2 cp = _dli.CodePieces[i] as ICodePiece2;
				if(i == 0)
				{
					IDataLocation dest = cp.Destination;
					// The first piece's absolute address sets the starting upper address word.
					int nvalue = (int)(_dli.Areas[dest.Area].StartAddress + dest.Offset);
					DumpHiAddress(BitHelper.HiWord((uint)nvalue));
				}
				if(!DumpCodePiece(cp))
					return false;
			}
			if(!DumpBootProject())
				return false;
			// Intel HEX end-of-file record.
			_tw.WriteLine(":00000001FF");
			return true;
		}
		#endregion

		#region private bool DumpCodePiece(ICodePiece2 cp)
		private bool DumpCodePiece(ICodePiece2 cp)
		{
			IDataLocation dest = cp.Destination;
			byte[] bytes = cp.Code;
			int nvalue = (int)(_dli.Areas[dest.Area].StartAddress + dest.Offset);
			// Example: 40 bytes give records of 16, 16 and 8 bytes at offsets 0, 16 and 32.
			for(int i = 0; i < cp.Code.Length; i += 16)
			{
				int nCurrentAddress = nvalue + i;
				ushort usHiAdr = BitHelper.HiWord((uint)nCurrentAddress);
				if(usHiAdr != _usLastHiAddress)
				{
					DumpHiAddress(usHiAdr);
					_usLastHiAddress = usHiAdr;
				}
				ushort usLoAdr = BitHelper.LoWord((uint)nCurrentAddress);
				int ulNext = i+16;
				ulNext = ulNext > cp.Code.Length ? cp.Code.Length : ulNext;
				if(!DumpDataRecord(usLoAdr, ref bytes, i, ulNext))
					return false;
			}
			return true;
		}
		#endregion

		#region private bool DumpDataRecord(ushort usAddressLow, ref byte[] byBuffer, int iFirstIndex, int iEndIndex)
		private bool DumpDataRecord(ushort usAddressLow, ref byte[] byBuffer, int iFirstIndex, int iEndIndex)
		{
			int iLength = iEndIndex - iFirstIndex;
			// The length field is one byte, so 1 to 255 bytes; an empty range fails.
			if(iLength <= 0 || iLength > 255)
				return false;
			
			int chksum = 0;
			chksum -= BitHelper.LoByte(usAddressLow);
			chksum -= BitHelper.HiByte(usAddressLow);

			// Example: 16 bytes at 0x1230 begin ":10123000".
			string stData = string.Format(":{0:X2}{1:X4}00", iLength, usAddressLow);
			chksum -= iLength;
			string stDataByte = string.Empty;
			for(int i = iFirstIndex; i < iEndIndex; i++)
			{
				stDataByte = string.Format("{0:X2}", byBuffer[i]);
				stData += stDataByte;
				chksum -= byBuffer[i];
			}

			// The checksum is the low byte of the negated sum of the length, address and data
			// bytes: one byte 0x01 at address 0 gives -2, so the record is ":0100000001FE".
			stDataByte = string.Format("{0:X2}", BitHelper.LoByte((ushort)chksum));
			stData += stDataByte;
			_tw.WriteLine(stData);
			return true;
		}
		#endregion

		#region byte[] GetBootProject()
		/// <summary>
		/// Null when the application lacks IOnlineApplication11.
		/// </summary>
		private byte[] GetBootProject()
		{
			IOnlineApplication11 oa = SystemInstances.OnlineMgr.GetApplication(_guidApplication) as IOnlineApplication11;
			if(oa == null)
				return null;

			MemoryStream ms = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(ms);
			
			oa.StreamDownloadCommandForHexFile(writer);
			// Zero-pads to a multiple of 4, so 13 bytes become 16.
			while((ms.Position % 4) != 0)
				writer.Write((byte)0);
			writer.Flush();
			writer.BaseStream.Flush();
			ms.Close();
			return ms.ToArray();
		}
		#endregion

		#region private bool DumpBootProject()
		private bool DumpBootProject()
		{
			byte[] brow = GetBootProject();
			if(brow == null)
				return false;

			IArea arow = null;
			foreach(IArea ar in _dli.Areas)
			{
				if((ushort)(ar.Flags & AreaFlags.LongMemory) == (ushort)AreaFlags.LongMemory)
				{
					arow = ar;
					break;
				}
			}
			if(arow == null)
				return false;

			IMemoryManager mm = _comcon.GetMemoryManager((ushort)arow.Index);
			if(mm == null)
				return false;

			int size = mm.Size;
			int sizer = mm.SizeAllocated;
			// Needs room after the allocated bytes: size 1000, 900 allocated and a 100-byte boot
			// project give 1004, which fails.
			if(sizer + brow.Length + 4 >= size)
				return false;

			MemoryStream msr = new MemoryStream();
			BinaryWriter writerr = new BinaryWriter(msr);
			bool bMotorola = BuildCommandHelper.MotorolaByteOrder(_guidApplication);

			ushort code = 0;
			ushort three = 1;
			// One past the allocated size, rounded up to a multiple of 4: 10 gives 12.
			uint rteSize = (uint)sizer + 1;
			while((rteSize % 4) != 0)
				rteSize++;
			
			// BinaryWriter writes little-endian, so for Motorola byte order the values are swapped
			// first.
			if(bMotorola)
			{
				BitHelper.Swap(ref code);
				BitHelper.Swap(ref three);
				BitHelper.Swap(ref rteSize);
			}
			
			writerr.Write(code);
			writerr.Write(three);
			writerr.Write(rteSize);

			byte[] bufr = msr.ToArray();
			DumpHiAddress(BitHelper.HiWord((uint)arow.StartAddress));
			if(!DumpDataRecord(0, ref bufr, 0, bufr.Length))
				return false;

			int to = (int)(arow.StartAddress + rteSize);
			// SetLength(0) also resets the position to 0, so the second header fills a fresh
			// buffer.
			msr.SetLength(0);

			ushort code2 = 115;
			ushort one = 0;
			uint bustSize = (uint)brow.Length;
			if(bMotorola)
			{
				BitHelper.Swap(ref code2);
				BitHelper.Swap(ref one);
				BitHelper.Swap(ref bustSize);
			}
			writerr.Write(code2);
			writerr.Write(one);
			writerr.Write(bustSize);

			ushort adressh = BitHelper.HiWord((uint)to);
			bufr = msr.ToArray();
			writerr.Flush();
			writerr.BaseStream.Flush();
			msr.Close();
						
			DumpHiAddress(adressh);
			if(!DumpDataRecord(0, ref bufr, 0, bufr.Length))
				return false;

			for(int i = 0; i < brow.Length; i += 16)
			{
				int nCurrentAddress = to + i;
				ushort usHiAdr = BitHelper.HiWord((uint)nCurrentAddress);
				if(usHiAdr != adressh)
				{
					DumpHiAddress(usHiAdr);
					adressh = usHiAdr;
				}
				ushort usLoAdr = BitHelper.LoWord((uint)nCurrentAddress);
				int ulNext = i+16;
				ulNext = ulNext > brow.Length ? brow.Length : ulNext;
				if(!DumpDataRecord(usLoAdr, ref brow, i, ulNext))
					return false;
			}
			return true;
		}
		#endregion

		#region private DumpHiAddress(ushort usHiAddress)
		private void DumpHiAddress(ushort usHiAddress)
		{
			// 6 is record length 2 plus type 4; upper word 0x0001 gives ":020000040001F9".
			int chksum = -((6 + (BitHelper.HiByte(usHiAddress) + BitHelper.LoByte(usHiAddress)))%256);
			string stAddrLo =  string.Format(":02000004{0:X4}{1:X2}", usHiAddress, (byte)chksum);
			_tw.WriteLine(stAddrLo);
		}
		#endregion

		#region fields
		private IDownloadInfo		_dli;
		private TextWriter			_tw;
		private ICompileContext6	_comcon;
		/// <summary>
		/// 0xffff forces an address record before the first data record unless its upper word is
		/// 0xFFFF.
		/// </summary>
		private ushort				_usLastHiAddress = 0xffff;
		private Guid				_guidApplication = Guid.Empty;
		#endregion
	}
}
