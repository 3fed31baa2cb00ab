/*
 * A runtime storage with a subdirectory, a file limit and a circular buffer flag.
 */
using System;

namespace PELTELOR.ElreVia.RuntimeStorage
{
	public interface IDatabaseFileRuntimeStorage
	{
		string SubDirectory { get; set; }
		IFileLimit FileLimit { get; set; }
		bool CircularBuffer { get; set; }
	}
}
