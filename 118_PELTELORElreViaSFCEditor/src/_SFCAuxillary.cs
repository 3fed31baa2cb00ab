using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.SFCObject;

namespace PELTELOR.ElreVia.SFCEditor
{
	#region KindOfToolBoxItem
	/// <summary>
	/// Type of item for the toolbox
	/// </summary>
	public enum KindOfToolBoxItem
	{
		/// <summary>
		/// No toolbox entry returns None.
		/// </summary>
		None,
		Step,
		Transition,
		Action,
		Macro,
		Jump,
		Branch,
	}
	#endregion

	#region IModificationCell
	/// <summary>
	/// These are independent flags. Nothing here keeps them mutually exclusive.
	/// </summary>
	internal interface IModificationCell
	{
		bool Added { get; set; }
		bool Deleted { get; set; }
		bool Changed { get; set; }
		bool Accepted { get; set; }
		bool Embedded { get; set; }
	}
	#endregion

    /// <summary>
    /// Specifies the role of a object in an SFC graph.
    /// </summary>
	public enum SFCTagType
	{
		/// <summary>No tagging at all</summary>
		None = 0, 
		/// <summary>Macro start</summary>
		MacroStart = 1, 
		/// <summary>Macro end</summary>
		MacroEnd = 2, 
		/// <summary>Branch start</summary>
		BranchStart = 3, 
		/// <summary>Branch end</summary>
		BranchEnd = 4, 
		/// <summary>Branch segment start</summary>
		BranchSegmentStart = 5, 
		/// <summary>Branch segment end</summary>
		BranchSegmentEnd = 6,
	}
}
