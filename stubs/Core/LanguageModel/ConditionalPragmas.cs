// Part of the stand-in for the platform: the compiler's conditional pragmas {IF <condition>}, {ELSIF
// <condition>}, {ELSE}, {END_IF} in a text: only the branch whose condition holds is kept. A condition is
// made of defined(<name>) (a compile define, or with the prefixes variable:, pou:, type: a declaration),
// hastype(variable:<name>, <type>), hasattribute(variable:<name>, '<attribute>'), NOT, AND, OR and brackets.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal static class ConditionalPragmas
    {
        private static readonly Regex PRAGMA = new Regex(@"\{\s*(IF|ELSIF|ELSE|END_IF)\b([^}]*)\}", RegexOptions.IgnoreCase);

        private static readonly Regex LINE_MARKER = new Regex(@"\{p \d+\}");

        /// <summary>The text with the branches that don't apply left out, and the pragmas themselves; of a
        /// text left out only the line markers {p ID} stay, so that the lines kept keep their ids.</summary>
        internal static string Apply(string stText, Func<string, bool> defined)
        {
            if (stText == null || stText.IndexOf('{') < 0)
                return stText;
            StringBuilder result = new StringBuilder();
            // For each open {IF}: whether its enclosing text is kept, whether a branch was taken, whether the
            // current branch is kept.
            Stack<bool[]> open = new Stack<bool[]>();
            bool bKeep = true;
            int nPos = 0;
            foreach (Match pragma in PRAGMA.Matches(stText))
            {
                Append(result, stText.Substring(nPos, pragma.Index - nPos), bKeep);
                nPos = pragma.Index + pragma.Length;
                string stKind = pragma.Groups[1].Value.ToUpperInvariant();
                if (stKind == "IF")
                {
                    bool bTaken = bKeep && Evaluate(pragma.Groups[2].Value, defined);
                    open.Push(new[] { bKeep, bTaken });
                    bKeep = bTaken;
                }
                else if (open.Count > 0)
                {
                    bool[] state = open.Peek();
                    if (stKind == "END_IF")
                    {
                        open.Pop();
                        bKeep = state[0];
                    }
                    else
                    {
                        bKeep = state[0] && !state[1] && (stKind == "ELSE" || Evaluate(pragma.Groups[2].Value, defined));
                        state[1] |= bKeep;
                    }
                }
            }
            Append(result, stText.Substring(nPos), bKeep);
            return result.ToString();
        }

        private static void Append(StringBuilder result, string stText, bool bKeep)
        {
            if (bKeep)
                result.Append(stText);
            else
                foreach (Match marker in LINE_MARKER.Matches(stText))
                    result.Append(marker.Value);
        }

        /// <summary>The condition's value: OR of AND of NOT, brackets, defined(name) and hastype(...) and
        /// hasattribute(...), which are handed to the callback whole.</summary>
        private static bool Evaluate(string stCondition, Func<string, bool> defined)
        {
            List<string> tokens = new List<string>();
            foreach (Match token in Regex.Matches(stCondition, @"(defined|hastype|hasattribute)\s*\(\s*([^)]*?)\s*\)|\(|\)|\w+", RegexOptions.IgnoreCase))
                tokens.Add(!token.Groups[1].Success ? token.Value.ToUpperInvariant()
                    : "defined:" + (token.Groups[1].Value.ToLowerInvariant() == "defined" ? token.Groups[2].Value : token.Groups[1].Value.ToLowerInvariant() + "(" + token.Groups[2].Value + ")"));
            int i = 0;
            return Or(tokens, ref i, defined);
        }

        private static bool Or(List<string> tokens, ref int i, Func<string, bool> defined)
        {
            bool bValue = And(tokens, ref i, defined);
            while (i < tokens.Count && tokens[i] == "OR")
            {
                i++;
                bValue |= And(tokens, ref i, defined);
            }
            return bValue;
        }

        private static bool And(List<string> tokens, ref int i, Func<string, bool> defined)
        {
            bool bValue = Not(tokens, ref i, defined);
            while (i < tokens.Count && tokens[i] == "AND")
            {
                i++;
                bValue &= Not(tokens, ref i, defined);
            }
            return bValue;
        }

        private static bool Not(List<string> tokens, ref int i, Func<string, bool> defined)
        {
            if (i >= tokens.Count)
                return false;
            string stToken = tokens[i++];
            if (stToken == "NOT")
                return !Not(tokens, ref i, defined);
            if (stToken == "(")
            {
                bool bValue = Or(tokens, ref i, defined);
                if (i < tokens.Count && tokens[i] == ")")
                    i++;
                return bValue;
            }
            return stToken.StartsWith("defined:", StringComparison.Ordinal) && defined(stToken.Substring("defined:".Length));
        }
    }
}
