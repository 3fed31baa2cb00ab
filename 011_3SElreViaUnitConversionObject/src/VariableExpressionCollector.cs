using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PELTELOR.ElreVia.UnitConversionObject
{
	/// <summary>
	/// Collects the variables (with their member accesses) that a set of expression strings read, so
	/// that the init program can activate them with the data server. Collect must run before
	/// CollectedExpressions is read.
	/// </summary>
	internal class VariableExpressionCollector
	{
		private static readonly Regex s_strings = new Regex(@"'(?:\$.|[^'])*'|""(?:\$.|[^""])*""|\{[^}]*\}|\(\*.*?\*\)");
		private static readonly Regex s_access = new Regex(@"(?<![\w#.])[A-Za-z_]\w*(?:\s*\.\s*[A-Za-z_]\w*)*(?![\w#]|\s*\()");
		private static readonly HashSet<string> s_keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
			{ "AND", "OR", "XOR", "NOT", "MOD", "TRUE", "FALSE", "AND_THEN", "OR_ELSE" };

		private readonly List<string> _stsExprs;
		private string[] _stsCollectedExprs;

		public VariableExpressionCollector(IEnumerable<string> stsExprs)
		{
			if (stsExprs == null)
				throw new ArgumentNullException("stsExprs");
			_stsExprs = new List<string>(stsExprs);
		}

		public void Collect()
		{
			List<string> collected = new List<string>();
			foreach (string stExpr in _stsExprs)
			{
				if (stExpr == null)
					continue;
				foreach (Match m in s_access.Matches(s_strings.Replace(stExpr, " ")))
				{
					string stAccess = Regex.Replace(m.Value, @"\s+", string.Empty);
					if (!s_keywords.Contains(stAccess))
						collected.Add(stAccess);
				}
			}
			_stsCollectedExprs = new VariableExpressionCollector(collected).DeleteDuplicates().ToArray();
		}

		public string[] CollectedExpressions
		{
			get
			{
				if (_stsCollectedExprs == null)
					throw new InvalidOperationException("Call Collect() first");
				return _stsCollectedExprs;
			}
		}

		/// <summary>
		/// The given strings in their order, each once; strings that differ only in case count as one.
		/// </summary>
		public List<string> DeleteDuplicates()
		{
			HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			List<string> result = new List<string>();
			foreach (string st in _stsExprs)
			{
				if (st != null && seen.Add(st))
					result.Add(st);
			}
			return result;
		}
	}
}
