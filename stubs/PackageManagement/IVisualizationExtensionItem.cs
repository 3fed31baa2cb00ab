// Part of the stand-in for the platform: the package engine's interface IVisualizationExtensionItem, IVisualizationExtensionItem2 (implemented by part 063, used by 128, 012, 113).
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
	public interface IVisualizationExtensionItem : IItem2
	{
		string Repository { get; set; }
		string Company { get; set; }
		Version Version { get; set; }
		string Name { get; set; }
		IPath Path { get; set; }
		event PathChangedEventHandler PathChanged;
	}
	public interface IVisualizationExtensionItem2 : IVisualizationExtensionItem
	{
	}
}
