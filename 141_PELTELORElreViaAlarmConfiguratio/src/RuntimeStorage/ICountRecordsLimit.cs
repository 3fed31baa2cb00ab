/*
 * A file limit that holds an unsigned 64-bit count of records.
 */
using System;

namespace PELTELOR.ElreVia.RuntimeStorage
{
	public interface ICountRecordsLimit : IFileLimit
	{
		ulong CountRecords { get; set; }
	}
}
