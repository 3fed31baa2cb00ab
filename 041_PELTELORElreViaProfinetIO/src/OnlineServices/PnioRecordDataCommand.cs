/*
 * Base for record data commands. It holds the API, slot, subslot and index that address one record
 * and has no read or write logic of its own.
 */
using System;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.ProfinetIO.OnlineServices
{
	class RecordDataCommand
	{
		UInt32 _API;
		UInt16 _Slot;
		UInt16 _Subslot;
		UInt16 _Index;
		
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

		public UInt16 Subslot
		{
			get { return this._Subslot; }
			set { this._Subslot = value; }
		}

		public UInt16 Index
		{
			get { return this._Index; }
			set { this._Index = value; }
		}
	}
}
