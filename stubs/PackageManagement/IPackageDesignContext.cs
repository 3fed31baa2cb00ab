// Part of the stand-in for the platform: the package engine's interface IPackageDesignContext (implemented by part 063, used by 128, 012, 113).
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
	public interface IPackageDesignContext
	{
		int GetUniqueId();
		List<IElementFactory> CreateFactories();
		IPackage3 CreateNewPackage();
		string CheckDirectory(object instance, string filename, PackageDesignerFileOptions option);
		void MoveFile(string source, string target);
		bool CheckContraints(bool bShowValidMessage, System.Windows.Forms.TreeView packageTree);
	}
}
