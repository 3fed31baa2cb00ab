using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.PropertyEditor
{
	/// <summary>
	/// Gives the declaration of a property accessor.
	/// </summary>
	class AccessorTextDocumentProvider : ITextDocumentProvider
	{
		/// <summary>
		/// Only an accessor whose interface is a text declaration yields a document; anything else,
		/// including null, throws ArgumentException.
		/// </summary>
		public ITextDocument GetTextDocument(IObject obj)
		{
			var accessor = obj as IPropertyAccessorObject;
			if ( accessor != null )
			{
				var textVarDecl = accessor.Interface as ITextVarDeclObject;
				if ( textVarDecl != null )
					return textVarDecl.TextDocument;
			}

			throw new ArgumentException("Wrong type.");
		}
	}
}
