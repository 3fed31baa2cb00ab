/*
 * Builds the navigator views for the host's view framework and keeps their node decorations
 * current. The constructor resolves the display strings and icons through the engine's resource
 * manager. It also subscribes to object-modified events and, if a source control component exists,
 * to its binding and owner events. Create instantiates a navigator control by component GUID,
 * configures and fills it, wires its events to Common, and records it as a weak reference in
 * _createdViews. The UpdateDecorations overloads walk that list, refresh matching views and drop
 * collected ones. Subclasses supply the resources, filter and GUIDs, and can add further event
 * sources that call UpdateDecorations.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.SourceControl;

namespace PELTELOR.ElreVia.DefaultNavigators
{
	#region Navigator factory base

	/// <summary>
	/// Subclasses need their own TypeGuidAttribute, because TypeGuid reads element 0 of the
	/// attribute array and would throw IndexOutOfRangeException without one.
	/// </summary>
	public abstract class AbstractNavigatorFactory : IViewFactory
	{
		/// <summary>
		/// Component GUID that Create passes to ComponentManager to obtain the navigator control
		/// instance.
		/// </summary>
		static private readonly Guid GUID_NAVIGATORCONTROL = new Guid("{37311807-6228-42fd-8258-23B4C2669F54}");


		private string _stName;
		private string _stDescription;
		private Icon _smallIcon;
		private Icon _largeIcon;
		private DockingPosition _defaultDockingPosition;

		private Guid _persistenceGuid;
		private bool _bReadOnly;
		private Filter _filter;
		private Guid _structuredViewGuid;


		/// <summary>
		/// Holds weak references to every view returned by Create, so that the list does not keep
		/// closed views alive. Dead entries are removed only when an UpdateDecorations overload
		/// next runs.
		/// </summary>
		protected ArrayList _createdViews = new ArrayList();



		public AbstractNavigatorFactory(string stNameRes, string stDescriptionRes, string stSmallIconRes,
			string stLargeIconRes, DockingPosition defaultDockingPosition, Guid persistenceGuid, bool bReadOnly,
			Filter filter, Guid structuredViewGuid)
		{
			// Only the four resource names are checked for null; the filter is an enum and the
			// GUIDs are value types.
			if (stNameRes == null) {
				throw new ArgumentNullException("stNameRes");
			}
			if (stDescriptionRes == null) {
				throw new ArgumentNullException("stDescriptionRes");
			}
			if (stSmallIconRes == null) {
				throw new ArgumentNullException("stSmallIconRes");
			}
			if (stLargeIconRes == null) {
				throw new ArgumentNullException("stLargeIconRes");
			}

			// Resources
			_stName = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), stNameRes);
			_stDescription = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), stDescriptionRes);
			// Icons are looked up against typeof(AbstractNavigatorFactory) rather than GetType(),
			// so the subclasses' icon resource names resolve relative to this base type.
			_smallIcon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(AbstractNavigatorFactory),
				stSmallIconRes);
			_largeIcon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(AbstractNavigatorFactory),
				stLargeIconRes);

			// Other
			this._defaultDockingPosition = defaultDockingPosition;
			_persistenceGuid = persistenceGuid;
			_bReadOnly = bReadOnly;
			_filter = filter;
			_structuredViewGuid = structuredViewGuid;

			// Listen to changes concerning ALL navigator controls of this factory
			SystemInstances.ObjectMgr.ObjectModified += OnObjectModified;
			// The null check runs only once, at construction, so the binding and owner events are
			// subscribed only if source control is available at that moment.
			if (Common.SourceControl != null) {
				Common.SourceControl.BindingChanged += OnSourceControlBindingChanged;
				Common.SourceControl.OwnerChanged += OnSourceControlOwnerChanged;
			}
		}


		/// <summary>
		/// Return the large icon.
		/// </summary>
		/// <result>Large icon.</result>
		/// <since>2.2.0.0</since>
		public Icon LargeIcon
		{
			get
			{
				return _largeIcon;
			}
		}


		/// <summary>
		/// Description of the factory.
		/// </summary>
		/// <result>Description of the factory.</result>
		/// <since>2.2.0.0</since>
		public string Description
		{
			get
			{
				return _stDescription;
			}
		}


		/// <summary>
		/// Create an instance of the navigator view.
		/// </summary>
		/// <result>View.</result>
		/// <since>2.2.0.0</since>
		public virtual IView Create()
		{
			// The cast throws InvalidCastException if the component is not an INavigatorControl,
			// and the Debug.Assert is active only in debug builds.
			INavigatorControl view = (INavigatorControl)ComponentManager.Singleton.CreateInstance(GUID_NAVIGATORCONTROL);
			Debug.Assert(view != null);

			// The default docking comes from the subclass, while DockingPosition.All lets the user
			// dock the view anywhere; the factory passes itself as the final argument.
			view.SetAppearance(_smallIcon, _largeIcon, _stName, _defaultDockingPosition, DockingPosition.All,
				new NavigatorRenderingCallback(Common.RenderingCallback), this);
			view.PersistenceGuid = _persistenceGuid;

			view.ReadOnly = _bReadOnly;
			view.EnablePerformAction = true;
			view.ShowTools = true;
			view.SortAscending = true;
			view.SortByType = true;

			// Content, structured view GUID and filter are set before Refill, so the first fill
			// already reflects them.
			view.SetContent(-1, _structuredViewGuid, new NavigatorControlFilterCallback(Common.FilterCallback), 
				_filter);
			view.Refill();

			view.PerformAction += new EventHandler(Common.OnPerformAction);
			view.SelectionChanged += new EventHandler(Common.OnSelectionChanged);
			view.FocusEnter += new EventHandler(Common.OnFocusEnter);
			view.PopupContextMenu += new EventHandler(Common.OnPopupContextMenu);

			// The view is registered only after it is fully configured, so UpdateDecorations never
			// sees a half-initialised control.
			_createdViews.Add(new WeakReference(view));

			return view;
		}


		/// <summary>
		/// Name of the view.
		/// </summary>
		/// <result>Name of the view.</result>
		/// <since>2.2.0.0</since>
		public string Name
		{
			get
			{
				return _stName;
			}
		}


		/// <summary>
		/// Return the small icon.
		/// </summary>
		/// <result>Small icon.</result>
		/// <since>2.2.0.0</since>
		public Icon SmallIcon
		{
			get
			{
				return _smallIcon;
			}
		}


		/// <summary>
		/// The type GUID which identifies the implementing type.
		/// </summary>
		/// <result>Type GUID of the implementing type.</result>
		/// <since>2.2.0.0</since>
		public Guid TypeGuid
		{
			get
			{
				// Reads the attribute of the runtime type with inherit set to false. For example,
				// a DeviceNavigatorFactory instance returns the GUID in its own attribute.
				return ((TypeGuidAttribute)GetType().GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}


		/// <summary>
		/// Refreshes every node currently shown in the views of the given project. The loop runs
		/// backwards so that RemoveAt(n) does not shift entries that are still to be visited.
		/// </summary>
		internal void UpdateDecorations(IProject project)
		{
			Debug.Assert(project != null);

			// Refresh all object views that belong to the given project
			for (int n = _createdViews.Count - 1; n >= 0; n--) {
				WeakReference wr = (WeakReference)_createdViews[n];
				INavigatorControl nc = wr.Target as INavigatorControl;
				// Views of other projects are left alone, and only entries whose target has been
				// collected are removed.
				if (nc != null && project.Handle == nc.ProjectHandle) {
					// Update only visible objects
					Guid[] guidsVisible = Array.ConvertAll<PELTELOR.ElreVia.Core.Objects.ISVNode, System.Guid>(nc.AllSVNodes,
						(Converter<PELTELOR.ElreVia.Core.Objects.ISVNode, System.Guid>)delegate(PELTELOR.ElreVia.Core.Objects.ISVNode svNode) {
						return svNode.ObjectGuid;
					} );
					nc.UpdateNodes((Guid[])guidsVisible);
				} else if (nc == null) {
					// Remove stale entries
					_createdViews.RemoveAt(n);
				}
			}
		}


		/// <summary>
		/// Refreshes only the listed objects. A negative handle is replaced by the primary
		/// project's handle when one exists. For example, (-1, g) with primary handle 3 updates g
		/// in every view whose ProjectHandle is 3; if there is no primary project, the handle stays
		/// -1 and only views with that handle match.
		/// </summary>
		internal void UpdateDecorations(int nProjectHandle, params Guid[] objectGuids)
		{
			// Take primary project handle, if none is specified
			if (nProjectHandle < 0 && SystemInstances.Engine.Projects.PrimaryProject != null) {
				nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			}

			// Refresh all object views that belong to the given project
			for (int n = _createdViews.Count - 1; n >= 0; n--) {
				WeakReference wr = (WeakReference)_createdViews[n];
				INavigatorControl nc = wr.Target as INavigatorControl;
				if (nc != null && nc.ProjectHandle == nProjectHandle) {
					nc.UpdateNodes(objectGuids);
				} else if (nc == null) {
					// Remove stale entries
					_createdViews.RemoveAt(n);
				}
			}
		}


		/// <summary>
		/// Refreshes the single modified object, within the project named by the event.
		/// </summary>
		private void OnObjectModified(object sender, ObjectModifiedEventArgs e)
		{
			UpdateDecorations(e.ProjectHandle, new Guid[] { e.ObjectGuid });
		}


		private void OnSourceControlBindingChanged(object sender, SourceControlStateChangedEventArgs e)
		{
			// Events without object GUIDs are ignored, and -1 makes the refresh target the primary
			// project.
			if (e.ObjectGuids != null) {
				UpdateDecorations(-1, (Guid[])e.ObjectGuids);
			}
		}


		/// <summary>
		/// Handled exactly like a binding change.
		/// </summary>
		private void OnSourceControlOwnerChanged(object sender, SourceControlStateChangedEventArgs e)
		{
			if (e.ObjectGuids != null) {
				UpdateDecorations(-1, (Guid[])e.ObjectGuids);
			}
		}
	}

	#endregion
}
