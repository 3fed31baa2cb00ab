/*
 * MethodEditor passes a DeclarationProvider to SubEditorHost, so the declaration text is shown
 * above. It gives the host the method's implementation through GetImplementation.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.STEditor;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.MethodEditor
{
	/// <summary>
	/// The editor of a method: its declaration above, the sub editor of its implementation below.
	/// </summary>
	public interface IMethodEditor : IEditorView
	{
		void Initialize(IEditorView implementationEditorView);
	}

	/// <summary>
	/// Same value as Common.GUID_METHODEDITOR.
	/// </summary>
	[TypeGuid("{4B0E7C52-6E0A-4F2B-9B1D-2D7C5A3E8F11}")]
	public class MethodEditor : SubEditorHost, IMethodEditor
	{
		public MethodEditor()
			: base(new DeclarationProvider())
		{
		}

		protected override ImplementationObject.IImplementationObject GetImplementation()
		{
			// The cast assumes the edited object is a method; any other object throws
			// InvalidCastException.
			return ((IMethodObject)GetObjectToRead().Object).Implementation;
		}

		/// <summary>Gives the declaration of a method.</summary>
		class DeclarationProvider : ITextDocumentProvider
		{
			public ITextDocument GetTextDocument(IObject obj)
			{
				IMethodObject method = obj as IMethodObject;
				// Only a text declaration can be shown; a method with any other kind of interface
				// throws just as a wrong object type does.
				if (method != null && method.Interface is ITextVarDeclObject)
					return ((ITextVarDeclObject)method.Interface).TextDocument;
				throw new ArgumentException("Wrong type.");
			}
		}
	}
}
