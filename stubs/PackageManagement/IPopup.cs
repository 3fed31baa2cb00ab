// Part of the stand-in for the platform: the package engine's interface IPopup, IPopupInsertionPosition (implemented by part 063, used by 128, 012, 113).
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
	public interface IPopup
	{
		ILocalizedString Name { get; set; }
		IPopupInsertionPosition InsertionPosition { get; set; }
	}
	public interface IPopupInsertionPosition
	{
		Where Where { get; }
		Guid CommandGuid { get; }
		ILocalizedString PopupName { get; }
	}
}
