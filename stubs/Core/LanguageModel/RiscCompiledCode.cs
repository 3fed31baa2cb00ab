// Part of the stand-in for the platform: the default compiled code of the RISC front end. It keeps the
// entries that the back end appends, resolves the labels they jump to, collects their relocations and
// breakpoint positions, and writes their bytes.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public class RiscCompiledCode : IRiscCompiledCode3, ICompiledCode2
    {
        private class Label : IRiscLabel
        {
            internal int _nIndex = -1;
            internal readonly List<int> _uses = new List<int>();

            public int InstructionIndex { get { return _nIndex; } }
            public int[] Usages { get { return _uses.ToArray(); } }
        }

        private readonly IRiscBackEnd _backend;
        private readonly ICodeAdapter _adapter;
        private readonly List<IRiscCompiledCodeEntry> _entries = new List<IRiscCompiledCodeEntry>();
        private readonly Dictionary<string, IRiscLabel> _labels = new Dictionary<string, IRiscLabel>();
        private IBreakpoint _bpToAdd;
        private RelocationList _relocations = new RelocationList();
        private byte[] _code = new byte[0];

        public RiscCompiledCode(IRiscBackEnd backend, ICodeAdapter adapter)
        {
            _backend = backend;
            _adapter = adapter;
        }

        public int AppendEntry(IRiscCompiledCodeEntry entry)
        {
            if (_bpToAdd != null && entry.IsInstruction())
            {
                entry.Breakpoint = _bpToAdd;
                _bpToAdd = null;
            }
            _entries.Add(entry);
            return _entries.Count - 1;
        }

        private Label GetLabel(string stLabel)
        {
            IRiscLabel label;
            if (!_labels.TryGetValue(stLabel, out label))
            {
                label = new Label();
                _labels[stLabel] = label;
            }
            return (Label)label;
        }

        public void UseLabel(string stLabel)
        {
            GetLabel(stLabel)._uses.Add(_entries.Count - 1);
        }

        public string DefineLabel(string stLabel)
        {
            GetLabel(stLabel)._nIndex = _entries.Count;
            return stLabel;
        }

        public void DefineBreakpoint(IExprement expr)
        {
            ICodeAdapter2 adapter2 = _adapter as ICodeAdapter2;
            _bpToAdd = adapter2 != null ? adapter2.SetBreakpoint(expr, 0, 0) : expr.SetBreakpoint(0, 0);
        }

        /// <summary>The offset of the entry at nIndex (nIndex = Count: the end of the code).</summary>
        public int GetOffset(int nIndex)
        {
            int nOffset = 0;
            for (int i = 0; i < nIndex; i++)
                nOffset += (int)_entries[i].CodeSize;
            return nOffset;
        }

        public uint CurrentOffset
        {
            get { return (uint)GetOffset(_entries.Count); }
        }

        public int GetDistance(int nLabelIndex, int nEntryIndex)
        {
            return GetOffset(nLabelIndex) - GetOffset(nEntryIndex + 1);
        }

        public void Generate(ICompiledPOU cpou)
        {
            foreach (KeyValuePair<string, IRiscLabel> pair in _labels)
            {
                foreach (int nUse in pair.Value.Usages)
                {
                    if (pair.Value.InstructionIndex < 0)
                        _backend.Assert(false, "Undefined label " + pair.Key);
                    else if (!_entries[nUse].ResolveLabel(GetDistance(pair.Value.InstructionIndex, nUse), pair.Key, _backend))
                        _backend.Assert(false, string.Format("Unable to resolve label '{0}'", pair.Key));
                }
            }

            _relocations = new RelocationList();
            int nOffset = 0;
            foreach (IRiscCompiledCodeEntry entry in _entries)
            {
                entry.AddRelocations(_relocations, nOffset);
                if (entry.Breakpoint != null)
                {
                    entry.Breakpoint.Offset = nOffset;
                    entry.AddBreakpointSuccessors(nOffset, this);
                }
                nOffset += (int)entry.CodeSize;
            }

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            foreach (IRiscCompiledCodeEntry entry in _entries)
                entry.WriteCode(bw, _backend);
            bw.Flush();
            _code = ms.ToArray();
        }

        /// <summary>The listing of the code placed at uiStartAddress, one entry after the other;
        /// false where a part could not be decoded.</summary>
        public bool Disassemble(uint uiStartAddress, StringBuilder sb)
        {
            bool bOk = true;
            foreach (IRiscCompiledCodeEntry entry in _entries)
            {
                bOk &= entry.Disassemble(uiStartAddress, sb, _backend);
                sb.AppendLine();
                uiStartAddress += entry.CodeSize;
            }
            return bOk;
        }

        public IList<IRiscCompiledCodeEntry> InstructionList
        {
            get { return _entries; }
        }

        public IDictionary<string, IRiscLabel> LabelTable
        {
            get { return _labels; }
        }

        public ArrayList Instructions
        {
            get { return new ArrayList(_entries); }
        }

        public Hashtable Labels
        {
            get { return new Hashtable(_labels); }
        }

        public int CodeSize
        {
            get { return _code.Length; }
        }

        public void GetCode(BinaryWriter binwriter)
        {
            binwriter.Write(_code);
        }

        public Stream CodeStream
        {
            get { return new MemoryStream(_code, true); }
        }

        public Stream GetCode()
        {
            return new MemoryStream(_code, false);
        }

        public IRelocationList RelocationList
        {
            get { return _relocations; }
        }

        public IDataLocation Location { get; set; }
    }
}
