/*
 * Defines the "mse" composer extension. It declares an optional Sequence section for module
 * declarations, supplies a step subeditor factory and an instance-data factory, and validates each
 * declared section. `SetComposerHelperClass` must run before `DeclSpec` is read, because building
 * the spec uses `DFF` and `DTF`, which dereference the stored static helper. `DeclSpec` combines
 * the section spec from `ModStepSpec`, the declaration-level `CheckAll` and a
 * `ModuleStepDeclCreator`. `CheckModStep` requires exactly one kind flag and checks that listed
 * parameters, IOs and slots exist in the full declaration. It also checks that watch variables are
 * FB variables and that the two breakpoint entries appear together. Problems go into
 * `args.Messages` through the Error and Warning helpers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
	[TypeGuid("{1F7D6667-A077-4B40-B35D-52A3811CB513}")] 
	public class ModuleStepExtension : IComposerExtension2
	{
		#region Properties
			
		/// <summary>
		/// Static, so one helper is shared by every instance of the extension; it stays null until
		/// `SetComposerHelperClass` is called.
		/// </summary>
		private static IComposerHelper m_ComposerHelperClass;
		public static string SPrefix
		{
			get {
				return "mse";
			}
		}
		public static IComposerHelper ComposerH
		{
			get {
				return ModuleStepExtension.m_ComposerHelperClass;
			}
		}
		public string ExtensionPrefix
		{
			get {
				return ModuleStepExtension.SPrefix;
			}
		}
		/// <summary>
		/// Each read of this property, and of `InstanceDataFactories`, creates a new array holding
		/// a new factory instance.
		/// </summary>
		public IModuleInstanceSubeditorFactory[] SubeditorFactories {
			get {
				return new IModuleInstanceSubeditorFactory[]{new ModuleStepEditorFactory()};
			}
		}
		public IModuleInstanceDataFactory[] InstanceDataFactories {
			get {
				return new IModuleInstanceDataFactory[]{new MSEInstanceDataFactory()};
			}
		}
		public IGeneratorFactory[] GeneratorFactories {
			get  {
				return new IGeneratorFactory[0];
			}
		}
		public IDeclSpec DeclSpec
		{
			get {
				// `CheckAll` always returns true, so all validation comes from the section checker
				// `CheckModStep` attached in `ModStepSpec`.
				CheckDecl dcl = new CheckDecl(CheckAll);
				IList<ISecSpec> list = Fun.Tuple<ISecSpec>(new ISecSpec[]{this.ModStepSpec()});
				return new DeclSpec(dcl, list, Fun.Tuple<IExtensionDeclCreator>(new IExtensionDeclCreator[]{new ModuleStepDeclCreator()}));
			}
		}
		public IEnumerable<IInsertDeclSpec> InsertDeclSpecs
		{
			get {
				return Fun.Tuple<InsertDeclSpec>(new InsertDeclSpec[]{new InsertDeclSpec()});
			}
		}
		#endregion
			
		/// <summary>
		/// Empty: this extension writes no default data into new module instances.
		/// </summary>
		public void SetDefaultModuleInstanceData(ISec defSec, IModuleInstanceObject mio)
		{
		}
		public void SetComposerHelperClass(IComposerHelper helperClass)
		{
			ModuleStepExtension.m_ComposerHelperClass = helperClass;
		}
		
		static bool CheckAll(IAnalyzerArgs args, IMDecl mdcl, IMDecl mdclFull)
		{
			bool res = true;
			return res;
		}
		#region Decl
		#region mse-Section
		
		/// <summary>
		/// The section has no target, allows only the UPDATE modifier and is optional. The entry
		/// names here must match the names looked up by `ModuleStepDeclCreator.Read` and
		/// `CheckModStep`; renaming one in one place only leaves that entry unread or unchecked.
		/// </summary>
		ISecSpec ModStepSpec()
		{
			string stName = "Sequence";
			IList<string> allowedMods = Fun.Tuple<string>(new string[]{"UPDATE"});
			
			return ModuleStepExtension.SecOpt(stName, allowedMods, false, "ApplicationComposer.chm::/ac_module_fb_sec_sequence.htm", new SectionChecker(ModuleStepExtension.CheckModStep), Fun.Tuple<IEntrySpec>(new IEntrySpec[]{
				DefOpt("Branch", DTF.GetDefTypeBoolFlag(), null),
				DefOpt("Parallel", DTF.GetDefTypeBoolFlag(), null),
				DefOpt("Step", DTF.GetDefTypeBoolFlag(), null),
				DefOpt("Root", DTF.GetDefTypeBoolFlag(), null),
				DefOptDeclRefListSec("VisibleParams"), 
				DefOptDeclRefListSec("VisibleRefs"),
				DefOptDeclRefListSec("VisibleIOs"),
				DefOptDeclRefListSec("VisibleJumpRefs"),
				DefOptDeclRefListSec("AConnectionColor"),
				DefOptDeclRefListSec("BConnectionColor"),
				
				DefOptVar("OnlineActiveVar", null),
				DefOptVar("OnlineBreakpointVar", null),
				DefOptVar("OnlineBreakpointActiveVar", null),
				DefOptDeclRefListSec("OnlineWatchVars")
			}));
		}
		/// <summary>
		/// Runs checks in a fixed order and returns false at the first one that fails. Entries are
		/// read from `sec`, but existence lookups use `mdclFull`, so sections from the full
		/// declaration count. `OnlineActiveVar` is not examined here.
		/// </summary>
		static bool CheckModStep(IAnalyzerArgs args, IMDecl mdcl, IMDecl mdclFull, ISec sec, ISec secFull)
		{
			IDef defBranch = MDH.GetDef(sec, "Branch");
			IDef defParallel = MDH.GetDef(sec, "Parallel");
			IDef defStep = MDH.GetDef(sec, "Step");
			IDef defRoot = MDH.GetDef(sec, "Root");
			IDef defVisibleParams = MDH.GetDef(sec, "VisibleParams");
			IDef defVisibleRefs = MDH.GetDef(sec, "VisibleRefs");
			IDef defVisibleIOs = MDH.GetDef(sec, "VisibleIOs");
			IDef defVisibleJumpRefs = MDH.GetDef(sec, "VisibleJumpRefs");
			IDef defAConnectionColor = MDH.GetDef(sec, "AConnectionColor");
			IDef defBConnectionColor = MDH.GetDef(sec, "BConnectionColor");
			IDef defOnlBrkVar = MDH.GetDef(sec, "OnlineBreakpointVar");
			IDef defOnlBrkActVar = MDH.GetDef(sec, "OnlineBreakpointActiveVar");
			IDef defOnlWatchVars = MDH.GetDef(sec, "OnlineWatchVars");
			
			// Each present kind flag adds 1. For example, Branch plus Root gives 2 and fails; Step
			// alone gives 1 and passes this check.
			int nKinds = (defBranch != null ? 1 : 0) + (defParallel != null ? 1 : 0) + (defStep != null ? 1 : 0) + (defRoot != null ? 1 : 0);
			if (nKinds > 1) {
				
				string stMsg = String.Format(MSEStrings.StdExt_DefMustBeDifferent, "Branch", "Parallel", "Step", "Root");
				ModuleStepExtension.Error(args, stMsg, sec.SecSyn.Pos);
				return false;
			}
			// Together with the check above, this requires exactly one of Branch, Parallel, Step
			// or Root.
			if (defBranch == null && defParallel == null && defStep == null && defRoot == null) {
				string stMsg = String.Format(MSEStrings.StdExt_DefMustBeSet, "Branch", "Parallel", "Step", "Root");
				ModuleStepExtension.Error(args, stMsg, sec.SecSyn.Pos);
                return false;
			}
			
			// `VisibleRefs` and `VisibleJumpRefs` require REFERENCE slots (isRef true), while the
			// two connection-color lists require SUBMODULE slots (isRef false).
			if (defVisibleParams != null && !CheckParameter(defVisibleParams, args, mdclFull, sec)) {
				return false;
			}
			if (defVisibleRefs != null && !CheckSlots(defVisibleRefs, args, mdclFull, sec, true)) {
				return false;
			}
			if (defVisibleIOs != null && !CheckIO(defVisibleIOs, args, mdclFull, sec)) {
				return false;
			}
			if (defVisibleJumpRefs != null && !CheckSlots(defVisibleJumpRefs, args, mdclFull, sec, true)) {
				return false;
			}
			if (defAConnectionColor != null && !CheckSlots(defAConnectionColor, args, mdclFull, sec, false)) {
				return false;
			}
			if (defBConnectionColor != null && !CheckSlots(defBConnectionColor, args, mdclFull, sec, false)) {
				return false;
			}
			
			// `CheckOnlineWatchVars` always returns true, so this branch never returns false;
			// unknown names only add error messages.
			if (defOnlWatchVars != null && !CheckOnlineWatchVars(defOnlWatchVars, args, mdclFull, sec)) {
				return false;
			}
			
			// `OnlineBreakpointVar` and `OnlineBreakpointActiveVar` must be both present or both
			// absent; one without the other is an error.
			if ((defOnlBrkVar == null && defOnlBrkActVar != null) || (defOnlBrkVar != null && defOnlBrkActVar == null)) {
				ModuleStepExtension.Error(args, MSEStrings.StdExt_OnlBrkNeedsOnlBrkAct, sec.SecSyn.Pos);
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// For each identifier, builds a case-insensitive map of the implementing FB's inputs,
		/// outputs, inouts and locals; a later variable with the same name replaces an earlier one.
		/// It reports each name that is missing and keeps going, so one pass lists every unknown
		/// watch variable.
		/// </summary>
		static bool CheckOnlineWatchVars(IDef defWatchOnlineVars, IAnalyzerArgs args, IMDecl mdcl, ISec sec)
		{
			foreach (IMToken tok in defWatchOnlineVars.DefSyn.ValTokens)
			{
				if (tok.TokenType == EMTokenType.IDENTIFIER)
				{
					string stVarName = ((IMTokenId)tok).Name;
					Dictionary<string, IVar> dicVars = new Dictionary<string, IVar>(StringComparer.InvariantCultureIgnoreCase);
					foreach (IVar var in Fun.Join(mdcl.ImplementedBy.Inputs, mdcl.ImplementedBy.Outputs, mdcl.ImplementedBy.InOuts, mdcl.ImplementedBy.Locals))
					{
						dicVars[var.Name] = var;
					}
					if (!dicVars.ContainsKey(stVarName))
					{
						string stE = String.Format(MSEStrings.StdExt_VarNotFoundInFB_1, stVarName);
						ModuleStepExtension.Error(args, stE, sec.SecSyn.Pos);
						// not need for return false, try all to avoid dyn error spool
					}
				}
			}

			return true;
		}
		
		/// <summary>
		/// Collects the wanted names, then scans the subsections of every section named "std.IO"
		/// (case-insensitive). A wanted name is recorded as found when a subsection's target
		/// matches it case-insensitively.
		/// </summary>
		static bool CheckIO(IDef defDescIO, IAnalyzerArgs args, IMDecl mdcl, ISec sec)
		{
			IList<string> actIO = new List<string>();
			IList<string> shldIO = new List<string>();
			
			IMTokenId id;
			
			foreach (IMToken tok in defDescIO.DefSyn.ValTokens) {
				if (tok.TokenType == EMTokenType.IDENTIFIER) {
					id = tok as IMTokenId;
					shldIO.Add(id.Name);
				}
			}
			
			foreach (ISec se in mdcl.Sections) {
				if (MSEH.StrCmpIC(se.SecSyn.Name, "std.IO")) {
					foreach (IEntry entr in se.Entries) {
						ISec iots = entr as ISec;
						if (iots != null) {
							foreach (string iotstr in shldIO) {
								if (MSEH.StrCmpIC(iots.SecSyn.Target, iotstr)) {
									actIO.Add(iotstr);
									break; // Found
								}
							}
						}
					}
				}
			}
			
			// Completeness is judged by count. For example, wanted [A, B] with IO subsections
			// targeting A and B gives 2 == 2 and passes.
			if (actIO.Count == shldIO.Count) {
				return true;
			}
			
			// Reports, at the Sequence section's position, every wanted name that was not recorded
			// as found.
			foreach (string str in shldIO) {
				if (!actIO.Contains(str)) {
					string msg = String.Format(MSEStrings.StdExt_DefIONotExist, str);
					ModuleStepExtension.Error(args, msg, sec.SecSyn.Pos);
				}
			}
			return false;
		}
		/// <summary>
		/// Works like `CheckIO` over "std.Slots". A slot counts only if its target matches a wanted
		/// name and one of its definitions holds an identifier equal to REFERENCE (when isRef is
		/// true) or SUBMODULE (otherwise). For example, with isRef true, slot S1 marked only
		/// SUBMODULE is reported through `StdExt_DefRefNotExist`.
		/// </summary>
		static bool CheckSlots(IDef defDescVR, IAnalyzerArgs args, IMDecl mdcl, ISec sec, bool isRef)
		{
			// isRef false => isArg
			IList<string> actSlot = new List<string>();
			IList<string> shldSlot = new List<string>();
			string stRefArg = "SUBMODULE";
			if (isRef) {
				stRefArg = "REFERENCE"; 
			}
			
			IMTokenId id;
			
			foreach (IMToken tok in defDescVR.DefSyn.ValTokens) {
				if (tok.TokenType == EMTokenType.IDENTIFIER) {
					id = tok as IMTokenId;
					shldSlot.Add(id.Name);
				}
			}
			
			foreach (ISec se in mdcl.Sections) {
				if (MSEH.StrCmpIC(se.SecSyn.Name, "std.Slots")) {
					foreach (IEntry entr in se.Entries) {
						ISec slots = entr as ISec;
						if (slots != null) {
							foreach (string vrstr in shldSlot) {
								if (MSEH.StrCmpIC(slots.SecSyn.Target, vrstr)) {
									foreach (IDefSyn def in slots.SecSyn.Entries) {
										foreach (IMToken tok in def.ValTokens) {
											if (tok.TokenType == EMTokenType.IDENTIFIER) {
												id = tok as IMTokenId;
												if (MSEH.StrCmpIC(id.Name, stRefArg)) {
													// The Contains check keeps each slot name at most
													// once, so the count comparison below is not
													// inflated when a slot lists the keyword in several
													// definitions.
													if (!actSlot.Contains(vrstr)) {
														actSlot.Add(vrstr);
													}
													// Leaves only the token loop of the current
													// definition; the slot's remaining definitions are
													// still scanned.
													break;
												}
											}
										}
									}
									// Stops comparing this subsection with further wanted names
									// once one target match is handled, whether or not the keyword
									// was present.
									break; // Found
								}
							}
						}
					}
				}
			}
			
			if (actSlot.Count == shldSlot.Count) {
				return true;
			}
			
			foreach (string str in shldSlot) {
				if (!actSlot.Contains(str)) {
					string msg = String.Format(MSEStrings.StdExt_DefRefNotExist, str);
					ModuleStepExtension.Error(args, msg, sec.SecSyn.Pos);
				}
			}
			return false;
		}
		/// <summary>
		/// Same scheme as `CheckIO`, applied to the subsections of "std.Parameters" sections; a
		/// missing name is reported with `StdExt_DefParamNotExist`.
		/// </summary>
		static bool CheckParameter(IDef defDescVP, IAnalyzerArgs args, IMDecl mdcl, ISec sec)
		{
			IList<string> actParams = new List<string>();
			IList<string> shldParams = new List<string>();
			
			IMTokenId id;
			
			foreach (IMToken tok in defDescVP.DefSyn.ValTokens) {
				if (tok.TokenType == EMTokenType.IDENTIFIER) {
					id = tok as IMTokenId;
					shldParams.Add(id.Name);
				}
			}
			
			foreach (ISec se in mdcl.Sections) {
				if (MSEH.StrCmpIC(se.SecSyn.Name, "std.Parameters")) {
					foreach (IEntry entr in se.Entries) {
						ISec pars = entr as ISec;
						if (pars != null) {
							foreach (string vpstr in shldParams) {
								if (MSEH.StrCmpIC(pars.SecSyn.Target, vpstr)) {
									actParams.Add(vpstr);
									break; // Found
								}
							}
						}
					}
				}
			}
			
			if (actParams.Count == shldParams.Count) {
				return true;
			}
			
			foreach (string str in shldParams) {
				if (!actParams.Contains(str)) {
					string msg = String.Format(MSEStrings.StdExt_DefParamNotExist, str);
					ModuleStepExtension.Error(args, msg, sec.SecSyn.Pos);
				}
			}
			return false;
		}

		#endregion
		#region Analyze Helper
		/// <summary>
		/// Adds an ERROR message at `pos`. When `posRelated` is given, it then adds a RELATED
		/// message so the two locations appear linked.
		/// </summary>
		static void Error(IAnalyzerArgs args, string stMsg, ISourcePos pos, ISourcePos posRelated)
		{
			args.Messages.Add(new Msg(ELogSeverity.ERROR, stMsg, pos));
			if (posRelated != null) {
				Related(args, posRelated);
			}
		}
		static void Warning(IAnalyzerArgs args, string stMsg, ISourcePos pos, ISourcePos posRelated)
		{
			args.Messages.Add(new Msg(ELogSeverity.WARNING, stMsg, pos));
			if (posRelated != null) {
				Related(args, posRelated);
			}
		}
		static void Related(IAnalyzerArgs args, ISourcePos pos)
		{
			args.Messages.Add(new Msg(ELogSeverity.RELATED, MSEStrings.StdExt_RelatedMsg, pos));
		}
		/// <summary>
		/// Passes null as the related position, so only the single ERROR message is added.
		/// </summary>
		static void Error(IAnalyzerArgs args, string stMsg, ISourcePos pos)
		{
			ModuleStepExtension.Error(args, stMsg, pos, null);
		}
		static void Warning(IAnalyzerArgs args, string stMsg, ISourcePos pos)
		{
			ModuleStepExtension.Warning(args, stMsg, pos, null);
		}
		#endregion

		private static IDefSpecFactory2 DFF
		{
			get {
				// The cast throws `InvalidCastException` if the helper's factory does not
				// implement `IDefSpecFactory2`, and the access throws if no helper has been set
				// yet.
				return (IDefSpecFactory2)m_ComposerHelperClass.DefSpecFactory;
			}
		}
		private static IDefTypeFactory DTF
		{
			get {
				return m_ComposerHelperClass.DefTypeFactory;
			}
		}
		/// <summary>
		/// `SecMand` and `SecOpt` differ only in the mandatory flag passed to `CreateSecSpec` (true
		/// versus false).
		/// </summary>
		private static ISecSpec SecMand(string stName, IList<string> allowedMods, bool bHasTarget, string stOnlineHelpUrl, 
				SectionChecker check, IEnumerable<IEntrySpec> entries)
		{
			return DFF.CreateSecSpec(stName, true, allowedMods, bHasTarget, stOnlineHelpUrl, entries, check);
		}
		private static ISecSpec SecOpt(string stName, IList<string> allowedMods, bool bHasTarget, string stOnlineHelpUrl, 
				SectionChecker check, IEnumerable<IEntrySpec> entries)
		{
			return DFF.CreateSecSpec(stName, false, allowedMods, bHasTarget, stOnlineHelpUrl, entries, check);
		}
		/// <summary>
		/// `DefMand` and `DefOpt` differ only in the mandatory flag; both pass a new empty string
		/// list.
		/// </summary>
		private static IEntrySpec DefMand(string stName, IDefType dt, string stOnlineHelpUrl)
		{
			return DFF.CreateDefSpec(stName, true, new List<string>(), dt, stOnlineHelpUrl);
		}
		private static IEntrySpec DefOpt(string stName, IDefType dt, string stOnlineHelpUrl)
		{
			return DFF.CreateDefSpec(stName, false, new List<string>(), dt, stOnlineHelpUrl);
		}
		/// <summary>
		/// Builds an optional FB-variable entry through `CreateDefSpecFBVar`; unlike its neighbours
		/// it is an instance method, though it uses only static state.
		/// </summary>
		private IEntrySpec DefOptVar(string stName, string stOnlineHelpUrl)
		{
			return DFF.CreateDefSpecFBVar(stName, false, Fun.Tuple(new string[0]), stOnlineHelpUrl);
		}
		private static IEntrySpec DefOptDeclRefListSec(string stName)
		{
			// Creates the list entry directly rather than through `DFF`, so it does not depend on
			// the helper being set; no help URL is given.
			return new DefSpecDeclRefList(stName, false, true);
		}
		#endregion
	}
}
