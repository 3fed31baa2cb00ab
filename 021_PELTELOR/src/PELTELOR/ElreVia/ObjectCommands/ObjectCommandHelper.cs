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
