using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.TransitionObject;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.ObjectCommands;

namespace PELTELOR.ElreVia.SFCEditor
{
	#region Delegates - SFCEditor
	/// <summary>
	/// Delegate for AfterEditCancel events
	/// </summary>
	/// <param name="sender">The sending Object</param>
	/// <param name="e">Additional arguments regarding the AfterEditCancelEventHandler delegate</param>
	public delegate void AfterEditCancelEventHandler(object sender, AfterEditCancelEventArgs e);

	/// <summary>
	/// Delegate for MacroNavigationEvents
	/// </summary>
	/// <param name="sender">The sending Object</param>
	/// <param name="e">Additional arguments regarding the MacroNavigationEventHandler delegate</param>
	public delegate void MacroNavigationEventHandler(object sender, MacroNavigationEventArgs e);
	#endregion
}
