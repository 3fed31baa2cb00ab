/*
 * Builds a submenu of the object types that can be added below the current selection in the
 * primary project, one entry per object factory, and opens an add dialog for the chosen one.
 * UpdateCache filters and sorts the factories into three parallel arrays, which Subcommands,
 * SubcommandIcons, Enabled and ExecuteBatch all read. The index of a chosen entry travels as the
 * single batch argument back into ExecuteBatch, which indexes the same array. AddedToUI hooks
 * selection and primary-project events whose handlers clear the cache, so the next read rebuilds
 * it for the new selection.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectCommands
{
	/// <summary>
	/// "Add Object" list command.
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{A960311A-5FD0-4db6-8368-BD1CAF82E967}")]
	[PELTELOR.ElreVia.Core.OnlineHelp.AssociatedOnlineHelpTopic("core.objectcommands.objects.chm::/add_object.htm")]
	public class AddObjectListCommand : IListCommand3
	{
		/// <summary>
		/// Factories offered as subcommands, sorted by name; entry n lines up with _cachedTexts[n]
		/// and _cachedIcons[n]. Null means the cache has to be rebuilt.
		/// </summary>
		IObjectFactory[] _cachedFactories;

		/// <summary>
		/// Menu texts, each a factory name with "..." appended, so a factory named "Folder" shows
		/// as "Folder...".
		/// </summary>
		string[] _cachedTexts;

		Icon[] _cachedIcons;

		/// <summary>
		/// The single selected node the cache was built for, or null when the selection was not
		/// exactly one node; UpdateCache compares it by ObjectGuid.
		/// </summary>
		ISVNode _cachedSelectedSVNode;

		/// <summary>
		/// Implements <see cref="PELTELOR.ElreVia.Core.Commands.IListCommand2.SubcommandIcons"/>.
		/// </summary>
		public Icon[] SubcommandIcons
		{
			get
			{
				UpdateCache();
				return _cachedIcons;
			}
		}

		/// <summary>
		/// Implements <see cref="PELTELOR.ElreVia.Core.Commands.IListCommand3.CreateBatchArguments(Int32, Boolean)"/>.
		/// </summary>
		public string[] CreateBatchArguments(int nIndex, bool bInvokedByContextMenu)
		{
			// The subcommand index becomes the only batch argument as decimal text, so index 2
			// travels as "2" and ExecuteBatch parses it back; the context-menu flag does not
			// change the result.
			return new string[] { nIndex.ToString() };
		}

		/// <summary>
		/// Implements <see cref="PELTELOR.ElreVia.Core.Commands.IListCommand.Subcommands"/>.
		/// </summary>
		public string[] Subcommands
		{
			get
			{
				UpdateCache();
				return _cachedTexts;
			}
		}

		/// <summary>
		/// Implements <see cref="PELTELOR.ElreVia.Core.Commands.IListCommand.CreateBatchArguments(Int32)"/>.
		/// </summary>
		public string[] CreateBatchArguments(int nIndex)
		{
			return CreateBatchArguments(nIndex, true);
		}

		/// <summary>
		/// A list command runs through its subcommands; the command itself takes no arguments
		/// (null cancels).
		/// </summary>
		string[] ICommand.CreateBatchArguments()
		{
			return null;
		}
		#region ICommand Members

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.ICommand.AddedToUI"/>
		/// </summary>
		public void AddedToUI()
		{
			// The selection-change handler goes on the primary project here and moves with it in
			// OnPrimaryProjectSwitched; RemovedFromUI takes it off again.
			SystemInstances.Engine.Projects.PrimaryProjectSwitched += OnPrimaryProjectSwitched;
			// With no project open, only the switch handler is attached here;
			// OnPrimaryProjectSwitched adds the selection handler once a project becomes primary.
			if (SystemInstances.Engine.Projects.PrimaryProject != null)
				SystemInstances.Engine.Projects.PrimaryProject.SelectionChanged += OnSelectionChanged;
			// Starts with an empty cache so the first read builds it for the current selection.
			ClearCache();
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.ICommand.RemovedFromUI"/>
		/// </summary>
		public void RemovedFromUI()
		{
			SystemInstances.Engine.Projects.PrimaryProjectSwitched -= OnPrimaryProjectSwitched;
			// Detaches from the project that is primary now, which is the one
			// OnPrimaryProjectSwitched last attached the handler to.
			if (SystemInstances.Engine.Projects.PrimaryProject != null)
				SystemInstances.Engine.Projects.PrimaryProject.SelectionChanged -= OnSelectionChanged;
			ClearCache();
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.ICommand.Category"/>
		/// </summary>
		public Guid Category
		{
			get
			{
				return ObjectCommandCategory.Guid;
			}
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.ICommand.Name"/>
		/// </summary>
		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "AddObjectListName");
			}
		}
		
		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.ICommand.Description"/>
		/// </summary>
		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "AddObjectListDescription");
			}
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.ICommand.ToolTipText"/>
		/// </summary>
		public string ToolTipText
		{
			get
			{
				return Name;
			}
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.ICommand.SmallIcon"/>
		/// </summary>
		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.ObjectCommands.Resources.AddObject.ico");
			}
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.ICommand.LargeIcon"/>
		/// </summary>
		public Icon LargeIcon
		{
			get
			{
				return SmallIcon;
			}
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.ICommand.Enabled"/>
		/// </summary>
		public bool Enabled
		{
			get
			{
				// Without a primary project the command is disabled before the cache is touched.
				if (SystemInstances.Engine.Projects.PrimaryProject == null)
					return false;

				UpdateCache();
				// Enabled only when at least one factory passed the relationship and wizard-page
				// filters in UpdateCache.
				return _cachedTexts.Length > 0;
			}
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.ICommand.IsVisible"/>
		/// </summary>
		public bool IsVisible(bool bContextMenu)
		{
			// Outside the context menu the command is always visible; inside it,
			// ObjectCommandHelper decides.
			if (!bContextMenu)
				return true;

			return ObjectCommandHelper.IsVisibleInContextMenu(true, false);
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.ICommand.BatchCommand"/>
		/// </summary>
		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.ICommand.ExecuteBatch"/>
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			// Exactly one argument is required: zero or two or more throw the matching batch
			// exception.
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length < 1)
				throw new BatchTooFewArgumentsException(BatchCommand, arguments.Length, 1);
			if (arguments.Length > 1)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 1);

			// Cannot be used in a command-line only build process
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);

			int nIndex = -1;
			try {
				// Text such as "abc" makes int.Parse throw; the catch turns that into a wrong-type
				// error for argument 0.
				nIndex = int.Parse(arguments[0]);
			} catch {
				throw new BatchWrongArgumentTypeException(BatchCommand, 0, typeof(int).FullName);
			}

			// The index is checked against the freshly updated factory list: -1, or 3 when only 3
			// factories are cached, is reported as a wrong-type error too.
			UpdateCache();
			if (nIndex < 0 || nIndex >= _cachedFactories.Length)
				throw new BatchWrongArgumentTypeException(BatchCommand, 0, typeof(int).FullName);
			// The dialog is disposed when the using block ends, whatever the result.
			using (AddObjectNoListDialog dlg = new AddObjectNoListDialog()) {
			dlg.Initialize(_cachedSelectedSVNode, _cachedFactories[nIndex]);
			// The new object is opened for editing only when the dialog returns OK with a
			// non-empty Guid, does not report CompletelyInitialized, and the object exists in the
			// primary project.
			if (dlg.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK
				&& dlg.ObjectGuid != Guid.Empty
				&& !dlg.CompletelyInitialized
				&& SystemInstances.ObjectMgr.ExistsObject(SystemInstances.Engine.Projects.PrimaryProject.Handle, dlg.ObjectGuid))
			{
				ObjectCommandHelper.EditObject(SystemInstances.Engine.Projects.PrimaryProject.Handle, dlg.ObjectGuid);
			}
			}
		}

		#endregion

		void UpdateCache()
		{
			ISVNode[] selSVNodes = (SystemInstances.Engine.Projects.PrimaryProject != null)
				? SystemInstances.Engine.Projects.PrimaryProject.SelectedSVNodes
				: null;

			ISVNode selSVNode = null;
			IMetaObject selMetaObj = null;
			// Only a selection of exactly one node gives a parent candidate; with none or several,
			// factories are checked against a null parent.
			if (selSVNodes != null && selSVNodes.Length == 1) {
				selSVNode = selSVNodes[0];

				ISVNode parent = selSVNode;
				// Climbs past folder nodes to the nearest non-folder ancestor, whose object
				// becomes the parent for the checks; if there are only folders up to the root,
				// selMetaObj stays null.
				while (parent != null && parent.IsFolder)
					parent = parent.Parent;

				if (parent != null)
					selMetaObj = parent.GetObjectToRead();
			}

			// The cache is kept when all three arrays exist and the selection matches the cached
			// one: both null, or both set with the same ObjectGuid.
			if (_cachedFactories != null && _cachedIcons != null && _cachedTexts != null) {
				if ((selSVNode == null && _cachedSelectedSVNode == null) || (selSVNode != null && _cachedSelectedSVNode != null && selSVNode.ObjectGuid == _cachedSelectedSVNode.ObjectGuid))
					return; // Cache ist aktuell
			}

			// Cache aktualisieren:
			_cachedSelectedSVNode = selSVNode;
			LList<IObjectFactory> factories = new LList<IObjectFactory>();

			if (SystemInstances.Engine.Projects.PrimaryProject != null) {
				int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

				foreach (IObjectFactory factory in SystemInstances.ObjectMgr.ObjectFactoryManager.Factories) {
					bool show = false;

					// If the check throws, show stays false, so that factory is left out and the
					// remaining factories are still listed.
					try {
						if (selMetaObj != null) {
							if (CheckObjectRelationships(projectHandle, selMetaObj, factory))
								show = true;

						} else {
							if (CheckObjectRelationships(projectHandle, null, factory))
								show = true;
						}
					} catch {
					}

					// A factory with no WizardPage is never listed, even when the relationships
					// allow it.
					if (show && factory.WizardPage != null)
						factories.Add(factory);
				}
			}

			// Sorted by Name with string.Compare, so the indices handed out by
			// CreateBatchArguments follow this order.
			factories.Sort(new Comparison<IObjectFactory>(delegate(IObjectFactory f1, IObjectFactory f2) {
				return string.Compare(f1.Name, f2.Name);
			}));
			_cachedFactories = factories.ToArray();
			// Icons and texts are sized to the factory array so the three stay parallel.
			_cachedIcons = new Icon[_cachedFactories.Length];
			_cachedTexts = new string[_cachedFactories.Length];

			for (int n = 0; n < _cachedFactories.Length; ++n) {
				_cachedIcons[n] = _cachedFactories[n].SmallIcon;
				_cachedTexts[n] = _cachedFactories[n].Name + "...";
			}
		}

		void ClearCache()
		{
			// Nulling the arrays is enough to force a rebuild, because the up-to-date check in
			// UpdateCache needs all three to be non-null.
			_cachedFactories = null;
			_cachedIcons = null;
			_cachedSelectedSVNode = null;
			_cachedTexts = null;
		}

		/// <summary>
		/// Returns true at once when the factory makes folders or the parent is a folder. Otherwise
		/// the parent must accept the child type (only when there is a parent), and the factory
		/// must accept the parent, which may be null. With IObjectManager13 both checks go through
		/// its relationship checker, using the project handle and the factory's embedded types;
		/// otherwise the objects' own Accepts methods decide.
		/// </summary>
		static bool CheckObjectRelationships(int projectHandle, IMetaObject parentMetaObject, IObjectFactory factory)
		{
			Debug.Assert(factory != null);

			// Factory produces folders:
			if (typeof(IFolderObject).IsAssignableFrom(factory.ObjectType))
				return true;

			// The parent is a folder:
			if (parentMetaObject != null && typeof(IFolderObject).IsAssignableFrom(parentMetaObject.Object.GetType()))
				return true;

			// Check existing child <-> parent types:
			bool relationOk = true;
			if (parentMetaObject != null) {
				if (SystemInstances.ObjectMgr is IObjectManager13)
					relationOk = relationOk && ((IObjectManager13)SystemInstances.ObjectMgr).ObjectRelationshipChecker.AcceptsChildObject(projectHandle, parentMetaObject.Object, factory.ObjectType, factory.EmbeddedObjectTypes);
				else
					relationOk = relationOk && parentMetaObject.Object.AcceptsChildObject(factory.ObjectType);
			}

			// Check new child <-> parent types:
			IObject parentObject = (parentMetaObject != null) ? parentMetaObject.Object : null;
			// This check also runs with a null parent, so the factory decides whether it can be
			// created with no parent object.
			if (SystemInstances.ObjectMgr is IObjectManager13)
				relationOk = relationOk && ((IObjectManager13)SystemInstances.ObjectMgr).ObjectRelationshipChecker.AcceptsParentObject(projectHandle, factory, parentObject);
			else
				relationOk = relationOk && factory.AcceptsParentObject(parentObject);

			return relationOk;
		}

		/// <summary>
		/// Moves the selection handler from the old project to the new one and drops the cache,
		/// which was built from the old project's selection.
		/// </summary>
		void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			if (oldProject != null)
				oldProject.SelectionChanged -= OnSelectionChanged;
			if (newProject != null)
				newProject.SelectionChanged += OnSelectionChanged;

			ClearCache();
		}

		/// <summary>
		/// Any selection change clears the cache; the rebuild waits until the list is next read.
		/// </summary>
		void OnSelectionChanged(IProject project)
		{
			ClearCache();
		}

		/// <summary>
		/// Batch command words "object addlist"; the index is the single argument after them.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] {
			"object",
			"addlist"
		};
	}
}
