/*
 * Parses the fixed header of a record data write response from a ByteData reader, reading the
 * fields in a set order.
 */
using System;
using PELTELOR.ElreVia.ProfinetIO.Scan;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.ProfinetIO.OnlineServices
{
	class RecordDataWriteResponse
	{
		/// <summary>
		/// This matches the bytes consumed by Read: four UInt32 fields (16 bytes) plus five UInt16
		/// fields (10 bytes) give 26.
		/// </summary>
		public const UInt32 HEADER_LENGTH = 26;

		uint _Status;
		uint _Cmd;
		uint _Pnio;
		UInt32 _API;
		UInt16 _Slot;
		UInt16 _SubSlot;
		UInt16 _Index;
		UInt16 _AddVal1;
		UInt16 _AddVal2;

		public uint Status
		{
			get { return this._Status; }
			set { this._Status = value; }
		}

		public uint Cmd
		{
			get { return this._Cmd; }
			set { this._Cmd = value; }
		}

		public uint Pnio
		{
			get { return this._Pnio; }
			set { this._Pnio = value; }
		}

		public UInt32 API
		{
			get { return this._API; }
			set { this._API = value; }
		}

		public UInt16 Slot
		{
			get { return this._Slot; }
			set { this._Slot = value; }
		}

		public UInt16 SubSlot
		{
			get { return this._SubSlot; }
			set { this._SubSlot = value; }
		}

		public UInt16 Index
		{
			get { return this._Index; }
			set { this._Index = value; }
		}

		public UInt16 AddVal1
		{
			get { return this._AddVal1; }
			set { this._AddVal1 = value; }
		}

		public UInt16 AddVal2
		{
			get { return this._AddVal2; }
			set { this._AddVal2 = value; }
		}

		/// <summary>
		/// Reads Status, Cmd, Pnio, API, Slot, SubSlot, Index, AddVal1 and AddVal2 in that order
		/// and advances byteData by exactly HEADER_LENGTH bytes. Any data after the header is left
		/// for the caller. The byte order is whatever the caller set on byteData.
		/// </summary>
		internal static RecordDataWriteResponse Read(ByteData byteData)
		{
			RecordDataWriteResponse rdResponse = new RecordDataWriteResponse();
			rdResponse.Status = byteData.ReadUInt32();
			rdResponse.Cmd = byteData.ReadUInt32();
			rdResponse.Pnio = byteData.ReadUInt32();
			rdResponse.API = byteData.ReadUInt32();
			rdResponse.Slot = byteData.ReadUInt16();
			rdResponse.SubSlot = byteData.ReadUInt16();
			rdResponse.Index = byteData.ReadUInt16();
			rdResponse.AddVal1 = byteData.ReadUInt16();
			rdResponse.AddVal2 = byteData.ReadUInt16();
			return rdResponse;
		}
	}
}
