/*
 * Wraps one System.Drawing color that can be read and set.
 */
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface INullableColor
	{
		Color Color { get; set; }
	}
}
