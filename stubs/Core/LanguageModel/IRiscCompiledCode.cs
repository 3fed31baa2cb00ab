// Part of the stand-in for the platform: the compiled code that the RISC front end keeps for a RISC back
// end: a list of entries (instructions, constant tables, jump tables, ...), the labels they jump to,
// and the breakpoint positions.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    /// <summary>One entry of the code, made by the back end.</summary>
    public interface IRiscCompiledCodeEntry
    {
        /// <summary>The bytes that the entry takes in the code.</summary>
        uint CodeSize { get; }
        void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd);
        /// <summary>Whether the entry is an instruction (a breakpoint position may lie on it).</summary>
        bool IsInstruction();
        IBreakpoint Breakpoint { get; set; }
        /// <summary>Sets the distance to the label that the entry uses: the label's offset minus the
        /// offset that follows the entry. False where the entry can't take it.</summary>
        bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd);
        /// <summary>Adds the relocations of the entry, which starts at nCurrentOffset.</summary>
        void AddRelocations(IRiscRelocationList rl, int nCurrentOffset);
        /// <summary>Adds the code offsets that can run after the entry to its breakpoint.</summary>
        void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc);
        /// <summary>Appends the listing of the entry; false where a part could not be decoded.</summary>
        bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd);
        /// <summary>The error that the entry stands for, null where it is none.</summary>
        string ErrorMessage { get; }
    }

    public interface IRiscLabel
    {
        /// <summary>The index of the entry that the label stands before.</summary>
        int InstructionIndex { get; }
        /// <summary>The indices of the entries that jump to the label.</summary>
        int[] Usages { get; }
    }

    /// <summary>A jump table of a back end (one label for each value from Start to End).</summary>
    public interface IRiscJumpTable
    {
        long Start { get; }
        long End { get; }
        void AddLabel(string stLabel, long lValue);
        /// <summary>Tells the code which labels the table uses.</summary>
        void UseLabels(IRiscCompiledCode cc);
    }

    public interface IRiscCompiledCode : ICompiledCode
    {
        /// <summary>Appends the entry and gives back its index.</summary>
        int AppendEntry(IRiscCompiledCodeEntry entry);
        /// <summary>The last entry appended uses the label.</summary>
        void UseLabel(string stLabel);
        /// <summary>Defines the label before the next entry; gives back its name.</summary>
        string DefineLabel(string stLabel);
        /// <summary>The next instruction is the breakpoint position of the element.</summary>
        void DefineBreakpoint(IExprement expr);
        /// <summary>The offset that the next entry will have.</summary>
        uint CurrentOffset { get; }
        /// <summary>The offset of the label's entry minus the offset that follows the entry that uses it.</summary>
        int GetDistance(int nLabelIndex, int nEntryIndex);
        /// <summary>Resolves the labels, collects the relocations and writes the code of the POU.</summary>
        void Generate(ICompiledPOU cpou);
        /// <summary>The entries, copied into a list.</summary>
        ArrayList Instructions { get; }
        /// <summary>The labels (IRiscLabel) by name, copied into a table.</summary>
        Hashtable Labels { get; }
    }

    public interface IRiscCompiledCode2 : IRiscCompiledCode
    {
        /// <summary>The entries (the list itself: a back end may replace entries).</summary>
        IList<IRiscCompiledCodeEntry> InstructionList { get; }
        IDictionary<string, IRiscLabel> LabelTable { get; }
        /// <summary>The offset of the entry at nIndex in the code (nIndex = the count of entries: the end of the code).</summary>
        int GetOffset(int nIndex);
    }

    public interface IRiscCompiledCode3 : IRiscCompiledCode2
    {
        /// <summary>The written code, to be changed in place by the back end (after Generate).</summary>
        Stream CodeStream { get; }
    }
}
