// Part of the stand-in for the platform: the package engine's interface IPackage, IPackage2, IPackage3, IPackage4 (implemented by part 063, used by 128, 012, 113).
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
	public interface IPackage : IHasAnnotation
	{
		bool CheckFileReferences { get; }
		Guid Id { get; set; }
		Version Version { get; set; }
		ILocalizedString Name { get; set; }
		ILocalizedString Vendor { get; set; }
		ILocalizedString Copyright { get; set; }
		ILocalizedString Description { get; set; }
		Icon Icon { get; set; }
		ILocalizedPath Html { get; set; }
		ILocalizedPath LicenseAgreement { get; set; }
		Version RequiredInstallerVersion { get; set; }
		ILocalizedPath ReadMe { get; set; }
		ITargetDirectoryDefinition[] GetTargetDirectoryDefinitions();
		ITargetDirectoryDefinition FindTargetDirectoryDefinition(int nId);
		IComponent[] Components { get; set; }
		IComponent[] GetComponentsRecursively();
		IComponent FindComponent(int nId);
		void AssertValidComponentReferences();
		string BaseDirectory { get; set; }
		string OriginURL { get; }
		IStoreInfo StoreInfo { get; set; }
	}
	public interface IPackage2 : IPackage
	{
	}
	public interface IPackage3 : IPackage2
	{
	}
	public interface IPackage4 : IPackage3
	{
	}
}
