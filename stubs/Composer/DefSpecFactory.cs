// Part of the stand-in for the platform: the application composer's factories of section and
// definition specs and of definition value types (IComposerHelper.DefSpecFactory, DefTypeFactory).
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Composer
{
    public class DefSpecFactory : IDefSpecFactory2, IDefTypeFactory
    {
        public ISecSpec CreateSecSpec(string stName, bool bMandatory, IList<string> allowedModifiers, bool bHasTarget, string stOnlineHelpUrl, IEnumerable<IEntrySpec> entries, SectionChecker check)
        {
            return new SecSpec(stName, bMandatory, allowedModifiers, bHasTarget, entries, check);
        }

        public IEntrySpec CreateDefSpec(string stName, bool bMandatory, IList<string> allowedModifiers, IDefType type, string stOnlineHelpUrl)
        {
            return new DefSpec(stName, bMandatory, allowedModifiers, type);
        }

        public IEntrySpec CreateDefSpecFBVar(string stName, bool bMandatory, IList<string> allowedModifiers, string stOnlineHelpUrl)
        {
            return new DefSpec(stName, bMandatory, allowedModifiers, null);
        }

        public IDefType GetDefTypeBoolFlag()
        {
            return BoolFlag.Instance;
        }

        private class DefSpec : IDefSpec
        {
            internal DefSpec(string stName, bool bMandatory, IList<string> allowedModifiers, IDefType type)
            {
                Name = stName;
                IsMandatory = bMandatory;
                AllowedModifiers = allowedModifiers;
                Type = type;
            }

            public string Name { get; private set; }
            public bool IsMandatory { get; private set; }
            public IList<string> AllowedModifiers { get; private set; }
            public IDefType Type { get; private set; }
        }

        private class SecSpec : ISecSpec
        {
            internal SecSpec(string stName, bool bMandatory, IList<string> allowedModifiers, bool bHasTarget, IEnumerable<IEntrySpec> entries, SectionChecker check)
            {
                Name = stName;
                IsMandatory = bMandatory;
                AllowedModifiers = allowedModifiers;
                HasTarget = bHasTarget;
                Entries = new List<IEntrySpec>(entries);
                Check = check;
            }

            public string Name { get; private set; }
            public bool IsMandatory { get; private set; }
            public IList<string> AllowedModifiers { get; private set; }
            public bool HasTarget { get; private set; }
            public IList<IEntrySpec> Entries { get; private set; }
            public SectionChecker Check { get; private set; }
        }

        /// <summary>A flag: present or not; its value is TRUE or nothing.</summary>
        private class BoolFlag : IDefType
        {
            internal static readonly BoolFlag Instance = new BoolFlag();

            public string DisplayName { get { return "flag"; } }

            public bool Parse(IParserArgs args, out object val)
            {
                val = true;
                return true;
            }
        }
    }
}
