// Part of the stand-in for the platform: the package engine's interface IDependency, IMinimumProfileDependency, IMinimumProfileDependency2, IMinimumPlugInVersionDependency, IMinimumPlugInVersionDependency2, IExternalDependency, IExternalDependency2, IExternalCode, IExternalCode2 (implemented by part 063, used by 128, 012, 113).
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
	public interface IDependency
	{
	}
	public interface IMinimumProfileDependency : IDependency, IPathBasedItem
	{
	}
	public interface IMinimumProfileDependency2 : IMinimumProfileDependency
	{
	}
	public interface IMinimumPlugInVersionDependency : IDependency
	{
		Guid PlugInGuid { get; set; }
		Version MinimumVersion { get; set; }
	}
	public interface IMinimumPlugInVersionDependency2 : IMinimumPlugInVersionDependency
	{
	}
	public interface IExternalDependency : IDependency
	{
		IExternalCode ExternalCode { get; set; }
	}
	public interface IExternalDependency2 : IExternalDependency
	{
	}
	public interface IExternalCode
	{
		IPath AssemblyPath { get; set; }
		string AssemblyType { get; set; }
	}
	public interface IExternalCode2 : IExternalCode
	{
		event PathChangedEventHandler PathChanged;
	}
}
