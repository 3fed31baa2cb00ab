/*
 * Defines the six SFC toolbox entries: step, transition, action, macro, jump and branch. Each
 * overrides the same members of AbstractSFCToolBoxItem in the same way. Name and Description come
 * from Strings by a key made of the class name plus a suffix, the small icon is loaded by file
 * name, Draggable returns true, and a KindOf value from KindOfToolBoxItem tells the entries apart.
 * A new entry needs matching resource keys and an icon file.
 */
using System;
using System.Text;
using System.Drawing;

using PELTELOR.ElreVia.SFCObject;

namespace PELTELOR.ElreVia.SFCEditor
{
	#region ToolBoxItems
	#region SFCStepToolBoxItem
	/// <summary>
	/// Step entry; KindOf reports Step.
	/// </summary>
	internal class SFCStepToolBoxItem : AbstractSFCToolBoxItem
	{
		#region Properties
		public override string Name
		{
			// The resource key must exist among the strings that Strings reads; the same pattern
			// holds for every entry below.
			get { return Strings.GetString("SFCStepToolBoxItem_Name"); }
		}
		public override string Description
		{
			get { return Strings.GetString("SFCStepToolBoxItem_Description"); }
		}
		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertStepSmall.ico"); }
		}
		/// <summary>
		/// Returning true lets the entry be dragged from the toolbox.
		/// </summary>
		public override bool Draggable
		{
			get { return true; }
		}
		#endregion
		#region Overwrites AbstractSFCToolBoxItem
		/// <summary>
		/// KindOf is the only member that differs in value rather than in text.
		/// </summary>
		internal override KindOfToolBoxItem KindOf
		{
			get { return KindOfToolBoxItem.Step; }
		}
		#endregion
	}
	#endregion
	#region SFCTransitionToolBoxItem
	/// <summary>
	/// Transition entry; same pattern, KindOf reports Transition.
	/// </summary>
	internal class SFCTransitionToolBoxItem : AbstractSFCToolBoxItem
	{
		#region Properties
		public override string Name
		{
			get { return Strings.GetString("SFCTransitionToolBoxItem_Name"); }
		}
		public override string Description
		{
			get { return Strings.GetString("SFCTransitionToolBoxItem_Description"); }
		}
		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertTransSmall.ico"); }
		}
		public override bool Draggable
		{
			get { return true; }
		}
		#endregion
		#region Overwrites AbstractSFCToolBoxItem
		internal override KindOfToolBoxItem KindOf
		{
			get { return KindOfToolBoxItem.Transition; }
		}
		#endregion
	}
	#endregion
	#region SFCActionToolBoxItem
	/// <summary>
	/// Action entry; same pattern, KindOf reports Action.
	/// </summary>
	internal class SFCActionToolBoxItem : AbstractSFCToolBoxItem
	{
		#region Properties
		public override string Name
		{
			get { return Strings.GetString("SFCActionToolBoxItem_Name"); }
		}
		public override string Description
		{
			get { return Strings.GetString("SFCActionToolBoxItem_Description"); }
		}
		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertActionSmall.ico"); }
		}
		public override bool Draggable
		{
			get { return true; }
		}
		#endregion
		#region Overwrites AbstractSFCToolBoxItem
		internal override KindOfToolBoxItem KindOf
		{
			get { return KindOfToolBoxItem.Action; }
		}
		#endregion
	}
	#endregion
	#region SFCMacroToolBoxItem
	/// <summary>
	/// Macro entry; same pattern, KindOf reports Macro.
	/// </summary>
	internal class SFCMacroToolBoxItem : AbstractSFCToolBoxItem
	{
		#region Properties
		public override string Name
		{
			get { return Strings.GetString("SFCMacroToolBoxItem_Name"); }
		}
		public override string Description
		{
			get { return Strings.GetString("SFCMacroToolBoxItem_Description"); }
		}
		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertMacroSmall.ico"); }
		}
		public override bool Draggable
		{
			get { return true; }
		}
		#endregion
		#region Overwrites AbstractSFCToolBoxItem
		internal override KindOfToolBoxItem KindOf
		{
			get { return KindOfToolBoxItem.Macro; }
		}
		#endregion
	}
	#endregion
	#region SFCJumpToolBoxItem
	/// <summary>
	/// Jump entry; same pattern, KindOf reports Jump.
	/// </summary>
	internal class SFCJumpToolBoxItem : AbstractSFCToolBoxItem
	{
		#region Properties
		public override string Name
		{
			get { return Strings.GetString("SFCJumpToolBoxItem_Name"); }
		}
		public override string Description
		{
			get { return Strings.GetString("SFCJumpToolBoxItem_Description"); }
		}
		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertJumpSmall.ico"); }
		}
		public override bool Draggable
		{
			get { return true; }
		}
		#endregion
		#region Overwrites AbstractSFCToolBoxItem
		internal override KindOfToolBoxItem KindOf
		{
			get { return KindOfToolBoxItem.Jump; }
		}
		#endregion
	}
	#endregion
	#region SFCBranchToolBoxItem
	/// <summary>
	/// Branch entry; KindOf reports Branch, and its icon file is InsertDivergenceSmall.ico rather
	/// than a name that follows the class.
	/// </summary>
	internal class SFCBranchToolBoxItem : AbstractSFCToolBoxItem
	{
		#region Properties
		public override string Name
		{
			get { return Strings.GetString("SFCBranchToolBoxItem_Name"); }
		}
		public override string Description
		{
			get { return Strings.GetString("SFCBranchToolBoxItem_Description"); }
		}
		public override Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertDivergenceSmall.ico"); }
		}
		public override bool Draggable
		{
			get { return true; }
		}
		#endregion
		#region Overwrites AbstractSFCToolBoxItem
		internal override KindOfToolBoxItem KindOf
		{
			get { return KindOfToolBoxItem.Branch; }
		}
		#endregion
	}
	#endregion
	#endregion
}
