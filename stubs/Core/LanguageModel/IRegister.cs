// Part of the stand-in for the platform: the registers of a RISC back end and the register manager that
// the RISC front end hands it (which registers exist, which are allocated).
using System.Collections;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    /// <summary>The kinds of register. The parts name them in several spellings (same value).</summary>
    public enum RegisterType
    {
        None = 0,
        Standard = 1,
        FPU = 2,
        /// <summary>Address registers of a CPU that keeps them apart from its data registers.</summary>
        Address = 3,

        // Further spellings used by the parts.
        Integer = Standard, Real = FPU,
        GPR = Standard, Gpr = Standard, FPR = FPU, Fpr = FPU, Float = FPU, Data = Standard, kData = Standard, Adr = Address, kAddress = Address,
        GeneralRegister = Standard, Special = Standard
    }

    public interface IRegister
    {
        /// <summary>The register's number in the instruction encoding.</summary>
        uint Num { get; }
        RegisterType Type { get; }
        /// <summary>The second register of a pair (64 bit values), null where it has none.</summary>
        IRegister PartnerReg { get; set; }
        /// <summary>How often the register is allocated (0: free).</summary>
        int Usage { get; }
        /// <summary>Whether the register was allocated since the last reset of its manager.</summary>
        bool EverUsed { get; }
        /// <summary>Allocates the register once more.</summary>
        void Use();
        /// <summary>Frees one allocation of the register.</summary>
        void Free();
    }

    public interface IRegisterManager
    {
        /// <summary>A register that is not yet in the allocation lists.</summary>
        IRegister CreateRegister(uint uiNum, RegisterType type);
        /// <summary>Adds the register to the registers that AllocateRegister hands out, in this order.</summary>
        void AddRegister(IRegister reg);
        /// <summary>The first free register of the type, allocated; null where none is free.</summary>
        IRegister AllocateRegister(RegisterType type);
        /// <summary>Two free registers of the type with consecutive numbers, the first with an even
        /// number where bAligned, allocated, the second as the partner of the first; null where there are none.</summary>
        IRegister AllocateRegisterPair(RegisterType type, bool bAligned);
        /// <summary>AllocateRegisterPair of the general registers.</summary>
        IRegister AllocateRegisterPair(bool bAligned);
        /// <summary>Frees the register and its partner.</summary>
        void FreeRegister(IRegister reg);
        /// <summary>The registers of the type that AllocateRegister hands out (the list itself).</summary>
        ArrayList GetRegisterList(RegisterType type);
        /// <summary>Frees every register and forgets their use.</summary>
        void Reset();
        /// <summary>Whether every allocated register has been freed.</summary>
        bool CheckState();
    }

    public interface IRegisterManager2 : IRegisterManager
    {
        /// <summary>The register of the number and type that CreateRegister made, null where there is none.</summary>
        IRegister GetRegister(uint uiNum, RegisterType type);
        /// <summary>AllocateRegisterPair of the standard registers.</summary>
        IRegister AllocateRegisterPair(bool bAligned);
    }
}
