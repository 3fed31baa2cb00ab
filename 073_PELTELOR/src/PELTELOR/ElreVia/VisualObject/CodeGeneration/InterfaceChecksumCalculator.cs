// The checksum of a visualization's interface (its parameters: name, type, direction); the class was missing from
// the source and is written from its callers. The interface side (VarInfoInterface.Checksum, from the declarations)
// and the calling side (the frame's visualization node) must give the same value for the same parameters, so names
// and types are compared ignoring case and blanks, the order does not count and only the direction of a parameter
// (input, output, in-out) enters, not the spelling of its kind.
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    internal class InterfaceChecksumCalculator
    {
        private readonly List<string> _entries = new List<string>();

        public void AddVariable(VarInfo vi)
        {
            AddVariable(vi.name, vi.type, vi.vartype);
        }

        public void AddVariable(string stName, string stType, Operator varType)
        {
            _entries.Add(Normalize(stName) + ":" + Normalize(stType) + ":" + Direction(varType));
        }

        /// <summary>The CRC-32 of the sorted entries (0 for an empty interface).</summary>
        public long CalculateChecksum()
        {
            if (_entries.Count == 0)
                return 0;
            List<string> sorted = new List<string>(_entries);
            sorted.Sort(StringComparer.Ordinal);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(string.Join(";", sorted.ToArray())))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }

        private static string Direction(Operator varType)
        {
            if (varType == Operator.Output)
                return "O";
            if (varType == Operator.InOut || varType == Operator.VisuInterfaceParameterInOut || varType == Operator.InOutAsPointer)
                return "IO";
            return "I";
        }

        private static string Normalize(string st)
        {
            return st == null ? string.Empty : st.Replace(" ", string.Empty).Replace("\t", string.Empty).ToUpperInvariant();
        }
    }
}
