/*
 * Reads the "Sequence" section of a module declaration and turns it into a record of step-kind
 * flags, identifier lists and online expression names. `ModuleStepDeclCreator.Read` looks up each
 * known definition in that section and collects the names of its identifier tokens. It then hands
 * everything to the `ModuleStepDecl` constructor, whose getters return the stored values
 * unchanged. When the section is absent, every flag is false, every list is empty and every
 * expression string is empty. Nothing in this file reports errors; validation happens in
 * `CheckModStep` of `ModuleStepExtension`.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Composer;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
	#region Decl
	class ModuleStepDeclCreator : IExtensionDeclCreator
	{
		/// <summary>
		/// Equals the extension prefix ("mse"). `ModuleStepDecl.Id` returns this same value, so the
		/// creator and the records it builds report one id.
		/// </summary>
		public static readonly string ID = ModuleStepExtension.SPrefix;	
		public string Id
		{
			get {
				return ID;
			}
		}
		/// <summary>
		/// Each flag is true only when its definition exists; the definition's value is never
		/// inspected. Each list keeps only IDENTIFIER tokens, in source order, and skips every
		/// other token kind. The section name is the prefix plus ".Sequence", giving
		/// "mse.Sequence".
		/// </summary>
		public IExtensionDecl Read(IMDecl mdcl)
		{
			// Optional data
			bool bBranch = false;
			bool bParallel = false;
			bool bStep = false;
			bool bRoot = false;
			IList<string> paramList = new List<string>();
			IList<string> refList = new List<string>();
			IList<string> IOList = new List<string>();
			IList<string> JumpRefList = new List<string>();
			IList<string> AColorConList = new List<string>();
			IList<string> BColorConList = new List<string>();
			string OnlineActiveExpr = String.Empty;
			string OnlineBreakpointExpr = String.Empty;
			string OnlineBreakpointActiveExpr = String.Empty;
			IList<string> watchOnlineVars = new List<string>();
			
			// Mandatory data
			// NO mand Data

			
			ISec secTemp = MDH.GetSec(mdcl, ModuleStepExtension.SPrefix+".Sequence");
			if (secTemp != null) {
				// Presence test only: a Branch entry makes `bBranch` true whatever its value.
				// `CheckModStep` allows at most one of the four flags, but `Read` itself does not
				// enforce that.
				bBranch = (MDH.GetDef(secTemp, "Branch") != null);
				bParallel = (MDH.GetDef(secTemp, "Parallel") != null);
				bStep = (MDH.GetDef(secTemp, "Step") != null);
				bRoot = (MDH.GetDef(secTemp, "Root") != null);
				// "Normal" dynamic data
				IDef defVisibleParams = MDH.GetDef(secTemp, "VisibleParams");
				if (defVisibleParams != null) {
					// `as` is paired with the IDENTIFIER check, so `id` is expected to be an
					// `IMTokenId` whenever the token type says identifier.
					foreach (IMToken tok in defVisibleParams.DefSyn.ValTokens) {
						if (tok.TokenType == EMTokenType.IDENTIFIER) {
							IMTokenId id = tok as IMTokenId;
							paramList.Add(id.Name);
						}
					}
				}
				
				IDef defVisibleRefs = MDH.GetDef(secTemp, "VisibleRefs");
				if (defVisibleRefs != null) {
					foreach (IMToken tok in defVisibleRefs.DefSyn.ValTokens) {
						if (tok.TokenType == EMTokenType.IDENTIFIER) {
							IMTokenId id = tok as IMTokenId;
							refList.Add(id.Name);
						}
					}
				}
				
				IDef defVisibleIOs = MDH.GetDef(secTemp, "VisibleIOs");
				if (defVisibleIOs != null) {
					foreach (IMToken tok in defVisibleIOs.DefSyn.ValTokens) {
						if (tok.TokenType == EMTokenType.IDENTIFIER) {
							IMTokenId id = tok as IMTokenId;
							IOList.Add(id.Name);
						}
					}
				}
				
				IDef defVisibleJumpRefs = MDH.GetDef(secTemp, "VisibleJumpRefs");
				if (defVisibleJumpRefs != null) {
					foreach (IMToken tok in defVisibleJumpRefs.DefSyn.ValTokens) {
						if (tok.TokenType == EMTokenType.IDENTIFIER) {
							IMTokenId id = tok as IMTokenId;
							JumpRefList.Add(id.Name);
						}
					}
				}
				
				IDef defAConnectionColor = MDH.GetDef(secTemp, "AConnectionColor");
				if (defAConnectionColor != null) {
					foreach (IMToken tok in defAConnectionColor.DefSyn.ValTokens) {
						if (tok.TokenType == EMTokenType.IDENTIFIER) {
							IMTokenId id = tok as IMTokenId;
							AColorConList.Add(id.Name);
						}
					}
				}
				
				IDef defBConnectionColor = MDH.GetDef(secTemp, "BConnectionColor");
				if (defBConnectionColor != null) {
					foreach (IMToken tok in defBConnectionColor.DefSyn.ValTokens) {
						if (tok.TokenType == EMTokenType.IDENTIFIER) {
							IMTokenId id = tok as IMTokenId;
							BColorConList.Add(id.Name);
						}
					}
				}
				
				// For the three single-value expressions, every identifier overwrites the previous
				// one, so the last one wins. For example, tokens A then B give `OnlineActiveExpr`
				// "B". With no identifier the value stays empty.
				IDef defOnlAct = MDH.GetDef(secTemp, "OnlineActiveVar");
				if (defOnlAct != null) {
					foreach (IMToken tok in defOnlAct.DefSyn.ValTokens) {
						if (tok.TokenType == EMTokenType.IDENTIFIER) {
							IMTokenId id = tok as IMTokenId;
							OnlineActiveExpr = id.Name;
						}
					}
				}
				
				IDef defOnlBrk = MDH.GetDef(secTemp, "OnlineBreakpointVar");
				if (defOnlBrk != null) {
					foreach (IMToken tok in defOnlBrk.DefSyn.ValTokens) {
						if (tok.TokenType == EMTokenType.IDENTIFIER) {
							IMTokenId id = tok as IMTokenId;
							OnlineBreakpointExpr = id.Name;
						}
					}
				}

				IDef defOnlBrkAct = MDH.GetDef(secTemp, "OnlineBreakpointActiveVar");
				if (defOnlBrkAct != null) {
					foreach (IMToken tok in defOnlBrkAct.DefSyn.ValTokens) {
						if (tok.TokenType == EMTokenType.IDENTIFIER) {
							IMTokenId id = tok as IMTokenId;
							OnlineBreakpointActiveExpr = id.Name;
						}
					}
				}
				
				// Same collection pattern as the visible lists; the names are later checked by
				// `CheckOnlineWatchVars` against the FB's inputs, outputs, inouts and locals.
				IDef defWatchOnlineVars = MDH.GetDef(secTemp, "OnlineWatchVars");
				if (defWatchOnlineVars != null)
				{
					foreach (IMToken tok in defWatchOnlineVars.DefSyn.ValTokens)
					{
						if (tok.TokenType == EMTokenType.IDENTIFIER)
						{
							IMTokenId id = tok as IMTokenId;
							watchOnlineVars.Add(id.Name);
						}
					}
				}
			}
			
			// The lists are passed as references, so the record holds the very list instances
			// filled above.
			return new ModuleStepDecl(bBranch, bParallel, bStep, bRoot, paramList, refList, IOList, JumpRefList,
			                          AColorConList, BColorConList, OnlineActiveExpr, OnlineBreakpointExpr, OnlineBreakpointActiveExpr,
			                          watchOnlineVars);
		}
	}
	/// <summary>
	/// Holds the values gathered by `ModuleStepDeclCreator.Read`. Each getter returns its stored
	/// reference directly, so a caller that changes a returned list changes what every other reader
	/// of this record sees.
	/// </summary>
	class ModuleStepDecl : IModuleStepDecl
	{
		/// <summary>
		/// Assigns the arguments as given, with no null or copy handling; `Read` always passes
		/// non-null lists and strings.
		/// </summary>
		public ModuleStepDecl(bool bB, bool bP, bool bS, bool bR, 
		                      IList<string> ParList, IList<string> RefList, IList<string> IOList, IList<string> JumpRefList, 
		                      IList<string> AColorConList, IList<string> BColorConList, 
		                      string OnlActExpr, string OnlBrkExpr, string OnlBrkActExpr, 
		                      IList<string> onlineWatchVars)
		{
			m_bIsBranch = bB;
			m_bIsParallel = bP;
			m_bIsStep = bS;
			m_bIsRoot = bR;
			m_VisibleParam = ParList;
			m_VisibleRefs = RefList;
			m_VisibleIOs = IOList;
			m_VisibleJumpRefs = JumpRefList;
			m_AColorCon = AColorConList;
			m_BColorCon = BColorConList;
			m_sOnlineActExpr = OnlActExpr;
			m_sOnlineBrkExpr = OnlBrkExpr;
			m_sOnlineBrkActExpr = OnlBrkActExpr;
			m_OnlineWatchVars = onlineWatchVars;
		}
		#region IModuleStepDecl Member
		private bool m_bIsBranch;
		private bool m_bIsParallel;
		private bool m_bIsStep;
		private bool m_bIsRoot;
		private IList<string> m_VisibleParam;
		private IList<string> m_VisibleRefs;
		private IList<string> m_VisibleIOs;
		private IList<string> m_VisibleJumpRefs;
		private IList<string> m_AColorCon;
		private IList<string> m_BColorCon;
		private IList<string> m_OnlineWatchVars;
		/// <summary>
		/// These String.Empty initializers are always replaced by the constructor arguments.
		/// </summary>
		private string m_sOnlineActExpr = String.Empty;
		private string m_sOnlineBrkExpr = String.Empty;
		private string m_sOnlineBrkActExpr = String.Empty;
		public string Id {
			get {
				// Taken from the creator's static ID rather than from instance state, so all
				// records share it.
				return ModuleStepDeclCreator.ID;
			}
		}
		public bool IsBranch {
			get {
				return m_bIsBranch;
			}
		}
		public bool IsParallel {
			get {
				return m_bIsParallel;
			}
		}
		public bool IsStep {
			get {
				return m_bIsStep;
			}
		}
		public bool IsRoot
		{
			get {
				return m_bIsRoot;
			}
		}
		public IList<string> VisibleParams
		{
			get {
				return m_VisibleParam;
			}
		}
		public IList<string> VisibleRefs
		{
			get {
				return m_VisibleRefs;
			}
		}
		public IList<string> VisibleIOs
		{
			get {
				return m_VisibleIOs;
			}
		}
		public IList<string> VisibleJumpRefs
		{
			get {
				return m_VisibleJumpRefs;
			}
		}
		public IList<string> AConnectionColor
		{
			get {
				return m_AColorCon;
			}
		}
		public IList<string> BConnectionColor
		{
			get {
				return m_BColorCon;
			}
		}
		public string OnlineActiveExpr
		{
			get {
				return m_sOnlineActExpr;
			}
		}
		public string OnlineBreakpointExpr
		{
			get {
				return m_sOnlineBrkExpr;
			}
		}
		public string OnlineBreakpointActiveExpr
		{
			get {
				return m_sOnlineBrkActExpr;
			}
		}
		public IList<string> OnlineWatchVariables
		{
			get {
				return m_OnlineWatchVars;
			}
		}
		#endregion
	}
	
	#endregion
}
