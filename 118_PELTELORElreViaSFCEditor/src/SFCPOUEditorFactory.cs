/*
 * Registers an editor factory that accepts a POU whose embedded objects are a declaration part and
 * an SFC body. It builds the editor by creating the host POU editor through the component manager
 * and nesting an SFCEditor in it. That SFCEditor is given a shared provider that pulls the SFC
 * body out of the POU object.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.POUEditor;
using PELTELOR.ElreVia.SFCObject;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// Creates the SFC editor for a program unit whose embedded objects are a declaration part and an
	/// SFC implementation, placed into the POU editor below the declarations.
	/// </summary>
	[TypeGuid("{DF4B53AC-04A0-45FA-A559-FD30077003C9}")]
	public class SFCPOUEditorFactory : IModelessEditorViewFactory
	{
		/// <summary>
		/// Gives the SFC body of a POU.
		/// </summary>
		private class POUImplementationProvider : ISFCImplementationObjectProvider
		{
			public ISFCImplementationObject GetSFCImplementationObject(IObject obj)
			{
				POUObject.IPOUObject owner = obj as POUObject.IPOUObject;
				if (owner != null)
				{
					ISFCImplementationObject sfcImplementation = owner.Implementation as ISFCImplementationObject;
					if (sfcImplementation != null)
						return sfcImplementation;
				}
				// The exception is thrown both when obj is not a POU and when the POU's
				// implementation is not an SFC body.
				throw new ArgumentException("Wrong type.");
			}
		}

		/// <summary>
		/// The provider holds no state, so one static instance is shared by every editor created
		/// here.
		/// </summary>
		private static readonly ISFCImplementationObjectProvider IMPLEMENTATION_PROVIDER = new POUImplementationProvider();

		public bool AcceptsObjectType(Type objectItfType, Type[] embeddedObjectItfTypes)
		{
			// Order matters: index 0 must be the declaration part and index 1 the SFC body. A null
			// array or any other length is rejected.
			return typeof(POUObject.IPOUObject).IsAssignableFrom(objectItfType) && embeddedObjectItfTypes != null &&
				embeddedObjectItfTypes.Length == 2 && typeof(VarDeclObject.IVarDeclObject).IsAssignableFrom(embeddedObjectItfTypes[0]) &&
				typeof(ISFCImplementationObject).IsAssignableFrom(embeddedObjectItfTypes[1]);
		}

		public Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		public Icon SmallIcon
		{
			get { return Strings.GetIcon("InsertStepSmall.ico"); }
		}

		public string Name
		{
			get { return Strings.GetString("SFCPOUEditorFactory_Name"); }
		}

		public string Description
		{
			get { return Strings.GetString("SFCPOUEditorFactory_Description"); }
		}

		public IEditorView Create()
		{
			IPOUEditor editor = ComponentManager.Singleton.CreateInstance(Common.GUID_POUEDITOR) as IPOUEditor;
			Debug.Assert(editor != null);

			// The SFC editor is initialized with its host and provider first; only then is the
			// host initialized with it.
			SFCEditor sfcEditor = new SFCEditor();
			sfcEditor.Initialize(editor, IMPLEMENTATION_PROVIDER);
			editor.Initialize(sfcEditor);
			return editor;
		}
	}
}
