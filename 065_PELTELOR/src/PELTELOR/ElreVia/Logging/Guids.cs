/*
 * Fixed Guids passed to ComponentManager.CreateInstance to create the binary archive writer and
 * reader.
 */
using System;

namespace PELTELOR.ElreVia.Logging
{
	public static class Guids
	{
		public static readonly Guid BinaryArchiveWriter = new Guid("{09F6E846-4A4C-42b7-A18A-FC6B591081D8}");
		public static readonly Guid BinaryArchiveReader = new Guid("{FC219EFA-AD09-425e-9F61-DD7D291245D0}");
	}
}
