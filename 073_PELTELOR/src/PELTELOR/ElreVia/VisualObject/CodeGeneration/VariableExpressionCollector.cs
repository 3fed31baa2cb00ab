/*
 * Gathers the distinct variable accesses used in one or more code strings. One constructor takes a
 * list of expressions, which is first reduced to one entry per text ignoring case; the other takes
 * a single code string and whether it is an expression or code. Collect must run before
 * CollectedExpressions is read, and which path it takes depends on the compiler version.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	internal class VariableExpressionCollector
	{
		private string[] _stsExprs;
		private string[] _stsCollectedExprs;
		private bool _bExpression;

		public VariableExpressionCollector(IEnumerable<string> stsExprs)
		{
			if (stsExprs == null)
				throw new System.ArgumentNullException("stsExprs");

			_stsExprs = GetArrayWithoutDuplicates(stsExprs);
			_bExpression = true;
		}

		public VariableExpressionCollector(string stCode, bool bExpression)
		{
			if (stCode == null)
				throw new System.ArgumentNullException("stCode");

			_stsExprs = new string[] { stCode };
			_bExpression = bExpression;
		}
		
		public void Collect()
		{
			// From version 3.5.1 the result is sorted, and names that differ only by case stay
			// separate entries; the older path merges them and gives hashtable order.
			if (CompilerVersions.GE_V35_1)
			{
				SortedSet<string> collectedExprsSorted = new SortedSet<string>();
				foreach (string stExpr in _stsExprs)
				{
					ExpressionFinder finder = new ExpressionFinder(stExpr, _bExpression);
					foreach (IExpression e in finder.FindVariableAccesses())
						collectedExprsSorted.Add(e.ToString());
				}
				_stsCollectedExprs = new string[collectedExprsSorted.Count];
				collectedExprsSorted.CopyTo(_stsCollectedExprs);
				return;
			}
			CollectBefore351();
		}

		private void CollectBefore351()
		{
			CaseInsensitiveHashtable varOccurHash = new CaseInsensitiveHashtable();

			foreach (string stExpr in _stsExprs)
			{
				ExpressionFinder finder = new ExpressionFinder(stExpr, _bExpression);
				foreach (IExpression e in finder.FindVariableAccesses())
				{
					// One entry per access text ignoring case; repeated accesses overwrite the
					// same slot.
					varOccurHash[e.ToString()] = e;
				}
			}
			_stsCollectedExprs = new string[varOccurHash.Count];
			varOccurHash.Keys.CopyTo(_stsCollectedExprs, 0);
		}

		/// <summary>
		/// Gets the collected expressions.
		/// Of course list does not contain duplicates.
		/// </summary>
		/// <value>The collected expressions.</value>
		public string[] CollectedExpressions
		{
			get 
			{
				// Throws until Collect has filled the array.
				if (_stsCollectedExprs == null)
					throw new System.InvalidOperationException("Call Collect() first");
				return _stsCollectedExprs;
			}
		}

		/// <summary>
		/// Gets the string array without duplicates.
		/// </summary>
		/// <param name="sts">Strings.</param>
		private static string[] GetArrayWithoutDuplicates(IEnumerable<string> sts)
		{
			Debug.Assert(null != sts);
			CaseInsensitiveHashtable hash = new CaseInsensitiveHashtable();
			foreach (string s in sts)
				hash[s] = null;	// we do not need the value field so set it to null to safe memory
			// The returned order follows the hashtable, not the input order.
			string[] stsReturn = new string[hash.Count];
			hash.Keys.CopyTo(stsReturn, 0);
			return stsReturn;
		}
	}
}
