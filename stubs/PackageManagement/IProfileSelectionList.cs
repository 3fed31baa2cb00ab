// Part of the stand-in for the platform: the package engine's interface IProfileSelectionList (implemented by part 063, used by 128, 012, 113).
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
	public interface IProfileSelectionList
	{
		Boolean Hide { get; set; }
		Boolean ActiveProfileOnly { get; set; }
		String[] Profiles { get; set; }
	}
}
