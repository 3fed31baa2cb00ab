// Part of the stand-in for the platform: the relocations of compiled code that the linker applies: places of the code that hold an address of a data area, or a direct call to a POU.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IRelocation
    {
        /// <summary>The offset of the relocated word in the code.</summary>
        int Offset { get; set; }
    }

    public interface IDirectCallRelocation : IRelocation
    {
        /// <summary>The signature of the POU that is called.</summary>
        int SignatureToCallId { get; set; }
    }

    public interface IRelocationList
    {
        /// <summary>Moves every relocation by nOffset bytes (the list of an entry becomes one of the whole code).</summary>
        void AddOffset(int nOffset);
        /// <summary>Takes over the relocations of the other list.</summary>
        void Merge(IRelocationList rl);
        /// <summary>The data areas that have relocations, in ascending order (-1: direct calls).</summary>
        int[] Areas { get; }
        /// <summary>The relocations of the area, by ascending offset.</summary>
        IRelocation[] GetRelocations(int iArea);
    }

    /// <summary>The relocation list as the RISC back ends fill it.</summary>
    public interface IRiscRelocationList
    {
        void AddRelocation(int iArea, int nOffset);
    }

    public interface IRiscRelocationList2 : IRiscRelocationList
    {
        void AddCallRelocation(int nOffset, int nSignatureId);
    }
}
