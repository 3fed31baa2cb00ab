/*
 * Holds Blackfin instructions added one by one and emits them as a single code entry: its size is
 * the sum of its instructions' sizes, and writing and listing delegate to each InstructionEntry in
 * the order added.
 */
namespace PELTELOR.ElreVia.CodeBlackfin
{
  using System.Collections.Generic;
  using System.IO;
  using System.Text;
  using PELTELOR.ElreVia.Core.LanguageModel;

  /// <summary>
  /// Instructions appended after the entry was placed (the register pushes of the prolog, known
  /// only at the epilog). They take no labels, breakpoints or relocations.
  /// </summary>
  internal class MultipleInstructionEntry : IRiscCompiledCodeEntry
  {
    /// <summary>
    /// Order of this list is the order in which the instruction words are written and listed.
    /// </summary>
    private List<InstructionEntry> m_Instructions = new List<InstructionEntry>();

    public void Add(uint uiInstruction)
    {
      m_Instructions.Add(new InstructionEntry(uiInstruction));
    }

    public uint CodeSize
    {
      get
      {
        // E.g. one 16 bit and one 32 bit instruction give 2 + 4 = 6 bytes.
        uint uiSize = 0;
        foreach (InstructionEntry ie in m_Instructions)
          uiSize += ie.CodeSize;
        return uiSize;
      }
    }

    public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
    {
      foreach (InstructionEntry ie in m_Instructions)
        ie.WriteCode(bw, BackEnd);
    }

    public bool IsInstruction()
    {
      return false;
    }

    public IBreakpoint Breakpoint
    {
      get { return null; }
      set { }
    }

    public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
    {
      return false;
    }

    public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
    {
    }

    public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
    {
    }

    public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
    {
      for (int i = 0; i < m_Instructions.Count; i++)
      {
        // Puts each instruction on its own line, with no line break after the last one.
        if (i > 0)
          sb.AppendLine();
        m_Instructions[i].Disassemble(uiStartAddress, sb, BackEnd);
        // Each instruction is listed at its own address, e.g. start 0x100 with a 32 bit first
        // instruction lists the second at 0x104.
        uiStartAddress += m_Instructions[i].CodeSize;
      }
      return true;
    }

    public string ErrorMessage
    {
      get { return null; }
    }
  }
}
