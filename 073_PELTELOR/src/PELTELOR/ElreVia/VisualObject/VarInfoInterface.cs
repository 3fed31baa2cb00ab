/*
 * Turns the text of a visualization interface into variable descriptions and positioned
 * diagnostics, then renders them as declaration text, statements, a checksum and per-variable
 * views. VarInfoInterfaceHelper wraps the text in a synthetic function block and parses it with
 * the language model. It records one VarInfo for each accepted variable and one message for each
 * rejected part or parser message. VisualizationInterfaceInfo.CreateIfNeeded drives that helper
 * and keeps the resulting array for its properties. VisualInterfaceVariable exposes a single
 * VarInfo with normalized name and type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;

namespace PELTELOR.ElreVia.VisualObject {
	/// <summary>
	/// Holds the results of the last ParseInterface call; Variables, Messages and the message
	/// statements read these lists, so call ParseInterface first.
	/// </summary>
	public class VarInfoInterfaceHelper : IParsingMessagesProvider {
		private GetVariablesRequest _variablesRequest = GetVariablesRequest.Calling;
		private readonly List<VarInfo> _lstVarInfos = new List<VarInfo>();
		private readonly List<VisualInterfaceErrorMessage> _lstErrorMsgs = new List<VisualInterfaceErrorMessage>();

		/// <summary>
		/// The request kind decides which variable kinds are accepted and whether the dialog
		/// operator mapping is used.
		/// </summary>
		internal VarInfoInterfaceHelper(GetVariablesRequest variablesRequest) {
			_variablesRequest = variablesRequest;
		}

		public void ParseInterface(string stObjName, string stItf, bool bAllowMultipleUnderlines) {
			
			if (stItf == null)
				throw new ArgumentNullException("stItf");
			if (String.IsNullOrEmpty(stObjName))
				stObjName = "Dummy";
			
			// Both lists are cleared so that a repeated parse replaces the earlier results rather
			// than adding to them.
			_lstVarInfos.Clear();
			_lstErrorMsgs.Clear();
			ISignature isig = ParseWithLinePositions(stObjName, stItf, bAllowMultipleUnderlines);
			if (isig != null) {
				foreach (IVariable var in isig.All) {
					int iLine = GetVarLineNumber(var);
					// A rejected variable gets a warning but no VarInfo, so it is left out of
					// every later declaration and the checksum.
					if (!IsAllowedVariable(var)) {
						AddWarningWithPosition(iLine, "OnlyInputInoutVarSupported_Warning");
					} else {
						// Only inputs and locals keep an address or initial value; for other
						// accepted kinds these are reported and CreateVarInfo drops them.
						if (!IsAddressAndInitAllowed(var)) {
							if (var.Address != null)
								AddWarningWithPosition(iLine, "DirectVarNotSupported_Warning");
							if (var.Initial != null)
								AddWarningWithPosition(iLine, "InitializationNotSupported_Warning");
						}
						_lstVarInfos.Add(CreateVarInfo(var, _variablesRequest == GetVariablesRequest.InterfaceDeclaration));
					}
				}
				foreach (IMessage msg in isig.Messages) {
					AddMessageWithPosition(GetLineNumber(msg), msg.Text, msg.Severity);
				}
			}
		}

		public VarInfo[] Variables {
			get { 
				// When nothing was accepted, compilers below the V34 level get null instead of an
				// empty array, which CreateIfNeeded treats as "no interface".
				return (_lstVarInfos.Count == 0 && !CompilerVersions.GE_V34) ? null : _lstVarInfos.ToArray(); 
			}
		}

		public VisualInterfaceErrorMessage[] Messages {
			get {
				return _lstErrorMsgs.ToArray(); 
			}
		}

		private static ISignature ParseWithLinePositions(string stObjName, string stItf, bool bAllowMultipleUnderlines) {
			Debug.Assert(stObjName != null);
			Debug.Assert(stItf != null);
			string[] sLines = stItf.Split('\n');
			StringBuilder sb = new StringBuilder(stItf.Length + 15 * sLines.Length);

			//since I have no idea how to get the ISignature for a InterfaceParserContext the code to get the ISignature has to be simulated here
			sb.Append("FUNCTION_BLOCK " + stObjName);
			for (int i = 0; i < sLines.Length; i++)
				//we have to add a {p lineNr} as very first part to get the pragma in the beginning (ignorePosition=false)
				sb.AppendFormat("{{p {0}}}{1}{2}", i, sLines[i], Environment.NewLine);

			IScanner scan = SystemInstances.LanguageModelMgr.CreateScanner(sb.ToString(), false, false, true, false);
			scan.AllowMultipleUnderlines = bAllowMultipleUnderlines;
			// Only an IParser3 offers ParseInterface, so any other parser type is rejected with an
			// exception.
			IParser3 pars = SystemInstances.LanguageModelMgr.CreateParser(scan) as IParser3;
			if (pars == null)
				throw new NotSupportedException("IParser3");
			return pars.ParseInterface();
		}

		private bool IsAllowedVariable(IVariable var) {
			// Outputs are accepted only for device dialogs and interface declarations; in every
			// mode inputs, in-outs and locals are accepted.
			if ((GetVariablesRequest.DeviceDialog == _variablesRequest || GetVariablesRequest.InterfaceDeclaration == _variablesRequest) && var.HasFlag(VarFlag.Output))
				return true;
			return (var.HasFlag(VarFlag.Input) || var.HasFlag(VarFlag.InOut) || var.HasFlag(VarFlag.Local));
		}

		private static bool IsAddressAndInitAllowed(IVariable var) {
			return (var.HasFlag(VarFlag.Input) || var.HasFlag(VarFlag.Local));
		}

		private static Operator VarOperatorFromVar(IVariable var, bool bDialog) {
			Debug.Assert(var != null);
			// Input is tested first, so a variable that also carries another flag maps to Input;
			// when no tested flag matches, the result is the zero operator.
			if (var.HasFlag(VarFlag.Input))
				return Operator.Input;
			if (var.HasFlag(VarFlag.InOut)) {
				if(var.HasAttribute("VAR_IN_OUT_AS_POINTER"))
					return Operator.InOutAsPointer;
				// In dialog mode a plain in-out is treated as an input; the pointer attribute
				// still wins over this.
				return bDialog ? Operator.Input : Operator.InOut;
			} else if (var.HasFlag(VarFlag.Local))
				return Operator.Local;
			else if (var.HasFlag(VarFlag.Output))
				return bDialog ? Operator.Input : Operator.Output; //output for interface dialog is input (write only)
			return 0;
		}

		private static int GetLineNumber(long lPos) {
			return (int)(lPos & 0x7FFFFFFF);
		}

		private static int GetVarLineNumber(IVariable var) {
			Debug.Assert(var != null);
			if (var.SourcePosition == null)
				return 0; // not from source -> no specific line
			return GetLineNumber(var.SourcePosition.Position);
		}

		private static int GetLineNumber(IMessage msg) {
			Debug.Assert(msg != null);
			return GetLineNumber(msg.Position);
		}

		private void AddWarningWithPosition(int iLine, string stWarningKey) {
			// The warning text is looked up by its resource key, and the input line is converted
			// to a compile position before it is stored.
			string stMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), stWarningKey);
			long lPos = VisualSourcePosition.GetCompilePositionForInputLine(iLine).Position;
			_lstErrorMsgs.Add(new VisualInterfaceErrorMessage(stMsg, lPos, Severity.Warning));
		}

		private void AddMessageWithPosition(int iLine, string stMsg, Severity sev) {
			long lPos = VisualSourcePosition.GetCompilePositionForInputLine(iLine).Position;
			_lstErrorMsgs.Add(new VisualInterfaceErrorMessage(stMsg, lPos, sev));
		}

		public IEnumerable<string> TextualMessageStatements {
			get {
				if (_lstVarInfos.Count == 0 && !CompilerVersions.GE_V34)
					yield return null;

				foreach (VisualInterfaceErrorMessage msg in _lstErrorMsgs) {
					string stMsg = msg.Message.Replace('\'', '"');
					string stTag = "info";
					// Error and internal error map to "error", warning to "warning" and message to
					// "text"; any other severity keeps "info".
					switch (msg.Severity) {
						case Severity.Error: //error->abort
						case Severity.InternalError:
							stTag = "error";
							break;
						case Severity.Warning:
							stTag = "warning";
							break;
						case Severity.Message:
							stTag = "text";
							break;
					}
					// For example, a warning "x 'y'" becomes {p pos}{warning 'x "y"'
					// show_compile}, with pos being the stored message position.
					yield return String.Format("{{p {0}}}{{{1} '{2}' show_compile}}", msg.SourcePosition, stTag, stMsg);
				}
			}
		}

		public IEnumerable<IStatement> MessageStatements(LanguageModelHelper lmHelp) {
			foreach (VisualInterfaceErrorMessage msg in _lstErrorMsgs) {
				yield return lmHelp.CreateMessageStatement(msg.Message.Replace('\'', '"'), msg.Severity, msg.SourcePosition, true);
			}
		}

		/// <summary>
		/// The source position is derived from the variable's parsed line, and the operator comes
		/// from the flags and the dialog setting.
		/// </summary>
		private static VarInfo CreateVarInfo(IVariable var, bool bDialog) {
			Debug.Assert(var != null);
			VisualSourcePosition srcpos = VisualSourcePosition.GetCompilePositionForInputLine(GetVarLineNumber(var));
			VarInfo vi = VarInfo.Create();
			vi.name = var.OrgName;
			vi.type = var.Type.ToString();
			if (IsAddressAndInitAllowed(var)) {
				if (var.Initial != null)
					vi.InitValueExpr = var.Initial;
				if (var.Address != null)
					vi.address = var.Address;
			}
			foreach (string stAtt in var.Attributes) {
				vi.AddAttribute(stAtt, var.GetAttributeValue(stAtt));
			}
			vi.vartype = VarOperatorFromVar(var, bDialog);
			vi.sourceposition = srcpos;
			return vi;
		}
	}

	/// <summary>
	/// Immutable snapshot of one parsed interface: the accepted declarations, the helper that owns
	/// the messages, the request kind and whether the hide attribute was seen.
	/// </summary>
	public class VisualizationInterfaceInfo {
		private readonly VarInfo[] _declarations;
		private readonly IParsingMessagesProvider _messagesProvider;
		private readonly GetVariablesRequest _variablesRequest;
		private readonly bool _bHasAttributeHide;

		internal static VisualizationInterfaceInfo CreateIfNeeded(string stItfText, GetVariablesRequest variablesRequest)
		{
			return CreateIfNeeded(null, stItfText, variablesRequest);
		}
		
		/// <summary>
		/// create VisualizationInterfaceInfo, that be can used to compare interface changes and to insert interface redirection code
		/// </summary>
		public static VisualizationInterfaceInfo CreateIfNeeded(string stItfText, bool bDialog) {
			// The dialog flag selects InterfaceDeclaration mode; otherwise Calling mode is used.
			return CreateIfNeeded(null, stItfText, bDialog ? GetVariablesRequest.InterfaceDeclaration : GetVariablesRequest.Calling);
		}

		public static VisualizationInterfaceInfo CreateIfNeeded(string stObjName, string stItfText, bool bDialog) {
			return CreateIfNeeded(stObjName, stItfText, bDialog ? GetVariablesRequest.InterfaceDeclaration : GetVariablesRequest.Calling);
		}

		public static VisualizationInterfaceInfo CreateIfNeeded(string stObjName, string stItfText, GetVariablesRequest variablesRequest)
		{
			// Null or empty text yields no info object at all.
			if (stItfText == null || stItfText.Length == 0)
				return null;
			bool bHasAttributeHide = false;
			//{attribute 'hide'} can be used in 3.5.4.0/3.5.4.20 and if target is set to >= 3.5-SP4 -Patch1
			if (CompilerVersions.GE_V35_4)
			{
				// The hide attribute is searched as plain text on every line, and only on
				// compilers at the V35_4 level or above.
				string[] sLines = stItfText.Split('\n');
				foreach (string stLine in sLines)
				{
					if (stLine.Contains("{attribute 'hide'}"))
						bHasAttributeHide = true;
				}
			}
			
			var varInfoHelper = new VarInfoInterfaceHelper(variablesRequest);
			varInfoHelper.ParseInterface(stObjName, stItfText, false);
			VarInfo[] vis = varInfoHelper.Variables;
			// Null arises only when no variable was accepted on a compiler below V34.
			if (vis == null)
			{
				//add empty VarInfo so that it can be determined, that interface has toggled from empty to no-empty and vice-versa
				if (bHasAttributeHide)
				{
					vis = new VarInfo[0];
					return new VisualizationInterfaceInfo(vis, varInfoHelper, variablesRequest, bHasAttributeHide);
				}
				return null;
			}
			return new VisualizationInterfaceInfo(vis, varInfoHelper, variablesRequest, bHasAttributeHide);
		}

		private VisualizationInterfaceInfo(VarInfo[] vis, IParsingMessagesProvider messagesProvider, GetVariablesRequest variablesRequest, bool bHasAttributeHide) {
			Debug.Assert(vis != null, "vis != null");
			Debug.Assert(messagesProvider != null, "messagesProvider != null");
			_declarations = vis;
			_messagesProvider = messagesProvider;
			_variablesRequest = variablesRequest;
			_bHasAttributeHide = bHasAttributeHide;
		}
		
		public bool HasAttributeHide
		{
			get
			{
				return _bHasAttributeHide;
			}
		}

		public string InterfaceAsReferenceString {
			get {
				VarInfo[] varinputs, vars, varinouts;
				SplitDeclarations(out varinputs, out vars, out varinouts);

				// Capacity estimate of 50 characters plus 100 per declaration.
				StringBuilder sb = new StringBuilder(50 + 100 * (varinputs.Length + vars.Length + varinouts.Length));
				sb.AppendLine("VAR_INPUT");
				// Inputs are written by value, while in-outs are written as references inside the
				// same VAR_INPUT block.
				DumpDeclarations(sb, varinputs, false);
				DumpDeclarations(sb, varinouts, true);
				sb.AppendLine("END_VAR");
				sb.AppendLine("VAR"); // dump outputs not handled like inputs
				// Locals, outputs and any other operator end up in the plain VAR block.
				DumpDeclarations(sb, vars, false);
				sb.AppendLine("END_VAR");
				// The textual messages follow the declarations, so diagnostics from parsing reach
				// the generated code.
				foreach (string stMsg in _messagesProvider.TextualMessageStatements) {
					sb.AppendLine(stMsg);
				}
				return sb.ToString();
			}
		}
		
		public string InterfaceForInterfaceRedirection {
			get {
				VarInfo[] varinputs, vars, varinouts;
				SplitDeclarations(out varinputs, out vars, out varinouts);

				StringBuilder sb = new StringBuilder(30 + 100 * (varinputs.Length + vars.Length + varinouts.Length));
				sb.AppendLine("VAR_INPUT");
				// Every declaration, whatever its kind, becomes a reference input in one VAR_INPUT
				// block.
				DumpDeclarations(sb, varinputs, true);
				DumpDeclarations(sb, varinouts, true);
				DumpDeclarations(sb, vars, true);
				sb.AppendLine("END_VAR");
				return sb.ToString();
			}
		}
		
		public IEnumerable<VarInfo> VariablesForInterfaceRedirection
		{
			get
			{
				foreach (VarInfo vi in _declarations)
				{
					// Working on duplicates leaves the stored declarations unchanged for later
					// calls.
					VarInfo viCopy = vi.Duplicate();
					viCopy.vartype = Operator.Input;
					viCopy.type = "REFERENCE TO " + viCopy.type;
					viCopy.InitValueString = null; // reference has no assignment
					yield return viCopy;
				}
			}
		}

		public IEnumerable<IStatement> MessageStatements(LanguageModelHelper lmHelp) {
			Debug.Assert(lmHelp != null, "lmHelp != null");
			return _messagesProvider.MessageStatements(lmHelp);
		}

		public IEnumerable<VarInfo> VariablesForInterfaceDeclaration
		{
			get
			{
				foreach (VarInfo vi in _declarations)
				{
					VarInfo viCopy = vi.Duplicate();
					// Only in-out entries are rewritten as input references; inputs, locals and
					// outputs pass through unchanged apart from being duplicated.
					if (viCopy.vartype == Operator.InOut || (uint)viCopy.vartype == 186 /*Operator.InOutAsPointer, since != VS 3.2*/)
					{ // VAR_IN_OUT are declared as input references
						viCopy.vartype = Operator.Input;
						viCopy.type = "REFERENCE TO " + viCopy.type;
					}
					yield return viCopy;
				}
			}
		}

		public VarInfo[] Variables {
			get {
				// Only InterfaceDeclaration mode filters the array; in every other mode the stored
				// array itself is returned.
				if (_variablesRequest != GetVariablesRequest.InterfaceDeclaration)
					return _declarations;
				// in InterfaceDeclarationMode InputInOuts should be hidden
				List<VarInfo> lstVarInfos = new List<VarInfo>();
				foreach (VarInfo vi in _declarations) {
					// The raw value 186 is compared as an unsigned number, and matching entries
					// are left out of the result.
					if ((uint) vi.vartype != 186) // no access in 3.2->Operator.InOutAsPointer
						lstVarInfos.Add(vi);
				}
				return lstVarInfos.ToArray();
			}
		}

		public bool IsRedirectedVariable(VarInfo vi) {
			return IsRedirectedVariable(vi, GetVariablesRequest.Calling);
		}

		public bool IsRedirectedVariable(VarInfo vi, GetVariablesRequest req) {
			// Outputs count as redirected only in device dialogs; elsewhere an output is not
			// redirected.
			if(GetVariablesRequest.DeviceDialog == req && Operator.Output == vi.vartype)
				return true; // in device dialogs "output" should be redirected 
			return vi.vartype == Operator.Local || vi.vartype == Operator.InOut || vi.vartype == Operator.Input || ((uint) vi.vartype == 186 /*Operator.InOutAsPointer, since != VS 3.2*/);
		}

		public long Checksum {
			get {
				Debug.Assert(_declarations != null);
				InterfaceChecksumCalculator varInfos = new InterfaceChecksumCalculator();
				// Declarations are added in parse order, so reordering variables in the text may
				// change the checksum.
				foreach (VarInfo vi in _declarations) {
					varInfos.AddVariable(vi);
				}
				return varInfos.CalculateChecksum();
			}
		}

		private void DumpDeclarations(StringBuilder sb, VarInfo[] vis, bool bAsReference) {
			foreach (VarInfo vi in vis) {
				// At the V32_1_1 level the VarInfo builds its own declaration line; below it the
				// line is formatted here.
				if ( CompilerVersions.GE_V32_1_1 )
					sb.AppendLine(vi.GetDeclaration(bAsReference));
				else
					sb.AppendFormat("{6}{0} {1} : {2} {3} {4};{5}", vi.name, vi.address != null ? " AT " + vi.address : "", bAsReference ? "REFERENCE TO" : "", vi.type, vi.InitValueString != null ? " := " + vi.InitValueString : "", Environment.NewLine, vi.sourceposition != null ? vi.sourceposition.PositionPragma : "");
			}
		}

		private void SplitDeclarations(out VarInfo[] varinputs, out VarInfo[] vars, out VarInfo[] varinouts) {
			LList<VarInfo> linputs = new LList<VarInfo>();
			LList<VarInfo> localvars = new LList<VarInfo>(); // local variables are inputs (readonly), outputs are get only
			LList<VarInfo> inouts = new LList<VarInfo>();
			foreach (VarInfo vi in _declarations) {
				// In-outs are tested first, then inputs; everything else, including outputs and
				// the zero operator, falls into vars.
				if (vi.vartype == Operator.InOut || (uint) vi.vartype == 186 /*Operator.InOutAsPointer, since != VS 3.2*/)
					inouts.Add(vi);
				else if (vi.vartype == Operator.Input)
					linputs.Add(vi);
				else
					localvars.Add(vi);
			}
			varinputs = linputs.ToArray();
			vars = localvars.ToArray();
			varinouts = inouts.ToArray();
		}
	}
	
	/// <summary>
	/// Read-only view of one VarInfo whose name and type must be set, as the constructor checks.
	/// </summary>
	public class VisualInterfaceVariable : IVisualInterfaceVariable2, IVisualInterfaceVariable1, IVisualInterfaceVariable
	{
		private VarInfo _vi;
		private bool _bReference;
		
		internal VisualInterfaceVariable(VarInfo vi, bool bReference)
		{
			if (vi == null)
				throw new ArgumentNullException("vi");
			if (vi.name == null)
				throw new ArgumentNullException("vi.name");
			if (vi.type == null)
				throw new ArgumentNullException("vi.type");
			_vi = vi;
			_bReference = bReference;
		}
		
		internal VisualInterfaceVariable(VarInfo vi)
			: this(vi, false)
		{
		}
		
		public string Name
		{
			// Trimmed and upper-cased so that names compare without regard to case or surrounding
			// spaces; OrgName keeps the original case.
			get { return _vi.name.Trim().ToUpperInvariant(); }
		}

		public string Type
		{
			get { return _vi.type.Trim().ToUpperInvariant(); }
		}

		public bool Reference
		{
			get { return _bReference; }
		}
		
		public Operator VariableType
		{
			get { return _vi.vartype; }
		}

		public string OrgName {
			get { return _vi.name.Trim(); }
		}

		/// <summary>
		/// Case-Insensitive dictionary of attribute name / attribute value for the interface.
		/// </summary>
		public Dictionary<string, string> Attributes {
			get {
				// A new dictionary is built on each call, and a later entry with the same key in
				// another case overwrites an earlier one.
				var attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (var attribute in _vi.AttributesEnumeration)
				{
					attributes[attribute.Key] = attribute.Value;
				}
				return attributes;
			}
		}

		public long SourcePosition
		{
			get
			{
				// A variable without a source position reports 0.
				if (_vi.sourceposition == null)
					return 0L;
				return _vi.sourceposition.Position;
			}
		}
	}
}
