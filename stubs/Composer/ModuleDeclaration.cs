// Part of the stand-in for the platform: the module declarations of the application composer, read
// from text files: "MODULE <name> IMPLEMENTED_BY <fb>", then sections "SEC <name> [: <target>]" ...
// "END_SEC" holding definitions "<name> := <value>;" and sub-sections ("//" starts a comment).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PELTELOR.ElreVia.Composer
{
    public class ModuleDeclaration : IMDecl
    {
        private readonly List<ISec> m_secs = new List<ISec>();

        public string Name { get; private set; }
        public string ImplementedByName { get; private set; }
        /// <summary>Set by the repository from the compile information (null where the block is unknown).</summary>
        public IDecl ImplementedBy { get; internal set; }

        public IList<ISec> Secs
        {
            get { return m_secs; }
        }

        public IList<ISec> Sections
        {
            get { return m_secs; }
        }

        /// <summary>The declarations read here import none.</summary>
        public IMDecl Imports
        {
            get { return null; }
        }

        public static ModuleDeclaration ReadFile(string stPath)
        {
            return Parse(File.ReadAllText(stPath), stPath);
        }

        /// <summary>Reads a declaration; FormatException names the source and line of a fault.</summary>
        public static ModuleDeclaration Parse(string stText, string stSource)
        {
            ModuleDeclaration decl = new ModuleDeclaration();
            Stack<Sec> open = new Stack<Sec>();
            string[] lines = stText.Replace("\r", "").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                int nComment = line.IndexOf("//", StringComparison.Ordinal);
                if (nComment >= 0 && line.IndexOf('\'') < 0)
                    line = line.Substring(0, nComment);
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words[0] == "MODULE")
                {
                    if (words.Length != 4 || words[2] != "IMPLEMENTED_BY")
                        throw Fault(stSource, i, "MODULE <name> IMPLEMENTED_BY <function block> expected");
                    decl.Name = words[1];
                    decl.ImplementedByName = words[3];
                }
                else if (words[0] == "SEC")
                {
                    string rest = line.Substring(3).Trim();
                    int nColon = rest.IndexOf(':');
                    Sec sec = new Sec(nColon < 0 ? rest : rest.Substring(0, nColon).Trim(), nColon < 0 ? null : rest.Substring(nColon + 1).Trim());
                    sec.Pos = new SourcePos(i + 1, lines[i].IndexOf("SEC", StringComparison.Ordinal) + 1, 3);
                    if (open.Count > 0)
                        open.Peek().Add(sec);
                    else
                        decl.m_secs.Add(sec);
                    open.Push(sec);
                }
                else if (words[0] == "END_SEC")
                {
                    if (open.Count == 0)
                        throw Fault(stSource, i, "END_SEC without SEC");
                    open.Pop();
                }
                else
                {
                    int nAssign = line.IndexOf(":=", StringComparison.Ordinal);
                    if (nAssign < 0 || !line.EndsWith(";") || open.Count == 0)
                        throw Fault(stSource, i, "<name> := <value>; inside a section expected");
                    string value = line.Substring(nAssign + 2, line.Length - nAssign - 3).Trim();
                    if (value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'')
                        value = value.Substring(1, value.Length - 2);
                    Def def = new Def(line.Substring(0, nAssign).Trim(), value);
                    def.Pos = new SourcePos(i + 1, lines[i].IndexOf(def.Name, StringComparison.Ordinal) + 1, def.Name.Length);
                    def.ValTokens = ACH.SF.Tokenize(line.Substring(nAssign + 2, line.Length - nAssign - 3).Trim());
                    open.Peek().Add(def);
                }
            }
            if (open.Count > 0)
                throw Fault(stSource, lines.Length - 1, "END_SEC missing");
            if (decl.Name == null)
                throw Fault(stSource, 0, "MODULE missing");
            return decl;
        }

        private static FormatException Fault(string stSource, int nLine, string stText)
        {
            return new FormatException(string.Format("{0}({1}): {2}", stSource, nLine + 1, stText));
        }

        /// <summary>The first section of the name (case ignored) in the list, or null.</summary>
        public static ISec FindSec(IEnumerable<ISec> secs, string stName)
        {
            return secs.FirstOrDefault(s => string.Equals(s.Name, stName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The value of the definition of the name (case ignored) in the section, or null.</summary>
        public static string DefValue(ISec sec, string stName)
        {
            IDef def = sec == null ? null : sec.Defs.FirstOrDefault(d => string.Equals(d.Name, stName, StringComparison.OrdinalIgnoreCase));
            return def == null ? null : def.Value;
        }

        private class SourcePos : ISourcePos
        {
            internal SourcePos(int nLine, int nColumn, int nLength)
            {
                Line = nLine;
                Column = nColumn;
                Length = nLength;
            }

            public int Line { get; private set; }
            public int Column { get; private set; }
            public int Length { get; private set; }
        }

        private class Sec : ISec, ISecSyn
        {
            internal readonly List<IDef> DefList = new List<IDef>();
            internal readonly List<ISec> SecList = new List<ISec>();
            private readonly List<IEntry> m_entries = new List<IEntry>();

            internal void Add(IEntry entry)
            {
                if (entry is IDef)
                    DefList.Add((IDef)entry);
                else
                    SecList.Add((ISec)entry);
                m_entries.Add(entry);
            }

            public IList<IEntry> Entries { get { return m_entries; } }
            public ISecSyn SecSyn { get { return this; } }
            public IEntrySyn EntrySyn { get { return this; } }
            public ISourcePos Pos { get; internal set; }
            /// <summary>The declarations read here write no modifiers.</summary>
            public IList<string> Modifiers { get { return new string[0]; } }
            IList<IEntrySyn> ISecSyn.Entries { get { return m_entries.Select(e => e.EntrySyn).ToList(); } }
            /// <summary>As written: empty where the section names no target.</summary>
            string ISecSyn.Target { get { return Target ?? ""; } }

            internal Sec(string stName, string stTarget)
            {
                Name = stName;
                Target = stTarget;
            }

            public string Name { get; private set; }
            public string Target { get; private set; }
            public IList<IDef> Defs { get { return DefList; } }
            public IList<ISec> Secs { get { return SecList; } }
        }

        private class Def : IDef, IDefSyn
        {
            public IDefSyn DefSyn { get { return this; } }
            public IEntrySyn EntrySyn { get { return this; } }
            public ISourcePos Pos { get; internal set; }
            public IList<string> Modifiers { get { return new string[0]; } }
            public IList<IMToken> ValTokens { get; internal set; }

            internal Def(string stName, string stValue)
            {
                Name = stName;
                Value = stValue;
            }

            public string Name { get; private set; }
            public string Value { get; private set; }
        }
    }
}
