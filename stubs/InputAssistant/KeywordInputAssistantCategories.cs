// Part of the stand-in for the platform: the input assistant categories of the ST implementation keywords
// {8CE8AE5C-...} and of the type conversion operators {8B56A3E9-...}, which no part holds, with their items.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.InputAssistant
{
    /// <summary>An entry that inserts a fixed word (a keyword or an operator).</summary>
    public class KeywordInputAssistantItem : IInputAssistantItem
    {
        public KeywordInputAssistantItem(string stName)
        {
            Name = stName;
        }

        public string Name { get; private set; }
        public string QualifiedName { get { return Name; } }
        public string Type { get { return string.Empty; } }
        public Icon Icon { get { return null; } }
        public string Comment { get { return string.Empty; } }
        public bool Selectable { get { return true; } }
        public string HtmlDocumentation { get { return string.Empty; } }
        public IInputAssistantItem[] GetItems() { return new IInputAssistantItem[0]; }
        public void AddIntelliSenseItems(string stAccessPath, Dictionary<string, IInputAssistantItem> items) { }
    }

    /// <summary>A category of fixed words, offered in alphabetical order.</summary>
    public abstract class KeywordInputAssistantCategory : IInputAssistantCategory
    {
        protected KeywordInputAssistantCategory(string stName)
        {
            Name = stName;
        }

        public string Name { get; set; }

        protected abstract IEnumerable<string> Words { get; }

        public IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, Guid objectGuid)
        {
            return Words.OrderBy(st => st, StringComparer.Ordinal).Select(st => (IInputAssistantItem)new KeywordInputAssistantItem(st)).ToArray();
        }

        public bool IsEmpty(int nProjectHandle, Guid objectGuid)
        {
            return !Words.Any();
        }

        public bool Sorted { get { return true; } }

        public bool EnableStructuredView { get { return false; } }
    }

    [TypeGuid("{8CE8AE5C-8702-49e1-B826-77E806A95C31}")]
    public class STImplementationKeywordsInputAssistantCategory : KeywordInputAssistantCategory
    {
        private static readonly string[] s_words = { "IF", "THEN", "ELSIF", "ELSE", "END_IF", "CASE", "OF", "END_CASE", "FOR", "TO", "BY", "DO",
            "END_FOR", "WHILE", "END_WHILE", "REPEAT", "UNTIL", "END_REPEAT", "EXIT", "RETURN", "AND", "OR", "XOR", "NOT", "MOD", "TRUE", "FALSE" };

        public STImplementationKeywordsInputAssistantCategory()
            : base("Keywords")
        {
        }

        protected override IEnumerable<string> Words { get { return s_words; } }
    }

    [TypeGuid("{8B56A3E9-657D-4547-831F-FD3F143D9031}")]
    public class ConversionsInputAssistantCategory : KeywordInputAssistantCategory
    {
        private static readonly string[] s_types = { "BOOL", "BYTE", "WORD", "DWORD", "LWORD", "SINT", "INT", "DINT", "LINT", "USINT", "UINT",
            "UDINT", "ULINT", "REAL", "LREAL", "TIME", "STRING" };

        public ConversionsInputAssistantCategory()
            : base("Conversion Operators")
        {
        }

        protected override IEnumerable<string> Words
        {
            get { return from stFrom in s_types from stTo in s_types where stFrom != stTo select stFrom + "_TO_" + stTo; }
        }
    }
}
