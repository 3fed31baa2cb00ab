/*
 * Adapters that turn structured-view paste events into project-structure paste events for a
 * caller's handler. Each keeps the structure so that GUIDs in the view's args can be resolved to
 * nodes, and Call returns at once when there is no handler. The conflict adapter also carries
 * Cancel and the overwrite flags back into the view's args, so the handler's choices steer the
 * view's paste.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectManager
{
	internal class PasteEventHandlerWrapper
	{
		private ProjectStructure _projectStructure;
		private EventHandler<PSPasteEventArgs> _handler;

		internal PasteEventHandlerWrapper(ProjectStructure projectStructure, EventHandler<PSPasteEventArgs> handler)
		{
			if (projectStructure == null)
				throw new ArgumentNullException("projectStructure");

			_projectStructure = projectStructure;
			_handler = handler;
		}

		internal void Call(object sender, StructuredViewPasteNodeEventArgs e)
		{
			if (_handler == null)
				return; //nobody is interested

			// The parent GUID is resolved to a node through the structure; name, object GUID,
			// object, properties and exception pass through unchanged.
			_handler(sender, new PSPasteEventArgs(
				e.Name,
				_projectStructure.FindNode(e.ParentSVNodeGuid, true),
				e.ObjectGuid,
				e.Object,
				e.Properties,
				e.Exception));
		}
	}

	internal class PasteSkipEventHandlerWrapper
	{
		private ProjectStructure _projectStructure;
		private EventHandler<PSPasteSkipEventArgs> _handler;

		internal PasteSkipEventHandlerWrapper(ProjectStructure projectStructure, EventHandler<PSPasteSkipEventArgs> handler)
		{
			if (projectStructure == null)
				throw new ArgumentNullException("projectStructure");

			_projectStructure = projectStructure;
			_handler = handler;
		}

		internal void Call(object sender, StructuredViewPasteSkipEventArgs e)
		{
			if (_handler == null)
				return; //nobody is interested

			// Only the skipped object names are forwarded; the structure is not used here.
			_handler(sender, new PSPasteSkipEventArgs(
				e.ObjectNames));
		}
	}

	internal class PasteConflictEventHandlerWrapper
	{
		private ProjectStructure _projectStructure;
		private EventHandler<PSPasteConflictEventArgs> _handler;

		internal PasteConflictEventHandlerWrapper(ProjectStructure projectStructure, EventHandler<PSPasteConflictEventArgs> handler)
		{
			if (projectStructure == null)
				throw new ArgumentNullException("projectStructure");

			_projectStructure = projectStructure;
			_handler = handler;
		}

		internal void Call(object sender, StructuredViewPasteConflictEventArgs e)
		{
			if (_handler == null)
				return; //nobody is interested

			//initialize event arguments
			PSPasteConflict[] conflicts = new PSPasteConflict[e.Conflicts.Length];
			// Builds one project-structure conflict per view conflict at the same position, so
			// index i names the same conflict on both sides.
			for (int i = 0; i < conflicts.Length; i++)
			{
				PasteConflict conflict = e.Conflicts[i];

				conflicts[i] = new PSPasteConflict(
					conflict.Name,
					_projectStructure.FindNode(conflict.ExistingObjectGuid, true),
					_projectStructure.FindNode(conflict.NewParentSVNodeGuid, true),
					conflict.NewObjectGuid,
					conflict.NewObject,
					conflict.NewProperties,
					conflict.InternalData);
				conflicts[i].Overwrite = e.GetOverwriteFlag(i); //inherit overwrite flags
			}
			PSPasteConflictEventArgs args = new PSPasteConflictEventArgs(conflicts);

			//raise event
			_handler(sender, args);

			//update parent event arguments
			e.Cancel = args.Cancel;
			// Each overwrite flag is written back by index after Cancel. Example: a handler that
			// sets conflict 0 to overwrite and leaves conflict 1 alone makes the view see exactly
			// that.
			for (int i = 0; i < conflicts.Length; i++)
				e.SetOverwriteFlag(i, args.GetOverwriteFlag(i));
		}
	}
}
