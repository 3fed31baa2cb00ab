/*
 * Supplies the input assistant with three categories of visualizations. The first shows the
 * primary project as a single entry with its visualizations below it. The second lists the primary
 * project's visualizations flat. The third shows each referenced library project with its
 * visualizations below it. All three build their lists through the shared VisualizationsOf scan,
 * which keeps a project's objects of VisualObject type and names each by its full visualization
 * name for the application guid of the request. Every entry is a VisualizationInputAssistantItem,
 * which is also a DeviceVisu and a library manager item but holds only a name, a guid, a project
 * handle and its children.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.VisualObject
{
	/// <summary>
	/// An entry of the visualization categories: a visualization (Guid its object, the provider's Name its path as the
	/// application reaches it), or a project that holds visualizations (Guid the category that lists them, the provider
	/// leading to the project), with its visualizations below it.
	/// </summary>
	internal class VisualizationInputAssistantItem : DeviceVisu, IInputAssistantItem, ILibManItem, ILMRedirect
	{
		/// <summary>
		/// Serves as both Name and QualifiedName: a visualization's full name for the application,
		/// the primary project's file name, or a library's display name.
		/// </summary>
		private readonly string _stName;
		/// <summary>
		/// Object guid for a visualization, the TypeGuid of
		/// PrimaryProjectVisualizationsInputAssistantCategory for the primary project entry, and
		/// Guid.Empty for a library project entry.
		/// </summary>
		private readonly Guid _guid;
		/// <summary>
		/// Handle of the project that holds the object, handed out as RedirectHandle.
		/// </summary>
		private readonly int _nProjectHandle;
		/// <summary>
		/// Child entries, an empty array for a visualization; the callers here never pass null, and
		/// Selectable and GetItems rely on that.
		/// </summary>
		private readonly IInputAssistantItem[] _children;

		internal VisualizationInputAssistantItem(string stName, Guid guid, int nProjectHandle, IInputAssistantItem[] children)
		{
			_stName = stName;
			_guid = guid;
			_nProjectHandle = nProjectHandle;
			_children = children;
		}

		public override Guid Guid { get { return _guid; } }
		/// <summary>
		/// The entry is its own provider, so asking for the object provider returns this item.
		/// </summary>
		public override object ObjectProvider { get { return this; } }
		public override IataRegisterInfo IataRegisterInfo { get { return IataRegisterInfo.Visualization; } }
		public int RedirectHandle { get { return _nProjectHandle; } }

		public string Name { get { return _stName; } }
		public string QualifiedName { get { return _stName; } }
		public string Type { get { return string.Empty; } }
		public Icon Icon { get { return null; } }
		public string Comment { get { return string.Empty; } }
		/// <summary>
		/// Only leaves can be picked: a project entry with visualizations is not selectable, and a
		/// visualization is; a project with no visualizations also gets an empty array and so
		/// counts as selectable.
		/// </summary>
		public bool Selectable { get { return _children.Length == 0; } }
		public string HtmlDocumentation { get { return string.Empty; } }
		/// <summary>
		/// Returns the stored array itself, so a caller's change to an element shows in this entry.
		/// </summary>
		public IInputAssistantItem[] GetItems() { return _children; }
		public void AddIntelliSenseItems(string stAccessPath, Dictionary<string, IInputAssistantItem> items) { }

		public IFileReference FileReference { get { return null; } }
		public bool SystemLibrary { get { return false; } }
		/// <summary>
		/// Handlers are dropped on add, so neither event ever reaches a subscriber.
		/// </summary>
		public event EventHandler Changed { add { } remove { } }
		public event EventHandler ContentChanged { add { } remove { } }
		public void Load() { }
		public ILibManItem[] GetDependencies() { return new ILibManItem[0]; }
		public void Release() { }
		public long Id { get { return 0; } }
		public string Namespace { get { return string.Empty; } set { } }
		/// <summary>
		/// Shallow copy: the clone shares the children array with the original.
		/// </summary>
		public object Clone() { return MemberwiseClone(); }
	}

	/// <summary>The visualizations an application can use from a project, as input assistant entries.</summary>
	internal abstract class VisualizationsInputAssistantCategory : IInputAssistantCategory
	{
		public abstract string Name { get; set; }
		public abstract IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, Guid objectGuid);

		public bool IsEmpty(int nProjectHandle, Guid objectGuid)
		{
			// Always asks for the flat view; none of the GetItems overrides here reads the
			// structured flag anyway.
			return GetItems(false, nProjectHandle, objectGuid).Length == 0;
		}

		/// <summary>
		/// Entries keep the order that the object manager and the library helper return.
		/// </summary>
		public bool Sorted { get { return false; } }
		public bool EnableStructuredView { get { return false; } }

		/// <summary>An entry for each visualization of the project, named by its path as the application reaches it.</summary>
		protected static IInputAssistantItem[] VisualizationsOf(int nProjectHandle, Guid gdApp)
		{
			List<IInputAssistantItem> items = new List<IInputAssistantItem>();
			// Fetches a stub for every object of the project, so the cost grows with the project's
			// object count, not with its visualization count.
			foreach (Guid gdObject in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
			{
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObject);
				// Keeps VisualObject and any type derived from it and skips all other object
				// types.
				if (typeof(VisualObject).IsAssignableFrom(mos.ObjectType))
				{
					// gdApp is the objectGuid of the request; GetFullVisuname takes it with the
					// stub to form the name as that application reaches the visualization.
					items.Add(new VisualizationInputAssistantItem(VisuNameUtils.GetFullVisuname(mos, gdApp), gdObject, nProjectHandle, new IInputAssistantItem[0]));
				}
			}
			return items.ToArray();
		}
	}

	/// <summary>The primary project, with its visualizations below it; its entry's Guid names the category of them.</summary>
	[TypeGuid("{B981DCD0-21EC-4768-9C1A-317F4AD7CD6C}")]
	internal class ProjectVisualizationsInputAssistantCategory : VisualizationsInputAssistantCategory
	{
		/// <summary>
		/// The setter discards the value, so the name stays fixed.
		/// </summary>
		public override string Name { get { return "Project Visualizations"; } set { } }

		public override IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, Guid objectGuid)
		{
			// Uses the primary project whatever project handle the request carries.
			IProject project = SystemInstances.Engine.Projects.PrimaryProject;
			// The entry is named by the project file name without extension, so Plant.project
			// gives Plant, and its children come from scanning that same project; the result
			// always holds exactly one entry, so IsEmpty is never true for this category.
			return new IInputAssistantItem[] { new VisualizationInputAssistantItem(Path.GetFileNameWithoutExtension(project.Path),
				TypeGuidAttribute.FromType(typeof(PrimaryProjectVisualizationsInputAssistantCategory)).Guid, project.Handle, VisualizationsOf(project.Handle, objectGuid)) };
		}
	}

	/// <summary>The visualizations of the primary project.</summary>
	[TypeGuid("{40B6BC25-B4E8-46F8-B7F0-E8282C9ADCCF}")]
	internal class PrimaryProjectVisualizationsInputAssistantCategory : VisualizationsInputAssistantCategory
	{
		public override string Name { get { return "Visualizations"; } set { } }

		public override IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, Guid objectGuid)
		{
			// The same list as the children of the entry in
			// ProjectVisualizationsInputAssistantCategory, without the parent entry; it is empty
			// when the primary project has no visualizations, which makes IsEmpty true.
			return VisualizationsOf(SystemInstances.Engine.Projects.PrimaryProject.Handle, objectGuid);
		}
	}

	/// <summary>The library projects that the application references, each with its visualizations below it.</summary>
	[TypeGuid("{0CA12F01-4BE6-4D03-92DA-A403EF548192}")]
	internal class LibraryVisualizationsInputAssistantCategory : VisualizationsInputAssistantCategory
	{
		public override string Name { get { return "Library Visualizations"; } set { } }

		public override IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, Guid objectGuid)
		{
			ReferencedLibrariesHelper helper = new ReferencedLibrariesHelper();
			// Unlike the two primary-project categories, the helper is set up from the project and
			// object of the request.
			helper.Initialize(nProjectHandle, objectGuid);
			List<IInputAssistantItem> items = new List<IInputAssistantItem>();
			// Makes one entry for each library project, with Guid.Empty and the library's display
			// name; a library with no visualizations still gets an entry, so IsEmpty is true only
			// when there are no library projects.
			foreach (IProject project in helper.AllLibraryProjects)
				items.Add(new VisualizationInputAssistantItem(ObjectUtils.GetLibraryDisplayName(project.Handle), Guid.Empty, project.Handle, VisualizationsOf(project.Handle, objectGuid)));
			return items.ToArray();
		}
	}
}
