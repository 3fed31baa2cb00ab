/*
 * Registers an editor view for data types, interfaces and interface methods. AcceptsObjectType
 * picks those objects by type. Create builds a SwitchableDeclarationEditor that uses one shared
 * text document provider and the DUT declaration context. The name, description and icons come
 * from the engine's resource manager, and the nested provider maps each accepted object to the
 * text document of its declaration.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DUTObject;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.InterfaceObject;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.TabularDeclarationEditor
{
	/// <summary>
	/// Opens a data type (DUT), an interface or a method of an interface in the declaration
	/// editor, which edits it alone: the declaration is all there is of them.
	/// </summary>
	[TypeGuid("{7C1E5A3B-2D94-4F60-8B1A-93E4C0D5F2A7}")]
	public class DUTEditorViewFactory : IModelessEditorViewFactory
	{
		/// <summary>
		/// One provider with no fields serves every editor this factory creates.
		/// </summary>
		private static readonly ITextDocumentProvider TEXT_DOCUMENT_PROVIDER = new DUTTextDocumentProvider();

		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			// Only the main object type decides; the embedded types are ignored. A type derived
			// from any of the three interfaces also matches.
			return typeof(IDUTObject).IsAssignableFrom(objectType) || typeof(IInterfaceObject).IsAssignableFrom(objectType) || typeof(IInterfaceMethodObject).IsAssignableFrom(objectType);
		}

		public IEditorView Create()
		{
			SwitchableDeclarationEditor editor = new SwitchableDeclarationEditor();
			// The new editor is passed to its own Initialize as the editor argument.
			editor.Initialize(editor, SmallIcon, LargeIcon, TEXT_DOCUMENT_PROVIDER, UnresolvedDeclarationContext.DUT);
			return editor;
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DUTEditorViewFactory_Name"); }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DUTEditorViewFactory_Description"); }
		}

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.IECTextEditor.Resources.TextEditor.ico"); }
		}

		public Icon LargeIcon
		{
			// The large icon is the same resource as the small one.
			get { return SmallIcon; }
		}

		/// <summary>The text of the declaration; other objects throw ArgumentException.</summary>
		private class DUTTextDocumentProvider : ITextDocumentProvider
		{
			public ITextDocument GetTextDocument(IObject obj)
			{
				// An object of none of the three types leaves varDecl null, so the check below
				// throws; so does a declaration that isn't a text declaration.
				IVarDeclObject varDecl = obj is IDUTObject ? ((IDUTObject)obj).Interface : obj is IInterfaceObject ? ((IInterfaceObject)obj).Interface : obj is IInterfaceMethodObject ? ((IInterfaceMethodObject)obj).Interface : null;
				ITextVarDeclObject declaration = varDecl as ITextVarDeclObject;
				if (declaration == null)
					throw new ArgumentException("Wrong type.");
				return declaration.TextDocument;
			}
		}
	}
}
