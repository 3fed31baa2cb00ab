/*
 * Keeps one Profiler per application and project, created on first request and reused afterwards.
 * Engine events can only be hooked once the engine system instance exists. If it exists at
 * construction, UIReady is subscribed at once; otherwise the subscription waits for the
 * SystemInstanceCreated notification. When the UI is ready, the manager listens for project
 * closing and object removal. Removing a task object deactivates every profiler bound to it.
 * Closing the primary project cleans up all profilers and clears the table.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.TaskEditor
{
	/// <summary>
	/// Represents the ProfilerMangager and inherits from IProfilerManager.
	/// Handles the ProfilerSupport for all applications
	/// </summary>
	[SystemInterface("PELTELOR.ElreVia.TaskConfig.IProfilerManager")]
	[TypeGuid("{7F3B4A31-CC8E-4e2d-8B7D-C7A0635900A4}")]
	public class ProfilerManager : IProfilerManager
	{
		/// <summary>
		/// Set by whichever path subscribes to UIReady first, so OnEngineReady is attached at most
		/// once.
		/// </summary>
		private bool _initialized = false;
		private System.Collections.Hashtable _htProfiler = new System.Collections.Hashtable();

		public ProfilerManager()
		{
			if (!_initialized)
			{
				// we have to wait for every component until all is loaded...
				if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName))
				{
					_initialized = true;
					SystemInstances.Engine.UIReady += new EngineStateHandler(OnEngineReady);
				}
				else
				{
					ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += new EventHandler(OnSystemInstanceCreated);
				}
			}
		}

		private void OnSystemInstanceCreated(object sender, EventArgs e)
		{
			// Fires for every created system instance; the flag stops later instances from
			// subscribing again.
			if (!_initialized && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName))
			{
				_initialized = true;
				SystemInstances.Engine.UIReady += new EngineStateHandler(OnEngineReady);
			}
		}

		private void OnEngineReady()
		{
			SystemInstances.ObjectMgr.ProjectClosed += new ProjectClosedEventHandler(OnProjectClosed);
			SystemInstances.ObjectMgr.ObjectRemoved += new ObjectRemovedEventHandler(OnObjectRemoved);
		}

		private void OnObjectRemoved(object sender, ObjectRemovedEventArgs e)
		{
			// Only task objects matter; the Count check skips the loop when no profiler exists.
			if (e.MetaObject.Object is ITaskObject && _htProfiler.Count > 0)
			{
				foreach (Profiler p in _htProfiler.Values)
				{
					if (p.CurrentTaskGuid == e.MetaObject.ObjectGuid)
					{
						// The profiler loses its task binding, so it no longer refers to the
						// removed task's guid.
						p.DeactivateAll();
						p.CurrentTaskGuid = Guid.Empty;
					}
				}
			}
		}

		private void OnProjectClosed(object sender, ProjectClosedEventArgs e)
		{
			IProject primProj = SystemInstances.Engine.Projects.PrimaryProject;
			// Closing any project other than the primary one, or closing with no primary project,
			// leaves the profilers untouched.
			if (primProj == null || e.ProjectHandle != primProj.Handle)
				return;
			if (_htProfiler.Count > 0)
			{
				foreach (Profiler p in _htProfiler.Values)
				{
					p.CleanUp();
				}
				_htProfiler.Clear();
			}
		}

		public IProfiler GetProfiler(Guid appGuid, int projectHandle)
		{
			// Combining the guid and the handle with "--" gives the same application in two
			// projects separate profilers.
			string key = appGuid.ToString() + "--" + projectHandle.ToString();
			IProfiler pro = null;
			if (_htProfiler[key] == null)
			{
				pro = new Profiler(appGuid, projectHandle);
				_htProfiler[key] = pro;
			}
			else
			{
				pro = _htProfiler[key] as IProfiler;
			}
			return pro;
		}
	}
}
