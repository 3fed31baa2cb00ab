/*
 * Returns the text document behind a POU's declaration part when the POU's Interface is a textual
 * variable declaration object; any other object or declaration kind raises ArgumentException.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.POUObject;

namespace PELTELOR.ElreVia.POUEditor
{
	class POUTextDocumentProvider : ITextDocumentProvider
	{
		public ITextDocument GetTextDocument(IObject obj)
		{
			var pou = obj as IPOUObject;
			if ( pou != null )
			{
				var textVarDocl = pou.Interface as PELTELOR.ElreVia.VarDeclObject.ITextVarDeclObject;
				if ( textVarDocl != null )
					return textVarDocl.TextDocument;
			}

			throw new ArgumentException("Wrong type.");
		}
	}
}
