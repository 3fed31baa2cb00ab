using System;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.GVLEditor
{
	/// <summary>
	/// <see cref="ITextDocumentProvider"/> for the GVLEditor.
	/// Returns the <see cref="VarDeclObject.ITextVarDeclObject.TextDocument"/> property of the <see cref="GVLObject.IGVLObject.Interface"/> as 
	/// the text document.
	/// </summary>
	class GVLTextDocumentProvider : ITextDocumentProvider
	{

		/// <summary>
		/// Throws ArgumentException for any object that is not a GVL or whose interface has no text
		/// declaration. Null input also throws.
		/// </summary>
		public ITextDocument GetTextDocument(IObject obj) 
		{
			IGVLObject gVLObject = obj as IGVLObject;
			if(gVLObject != null)
			{
				ITextVarDeclObject textVarDecObj = gVLObject.Interface as ITextVarDeclObject;
				if(textVarDecObj != null)
					return textVarDecObj.TextDocument;
			}
			throw new ArgumentException("Wrong type.");
		}
	}
}
