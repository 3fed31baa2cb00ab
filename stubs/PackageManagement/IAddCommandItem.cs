// Part of the stand-in for the platform: the package engine's interface IAddCommandItem, IAddMenuCommandItem2, IAddToolbarCommandItem, ICommandInsertionPosition (implemented by part 063, used by 128, 012, 113).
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
	public interface IAddCommandItem : IItem2, IItemRequiresTargetProfile, IItemRequiresMultipleCalls
	{
		Guid CommandGuid { get; set; }
		ILocalizedString InsertionPath { get; set; }
		ICommandInsertionPosition InsertionPosition { get; set; }
		bool BeginGroup { get; set; }
		String[] GetCallDataValues();
	}
	public interface IAddMenuCommandItem2 : IAddCommandItem
	{
		IInsertionPath InsertionPath2 { get; set; }
	}
	public interface IAddToolbarCommandItem : IAddCommandItem
	{
	}
	public interface ICommandInsertionPosition
	{
		Where Where { get; set; }
		Guid CommandGuid { get; set; }
	}
}
