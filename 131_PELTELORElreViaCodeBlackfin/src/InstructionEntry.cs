namespace PELTELOR.ElreVia.CodeBlackfin
{
  using System.IO;
  using System.Text;
  using PELTELOR.ElreVia.Core.LanguageModel;

  /// <summary>
  /// One Blackfin instruction: 16 bits, or 32 bits where the value has a high half (the first
  /// instruction word of every 32 bit instruction is 0xC000 or above). The instruction words are
  /// stored one after the other, the high one first, each little-endian. An instruction may use a
  /// label (JUMP.L) and may carry a data relocation (the low half of a 32 bit immediate load).
  /// </summary>
  internal class InstructionEntry : IRiscCompiledCodeEntry
  {
    private uint m_uiInstruction;
    private IBreakpoint m_Breakpoint;
    private int m_iArea = -1;

    public InstructionEntry(uint uiInstruction)
    {
      m_uiInstruction = uiInstruction;
    }

    public uint Instruction
    {
      get { return m_uiInstruction; }
    }

    public uint CodeSize
    {
      get { return m_uiInstruction > 0xFFFF ? 4u : 2u; }
    }

    public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
    {
      if (CodeSize == 4)
        bw.Write((ushort)(m_uiInstruction >> 16));
      bw.Write((ushort)m_uiInstruction);
    }

    public bool IsInstruction()
    {
      return true;
    }

    public IBreakpoint Breakpoint
    {
      get { return m_Breakpoint; }
      set { m_Breakpoint = value; }
    }

    /// <summary>
    /// Sets the target of the JUMP.L: its pcrel24m2 counts from the jump itself, i.e. the distance
    /// behind the entry plus its 4 bytes.
    /// </summary>
    public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
    {
      Blackfin bf = (Blackfin)BackEnd;
      if (!bf.Set_PCrelm2(ref m_uiInstruction, nDistance + (int)CodeSize, 25))
      {
        UserErrorMessages.SetUnconditionalResolveError(bf.Adapter.CurrentPOU.Name, stLabel);
        return false;
      }
      return true;
    }

    /// <summary>
    /// The relocation lies on the immediate (the second instruction word) of the low half load; the
    /// high half load follows it.
    /// </summary>
    public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
    {
      if (m_iArea >= 0)
        rl.AddRelocation(m_iArea, nCurrentOffset + 2);
    }

    public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
    {
      Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize);
    }

    /// <summary>
    /// Lists the address and the instruction words (the part has no Blackfin disassembler).
    /// </summary>
    public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
    {
      sb.AppendFormat(CodeSize == 4 ? "{0:X8} {1} {2:X4} {3:X4}" : "{0:X8} {1} {2:X4}",
        uiStartAddress, Breakpoint != null ? "BP" : "  ",
        CodeSize == 4 ? m_uiInstruction >> 16 : m_uiInstruction, m_uiInstruction & 0xFFFF);
      return true;
    }

    public string ErrorMessage
    {
      get { return null; }
    }

    public void SetRelocation(int iArea)
    {
      m_iArea = iArea;
    }
  }
}
