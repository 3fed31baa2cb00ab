// Part of the stand-in for the platform: the RISC front end as a back end sees it: it hands out the
// register manager and the compiled code, and codes the operations that a back end leaves to it.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IRiscFrontEnd
    {
        IRegisterManager CreateDefaultRegisterManager();
        IRiscCompiledCode CreateDefaultCompiledCode();
        /// <summary>Reg1 := MIN/MAX(Reg1, Reg2) of two strings.</summary>
        void CodeMinMax(Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2);
        /// <summary>RegDest := the comparison of the strings at Reg1 and Reg2.</summary>
        void CodeStringCompare(Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, ref IRegister RegDest);
        /// <summary>RegDest := the comparison of the 64 bit integers in Reg1 and Reg2 (with their partners).</summary>
        void CodeLIntegerCompare(Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, ref IRegister RegDest);
        /// <summary>Copies the string at RegSrc to RegDest, at most uiSize bytes.</summary>
        void CodeStringCopy(IRegister RegSrc, IRegister RegDest, uint uiSize, TypeClass tc);
        /// <summary>RegDest := the SEL of the operands in Reg1 and Reg2.</summary>
        void CodeSel(TypeClass tc, IRegister Reg1, IRegister Reg2, IRegister RegDest);
        /// <summary>Copies count bytes from RegSrc to RegDest.</summary>
        void CodeMemcopy(IRegister RegSrc, IRegister RegDest, uint count);
    }
}
