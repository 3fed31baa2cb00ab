// Part of the stand-in for the platform: the default register manager of the RISC front end and its registers.
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public class Register : IRegister
    {
        private readonly uint _uiNum;
        private readonly RegisterType _type;

        public Register(uint uiNum, RegisterType type)
        {
            _uiNum = uiNum;
            _type = type;
        }

        public uint Num { get { return _uiNum; } }
        public RegisterType Type { get { return _type; } }
        public IRegister PartnerReg { get; set; }
        public int Usage { get; private set; }
        public bool EverUsed { get; private set; }

        public void Use()
        {
            Usage++;
            EverUsed = true;
        }

        public void Free()
        {
            if (Usage > 0)
                Usage--;
        }

        internal void Reset()
        {
            Usage = 0;
            EverUsed = false;
            PartnerReg = null;
        }

        public override string ToString()
        {
            return _type + " " + _uiNum;
        }
    }

    public class RegisterManager : IRegisterManager2
    {
        private readonly Dictionary<RegisterType, ArrayList> _lists = new Dictionary<RegisterType, ArrayList>();
        private readonly List<Register> _created = new List<Register>();

        public IRegister CreateRegister(uint uiNum, RegisterType type)
        {
            Register reg = new Register(uiNum, type);
            _created.Add(reg);
            return reg;
        }

        public IRegister GetRegister(uint uiNum, RegisterType type)
        {
            return _created.Find(reg => reg.Num == uiNum && reg.Type == type);
        }

        public void AddRegister(IRegister reg)
        {
            GetRegisterList(reg.Type).Add(reg);
        }

        public ArrayList GetRegisterList(RegisterType type)
        {
            ArrayList list;
            if (!_lists.TryGetValue(type, out list))
            {
                list = new ArrayList();
                _lists[type] = list;
            }
            return list;
        }

        public IRegister AllocateRegister(RegisterType type)
        {
            foreach (IRegister reg in GetRegisterList(type))
            {
                if (reg.Usage == 0)
                {
                    reg.Use();
                    return reg;
                }
            }
            return null;
        }

        /// <summary>A pair of the standard registers; of a back end that gives its general registers no
        /// type (RegisterType.None), a pair of those.</summary>
        public IRegister AllocateRegisterPair(bool bAligned)
        {
            if (GetRegisterList(RegisterType.Standard).Count == 0)
                return AllocateRegisterPair(RegisterType.None, bAligned);
            return AllocateRegisterPair(RegisterType.Standard, bAligned);
        }

        public IRegister AllocateRegisterPair(RegisterType type, bool bAligned)
        {
            ArrayList list = GetRegisterList(type);
            foreach (IRegister reg in list)
            {
                if (reg.Usage != 0 || (bAligned && reg.Num % 2 != 0))
                    continue;
                foreach (IRegister partner in list)
                {
                    if (partner.Num == reg.Num + 1 && partner.Usage == 0)
                    {
                        reg.Use();
                        partner.Use();
                        reg.PartnerReg = partner;
                        return reg;
                    }
                }
            }
            return null;
        }

        /// <summary>Frees the register and its partner (the two halves of a 64 bit value).</summary>
        public void FreeRegister(IRegister reg)
        {
            reg.Free();
            if (reg.PartnerReg != null)
                reg.PartnerReg.Free();
        }

        public void Reset()
        {
            foreach (Register reg in _created)
                reg.Reset();
        }

        public bool CheckState()
        {
            foreach (Register reg in _created)
            {
                if (reg.Usage != 0)
                    return false;
            }
            return true;
        }
    }
}
