/*
 * A file limit given as an unsigned size in a StorageSizeUnit.
 */
using System;

namespace PELTELOR.ElreVia.RuntimeStorage
{
	public interface IStorageSizeLimit : IFileLimit
	{
		ulong Size { get; set; }
		StorageSizeUnit Unit { get; set; }
	}
}
