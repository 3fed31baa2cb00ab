/*
 * Registers two views with the view framework and decides when they open with the online
 * perspective. Each factory is identified by the GUID in its TypeGuid attribute, reads its texts
 * and icon from the engine's resource manager, and creates a new view on each Create call. The
 * perspective initializer acts only on a perspective named Online. There it opens the breakpoint
 * view and keeps both the breakpoint and call stack views open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Utilities;
using System.Drawing;

namespace PELTELOR.ElreVia.Breakpoints
{
	//-----------------------------------------------------------------------------
	[TypeGuid("{DF48A931-91FB-4e9e-B733-A80EEE0654BA}")]
	public class BreakpointViewFactory : IViewFactory
	{
		//-----------------------------------------------------------------------------
		public static Guid TypeGuid{
			// Reads the GUID back from this class's own TypeGuid attribute by reflection, so the
			// attribute is the only place it is written; without the attribute, indexing the empty
			// array throws.
			get{
				TypeGuidAttribute[] guids = (TypeGuidAttribute[])typeof(BreakpointViewFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false);
				return guids[0].Guid;
			}
		}

		//-----------------------------------------------------------------------------
		public BreakpointViewFactory()
		{
		}

		//-----------------------------------------------------------------------------
		#region IViewFactory implementation
		//-----------------------------------------------------------------------------
		public Icon LargeIcon {
			// Returns the small icon, so both sizes show the same image.
			get {
				return SmallIcon;
			}
		}

		//-----------------------------------------------------------------------------
		public string Description{
			get{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "BreakpointViewFactoryDescription");
			}
		}

		//-----------------------------------------------------------------------------
		public IView Create()
		{
			return new BreakpointView();
		}

		//-----------------------------------------------------------------------------
		public string Name{
			get{
				// Uses the same resource key as Description, so the name and the description
				// return the same text.
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "BreakpointViewFactoryDescription");
			}
		}

		//-----------------------------------------------------------------------------
		public Icon SmallIcon {
			get {
				// Loads the icon from a resource in this class's assembly, found through
				// GetType(); the name string has to match the resource path exactly.
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Breakpoints.Resources.BreakpointViewSmall.ico");
			}
		}

		//-----------------------------------------------------------------------------
		#endregion

		//-----------------------------------------------------------------------------
	}

	//-----------------------------------------------------------------------------
	[TypeGuid("{3060F8FC-A541-4840-A60F-3E4CF3FAB824}")]
	public class CallstackViewFactory : IViewFactory
	{
		//-----------------------------------------------------------------------------
		public static Guid TypeGuid{
			// Same reflection lookup as BreakpointViewFactory.TypeGuid, reading this class's own
			// attribute.
			get{
				TypeGuidAttribute[] guids = (TypeGuidAttribute[])typeof(CallstackViewFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false);
				return guids[0].Guid;
			}
		}

		//-----------------------------------------------------------------------------
		public CallstackViewFactory()
		{
		}

		//-----------------------------------------------------------------------------
		#region IViewFactory implementation
		//-----------------------------------------------------------------------------

		//-----------------------------------------------------------------------------
		public Icon LargeIcon {
			get {
				return SmallIcon;
			}
		}

		//-----------------------------------------------------------------------------
		public string Description{
			get{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CallstackViewFactoryDescription");
			}
		}

		//-----------------------------------------------------------------------------
		public IView Create()
		{
			// Each call returns a new CallstackView; the factory keeps no reference to it.
			return new CallstackView();
		}

		//-----------------------------------------------------------------------------
		public string Name{
			get{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CallstackViewFactoryDescription");
			}
		}

		//-----------------------------------------------------------------------------
		public Icon SmallIcon {
			get {
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Breakpoints.Resources.CallstackViewSmall.ico");
			}
		}

		//-----------------------------------------------------------------------------
		#endregion
	}

	//-----------------------------------------------------------------------------
	[TypeGuid("{9CBB7128-2EE2-4A67-985B-731DAC86FCB6}")]
	public class BreakpointViewPerspectiveInitializer : IPerspectiveInitializer
	{
		//-----------------------------------------------------------------------------
		public void InitializePerspective(IPerspective perspective, PELTELOR.ElreVia.Core.Views.IViewInfo[] recentViewInfos)
		{
			// Opens only the breakpoint view, and only when the perspective is named Online; a
			// null perspective or any other name leaves the layout unchanged. The call stack view
			// is not opened here.
			if (perspective != null &&
				perspective.Name == "Online") {
				SystemInstances.Engine.Frame.OpenView(BreakpointViewFactory.TypeGuid, null);
			}
		}

		//-----------------------------------------------------------------------------
		public IEnumerable<IView> OpenViews(IPerspective perspective)
		{
			// Because this is an iterator, the body runs only when the caller enumerates the
			// result, so the view opens at that point; for a null or non-Online perspective the
			// sequence is empty.
			if (perspective != null &&
				perspective.Name == "Online") {
				IView view = SystemInstances.Engine.Frame.OpenView(BreakpointViewFactory.TypeGuid, null);
				yield return view;
			}
		}

		//-----------------------------------------------------------------------------
		public bool ShouldRemainOpen(IPerspective perspective, IView view)
		{
			// Keeps breakpoint and call stack views open in the Online perspective; every other
			// view, and every view in other perspectives, gets false.
			if (perspective != null &&
				perspective.Name == "Online") {
				if (view is BreakpointView)
					return true;
				if (view is CallstackView)
					return true;
			}
			return false;
		}
	}

	//-----------------------------------------------------------------------------
}
