/*
 * Looks up signatures in the language model held by SystemInstances.LanguageModelMgr.
 * GetSubSignatures collects the sub-signatures of a signature and, optionally, of each base
 * signature reached through ILanguageModelManager4. FindSignature parses a name and searches
 * either all precompile contexts or the one whose library path matches the scope. If that search
 * finds nothing, it falls back to FindSignatureGlobally, which splits a dotted name into scope
 * parts and asks the matching context directly. Failures inside FindSignatureGlobally are
 * swallowed and reported as null.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualElem
{
	internal abstract class LanguageModelUtilities
	{
		/// <summary>
		/// Collects the sub-signatures of sign, then, if bWithBaseSignatures is set, those of each base signature up the
		/// inheritance chain. Throws if sign is null.
		/// </summary>
		public static ISignature[] GetSubSignatures(ISignature sign, bool bWithBaseSignatures)
		{
			if (sign == null)
				throw new ArgumentNullException("sign");

			System.Collections.ArrayList arSignatures = new System.Collections.ArrayList();
			// The signature's own sub-signatures come first, followed by those of each base in
			// turn up the chain.
			AddAllSubSignatures(sign, arSignatures);
			//Investigate base signatures
			ISignature2 curBaseSign = sign as ISignature2;
			ILanguageModelManager4 lmMgr = SystemInstances.LanguageModelMgr as ILanguageModelManager4;
			// Without ILanguageModelManager4, the base walk is skipped silently even when
			// bWithBaseSignatures is true.
			if (bWithBaseSignatures && curBaseSign != null && lmMgr != null)
			{
				while (curBaseSign.BaseExpression != null)
				{
					// The walk stops either when a signature has no BaseExpression or when the
					// manager cannot resolve the base.
					curBaseSign = lmMgr.GetBaseSignature(curBaseSign);
					if (curBaseSign == null)
						break;
					AddAllSubSignatures(curBaseSign, arSignatures);
				}				
			}
			ISignature[] subSigns = new ISignature[arSignatures.Count];		
			arSignatures.CopyTo(subSigns, 0);
			
			return subSigns;
		}

		public static ISignature[] GetAllSubSignatures(ISignature sign)
		{
			return GetSubSignatures(sign, true);
		}

		/// <summary>
		/// Null or empty libraryPathScope searches every context. A scope that matches no library
		/// path, compared ignoring case, leaves preCompileContexts null and goes straight to the
		/// global fallback.
		/// </summary>
		public static ISignature FindSignature(string name, string libraryPathScope)
		{
			IEnumerable<IPreCompileContext> preCompileContexts = null;
			if (string.IsNullOrEmpty(libraryPathScope))
				preCompileContexts = SystemInstances.LanguageModelMgr.AllPreCompileContexts(true, true);
			else
			{
				foreach (IPreCompileContext curCtx in SystemInstances.LanguageModelMgr.AllPreCompileContexts(false, true))
				{
					if (libraryPathScope.Equals(curCtx.LibraryPath, StringComparison.OrdinalIgnoreCase))
					{
						preCompileContexts = new IPreCompileContext[] { curCtx };
						break;
					}
				}
			}
			if (preCompileContexts != null)
			{
				foreach (IPreCompileContext preCompileContext in preCompileContexts)
				{
					
					// The name is scanned and parsed again for each context, and each context gets
					// a new precompile scope.
					IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(name, false, false, false, false);
					IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
					IExpression expr = parser.ParseOperand();
					IPrecompileScope2 scope = preCompileContext.CreatePrecompileScope(Guid.Empty) as IPrecompileScope2;
					if (expr != null && scope != null)
					{
						ISignature foundSign = scope.FindSignatureGlobal(expr);
						if (foundSign != null)
						{
							return foundSign;
						} 
					}
				}
			}
			// Reached when no context resolves the name, so a scoped search can still find
			// signatures outside the given library.
			return FindSignatureGlobally(name);
		}
		public static ISignature FindSignatureGlobally(string stName)
		{
			try
			{ 
				// With "A.B.C", the first two parts pick the compile context by name and "C" is
				// looked up. With "App.Sig", "App" is tried as an application name first and then
				// as a namespace. Any other part count leaves preCC null, and the method returns
				// null.
				if (stName.IndexOf(".") >= 0)
				{ // Scope found
					string[] scopeAndNames = stName.Split('.');
					IPreCompileContext preCC = null;
					if (scopeAndNames.Length == 3)
					{
						Guid cid = SystemInstances.LanguageModelMgr.GetCompileContextGuidByName(scopeAndNames[0].Trim(), scopeAndNames[1].Trim());
						preCC = SystemInstances.LanguageModelMgr.GetPrecompileContext(cid);
						stName = scopeAndNames[2].Trim();
					}
					else if (scopeAndNames.Length == 2)
					{
						Guid cid = SystemInstances.LanguageModelMgr.GetApplicationGuidByName(scopeAndNames[0].Trim());
						if (cid != Guid.Empty)
						{
							preCC = SystemInstances.LanguageModelMgr.GetPrecompileContext(cid);
						}
						else
						{
							preCC = FindPreCompilecontextByNamespace(scopeAndNames[0].Trim());
						}
						stName = scopeAndNames[1].Trim();
					}
					if (preCC != null)
					{
						return preCC.GetSignature(stName);
					}
				}
				else
				{
					// Without a dot, the first context that knows the name wins.
					IPreCompileContext[] preCCs = AllPrecompileContexts(true, true);
					foreach (IPreCompileContext preCC in preCCs)
					{
						ISignature sign = preCC.GetSignature(stName);
						if (sign != null)
						{
							return sign;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception, including the one from a null stName, is only written to debug
				// output, and the method returns null.
				System.Diagnostics.Debug.WriteLine(ex.ToString());
			}
			return null;
		}
		/// <summary>
		/// Every caller in this class passes true for both flags.
		/// </summary>
		private static IPreCompileContext[] AllPrecompileContexts(bool bSearchInLibraries, bool bSearchInResources)
		{
			// default = (project and) libraries
			return SystemInstances.LanguageModelMgr.AllPreCompileContexts(bSearchInResources, bSearchInLibraries);
		}

		private static void AddAllSubSignatures(ISignature sign, System.Collections.ArrayList alResult)
		{
			IPreCompileContext[] sig = AllPrecompileContexts(true, true);
			foreach (IPreCompileContext preCC in sig)
			{
				// Only the first context that reports a non-empty result contributes, so
				// sub-signatures spread over several contexts are not merged.
				ISignature[] subSigns = preCC.GetSubSignatures(sign.ObjectGuid);
				if (subSigns != null && subSigns.Length > 0)
				{
					alResult.AddRange(subSigns);
					break;
				}
			}
		}

		private static IPreCompileContext FindPreCompilecontextByNamespace(string stNamespace)
		{
			IPreCompileContext[] allContexts = AllPrecompileContexts(true, true);

			foreach (IPreCompileContext ctx in allContexts)
			{
				// Namespaces are compared ignoring case, and the first match is returned.
				if (string.Compare(ctx.Namespace, stNamespace, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return ctx;
				}
			}
			return null;
		}
	}
}
