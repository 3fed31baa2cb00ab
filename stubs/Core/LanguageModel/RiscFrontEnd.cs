// Part of the stand-in for the platform: the RISC front end that the compiler puts before a RISC back
// end: it hands the back end its register manager and compiled code and lists the code. The operations
// that a back end leaves to the front end (string and 64 bit comparisons, string and memory copies)
// are coded by the platform's compiler, which is not in the stand-in: they are reported as errors of
// the POU.
using System.Text;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public class RiscFrontEnd : IRiscFrontEnd
    {
        private readonly IRiscBackEnd _backend;
        private readonly ICodeAdapter _adapter;

        /// <summary>A front end before the back end, which it initializes.</summary>
        public RiscFrontEnd(IRiscBackEnd backend, ICodeAdapter adapter, IScope scope)
        {
            _backend = backend;
            _adapter = adapter;
            backend.Initialize(this, adapter, scope);
        }

        public IRegisterManager CreateDefaultRegisterManager()
        {
            return new RegisterManager();
        }

        public IRiscCompiledCode CreateDefaultCompiledCode()
        {
            return new RiscCompiledCode(_backend, _adapter);
        }

        /// <summary>The listing of the compiled code placed at uiStartAddress.</summary>
        public bool Disassemble(ICompiledCode code, uint uiStartAddress, StringBuilder sb)
        {
            return ((RiscCompiledCode)code).Disassemble(uiStartAddress, sb);
        }

        private void NotCoded(string stOperation)
        {
            _adapter.AddError("The stand-in compiler codes no " + stOperation);
        }

        public void CodeMinMax(Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2)
        {
            NotCoded("MIN/MAX of strings");
        }

        public void CodeStringCompare(Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, ref IRegister RegDest)
        {
            NotCoded("string comparison");
        }

        public void CodeLIntegerCompare(Operator op, TypeClass tc, IRegister Reg1, IRegister Reg2, ref IRegister RegDest)
        {
            NotCoded("64 bit comparison");
        }

        public void CodeSel(TypeClass tc, IRegister Reg1, IRegister Reg2, IRegister RegDest)
        {
            NotCoded("SEL");
        }

        public void CodeStringCopy(IRegister RegSrc, IRegister RegDest, uint uiSize, TypeClass tc)
        {
            NotCoded("string copy");
        }

        /// <summary>Copies byte by byte.</summary>
        public void CodeMemcopy(IRegister RegSrc, IRegister RegDest, uint count)
        {
            IRegister reg = _backend.AllocateRegister(TypeClass.Byte);
            for (int i = 0; i < count; i++)
            {
                _backend.CodeLoad(TypeClass.Byte, RegSrc, null, i, reg, 0);
                _backend.CodeStore(TypeClass.Byte, RegDest, null, i, reg, 0);
            }
            _backend.FreeRegister(reg);
        }
    }
}
