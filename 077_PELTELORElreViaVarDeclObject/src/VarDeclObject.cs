/*
 * Keeps variable declarations as VAR ... END_VAR text in an embedded text document and edits that
 * text by scanning it into tokens. Declare and ReplaceDeclaration validate an IVarDeclaration with
 * the Check methods. FindInsertPosition then looks for a block whose keyword matches the scope and
 * whose CONSTANT, RETAIN and PERSISTENT qualifiers match the flags. GetDeclString builds the text,
 * which is inserted into that block or appended as a new block. RemoveDeclarationInternal cuts a
 * declaration out by its name and returns the offset that ReplaceDeclaration proposes for the new
 * text. Find/replace and the XML function interface address text by a position that PositionHelper
 * splits into a line id and an offset within that line.
 */
#pragma warning disable 1591

namespace PELTELOR.ElreVia.VarDeclObject
{
	#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics; 
using System.Linq; 
using System.Text;
using System.Xml;
using Core                    = PELTELOR.ElreVia.Core; 
using LanguageModel           = PELTELOR.ElreVia.Core.LanguageModel;
using LanguageModelUtilities  = PELTELOR.ElreVia.LanguageModelUtilities;
using Objects                 = PELTELOR.ElreVia.Core.Objects;
using STSnippetProvider       = PELTELOR.ElreVia.STSnippetProvider;
using TextDocument            = PELTELOR.ElreVia.TextDocument;
using Refactoring             = PELTELOR.ElreVia.Refactoring;
using Utilities               = PELTELOR.ElreVia.Utilities;

	#endregion // Using Directives

	/// <summary>
	/// Besides the declaration text, the class serves find/replace over that text, generic events
	/// and functions through a base provider, and rename refactoring.
	/// </summary>
	[PELTELOR.ElreVia.Core.Objects.StorageVersion("3.3.0.0")]
	[Core.Components.TypeGuid("{A9ED5B7E-75C5-4651-AF16-D2C27E98CB94}")]
	public class VarDeclObject 
		: Core.Objects.GenericObject2,
		  ITextVarDeclObject,
		  Objects.IFindReplace2,
		  IVarDeclObject2,
		  Objects.IEmbeddedObject,
		  Core.IGenericInterfaceExtensionProvider,
		  Refactoring.ISupportRefactoring
	{
		#region Constant Definitions

		/// <summary>
		/// Type ids passed to ComponentManager.CreateInstance: one for the snippet provider used
		/// per GetDeclarationSnippet call, one for the text document made in the constructor, and
		/// one for the base extension provider.
		/// </summary>
		private static readonly Guid GUID_STSNIPPETPROVIDER = new Guid("{A74FEBE2-C68C-48be-868E-A2DBD099AD27}");
		private static readonly Guid GUID_TEXTDOCUMENT = new Guid("{F3878285-8E4F-490b-BB1B-9ACBB7EB04DB}");
		private static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");

		private static readonly Guid GUID_TEXTCHANGESERVICE = new Guid("{D0EE6BD1-6566-452A-8E43-5D4170D7014F}");

		#endregion //  Constant Definitions

		#region Static Field Definitions

		/// <summary>
		/// Resolved once for all instances on first use of RefactoringHelper; the default Lazy mode
		/// runs the factory only once even under concurrent first access.
		/// </summary>
		private static readonly Lazy<Refactoring.IRefactoringService> s_RefactoringService =
			new Lazy<Refactoring.IRefactoringService>(
				() => (Refactoring.IRefactoringService)Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(Refactoring.IRefactoringService).ToString()));

		#endregion // Static Field Definitions

		#region Static Property Definitions

		/// <summary>
		/// Only Perform uses this, for building the filtered cross-reference collection and
		/// renaming in the text.
		/// </summary>
		private static Refactoring.IRefactoringHelper RefactoringHelper
		{
			get { return s_RefactoringService.Value.Helper; }
		}

		#endregion // Static Property Definitions

		#region Field Definitions
		
		// IObject, IStructuredStorage

		[Core.Objects.DefaultSerialization("TextDocument")]
		[Core.Objects.DefaultDuplication(Core.Objects.DuplicationMethod.Reference)]
		[Core.Objects.StorageVersion("3.3.0.0")]
		private TextDocument.ITextDocument _textDocument;

		/// <summary>
		/// Set through OwnerObject; HandleRenamed reads the new name from its MetaObject, so it
		/// must be set before a rename is handled.
		/// </summary>
		private Objects.IObject _ownerObject;
		/// <summary>
		/// Stays null when creating the base provider fails in the constructor; the three event
		/// methods then throw NotImplementedException instead of forwarding.
		/// </summary>
		private Core.IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;

		#endregion // Field Definitions

		#region Constructors

		public VarDeclObject()
		{
			_textDocument = (TextDocument.ITextDocument)Core.Components.ComponentManager.Singleton.CreateInstance(GUID_TEXTDOCUMENT);
			
			// The empty catch drops any failure, so an object without a base provider still
			// constructs; only the event forwarding depends on this field.
			try
			{
				_baseGenericInterfaceExtensionProvider = (Core.IGenericInterfaceExtensionProvider)Core.Components.
					ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
			}
			catch {}
		}

		#endregion // Constructors
		
		#region Implementation IEmbeddedObject

		public Objects.IObject OwnerObject
        {
            get { return _ownerObject; }
			// Setting null only clears the reference; the document keeps whatever unique-id
			// generator it was given last.
			set
			{
				_ownerObject = value;

				if (null != _ownerObject)
				{
					_textDocument.SetUniqueIdGenerator(_ownerObject.UniqueIdGenerator);
				}
			}
        }

		#endregion // Implementation IEmbeddedObject

		#region Implementation ITextVarDeclObject

		public TextDocument.ITextDocument TextDocument
		{
			get { return _textDocument; }
		}

		#endregion // Implementation ITextVarDeclObject

		#region Implementation IVarDeclObject

		/// <summary>
		/// Makes a scanner over empty text and a new snippet provider on every call, and lets the
		/// provider build the snippet from the whole declaration document.
		/// </summary>
		public string GetDeclarationSnippet()
		{
			LanguageModel.IScanner scanner = Core.SystemInstances.LanguageModelMgr.CreateScanner(String.Empty, true, true, true, true);
			Debug.Assert(null != scanner);

			STSnippetProvider.ISTSnippetProvider stSnippetProvider = (STSnippetProvider.ISTSnippetProvider)Core.Components.
				ComponentManager.Singleton.CreateInstance(GUID_STSNIPPETPROVIDER);
			Debug.Assert(null != stSnippetProvider);

			return stSnippetProvider.GetLanguageModelSnippet(_textDocument, scanner);
		}

		/// <summary>
		/// Always null; callers get no implementation snippet from this object.
		/// </summary>
		public string GetImplementationSnippet()
		{
			// not supported

			return null;
		}

		/// <summary>
		/// Only the line id of the position is used; the offset part is ignored. The result is the
		/// "Position" resource formatted with the 1-based line number, e.g. line index 4 gives 5. A
		/// line id that is no longer in the document gives null.
		/// </summary>
		public string GetPositionText(long nPosition)
		{
			Debug.Assert(null != _textDocument);

			long nLineId;
			short nOffset;
			Utilities.PositionHelper.SplitPosition(nPosition, out nLineId, out nOffset);

			int nLineIndex = _textDocument.FindLineById(nLineId);
			if (0 <= nLineIndex)
			{
				string stFormat = Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Position");
				return String.Format(stFormat, nLineIndex + 1);
			}

			return null;
		}

		/// <summary>
		/// nLength selects the mode: zero returns context text and writes back the position and
		/// length it covers, a positive length reads forward from the position, and a negative one
		/// reads the same amount ending at the position. An unknown line id or any exception while
		/// reading gives null.
		/// </summary>
		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			long nLineId;
			short iOffset;
			Utilities.PositionHelper.SplitPosition(nPosition, out nLineId, out iOffset);

			Debug.Assert(null != _textDocument);
			int iLine = _textDocument.FindLineById(nLineId);
			if (0 > iLine)
			{
				return null;
			}

			try
			{
				if (0 == nLength)
				{
					// will be called to retrieve the context text

					if (bWord)
					{
						// Word mode: the word around the offset is found in the line text, and
						// nPosition and nLength are rewritten to its start and its length end
						// minus start, so the caller learns the span it got.
						string stLine = _textDocument.GetLineText(iLine);
						int iWordStart = Utilities.TextUtilities.FindWordStart(stLine, iOffset, null);
						int iWordEnd = Utilities.TextUtilities.FindWordEnd(stLine, iOffset, null);

						nPosition = Utilities.PositionHelper.CombinePosition(nLineId, (short)iWordStart);
						nLength = iWordEnd - iWordStart;

						return stLine.Substring(iWordStart, nLength);
					}
					else
					{
						// Line mode: the whole line, with the position moved to offset 0 of the
						// same line id.
						nPosition = Utilities.PositionHelper.CombinePosition(nLineId, (short)0);
						nLength = _textDocument.GetLineLength(iLine);
						return _textDocument.GetLineText(iLine);
					}
				}
				else if (0 < nLength)
				{
					// Absolute offset is the line start plus the in-line offset, e.g. line start
					// 20 and offset 5 read from 25.
					return _textDocument.GetText(_textDocument.GetLineStartOffset(iLine) + iOffset, nLength);
				}
				else // 0 > nLength
				{
					// Backward read: line start 20, offset 5 and nLength -3 read 3 characters from
					// 22, ending just before the position.
					return _textDocument.GetText(_textDocument.GetLineStartOffset(iLine) + iOffset + nLength, -nLength);
				}
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// -1 stands for no proposed offset, so the new declaration goes to the end of a matching
		/// block and is written indented with a trailing line break.
		/// </summary>
		public void Declare(IVarDeclaration declaration)
		{
			DeclareInternal(declaration, -1);
		}

		/// <summary>
		/// All checks run before any text is changed, so a failing check throws
		/// AutoDeclareException and leaves the document as it was. CheckComment and CheckFlags are
		/// not part of this sequence; they run only through CheckVarDeclaration.
		/// </summary>
		private void DeclareInternal(IVarDeclaration declaration, int nProposedInsertOffset)
		{
			if (null == declaration)
			{
				throw new ArgumentNullException("declaration");
			}

			// Check parameters first

			ThrowIfFailed(CheckScope(declaration));
			ThrowIfFailed(CheckName(declaration));
			ThrowIfFailed(CheckType(declaration));
			ThrowIfFailed(CheckObject(declaration));
			ThrowIfFailed(CheckInitValue(declaration));
			ThrowIfFailed(CheckAddress(declaration));

			// Check if there muss be a new block created

			int iInsert = FindInsertPosition(declaration, nProposedInsertOffset);

			// A non-negative insert offset means a matching block exists and only the declaration
			// line goes in; otherwise a whole new block is appended at the end of the text.
			// Indented text is chosen only when no offset was proposed, as in a plain Declare.
			string stDecl;
			if (0 <= iInsert)
			{
				stDecl = GetDeclString(declaration, false, 0 > nProposedInsertOffset);
				_textDocument.Insert(iInsert, stDecl);
			}
			else
			{
				stDecl = GetDeclString(declaration, true, 0 > nProposedInsertOffset);
				_textDocument.Insert(_textDocument.Length, stDecl);
			}
		}

		/// <summary>
		/// Checks one property by its exact, case-sensitive name and returns null when valid or the
		/// error message otherwise. "Object" is not among the names accepted here, and any name not
		/// listed throws ArgumentException.
		/// </summary>
		public string CheckVarDeclaration(IVarDeclaration declaration, string stProperty)
		{
			if (null == declaration)
			{
				throw new ArgumentNullException("declaration");
			}
			if (null == stProperty)
			{
				throw new ArgumentNullException("stProperty");
			}

			if ("Scope" == stProperty) { return CheckScope(declaration); }
			else if ("Name" == stProperty) { return CheckName(declaration); }
			else if ("Type" == stProperty) { return CheckType(declaration); }
			else if ("InitValue" == stProperty) { return CheckInitValue(declaration); }
			else if ("Address" == stProperty) { return CheckAddress(declaration);}
			else if ("Comment" == stProperty) { return CheckComment(declaration); }
			else if ("Flags" == stProperty) { return CheckFlags(declaration); }

			throw new ArgumentException("Invalid property name.", "stProperty");
		}

		/// <summary>
		/// Scans up to the first identifier and records whether a Program, Function, FB, Class,
		/// Namespace, Method or Interface operator came before it. If one did, that identifier is
		/// taken as the header name and replaced by the owner's current name. Text that begins with
		/// a variable block leaves bDeclaresPOU false and is not changed.
		/// </summary>
		public void HandleRenamed()
		{
			Debug.Assert(null != _textDocument);
			LanguageModel.IToken token;
			LanguageModel.IScanner scanner = Core.SystemInstances.LanguageModelMgr.CreateScanner(_textDocument.Text, false, false, false, false);
			Debug.Assert(null != scanner);
			bool bDeclaresPOU = false;
			while (LanguageModel.TokenType.EOF != scanner.GetNext(out token))
			{
				if (LanguageModel.TokenType.Operator == token.Type)
				{
					LanguageModel.Operator op = scanner.GetOperator(token);
					if ((LanguageModel.Operator.Program == op) || (LanguageModel.Operator.Function == op) || (LanguageModel.Operator.FB == op)
						|| (LanguageModel.Operator.Class == op) || (LanguageModel.Operator.Namespace == op)
						|| (LanguageModel.Operator.Method == op) || (LanguageModel.Operator.Interface == op))
					{
						bDeclaresPOU = true;
					}
				}

				if (LanguageModel.TokenType.Identifier == token.Type)
				{
					break;
				}
			}

			// After the loop, token is either the first identifier or the EOF token, so the type
			// test keeps EOF out when no identifier was found.
			if (bDeclaresPOU && (LanguageModel.TokenType.Identifier == token.Type))
			{
				Debug.Assert(null != OwnerObject);
				Debug.Assert(null != OwnerObject.MetaObject);
				string stName = OwnerObject.MetaObject.Name;

				// Removing and then inserting at the same offset swaps the old name for the new
				// one without moving the text before it.
				_textDocument.Remove(token.SourceOffset, token.Length);
				_textDocument.Insert(token.SourceOffset, stName);
			}
		}

		// returns the new proposed insert offset
		private int FindInsertPosition(IVarDeclaration declaration, int nProposedInsertOffset)
		{
			// Stops at the first block keyword whose scope matches and whose following qualifier
			// operators equal the declaration's Constant, Retain and Persistent flags exactly. For
			// that block it returns the proposed offset if it lies inside the block, otherwise the
			// offset of the block's END_VAR. It returns -1 when no block matches or the block has
			// no end.
			Debug.Assert(null != declaration);
			Debug.Assert(null != _textDocument);

			LanguageModel.IToken token;
			LanguageModel.IScanner scanner = Core.SystemInstances.LanguageModelMgr.CreateScanner(_textDocument.Text, false, false, false, false);
			Debug.Assert(null != scanner);
			while (LanguageModel.TokenType.EOF != scanner.GetNext(out token))
			{
				bool bFound = false;

				bool bCompareCheck = false;

				if (LanguageModel.TokenType.Operator == token.Type)
				{
					switch (scanner.GetOperator(token))
					{
						case LanguageModel.Operator.TempVar:
							bFound = (VarDeclarationScope.Temp == declaration.Scope);
							break;

						case LanguageModel.Operator.VarIn:
							bFound = (VarDeclarationScope.Input == declaration.Scope);
							break;

						case LanguageModel.Operator.VarOut:
							bFound = (VarDeclarationScope.Output == declaration.Scope);
							break;

						case LanguageModel.Operator.VarInOut:
							bFound = (VarDeclarationScope.InOut == declaration.Scope);
							break;

						case LanguageModel.Operator.VarExternal:
							bFound = (VarDeclarationScope.External == declaration.Scope);
							break;

						case LanguageModel.Operator.Var:
							bFound = (VarDeclarationScope.Local == declaration.Scope);
							break;

						case LanguageModel.Operator.VarGlobal:
							bFound = (VarDeclarationScope.Global == declaration.Scope);
							break;
					}
				}

				// Keeps the block keyword token so the scanner can be rewound to it after the
				// qualifier tokens have been read.
				LanguageModel.IToken tokenNext = token;

				if (bFound)
				{
					// compare checkboxes with checkboxes in text

					bool bConstant = false;
					bool bRetain = false;
					bool bPersistent = false;

					bool bEndFound = false;
					// Qualifier operators are read until the first other operator; a non-operator
					// token ends the loop too. A block with CONSTANT is therefore not a match for
					// a declaration without the Constant flag.
					while (LanguageModel.TokenType.Operator == scanner.GetNext(out token))
					{
						switch (scanner.GetOperator(token))
						{
							case LanguageModel.Operator.Constant:
								bConstant = true;
								break;

							case LanguageModel.Operator.Retain:
								bRetain = true;
								break;

							case LanguageModel.Operator.Persistent:
								bPersistent = true;
								break;

							default:
								bEndFound = true;
								break;
						}

						if (bEndFound)
						{
							break;
						}
					}

					bCompareCheck = (bConstant == (0 != (declaration.Flags & VarDeclarationFlags.Constant))
						&& bRetain == (0 != (declaration.Flags & VarDeclarationFlags.Retain))
						&& bPersistent == (0 != (declaration.Flags & VarDeclarationFlags.Persistent)));
				}

				if (bCompareCheck)
				{
					// The block start comes from the scanner after it has been rewound to the
					// block keyword, so the range covers the whole block up to its end keyword.
					scanner.SetPosition(tokenNext);

					int nBlockStart = scanner.SourceOffset;
					// Stays -1 when no END_VAR follows; the range test below then fails and -1 is
					// returned, so a new block gets appended.
					int nBlockEnd = -1;

					while (LanguageModel.TokenType.EOF != scanner.GetNext(out token))
					{
						if ((LanguageModel.TokenType.Operator == token.Type) && (LanguageModel.Operator.VarEnd == scanner.GetOperator(token)))
						{
							nBlockEnd = token.SourceOffset;
							break;
						}
					}

					// E.g. a block from 10 with END_VAR at 60: a proposed 35 is kept, while -1 or
					// 80 give 60, so the text lands just before END_VAR.
					if ((nBlockStart <= nProposedInsertOffset) && (nProposedInsertOffset <= nBlockEnd))
					{
						return nProposedInsertOffset;
					}

					return nBlockEnd;
				}
			}

			return -1;
		}

		/// <summary>
		/// The Persistent rule is tested first, so a Persistent declaration with an Unknown scope
		/// reports VarGlobalForPersistent rather than InvalidScope.
		/// </summary>
		private string CheckScope(IVarDeclaration declaration)
		{
			Debug.Assert(null != declaration);

			if (0 != (declaration.Flags & VarDeclarationFlags.Persistent)
				&& VarDeclarationScope.Global != declaration.Scope)
			{
				return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "VarGlobalForPersistent");
			}

			if (VarDeclarationScope.Unknown != declaration.Scope)
			{
				return null;
			}

			return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidScope");
		}

		/// <summary>
		/// A plain name must match as an identifier. For an IVarDeclaration3 marked Implicit,
		/// multiple underscores are allowed as well. One marked InstancePath must parse as a single
		/// operand with nothing after it, or the result is IdentifierExpected.
		/// </summary>
		private string CheckName(IVarDeclaration declaration)
		{
			Debug.Assert(null != declaration);
			LanguageModel.IScanner scanner = Core.SystemInstances.LanguageModelMgr.CreateScanner(declaration.Name, false, false, false, false);
			Debug.Assert(null != scanner);

			if (declaration is IVarDeclaration3 && (declaration as IVarDeclaration3).Implicit)
			{
				scanner.AllowMultipleUnderlines = true; // allow implicit variables
			}
			
			LanguageModel.IToken token;
			
			if (declaration is IVarDeclaration3 && (declaration as IVarDeclaration3).InstancePath)
			{
				LanguageModel.IParser parser = Core.SystemInstances.LanguageModelMgr.CreateParser(scanner);
				LanguageModel.IExpression expr = parser.ParseOperand();

				if (null != expr && LanguageModel.TokenType.EOF == scanner.GetNext(out token))
				{
					return null;
				}

				return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "IdentifierExpected");
			}
			else
			{
				if (0 <= scanner.Match(LanguageModel.TokenType.Identifier, false, out token))
				{
					return null;
				}

				return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "IdentifierExpected");
			}
		}

		/// <summary>
		/// Always null, so any type passes; CheckObject, CheckInitValue and CheckComment accept
		/// everything in the same way.
		/// </summary>
		private string CheckType(IVarDeclaration declaration)
		{
			return null;
		}

		private string CheckObject(IVarDeclaration declaration)
		{
			return null;
		}

		private string CheckInitValue(IVarDeclaration declaration)
		{
			return null;
		}

		/// <summary>
		/// An empty or blank address is accepted. Otherwise only the first token is examined and it
		/// must be a location or direct variable. An address also may not be combined with the
		/// Persistent or Retain flag.
		/// </summary>
		private string CheckAddress(IVarDeclaration declaration)
		{
			Debug.Assert(null != declaration);

			if (null != declaration.Address && 0 < declaration.Address.Trim().Length)
			{
				LanguageModel.IScanner scanner = Core.SystemInstances.LanguageModelMgr.CreateScanner(declaration.Address, false, false, false, false);
				Debug.Assert(null != scanner);

				LanguageModel.IToken token;
				scanner.GetNext(out token);

				if (LanguageModel.TokenType.LocationOrDirectVariable != token.Type && LanguageModel.TokenType.Location != token.Type)
				{
					return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DirectVariableExpected");
				}

				if (0 != (declaration.Flags & VarDeclarationFlags.Persistent) || 0 != (declaration.Flags & VarDeclarationFlags.Retain))
				{
					return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DoNotUseDirectVariablesForPersistentOrRetainVariables");
				}
			}

			return null;
		}

		private string CheckComment(IVarDeclaration declaration)
		{
			return null;
		}

		/// <summary>
		/// Persistent requires Retain: Flags of Persistent alone give the message, while Persistent
		/// with Retain give null.
		/// </summary>
		private string CheckFlags(IVarDeclaration declaration)
		{
			Debug.Assert(null != declaration);

			if (0 != (declaration.Flags & VarDeclarationFlags.Persistent) && 0 == (declaration.Flags & VarDeclarationFlags.Retain))
			{
				return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PersistentVariablesMustAlsoBeRetain");
			}

			return null;
		}

		private static string GetDeclString(IVarDeclaration declaration, bool bWithBlock, bool bIndented)
		{
			string stName = GetDeclStringName(declaration);
			string stAddress = GetDeclStringAddress(declaration);
			string stType = GetDeclStringType(declaration);
			string stInitValue = GetDeclStringInitValue(declaration);

			// Address and init value are empty strings when not set, e.g. "\tx: INT;\n" for just a
			// name and a type.
			string stDecl = String.Format("\t{0}{1}: {2}{3};\n", stName, stAddress, stType, stInitValue);

			string stPragmas = GetDeclStringPragmas(declaration);
			if (!String.IsNullOrEmpty(stPragmas))
			{
				stDecl = String.Format("{0}{1}", stPragmas, stDecl);
			}

			string stComment = GetDeclStringComment(declaration);
			if (null != stComment && 0 < stComment.Length)
			{
				stDecl = String.Format("{0}{1}", stComment, stDecl);
			}

			if (bWithBlock)
			{
				// get var start and end
				
				string stBlockStart = GetDeclStringBlockStart(declaration);
				string stBlockEnd = GetDeclStringBlockEnd(declaration);

				// The block starts with the scope's block keyword followed by " CONSTANT", " RETAIN"
				// and " PERSISTENT" as flagged, and ends with "END_VAR".
				string stBlockDecl = String.Format("\n{0}\n{1}{2}", stBlockStart, stDecl, stBlockEnd);
				if (!bIndented)
				{
					stBlockDecl = stBlockDecl.TrimStart('\t', ' ').TrimEnd('\r', '\n');
				}
				return stBlockDecl;
			}
			else
			{
				if (!bIndented)
				{
					stDecl = stDecl.TrimStart('\t', ' ').TrimEnd('\r', '\n');
				}
				return stDecl;
			}
		}

		/// <summary>
		/// Name must be non-null; surrounding whitespace is dropped.
		/// </summary>
		private static string GetDeclStringName(IVarDeclaration declaration)
		{
			Debug.Assert(null != declaration);
			Debug.Assert(null != declaration.Name);

			return declaration.Name.Trim();
		}

		private static string GetDeclStringAddress(IVarDeclaration declaration)
		{
			Debug.Assert(null != declaration);

			// A blank address adds nothing; otherwise the trimmed address follows " AT ".
			if (null != declaration.Address && 0 < declaration.Address.Trim().Length)
			{
				return String.Format(" AT {0}", declaration.Address.Trim());
			}

			return String.Empty;
		}

		/// <summary>
		/// Type must be non-null; it is written trimmed, with no validation beyond CheckType.
		/// </summary>
		private static string GetDeclStringType(IVarDeclaration declaration)
		{
			Debug.Assert(null != declaration);
			Debug.Assert(null != declaration.Type);

			return declaration.Type.Trim();
		}

		private static string GetDeclStringInitValue(IVarDeclaration declaration)
		{
			Debug.Assert(null != declaration);
			
			// A blank init value adds nothing; otherwise " := " and the trimmed value are added.
			if (null != declaration.InitValue && 0 < declaration.InitValue.Trim().Length)
			{
				return String.Format(" := {0}", declaration.InitValue.Trim());
			}

			return String.Empty;
		}

		/// <summary>
		/// A scope missing from the map, such as Unknown, throws KeyNotFoundException; on the
		/// Declare path CheckScope rejects Unknown before this point. E.g. Global with Retain and
		/// Persistent gives "VAR_GLOBAL RETAIN PERSISTENT".
		/// </summary>
		private static string GetDeclStringBlockStart(IVarDeclaration declaration)
		{
			Debug.Assert(null != declaration);

			// The scope's block keyword (the enum's names are no keywords).
			string stAttr = new Dictionary<VarDeclarationScope, string> { { VarDeclarationScope.Local, "VAR" }, { VarDeclarationScope.Input, "VAR_INPUT" },
				{ VarDeclarationScope.Output, "VAR_OUTPUT" }, { VarDeclarationScope.InOut, "VAR_IN_OUT" }, { VarDeclarationScope.Global, "VAR_GLOBAL" },
				{ VarDeclarationScope.External, "VAR_EXTERNAL" }, { VarDeclarationScope.Temp, "VAR_TEMP" }, { VarDeclarationScope.GlobalConfig, "VAR_CONFIG" },
				{ VarDeclarationScope.GlobalAccess, "VAR_ACCESS" } }[declaration.Scope];
			if (0 != (declaration.Flags & VarDeclarationFlags.Constant))
			{
				stAttr += " CONSTANT";
			}
			if (0 != (declaration.Flags & VarDeclarationFlags.Retain))
			{
				stAttr += " RETAIN";
			}
			if (0 != (declaration.Flags & VarDeclarationFlags.Persistent))
			{
				stAttr += " PERSISTENT";
			}

			return stAttr;
		}

		private static string GetDeclStringBlockEnd(IVarDeclaration declaration)
		{
			return "END_VAR";
		}

		private static string GetDeclStringPragmas(IVarDeclaration declaration)
		{
			Debug.Assert(null != declaration);

			if (declaration is IVarDeclaration2 && null != ((IVarDeclaration2)declaration).Pragmas)
			{
				string stPragmas = String.Empty;

				foreach (string stPragma in ((IVarDeclaration2)declaration).Pragmas)
				{
					stPragmas += String.Format("\t{0}\n", stPragma);
				}
				return stPragmas;
			}

			return String.Empty;
		}

		private static string GetDeclStringComment(IVarDeclaration declaration)
		{
			Debug.Assert(null != declaration);

			if (null != declaration.Comment && 0 < declaration.Comment.Trim().Length)
			{
				string stComment = declaration.Comment.Trim();
				// CRLF is replaced before lone CR, so "a\r\nb" becomes "a\nb" and not "a\n\nb",
				// and yields "\t// a\n\t// b\n"; a blank inner line becomes "\t// \n".
				stComment = stComment.Replace("\r\n", "\n");
				stComment = stComment.Replace("\r", "\n");
				string[] astComment = stComment.Split('\n');
				string stDecl = String.Empty;
				foreach (string st in astComment)
				{
					stDecl += String.Format("\t// {0}\n", st);
				}
				return stDecl;
			}

			return String.Empty;
		}

		/// <summary>
		/// Null means the check passed; any message becomes an AutoDeclareException.
		/// </summary>
		private static void ThrowIfFailed(string stMessage)
		{
			if (null != stMessage)
			{
				throw new AutoDeclareException(stMessage);
			}
		}

		#endregion // Implementation IVarDeclObject

		#region Implementation IFindReplace2

		/// <summary>
		/// Returns the whole text as one block. For each line i, PositionIds[i] and
		/// PositionOffsets[i] pair its id with its start offset, so a match offset can be turned
		/// back into a line id and in-line offset.
		/// </summary>
		public Objects.SearchableTextBlock[] GetSearchableTextBlocks()
        {	
			int nLineCount = TextDocument.LineCount; 
			Objects.SearchableTextBlock result = new Objects.SearchableTextBlock();       
			result.Text = TextDocument.Text;
			result.PositionIds = new long[nLineCount];
			result.PositionOffsets = new int[nLineCount];
			for(int i=0; i< nLineCount; i++)
			{
				result.PositionIds[i] = TextDocument.GetLineId(i);
				result.PositionOffsets[i] = TextDocument.GetLineStartOffset(i);
			}   
			return new Objects.SearchableTextBlock[] { result };
        }
        
		public Objects.SearchableTextBlock[] GetSearchableTextBlocks(long nPosition, int nLength)
        {	
			long lineid;
			short lineoffset;
			Utilities.PositionHelper.SplitPosition(nPosition, out lineid, out lineoffset);


			int line = TextDocument.FindLineById(lineid);
			if(0 > line)
				return new Objects.SearchableTextBlock[0];

			// A negative length selects the text before the position, e.g. start 10 with length -4
			// becomes start 6 and end 10.
			int startOffset = TextDocument.GetLineStartOffset(line) + lineoffset;

			if (0 > nLength)
			{
				startOffset += nLength;
				nLength = -nLength;
			}
			int endOffset = startOffset + nLength;

			StringBuilder textBuilder = new StringBuilder(TextDocument.Text);
			// Characters outside the range are set to '\0' instead of being cut, so the text keeps
			// its length and the line offsets below remain correct.
			for (int pos = 0; pos < textBuilder.Length; pos++)
			{
				if (pos < startOffset)
				{
					textBuilder[pos] = '\0';
				}
				else if (pos >= endOffset)
				{
					textBuilder[pos] = '\0';
				}
			}

			int nLineCount = TextDocument.LineCount; 
			Objects.SearchableTextBlock result = new Objects.SearchableTextBlock();       
			result.Text = textBuilder.ToString();
			result.PositionIds = new long[nLineCount];
			result.PositionOffsets = new int[nLineCount];
			for(int i=0; i< nLineCount; i++)
			{
				result.PositionIds[i] = TextDocument.GetLineId(i);
				result.PositionOffsets[i] = TextDocument.GetLineStartOffset(i);
			}   
			return new Objects.SearchableTextBlock[] { result };
        }
        
		/// <summary>
		/// Works on the absolute offset of line start plus in-line offset; an unknown line id
		/// leaves the text unchanged.
		/// </summary>
		public void Replace(long nPosition, int nLength, string stReplacement)
        {
			long lineid;
			short lineoffset;
			Utilities.PositionHelper.SplitPosition(nPosition, out lineid, out lineoffset);


			int line = TextDocument.FindLineById(lineid);
			if(0 <= line)
			{
				int offset = TextDocument.GetLineStartOffset(line) + lineoffset;
				TextDocument.Remove(offset, nLength);
				TextDocument.Insert(offset, stReplacement);
			}
        }

		#endregion // Implementation IFindReplace2

		#region Implementation IVarDeclObject2

		/// <summary>
		/// True when a declaration of that name was found and removed.
		/// </summary>
		public bool RemoveDeclaration(string stIdentifier)
		{
			return -1 != RemoveDeclarationInternal(stIdentifier);
		}

		/// <summary>
		/// Returns the offset where a replacement belongs, or -1 when nothing was removed. The
		/// whole text is tokenized up front so the code can step both backwards and forwards from
		/// the name.
		/// </summary>
		private int RemoveDeclarationInternal(string stIdentifier)
		{
			LanguageModel.IScanner scanner = Core.SystemInstances.LanguageModelMgr.CreateScanner(TextDocument.Text, true, false, false, false);

			List<LanguageModel.IToken> tokens = new List<LanguageModel.IToken>();
			LanguageModel.IToken token;
			while (LanguageModel.TokenType.EOF != scanner.GetNext(out token))
			{
				tokens.Add(token);
			}

			int iIdToken = -1;
			// The first identifier that equals the name, ignoring case, and is followed by a
			// colon, AT or comma is taken as the declaration; a use of the name elsewhere is not
			// followed by these operators. The loop stops one token early so i + 1 is always
			// valid.
			for (int i = 0, count = tokens.Count; i < count - 1; i++)
			{
				if (LanguageModel.TokenType.Identifier == tokens[i].Type
					&& String.Equals(scanner.GetIdentifier(tokens[i]), stIdentifier, StringComparison.OrdinalIgnoreCase)
					&& LanguageModel.TokenType.Operator == tokens[i + 1].Type)
				{
					if (LanguageModel.Operator.Colon == scanner.GetOperator(tokens[i + 1])
						|| LanguageModel.Operator.VarAt == scanner.GetOperator(tokens[i + 1])
						|| LanguageModel.Operator.Comma == scanner.GetOperator(tokens[i + 1]))
					{
						iIdToken = i;
						break;
					}
				}
			}
			if (0 > iIdToken)
			{
				// not found
				return -1;
			}

			bool bFirst = false;
			int nBlockStart = -1;
			// Walks back from the name. A comma marks a statement shared with other names. The
			// first other operator, such as the previous semicolon or the block keyword, ends the
			// walk. The statement starts after that operator, or past the line break that follows
			// it on the same line.
			for (int i = iIdToken; i >= 0; i--)
			{
				if (LanguageModel.TokenType.Operator == tokens[i].Type)
				{
					if (LanguageModel.Operator.Comma == scanner.GetOperator(tokens[i]))
					{
						bFirst = true;
					}
					else
					{
						if (i + 2 < tokens.Count && LanguageModel.TokenType.NewLine == tokens[i + 1].Type && tokens[i].SourceLine == tokens[i + 1].SourceLine)
						{
							nBlockStart = tokens[i + 2].SourceOffset;
							break;
						}
						else if (i + 1 >= tokens.Count)
						{
							break;
						}
						else
						{
							nBlockStart = tokens[i + 1].SourceOffset; // block not empty...
							break;
						}
					}
				}
			}
			if (0 > nBlockStart)
			{
				// could not find block start
				return -1;
			}

			int nBlockEnd = -1;
			bool bComma = false;
			// Walks forward to the semicolon. A comma before the colon or AT also marks a shared
			// statement, while commas after it are skipped. The end includes the semicolon's line
			// break when that is on the same line, so the whole line goes.
			for (int i = iIdToken; i < tokens.Count; i++)
			{
				if (LanguageModel.TokenType.Operator == tokens[i].Type)
				{
					switch (scanner.GetOperator(tokens[i]))
					{
						case LanguageModel.Operator.Comma:
							if (bComma)
							{
								continue;
							}
							else
							{
								bFirst = true;
								continue;
							}

						case LanguageModel.Operator.Colon:
						case LanguageModel.Operator.VarAt:
							bComma = true;
							continue;

						case LanguageModel.Operator.Semicolon:
							break;

						default:
							continue;
					}

					if (i + 1 < tokens.Count && LanguageModel.TokenType.NewLine == tokens[i + 1].Type && tokens[i].SourceLine == tokens[i + 1].SourceLine)
					{
					    nBlockEnd = tokens[i + 1].SourceOffset + tokens[i + 1].Length;
					}
					else
					{
						nBlockEnd = tokens[i].SourceOffset + tokens[i].Length;
					}
				}

				if (0 <= nBlockEnd)
				{
					// found end

					break;
				}
			}

			if (0 > nBlockEnd)
			{
				// could not find block end
				return -1;
			}

			// For a shared statement only the name and a directly following comma are cut, e.g.
			// "a" and "," from "a, b : INT;"; the last name goes with the comma before it, e.g.
			// "," and "b". The returned offset is the statement start, which lies before the cut
			// and so stays valid.
			if (bFirst)
			{
				// The statement start lies before the cut, so it stays valid after the removal and
				// is returned as the insert offset.
				int nNewInsertOffset = nBlockStart;

				nBlockStart = tokens[iIdToken].SourceOffset;

				if (iIdToken + 1 < tokens.Count && LanguageModel.TokenType.Operator == tokens[iIdToken + 1].Type
					&& LanguageModel.Operator.Comma == scanner.GetOperator(tokens[iIdToken + 1]))
				{
					nBlockEnd = tokens[iIdToken + 1].SourceOffset + tokens[iIdToken + 1].Length;
				}
				else
				{
					nBlockEnd = nBlockStart + tokens[iIdToken].Length;
					int iComma = iIdToken - 1;
					// Reached only when the name has no comma after it, which here means it is the
					// last name of a shared statement, so a comma lies before it and the walk back
					// stops there.
					while (LanguageModel.TokenType.Operator != tokens[iComma].Type)
					{
						iComma--;
					}
					nBlockStart = tokens[iComma].SourceOffset;
				}
				TextDocument.Remove(nBlockStart, nBlockEnd - nBlockStart);

				return nNewInsertOffset;
			}
			else // !bFirst
			{
				// A statement with a single name is removed as a whole; its former start is where
				// the following text now begins.
				TextDocument.Remove(nBlockStart, nBlockEnd - nBlockStart);

               	return nBlockStart;
			}
		}

		public bool ReplaceDeclaration(string stIdentifier, IVarDeclaration declaration)
		{
			// The new declaration is checked before the old one is removed, so a failed check
			// leaves the old declaration in place.
			if (null == declaration)
			{
				throw new ArgumentNullException("declaration");
			}
			// The ?? chain returns the first failing message in the same order DeclareInternal
			// uses, which runs the checks again afterwards.
			ThrowIfFailed(CheckScope(declaration) ?? CheckName(declaration) ?? CheckType(declaration)
				?? CheckObject(declaration) ?? CheckInitValue(declaration) ?? CheckAddress(declaration));
			// An unknown name returns false with the document unchanged.
			int nPos = RemoveDeclarationInternal(stIdentifier);
			if (0 > nPos)
			{
				return false;
			}

			// The removed position is used only if it lies inside a block matching the new scope
			// and flags. Otherwise the declaration goes to that block's end or into a new block.
			// In every case it is written without the leading tab and trailing line break.
			DeclareInternal(declaration, nPos);

			return true;
		}

		#endregion // Implementation IVarDeclObject2

		#region Implementation IGenericInterfaceExtensionProvider

		/// <summary>
		/// This method and the two below forward to the base provider made in the constructor and
		/// throw NotImplementedException when it could not be created.
		/// </summary>
		public void RaiseEvent(string stEvent, XmlDocument eventData) 
		{
			// default behavior, if the object implements IGenericInterfaceExtensionProvider
			if (null != _baseGenericInterfaceExtensionProvider)
			{
				_baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
			}
			else
			{
				throw new NotImplementedException();
			}
		}

		public void AttachToEvent(string stEvent, Core.GenericEventDelegate callback) 
		{
			// default behavior, if the object implements IGenericInterfaceExtensionProvider
			if (null != _baseGenericInterfaceExtensionProvider)
			{
				_baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
			}
			else
			{
				throw new NotImplementedException();
			}
		}

		public void DetachFromEvent(string stEvent, Core.GenericEventDelegate callback) 
		{
			// default behavior, if the object implements IGenericInterfaceExtensionProvider
			if (null != _baseGenericInterfaceExtensionProvider)
			{
				_baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
			}
			else
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Only "GetSearchableTextBlocks" is reported, matching the single case CallFunction
		/// handles; the name is compared case-sensitively.
		/// </summary>
		public bool IsFunctionAvailable(string stFunction) 
		{
			if (null == stFunction)
			{
				throw new ArgumentNullException("stFunction");
			}

			switch (stFunction)
			{
				case "GetSearchableTextBlocks":
					return true;
			}

			return false;
		}

		/// <summary>
		/// Reads nPosition and nLength from the root's child elements of those names; a missing
		/// element or a non-numeric value throws. The answer is an Output root with one
		/// SearchableTextBlock element per block, holding Text, PositionIds with PositionId items
		/// and PositionOffsets with PositionOffset items. An unknown function name returns only the
		/// empty Output root.
		/// </summary>
		public XmlDocument CallFunction(string stFunction, XmlDocument functionData) 
		{
			if (null == stFunction)
			{
				throw new ArgumentNullException("stFunction");
			}
			if (null == functionData)
			{
				throw new ArgumentNullException("functionData");
			}

			XmlDocument result = new XmlDocument();
			result.AppendChild(result.CreateElement("Output"));

			switch (stFunction)
			{
				case "GetSearchableTextBlocks":
				{
					long nPosition = Int64.Parse(functionData.DocumentElement["nPosition"].InnerText);
					int nLength = Int32.Parse(functionData.DocumentElement["nLength"].InnerText);

					Objects.SearchableTextBlock[] aResult = GetSearchableTextBlocks(nPosition, nLength);

					if (null != aResult)
					{
						foreach (Objects.SearchableTextBlock aBlock in aResult)
						{
							XmlElement xmlBlock = result.CreateElement("SearchableTextBlock");
							result.DocumentElement.AppendChild(xmlBlock);

							if (null != aBlock.Text)
							{
								XmlElement xmlText = result.CreateElement("Text");
								xmlBlock.AppendChild(xmlText);

								xmlText.InnerText = aBlock.Text;
							}

							if (null != aBlock.PositionIds)
							{
								XmlElement xmlPositionIds = result.CreateElement("PositionIds");
								xmlBlock.AppendChild(xmlPositionIds);

								foreach (long nId in aBlock.PositionIds)
								{
									XmlElement xmlId = result.CreateElement("PositionId");
									xmlPositionIds.AppendChild(xmlId);

									xmlId.InnerText = nId.ToString();
								}
							}

							if (null != aBlock.PositionOffsets)
							{
								XmlElement xmlPositionOffsets = result.CreateElement("PositionOffsets");
								xmlBlock.AppendChild(xmlPositionOffsets);

								foreach (int nOffset in aBlock.PositionOffsets)
								{
									XmlElement xmlOffset = result.CreateElement("PositionOffset");
									xmlPositionOffsets.AppendChild(xmlOffset);

									xmlOffset.InnerText = nOffset.ToString();
								}
							}
						}
					}

					break;
				}
			}

			return result;
		}

		#endregion // Implementation IGenericInterfaceExtensionProvider

		#region Implementation ISupportRefactoring

		/// <summary>
		/// True for IRefactoringRenameOperation and any type assignable to it; no other refactoring
		/// is offered.
		/// </summary>
		public bool Supports(Type operation)
        {
            return typeof(Refactoring.IRefactoringRenameOperation).IsAssignableFrom(operation);
        }

        /// <summary>
        /// Only cross references with Write or Execute access are passed on. They are combined with
        /// the event's first operation, and First throws when the event has none. The filtered
        /// collection is then renamed within this object's text document.
        /// </summary>
        public bool Perform(Refactoring.RefactoringExecutionPerformerEventArgs refactoringEvent, Refactoring.ICrossRefCollection crossReferences)
        {
            // build new collection of cross refs to be renamed and replaced
            Refactoring.ICrossRefCollection collection = RefactoringHelper.CreateCrossRefCollection(
                                                                                crossReferences.Where(delegate(LanguageModelUtilities.ICrossReferenceNode p) 
                                                                                                            { return (p.AccessInfo.Access == LanguageModel.AccessFlag.Write || 
                                                                                                                p.AccessInfo.Access == LanguageModel.AccessFlag.Execute); } ),
                                                                                refactoringEvent.Operation.First());

            return RefactoringHelper.PerformRenameInText(collection, this, _textDocument);
        }

		#endregion // Implementation ISupportRefactoring
	}
}
