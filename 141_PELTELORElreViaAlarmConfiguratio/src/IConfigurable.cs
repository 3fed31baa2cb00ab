/*
 * Anything configurable exposes a read-only name and a details text.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IConfigurable
	{
		string Name { get; }
		string Details { get; }
	}
}
