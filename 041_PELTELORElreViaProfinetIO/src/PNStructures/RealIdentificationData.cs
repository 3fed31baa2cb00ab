namespace PELTELOR.ElreVia.ProfinetIO.PNStructures.RealIdentificationData
{
	/// <summary>The real identification of a station: its APIs with the plugged slots and subslots.</summary>
	internal class RealIdentification
	{
		internal APIIdent[] APIs = new APIIdent[0];
	}

	internal class APIIdent
	{
		internal uint api;
		internal SlotIdent[] slots = new SlotIdent[0];
	}

	internal class SlotIdent
	{
		internal ushort slot;
		internal uint moduleIdentNr;
		internal SubslotIdent[] subslots = new SubslotIdent[0];
	}

	internal class SubslotIdent
	{
		internal ushort subslot;
		internal uint submoduleIdentNr;
	}
}
