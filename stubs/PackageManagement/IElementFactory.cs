// Part of the stand-in for the platform: the package engine's interface IElementFactory, IElementFactory2 (implemented by part 063, used by 128, 012, 113).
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
	public interface IElementFactory
	{
		bool AcceptsParent(object parent);
		object Create(object parent);
		string Name { get; }
		string Description { get; }
		Icon Icon { get; }
		FactoryCategory Category { get; }
	}
	public interface IElementFactory2 : IElementFactory
	{
		bool Enabled { get; }
	}
}
