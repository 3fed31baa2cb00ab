using System;

namespace PELTELOR.ElreVia.SFCEditor
{
	#region SFCInitStepMode
	internal enum SFCInitStepMode
	{
		Reset,
		SetFirst,
		Contains,
	}
	#endregion

	#region DefaultIdentifierType
	/// <summary>
	/// Lists no entry for actions or jumps.
	/// </summary>
	internal enum DefaultIdentifierType
	{
		Branch,
		Macro,
		Step,
		Transition,
	}
	#endregion

	#region Pos
	/// <summary>
	/// Flags for an individual editor position. Can also be used as a bitfield.
	/// </summary>
	[Flags]
	public enum Pos
	{
		/// <summary>
		/// No position at all.
		/// </summary>
		None = 0,
		/// <summary>
		/// Entry position of a step.
		/// </summary>
		StepEntry = 1,
		/// <summary>
		/// Exit position of a step.
		/// </summary>
		StepExit = 2,
		/// <summary>
		/// Active position of a step.
		/// </summary>
		StepActive = 4,
		/// <summary>
		/// Empty action block of a step.
		/// </summary>
		StepEmptyActionBlock = 8,
		/// <summary>
		/// Before action block position in a step.
		/// </summary>
		ActionBlockBefore = 16,
		/// <summary>
		/// After action block position in a step.
		/// </summary>
		ActionBlockAfter = 32,
		/// <summary>
		/// Action association position before an action.
		/// </summary>
		ActionAssociationBefore = 64,
		/// <summary>
		/// Left alternative branch position in a selection branch.
		/// </summary>
		BranchLeft = 128,
		/// <summary>
		/// Right alternative branch position in a selection branch.
		/// </summary>
		BranchRight = 256,
		/// <summary>
		/// Before normal element in a sequence.
		/// </summary>
		BeforeElement = 512,
		/// <summary>
		/// After normal element in a sequence.
		/// </summary>
		AfterElement = 1024,
	}
	#endregion
}
