using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.TextDocument;

namespace PELTELOR.ElreVia.STEditor
{
	/// <summary>
	/// Gives the ST body of a transition.
	/// </summary>
	class STTransitionTextDocumentProvider : ITextDocumentProvider
	{
		/// <summary>
		/// Anything else, including null, throws ArgumentException.
		/// </summary>
		public ITextDocument GetTextDocument(IObject obj)
		{
			var owner = obj as TransitionObject.ITransitionObject;
			if ( owner != null )
			{
				var stImplementation = owner.Implementation as ISTImplementationObject;
				if ( stImplementation != null )
					return stImplementation.TextDocument;
			}

			throw new ArgumentException("Wrong type.");
		}
	}
}
