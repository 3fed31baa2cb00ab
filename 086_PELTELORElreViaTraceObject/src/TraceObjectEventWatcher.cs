using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using System.Diagnostics;

namespace PELTELOR.ElreVia.TraceObject
{
    /// <summary>
    /// Subscribes as soon as it is constructed; the handlers are static, so each instance adds one
    /// more subscription to the same events.
    /// </summary>
    internal class TraceObjectEventWatcher
    {
        public TraceObjectEventWatcher()
        {
            AttachEvents();
        }

        private static void AttachEvents()
        {
            SystemInstances.Engine.Projects.PrimaryProjectSwitched += OnPrimaryProjectSwitched;
            (OM as IObjectManager).ProjectClosing += OnProjectClosing;
        }

        // when the primary project switches to another one, register a change handler for the new project's structure
        private static void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
        {
            // Without a new primary project there is no structure to watch.
            if (newProject != null) {
                IProjectStructure ps = OM.GetProjectStructure(newProject.Handle);
                ps.Changed -= OnProjectStructureChanged;
                ps.Changed += OnProjectStructureChanged;
            }
            
        }

        // same for closing, remove handler again
        private static void OnProjectClosing(object sender, ProjectClosingEventArgs e)
        {
            IProjectStructure ps = OM.GetProjectStructure(e.ProjectHandle);
            ps.Changed -= OnProjectStructureChanged;
        }



        static IObjectManager8 OM
        {
            get { return (IObjectManager8)(SystemInstances.ObjectMgr); }
        }






        



        /// <summary>
        /// Updates the guids of a Trace object that was pasted to the primary
        /// open project structure.
        /// </summary>
        /// <param name="sender"> the project structure where the change occurs </param>
        /// <param name="e"> the event arguments, containing the change </param>
        private static void OnProjectStructureChanged(object sender, PSChangedEventArgs e)
        {
            IProject primproj = SystemInstances.Engine.Projects.PrimaryProject;
            if (primproj != null)
            {
                foreach (IPSChange change in e.Changes)
                {
                    // Only additions that came from a paste and whose node type implements
                    // ITraceObject4 get new guids; other added nodes keep theirs.
                    if (change.Action == PSChangeAction.Add && (change as IPSAdd).PastedObject != null && IsTrace4Object(change.AffectedNode))
                    {
                        UpdateLMGuids(change.AffectedNode);
                    }
                }
            }
        }






        static bool IsTrace4Object(IPSNode n)
        {
            return typeof(ITraceObject4).IsAssignableFrom(n.ObjectType);
        }

        static void UpdateLMGuids(IPSNode n)
        {
            Debug.Assert(IsTrace4Object(n));

            IMetaObject mo = (OM as IObjectManager).GetObjectToModify(n.ProjectHandle, n.ObjectGuid);
            // Nothing to update when the object cannot be obtained for modification.
            if (mo == null)
                return;

            // SetObject sits in finally so the object obtained for modification is stored back
            // even when the cast or UpdateGuids throws.
            try
            {
                // call this function on the object
                ITraceObject4 to = (ITraceObject4)mo.Object;
                to.UpdateGuids(mo.Name, false);
            }
            finally
            {
                // afterwards store the object again in any case
                (OM as IObjectManager).SetObject(mo, true, null);
            }

        }


    }

}
