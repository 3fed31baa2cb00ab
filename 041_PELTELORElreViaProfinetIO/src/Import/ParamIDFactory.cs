/*
 * Packs Profinet IO parameter ids from three parts: the submodule or subslot number in the upper
 * 16 bits, a kind code in bits 12 to 15 and an item index in the low 12 bits. It also reads the
 * number and the kind back out.
 */
namespace PELTELOR.ElreVia.ProfinetIO.Import
{
	#region ParamIDFactory

	internal class ParamIDFactory
	{
		private const int SubModulConfigID = 0x1000;
		private const int RecordDataItemID = 0x2000;
		private const int InputID = 0x3000;
		private const int OutputID = 0x4000;
        private const int dataTypeMask = 0xF000;
		internal static int CreateSubmoduleConfigID(int submoduleNr)
		{
			// Submodule 3 gives 0x30000 + 0x1000 = 0x31000. The diagnosis and safety record ids
			// are offsets (+1 and +0x10) inside this config slot.
			return (submoduleNr << 16) + SubModulConfigID;
		}

		internal static int CreateSubmoduleDiagID(int submoduleNr)
		{
			return ParamIDFactory.CreateSubmoduleConfigID(submoduleNr) + 1;
		}

		internal static int CreateRecordDataID(int subslotNr, int recordDataNr)
		{
			// The index must stay below 0x1000 or it spills into the kind bits. Subslot 2 with
			// record 5 gives 0x22005.
			return (subslotNr << 16) + RecordDataItemID + recordDataNr;
		}

		// Checks if this paramID addresses record data, i.e., is part of a record data parameter set.
        internal static bool CheckIsRecordDataID(long paramID)
		{
            // Masks the kind bits: 0x22005 & 0xF000 is 0x2000, so the result is true.
            return (((int)paramID & dataTypeMask) == RecordDataItemID);
        }

		internal static int CreateInputID(int subslotNr, int inputNr)
		{
			return (subslotNr << 16) + InputID + inputNr;
		}

		internal static int CreateOutputID(int subslotNr, int outputNr)
		{
			return (subslotNr << 16) + OutputID + outputNr;
		}

		internal static int CreateIOStructID(int subslotNr, int inputNr)
		{
			return (subslotNr << 16) + 0x5000 + inputNr;
		}

		internal static int CreateFParamRecordDataID(int submoduleNr)
		{
			return (ParamIDFactory.CreateSubmoduleConfigID(submoduleNr) + 0x10);
		}

		// Get the submoduleNr from a paramID
		internal static int GetSubmoduleNr(int paramID)
		{
			// Shifting 0x22005 right by 16 gives 2.
			return (paramID >> 16) & 0x0000FFFF;
		}
	}
	#endregion
}
