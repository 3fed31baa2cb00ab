using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.NavigatorControl;

namespace PELTELOR.ElreVia.ObjectCommands
{
	// ====================================================================
	// intentionally not a singleton because it will be used a lot in plugins
	internal abstract class ObjectCommandHelper
	{
		// ----------------------------------------------------------------
		public static void EditObject(int nProjectHandle, Guid objectGuid)
		{
			IMetaObjectStub mos
				= SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
			Debug.Assert(mos != null);
			Debug.Assert(SystemInstances.Engine.Frame != null);

			Guid factoryGuid
				= GetDefaultEditorViewFactory(mos);

			// Opens the object with the default editor view factory for its type and embedded
			// types.
			SystemInstances.Engine.Frame.OpenEditorView(mos, factoryGuid, null);
		}

		// ---------------------------------------------------------------
		public static void EditObjectWith(int nProjectHandle, Guid objectGuid)
		{
			IMetaObjectStub mos
				= SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
			Debug.Assert(mos != null);
			Debug.Assert(SystemInstances.Engine.Frame != null);

			SystemInstances.Engine.Frame.OpenEditorView(mos, Guid.Empty, null);
		}

		// ----------------------------------------------------------------
		public static bool IsVisibleInContextMenu(bool bModifyingCommand, bool bConsiderTransientObjects)
		{
			// Shown only while a navigator control is the active view. Modifying commands are
			// hidden when it is read-only.
			INavigatorControl control
				= SystemInstances.Engine.Frame != null ?
				  SystemInstances.Engine.Frame.ActiveView as INavigatorControl : null;
			if (control != null)
			{
				if (bModifyingCommand && control.ReadOnly)
					return false;
				if (bConsiderTransientObjects)
				{
					// Shown if at least one selected node is not transient. An empty selection
					// gives false.
					ISVNode[] svNodes = control.SelectedSVNodes;
					foreach (ISVNode svNode in svNodes)
						// do not show context menu entry when only transient objects are selected
						if (!IsTransientNode(svNode))
							return true;
					return false;
				}
				// show context menu entry when NavigatorControl is active
				else
					return true;
			}
			return false;
		}

		public static bool IsTransientNode(ISVNode svNode)
		{
			Debug.Assert(svNode != null);
			// A node counts as transient if it or any ancestor is an ITransientObject.
			for ( ; svNode != null; svNode = svNode.Parent)
			{
				IMetaObjectStub mos = svNode.GetMetaObjectStub();
				Debug.Assert(mos != null);
				if (typeof(ITransientObject).IsAssignableFrom(mos.ObjectType))
					return true;
			}
			return false;
		}

		// ----------------------------------------------------------------
		/// <summary>
		/// Creates an object with the factory from its wizard page (a factory with batch arguments
		/// creates it from the arguments of the page), adds it with the name in the factory's name
		/// control below the structured view node (a folder node too; null: at the project level) and
		/// tells the factory. Returns the GUID of the new object. A wizard page that checks its input
		/// (IValidateableControl) and finds it wrong gets the focus on the wrong control, and its
		/// message is thrown; nothing is added. So is a name that the new object refuses (IObject.CheckName).
		/// </summary>
		public static Guid AddObject(int nProjectHandle, IObjectFactory factory, Control wizardPage, ISVNode parentSVNode)
		{
			if (factory == null)
				throw new ArgumentNullException("factory");

			PELTELOR.ElreVia.Core.Views.IValidateableControl validateable = wizardPage as PELTELOR.ElreVia.Core.Views.IValidateableControl;
			string stMessage = null;
			Control failedControl = null;
			if (validateable != null && !validateable.Validate(ref stMessage, ref failedControl))
			{
				if (failedControl != null)
					failedControl.Focus();
				throw new ArgumentException(stMessage);
			}

			string stName = factory.ObjectNameControl != null ? factory.ObjectNameControl.Text : null;
			if (stName != null)
				stName = stName.Trim();
			if (string.IsNullOrEmpty(stName))
				throw new ArgumentException(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrorEmptyObjectName"));

			IObjectFactory2 factory2 = factory as IObjectFactory2;
			string[] stsArguments = null;
			IObject obj;
			if (factory2 != null && wizardPage != null)
			{
				stsArguments = factory2.CreateBatchArgumentsFromWizardPage(wizardPage);
				obj = factory.Create(stsArguments);
			}
			else
			{
				obj = factory.Create();
			}
			if (obj == null)
				throw new InvalidOperationException(string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrorObjectNotCreated"), factory.Name));
			// The object's own rule for its name, as a rename asks it (e.g. a visualization's name is an identifier).
			if (!obj.CheckName(stName))
				throw new ObjectNameInvalidException(nProjectHandle, Guid.Empty, stName);

			// One undo step with what the factory adds (the first task of a task configuration).
			IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle);
			undoMgr.BeginCompoundAction(string.Empty);
			bool bAdded = false;
			try
			{
				Guid objectGuid = Guid.NewGuid();
				if (parentSVNode is ISVNode2)
				{
					((ISVNode2)parentSVNode).AddObject(objectGuid, obj, stName, -1, out objectGuid);
				}
				else if (parentSVNode != null)
				{
					parentSVNode.AddObject(objectGuid, obj, stName, -1);
				}
				else if (obj is IFolderObject)
				{
					// a folder at the project level belongs to the POU view
					((IFolderObject)obj).StructuredViewGuid = NativeXmlExportService.GUID_POU_VIEW;
					SystemInstances.ObjectMgr.GetStructuredView(nProjectHandle, NativeXmlExportService.GUID_POU_VIEW).AddObject(objectGuid, obj, stName);
				}
				else
				{
					objectGuid = SystemInstances.ObjectMgr.AddObject(nProjectHandle, Guid.Empty, objectGuid, obj, stName, -1);
				}
				bAdded = true;

				if (factory2 != null && stsArguments != null)
					factory2.ObjectCreated(nProjectHandle, objectGuid, stsArguments);
				else
					factory.ObjectCreated(nProjectHandle, objectGuid);
				return objectGuid;
			}
			finally
			{
				undoMgr.EndCompoundAction();
				// An add refused (e.g. for its name) leaves the undo steps as they were: its empty step is rolled back.
				if (!bAdded)
					undoMgr.Undo();
			}
		}

		// ----------------------------------------------------------------
		private static Guid GetDefaultEditorViewFactory(IMetaObjectStub mos)
		{
			Debug.Assert(mos != null);
			Debug.Assert(SystemInstances.Engine.Frame != null);
			Type objectType = mos.ObjectType;
			Type[] embeddedObjectTypes = mos.EmbeddedObjectTypes;
			return SystemInstances.Engine.Frame.ViewFactoryManager.GetDefaultEditorViewFactory(objectType, embeddedObjectTypes);
		}
	}
}
