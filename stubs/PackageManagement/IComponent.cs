// Part of the stand-in for the platform: the package engine's interface IComponent, IComponent2, IComponent3, IComponent4, IComponent5, ITargetDirectoryDefinition, ITargetDirectoryDefinition2 (implemented by part 063, used by 128, 012, 113).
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
	public interface IComponent : IHasAnnotation
	{
		int Id { get; set; }
		ILocalizedString Name { get; set; }
		ILocalizedString Description { get; set; }
		System.Drawing.Icon Icon { get; set; }
		bool Selectable { get; set; }
		bool SelectedByDefault { get; set; }
		IComponent ParentComponent { get; set; }
		IComponent[] ChildComponents { get; set; }
		IComponent[] RequiredComponents { get; set; }
		IDependency[] Dependencies { get; set; }
		IItem[] Items { get; set; }
		IProfileSelectionList ProfileSelectionList { get; set; }
		IPostInstallAction[] PostInstallActions { get; set; }
		IPackage3 Package { get; }
		int[] RequiredComponentIds { get; set; }
	}
	public interface IComponent2 : IComponent
	{
	}
	public interface IComponent3 : IComponent2
	{
	}
	public interface IComponent4 : IComponent3
	{
	}
	public interface IComponent5 : IComponent4
	{
	}
	public interface ITargetDirectoryDefinition : IHasAnnotation
	{
		int Id { get; set; }
		ILocalizedString Name { get; set; }
		ILocalizedString Description { get; set; }
		bool PromptUser { get; set; }
		string DefaultValue { get; set; }
	}
	public interface ITargetDirectoryDefinition2 : ITargetDirectoryDefinition
	{
	}
}
