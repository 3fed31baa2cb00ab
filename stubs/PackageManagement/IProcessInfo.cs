// Part of the stand-in for the platform: the package engine's interface IProcessInfo, IProcessInfo2, IProcessExit, IStoreInfo (implemented by part 063, used by 128, 012, 113).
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
	public interface IProcessInfo
	{
		string FileName { get; set; }
		string Arguments { get; set; }
		bool CreateNoWindow { get; set; }
		IDictionary<string, string> EnvironmentVariables { get; set; }
		Variable[] EnvironmentVariablesList { get; set; }
		IProcessExit[] Exits { get; set; }
	}
	public interface IProcessInfo2 : IProcessInfo
	{
	}
	public interface IProcessExit
	{
		int? Code { get; set; }
		bool IsError { get; set; }
		ILocalizedString Message { get; set; }
	}
	public interface IStoreInfo
	{
		string SKUNumber { get; }
	}
}
