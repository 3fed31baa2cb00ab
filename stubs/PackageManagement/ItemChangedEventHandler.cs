// Part of the stand-in for the platform: the package engine's change event of a modifiable table (implemented by part 063, used by 128, 012, 113).
using System;

namespace PELTELOR.ElreVia.PackageManagement
{
	public delegate void ItemChangedEventHandler(object sender, EventArgs e);
}
