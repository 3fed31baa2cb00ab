/*
 * Holds the structured text source of an implementation object in a text document and answers the
 * host's search, replace, snippet, event and refactoring requests against it. Positions passed in
 * pack a line id and a column offset. Each method splits them with PositionHelper, maps the id to
 * a line index with FindLineById, and turns that index into a document offset with
 * GetLineStartOffset. The text document is created in the constructor, and the merger and comparer
 * reach it through TextDocument. Event calls are forwarded to a provider created in the
 * constructor, and CallFunction exposes the ranged search through XML.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.STSnippetProvider;
using PELTELOR.ElreVia.Core;
using System.Xml;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace PELTELOR.ElreVia.STObject
{
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{3B83B776-FB25-43b8-99F2-3C507C9143FC}")]
	public class STImplementationObject : GenericObject2, ISTImplementationObject
	{
		/// <summary>
		/// Resolved on first access to RefactoringHelper, so creating an object does not ask for
		/// the refactoring service; only Perform uses it.
		/// </summary>
		private static readonly Lazy<IRefactoringService> s_RefactoringService = new Lazy<IRefactoringService>(
			() => (IRefactoringService)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IRefactoringService).ToString()));
		private static IRefactoringHelper RefactoringHelper { get { return s_RefactoringService.Value.Helper; } }

		/// <summary>
		/// The single text document holding all source text, assigned only in the constructor, so
		/// every accessor here works on the same instance.
		/// </summary>
		[PELTELOR.ElreVia.Core.Objects.DefaultSerializationAttribute("TextDocument")]
		[DefaultDuplication(DuplicationMethod.ReferenceReference)]
		[PELTELOR.ElreVia.Core.Objects.StorageVersion("3.3.0.0")]
		private PELTELOR.ElreVia.TextDocument.ITextDocument _textDocument;

		#region constructor

		public STImplementationObject()
		{
			// textdocument ist always available
			_textDocument = (ITextDocument)ComponentManager.Singleton.CreateInstance(GUID_TEXTDOCUMENT);
			System.Diagnostics.Debug.Assert(_textDocument != null);

			// Creation of the event provider may fail; the exception is swallowed and the field
			// stays null, after which RaiseEvent, AttachToEvent and DetachFromEvent throw
			// NotImplementedException.
			try
			{
				_baseGenericInterfaceExtensionProvider = (IGenericInterfaceExtensionProvider)ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
            }
            catch
            {
                // do nothing
            }
		}

		#endregion

		#region ILanguageModelSnippetProvider Members

		private IObject _ownerObject;

		public IObject OwnerObject
		{
			get { return _ownerObject; }
			// Hands the owner's unique id generator to the text document; assigning null only
			// clears the field and leaves the generator already set on the document.
			set 
			{ 
				_ownerObject = value;
				if (_ownerObject != null)
				{
					_textDocument.SetUniqueIdGenerator(_ownerObject.UniqueIdGenerator);
				}
			}
		}

		private static readonly Guid GUID_STSNIPPETPROVIDER = new Guid("{A74FEBE2-C68C-48be-868E-A2DBD099AD27}");

		/// <summary>
		/// Always returns null, so no declaration snippet is provided.
		/// </summary>
		public string GetDeclarationSnippet()
		{
			return null;
		}


        public string GetImplementationSnippet()
        {
            // The snippet provider builds the snippet from the current document text with a
            // scanner created over an empty string.
            IScanner pScanner = SystemInstances.LanguageModelMgr.CreateScanner(String.Empty, true, true, true, true);
            Debug.Assert(pScanner != null);

            // creates the standard snippets
            ISTSnippetProvider pSnippetProvider = (ISTSnippetProvider)ComponentManager.Singleton.CreateInstance(GUID_STSNIPPETPROVIDER);
            Debug.Assert(pSnippetProvider != null);
            string stSnippet = pSnippetProvider.GetLanguageModelSnippet(_textDocument, pScanner);

			var compilerVersionManager = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
			if (compilerVersionManager.CompilerVersionToUse() >= new System.Version(3, 3, 0, 10))
			{
				return "{ST_IMPLEMENTATION}\r\n" + stSnippet;
			}
			else
			{
				return stSnippet;
			}
		}
		#endregion


		#region ISTImplementationObject Members

		public ITextDocument TextDocument
		{
			get { return _textDocument; }
		}

		#endregion

		#region IFindReplace Members
		private static readonly Guid GUID_TEXTDOCUMENT = new Guid("{F3878285-8E4F-490b-BB1B-9ACBB7EB04DB}");

		/// <summary>
		/// Formats a position as a 1-based line and column through the localized Position resource;
		/// for example, line index 0 and offset 4 give 1 and 5. Returns null when the line id is
		/// not in the document.
		/// </summary>
		public string GetPositionText(long nPosition)
		{
			Debug.Assert(_textDocument != null);

			long nLine;
			short nOffset;
			PositionHelper.SplitPosition(nPosition, out nLine, out nOffset);
			int nIndex = _textDocument.FindLineById(nLine);
			if (nIndex >= 0)
			{
				string stLabel = SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.STObject.Strings), "Position");
				return String.Format(stLabel, nIndex + 1, nOffset + 1);
			}
			return null;
		}

		/// <summary>
		/// Returns the text at a position and may rewrite nPosition and nLength to match what was
		/// returned. With nLength 0 and bWord it returns the word around the offset, with nLength 0
		/// otherwise the whole line from offset 0, and with a nonzero length that span. Null comes
		/// back for an unknown line id or any exception.
		/// </summary>
		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			long nLine;
			short nOffset;
			PositionHelper.SplitPosition(nPosition, out nLine, out nOffset);

			Debug.Assert(_textDocument != null);

			// get line from the file that contains the found object
			int nIndex = _textDocument.FindLineById(nLine);
			if (nIndex < 0)
				return null;

			try
			{
				// no length, eg cursor in word
				if (nLength == 0)
				{
					if (bWord)
					{
						string line = _textDocument.GetLineText(nIndex);
						int nStart = TextUtilities.FindWordStart(line, nOffset, null);
						int nEnd = TextUtilities.FindWordEnd(line, nOffset, null);

						// Update the position and else navigate and select the text from the textpoints that contains the findhit.
						nPosition = PositionHelper.CombinePosition(nLine, unchecked((short)nStart));
						nLength = nEnd - nStart;
						return line.Substring(nStart, nLength);
					}

					// complete line
					nPosition = PositionHelper.CombinePosition(nLine, unchecked((short)(0)));
					nLength = _textDocument.GetLineLength(nIndex);
					return _textDocument.GetLineText(nIndex);
				}
				else
				{
					// selected string
					int nStartOffset = _textDocument.GetLineStartOffset(nIndex) + nOffset;
					int nCount = nLength;
					if (nCount < 0)
					{
						nStartOffset += nCount;
						nCount = -nCount;
					}

					return _textDocument.GetText(nStartOffset, nCount);
				}
			}
			catch
			{
				// ignore
				return null;
			}
		}

		#endregion

		#region ISearchableObject Members

		/// <summary>
		/// Returns the whole text as one block, with each line's id and start offset in matching
		/// arrays so a hit offset can be mapped back to a line id and column.
		/// </summary>
		public SearchableTextBlock[] GetSearchableTextBlocks()
		{
			// all lines
			int nLineCount = TextDocument.LineCount;

			SearchableTextBlock cBlock = new SearchableTextBlock();
			cBlock.Text = TextDocument.Text;
			cBlock.PositionIds = new long[nLineCount];
			cBlock.PositionOffsets = new int[nLineCount];
			for (int nIndex = 0; nIndex < nLineCount; nIndex++)
			{
				cBlock.PositionIds[nIndex] = TextDocument.GetLineId(nIndex);
				cBlock.PositionOffsets[nIndex] = TextDocument.GetLineStartOffset(nIndex);
			}

			return new SearchableTextBlock[] { cBlock };
		}

		public SearchableTextBlock[] GetSearchableTextBlocks(long nPosition, int nLength)
		{
			// get line 
			long nLine;
			short nOffset;
			PositionHelper.SplitPosition(nPosition, out nLine, out nOffset);

			// get line from the file that contains the found object
			int nLineIndex = TextDocument.FindLineById(nLine);
			if (nLineIndex < 0)
				return new SearchableTextBlock[0];

			int nStartOffset = TextDocument.GetLineStartOffset(nLineIndex) + nOffset;
			// A negative length is turned around as in GetContentString, so the range always runs
			// forward from nStartOffset.
			if (nLength < 0)
			{
				nStartOffset += nLength;
				nLength = -nLength;
			}
			int nEndOffset = nStartOffset + nLength;

			// Characters outside the range are replaced by '\0' rather than removed, so the text
			// keeps its length and the line offsets below stay valid; for example, "abcdef" with
			// start 2 and length 3 becomes \0\0cde\0.
			LStringBuilder builder = new LStringBuilder(TextDocument.Text);
			for (int i = 0; i < builder.Length; i++)
			{
				// erase text that comes before 
				if (i < nStartOffset)
					builder[i] = '\0';
				// erase text that comes after 
				else if (i >= nEndOffset)
					builder[i] = '\0';
			}

			// all lines
			int nLineCount = TextDocument.LineCount;

			SearchableTextBlock cBlock = new SearchableTextBlock();
			cBlock.Text = builder.ToString();
			cBlock.PositionIds = new long[nLineCount];
			cBlock.PositionOffsets = new int[nLineCount];
			for (int nIndex = 0; nIndex < nLineCount; nIndex++)
			{
				cBlock.PositionIds[nIndex] = TextDocument.GetLineId(nIndex);
				cBlock.PositionOffsets[nIndex] = TextDocument.GetLineStartOffset(nIndex);
			}

			return new SearchableTextBlock[] { cBlock };
		}

		/// <summary>
		/// Removes nLength characters at the position and inserts the replacement at the same
		/// offset; an unknown line id leaves the document untouched.
		/// </summary>
		public void Replace(long nPosition, int nLength, string stReplacement)
		{
			// get line 
			long nLine;
			short nOffset;
			PositionHelper.SplitPosition(nPosition, out nLine, out nOffset);

			// get line from the file that contains the found object
			int nLineIndex = TextDocument.FindLineById(nLine);
			if (nLineIndex >= 0)
			{
				int nStartOffset = TextDocument.GetLineStartOffset(nLineIndex) + nOffset;
				TextDocument.Remove(nStartOffset, nLength);
				TextDocument.Insert(nStartOffset, stReplacement);
			}
		}
		#endregion

		#region <<Generic Support>>

		#region IGenericInterfaceExtensionProvider
		private static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");

		private PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;
		/// <summary>
		/// The three event methods only forward to the provider created in the constructor.
		/// </summary>
		public void RaiseEvent(string stEvent, System.Xml.XmlDocument eventData)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
			{
				_baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
			}
			else
			{
				throw new System.NotImplementedException();
			}
		}

		public void AttachToEvent(string stEvent, PELTELOR.ElreVia.Core.GenericEventDelegate callback)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
			{
				_baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
			}
			else
			{
				throw new System.NotImplementedException();
			}
		}

		public void DetachFromEvent(string stEvent, PELTELOR.ElreVia.Core.GenericEventDelegate callback)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
			{
				_baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
			}
			else
			{
				throw new System.NotImplementedException();
			}
            }
		#endregion

		#region IGenericInterfaceProvider

		/// <summary>
		/// Only GetSearchableTextBlocks is reported as available, which is the one case
		/// CallFunction handles.
		/// </summary>
		public bool IsFunctionAvailable(string stFunction)
		{
			if (stFunction == null)
				throw new ArgumentNullException("stFunction");

			switch (stFunction)
			{
				case "GetSearchableTextBlocks":
					// this interface methods are supported
					return true;
			}
			// this interface methods are not supported
			return false;
		}

		/// <summary>
		/// Expects the root of functionData to have nPosition and nLength child elements holding
		/// numbers, which are parsed with long.Parse and int.Parse. The result is an Output root
		/// with one SearchableTextBlock element per block, each holding Text,
		/// PositionIds/PositionId and PositionOffsets/PositionOffset children in array order. Any
		/// other function name returns the empty Output root.
		/// </summary>
		public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
		{
			if (stFunction == null)
				throw new ArgumentNullException("stFunction");
			if (functionData == null)
				throw new ArgumentNullException("functionData");

			XmlDocument outputData = new XmlDocument();
			outputData.AppendChild(outputData.CreateElement("Output"));

			switch (stFunction)
			{
				case "GetSearchableTextBlocks":
					{
						// call method
						long nPosition = long.Parse(functionData.DocumentElement["nPosition"].InnerText);
						int nLength = int.Parse(functionData.DocumentElement["nLength"].InnerText);
						SearchableTextBlock[] blocks = GetSearchableTextBlocks(nPosition, nLength);

						// convert outputdata
						if (blocks != null)
						{
							foreach (SearchableTextBlock block in blocks)
							{
								XmlElement blockElement = outputData.CreateElement("SearchableTextBlock");
								outputData.DocumentElement.AppendChild(blockElement);

								// Text
								if (block.Text != null)
								{
									XmlElement textElement = outputData.CreateElement("Text");
									blockElement.AppendChild(textElement);

									textElement.InnerText = block.Text;
								}

								// PositionIds
								if (block.PositionIds != null)
								{
									XmlElement positionIdsElement = outputData.CreateElement("PositionIds");
									blockElement.AppendChild(positionIdsElement);

									foreach (long nId in block.PositionIds)
									{
										XmlElement positionIdElement = outputData.CreateElement("PositionId");
										positionIdsElement.AppendChild(positionIdElement);

										positionIdElement.InnerText = nId.ToString();
									}
								}

								if (block.PositionOffsets != null)
								{
									XmlElement positionOffsetsElement = outputData.CreateElement("PositionOffsets");
									blockElement.AppendChild(positionOffsetsElement);

									foreach (int nOffset in block.PositionOffsets)
									{
										XmlElement positionOffsetElement = outputData.CreateElement("PositionOffset");
										positionOffsetsElement.AppendChild(positionOffsetElement);

										positionOffsetElement.InnerText = nOffset.ToString();
									}
								}
							}
						}
						break;
					}
				}

			// return outputData
			return outputData;
		}

		#endregion
		#endregion

		#region ISupportRefactoring
		private static readonly Guid GUID_TEXTCHANGESERVICE = new Guid("{D0EE6BD1-6566-452A-8E43-5D4170D7014F}");
		/// <summary>
		/// Reports support only for rename operations, which Perform carries out.
		/// </summary>
		public bool Supports(Type operation) {
			if (typeof(IRefactoringRenameOperation).IsAssignableFrom(operation))
				return true;
			return false;
		}
		/// <summary>
		/// Drops cross references whose access is Modify, wraps the rest in a collection tied to
		/// the first operation in args, and lets the helper rename the matching identifiers
		/// directly in this object's text document.
		/// </summary>
		public bool Perform(RefactoringExecutionPerformerEventArgs args, ICrossRefCollection crossReferences) {
			var filteredReferences = RefactoringHelper.CreateCrossRefCollection(crossReferences.
				// sort out CrossReferenceType.Modify (see 20983: ST useless rename operation for parameter 'counter' in FOR-statement)
				Where(p=>p.AccessInfo.Access!=PELTELOR.ElreVia.Core.LanguageModel.AccessFlag.Modify)
				, args.Operation[0]);
			return RefactoringHelper.PerformRenameInText(filteredReferences, this, _textDocument);
		}
		#endregion
	}
}
