/*
 * Gathers input-assistant items into a list while the base walker runs and returns them as an
 * array, sorted by name if requested. Derived walkers filter through the protected Check methods,
 * which defer to the selector's callbacks, and store items through AddResult.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.InputAssistant
{
	internal abstract class SignatureCollector : PreCompileContextWalker
	{
		public LList<IInputAssistantItem> _resultListUnsorted = new LList<IInputAssistantItem>();
		private bool _bSort;

		protected SignatureCollector(ISelector selector, InputAssistantScope iasScope, bool bSort)
			: base(selector, iasScope)
		{
			_bSort = bSort;
		}

		public IInputAssistantItem[] GetResult()
		{
			if (_bSort)
			{
				_resultListUnsorted.Sort(delegate(IInputAssistantItem left, IInputAssistantItem right)
					{
						return left.Name.CompareTo(right.Name);
					});
				// Clearing the flag means only the first GetResult call sorts; items added
				// afterwards stay in insertion order.
				_bSort = false;
			}
			IInputAssistantItem[] iiaToReturn = new IInputAssistantItem[_resultListUnsorted.Count];
			_resultListUnsorted.CopyTo(iiaToReturn, 0);
			return iiaToReturn;
		}

		protected bool CheckSignature(IPreCompileContext pcc, ISignature signature, ISignature signParent)
		{
			if (Selector.signatureCallback == null)
			{
				return true;
			}
			return Selector.signatureCallback(pcc, signature, signParent);
		}

		protected bool CheckVariable(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel)
		{
			if (Selector.variableCallback == null)
			{
				// Unlike CheckSignature, a missing variable callback rejects every variable and
				// asserts in debug builds.
				System.Diagnostics.Debug.Assert(false);
				return false;
			}
			return Selector.variableCallback(pcc, signature, variable, signTopLevel);
		}

		protected bool AddResult(IInputAssistantItem item)
		{
			try
			{
				_resultListUnsorted.Add(item);
			}
			catch (Exception)
			{
				// An add failure is reported as false rather than thrown.
				return false;
			}
			return true;
		}

		/// <summary>
		/// Determines whether the result list has any items
		/// </summary>
		/// <returns>True if any item is in the list; otherwise false.</returns>
		public override bool HasItems()
		{
			// This replaces the base's constant true, so with TestIfEmpty set the walk stops once
			// one item is collected.
			return (_resultListUnsorted.Count > 0);
		}
	}
}
