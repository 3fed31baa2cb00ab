// Part of the stand-in for the platform: the interfaces of a RISC back end. The platform's compiler
// creates the back end of the target by its TypeGuid, sets it up with the target settings and drives it
// through the RISC front end, which walks each POU and asks the back end for the code of each step.
using System.IO;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IRiscBackEnd
    {
        void Setup(ITargetSettings targetSettings);
        void Initialize(IRiscFrontEnd frontend, ICodeAdapter adapter, IScope scope);
        IRiscOptions Options { get; }
        bool MotorolaByteOrder { get; }
        /// <summary>Reports an internal error where bAssert is false.</summary>
        void Assert(bool bAssert, string stError);
        void AppendComment(string stComment);

        IRegister AllocateRegister(TypeClass tc);
        void FreeRegister(IRegister Reg);
        IRegister FramePointer { get; }
        IRegister InstancePointer { get; }
        /// <summary>The register that holds the base of the data area, and the offset of nAddress from it.</summary>
        IRegister GetGlobalDataPointer(TypeClass tc, int nAddress, int iArea, out int nOffset);

        void GeneratePOUProlog(bool bSystemEntry, int nStackSize, int iArea, ICompiledPOU cpou);
        void GeneratePOUEpilog(bool bSystemExit, int nStackSize);
        /// <summary>Finishes the code of the POU (after its epilog).</summary>
        ICompiledCode GenerateCode(ICompiledPOU cpou);

        void CodeLoad(TypeClass tc, IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegDest, int nScale);
        void CodeStore(TypeClass tc, IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegSrc, int nScale);
        void CodeLoadConstant(long l, TypeClass tc, IRegister RegDest);
        /// <summary>Loads the address of the string constant, which the back end places, into RegDest.</summary>
        void CodeLoadConstant(string st, TypeClass tc, IRegister RegDest);
        void CodeMove(IRegister RegSource, IRegister RegDest);
        void CodeOperator(Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, ref IRegister RegDest);
        /// <summary>False where the back end has no code for the operator with the constant.</summary>
        bool CodeOperatorConst(Operator op, TypeClass tc, IRegister Reg1, long l, ref IRegister RegDest, bool bOp1IsConst);

        void CodeJump(string stLabel);
        /// <summary>Jumps where RegCond is true (false where bJumpIfFalse).</summary>
        void CodeJump(IRegister RegCond, string stLabel, bool bJumpIfFalse);
        /// <summary>Jumps where "Reg1 op Reg2" holds; false where the back end can't compare the type.</summary>
        bool CodeJump(Operator op, TypeClass tcOperands, IRegister Reg1, IRegister Reg2, string stLabel);
        bool CodeJump(Operator op, TypeClass tcOperands, IRegister Reg, long l, string stLabel);
        string DefineLabel(string stLabel);
        void CodeCall(IRegister RegAddress, bool bExternal);
    }

    public interface IRiscBackEnd2 : IRiscBackEnd
    {
    }

    public interface IRiscBackEnd3 : IRiscBackEnd2
    {
    }

    public interface IRiscBackEnd4 : IRiscBackEnd3
    {
    }

    public interface IRiscBackEnd5 : IRiscBackEnd4
    {
    }

    public interface IRiscBackEnd6 : IRiscBackEnd5
    {
        IRegister StackPointer { get; }
    }

    /// <summary>A back end that calls POUs directly at their linked address.</summary>
    public interface IRiscBackEndDirectCall
    {
        /// <summary>Loads the address of the POU (relocated by the linker) into RegDest.</summary>
        void CodeGenerateAbsoluteCallRelocation(IRegister RegDest, int nSignatureId);
    }

    /// <summary>A back end that lists its own code.</summary>
    public interface IRiscBackEndDisassembler
    {
        /// <summary>Writes the listing of the code bytes of the POU, with its breakpoint positions.</summary>
        void DisassembleCodeBuffer(Stream stream, IBreakpointList bpTable, ICompiledPOU cpou, TextWriter tw);
    }

    /// <summary>A back end that reads and writes data at addresses not aligned to their size (byte by byte).</summary>
    public interface IRiscBackEndMisalignedAccess
    {
        /// <summary>As GetGlobalDataPointer; bMisaligned tells whether nAddress is off the type's alignment.</summary>
        IRegister GetGlobalDataPointer(TypeClass tc, int nAddress, int iArea, out int nOffset, out bool bMisaligned);
        void CodeLoadMisaligned(TypeClass tc, IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegDest, int nScale);
        void CodeStoreMisaligned(TypeClass tc, IRegister RegBase, IRegister RegIndex, int nOffset, IRegister RegSrc, int nScale);
    }

    /// <summary>A back end that records exception information at its calls.</summary>
    public interface IRiscBackEndExceptionInfo
    {
        void CodeCall(IRegister RegAddress, bool bExternal, bool bGenerateExceptionInfo);
    }
}
