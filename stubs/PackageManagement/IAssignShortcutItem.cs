// Part of the stand-in for the platform: the package engine's interface IAssignShortcutItem (implemented by part 063, used by 128, 012, 113).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace PELTELOR.ElreVia.PackageManagement
{
	public interface IAssignShortcutItem : IItem2, IItemRequiresTargetProfile, IItemRequiresMultipleCalls
	{
		Guid CommandGuid { get; set; }
		Shortcut Shortcut { get; set; }
	}
}
