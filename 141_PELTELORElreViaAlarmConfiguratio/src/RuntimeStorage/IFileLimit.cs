/*
 * Every file limit reports which FileLimit kind it is.
 */
using System;

namespace PELTELOR.ElreVia.RuntimeStorage
{
	public interface IFileLimit
	{
		FileLimit Type { get; }
	}
}
