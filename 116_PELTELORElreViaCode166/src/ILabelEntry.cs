namespace PELTELOR.ElreVia.Code166
{
	/// <summary>The form of a branch: JMPR (a word distance in a byte), JMPA within the segment, or JMPS to another segment.</summary>
	public enum JumpType
	{
		Relative,
		Absolute,
		Intersegment
	}

	/// <summary>Where an entry stands in a group of instructions that must stay together (marked S and E in the listing).</summary>
	public enum GroupDelimiter
	{
		None,
		StartGroup,
		EndGroup
	}

	/// <summary>
	/// A code entry that uses a label: the code sizes it to the distance (SetType, true where its
	/// size changed), then hands it the resolved addresses (ResolveLabel, false where it can't take them).
	/// </summary>
	public interface ILabelEntry
	{
		bool SetType(int nDistance, uint uiOffsetSource, uint uiOffsetDest);

		bool ResolveLabel(int nDistance, uint uiSourceOffset, uint uiDestOffset, string stLabel, CPU166 cpu);
	}
}
