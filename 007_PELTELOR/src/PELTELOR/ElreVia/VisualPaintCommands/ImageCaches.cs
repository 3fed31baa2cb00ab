/*
 * Creates one process-wide holder of two image caches, each tied to its own invalidation policy.
 * The online cache also stores transparent variants. It is emptied when the primary project is
 * about to switch, and emptied per application on login or logout. The offline cache is emptied
 * when the active view changes, or every 20 seconds if the frame lacks IFrame8. Each policy
 * attaches to engine and online manager events only once those system instances exist, and waits
 * on SystemInstanceCreated until they do.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	[SystemInterface("PELTELOR.ElreVia.VisualPaintCommands.ImageCaches")]
	[TypeGuid("{533B2721-D14E-4d96-A63C-98E347B0495C}")]
	public class ImageCaches
	{
		/// <summary>
		/// Set only at the end of the constructor, so it stays null until construction succeeds.
		/// </summary>
		static ImageCaches s_Singleton;
		ImagesCacheWithTransparency _onlineCache;
		ImagesCache _offlineCache;

		public static ImageCaches Singleton { get { return s_Singleton; } }

		public ImageCaches()
		{
			// A second construction throws, and a constructor that throws while building the
			// policies leaves Singleton null.
			if (s_Singleton != null)
				throw new InvalidOperationException("There must be only one instance of the ImagesCache");

			_onlineCache = new ImagesCacheWithTransparency(new OnlineCachePolicy());
			_offlineCache = new ImagesCache(new OfflineCachePolicy());

			s_Singleton = this;
		}

		internal IImageCache OfflineCache { get { return _offlineCache; } }
		internal IImageCacheForTransparency OnlineCache { get { return _onlineCache; } }
		
		#region policies

		private abstract class PolicyBase : IImageCacheInvalidationPolicy
		{
			public event EventHandler<OnlineEventArgs> InvalidateCacheByApplication;

			public event EventHandler InvalidateCache;

			protected abstract void AttachToSystemInstances();
			protected abstract bool NeededSystemInstancesAvailable();

			/// <summary>
			/// Calls the abstract methods from the base constructor, before any subclass
			/// constructor body runs, so overrides must rely only on system instances and not on
			/// subclass state.
			/// </summary>
			internal PolicyBase()
			{
				if (NeededSystemInstancesAvailable())
					AttachToSystemInstances();
				else
					ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += OnSystemInstanceCreated;
			}

			/// <summary>
			/// Rechecks on every new system instance and unsubscribes only after attaching, so
			/// attachment happens once.
			/// </summary>
			void OnSystemInstanceCreated(object sender, EventArgs e)
			{
				if (NeededSystemInstancesAvailable())
				{
					AttachToSystemInstances();
					ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= OnSystemInstanceCreated;
				}
			}

			protected void RaiseInvalidateCache()
			{
				if (InvalidateCache != null)
					InvalidateCache(this, EventArgs.Empty);
			}

			protected void RaiseInvalidateCacheByApplication(OnlineEventArgs e)
			{
				if (InvalidateCacheByApplication != null)
					InvalidateCacheByApplication(this, e);
			}
		}

		private class OnlineCachePolicy : PolicyBase
		{
			protected override void AttachToSystemInstances()
			{
				Engine.Projects.BeforePrimaryProjectSwitched += OnBeforePrimaryProjectSwitched;
				OnlineMgr.AfterApplicationLogin += OnAfterApplicationLogin;
				OnlineMgr.AfterApplicationLogout += OnAfterApplicationLogout;
			}

			/// <summary>
			/// Both engine and online manager must exist because AttachToSystemInstances subscribes
			/// to events on each.
			/// </summary>
			protected override bool NeededSystemInstancesAvailable()
			{
				return
					ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName) && 
					ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IOnlineManager).FullName);
			}

			void OnAfterApplicationLogout(object sender, OnlineEventArgs e)
			{
				RaiseInvalidateCacheByApplication(e);
			}

			void OnAfterApplicationLogin(object sender, OnlineEventArgs e)
			{
				RaiseInvalidateCacheByApplication(e);
			}

			void OnBeforePrimaryProjectSwitched(IProject oldProject, IProject newProject)
			{
				RaiseInvalidateCache();
			}
		}

		private class OfflineCachePolicy : PolicyBase
		{
			protected override void AttachToSystemInstances()
			{
				Engine.UIReady += OnUIReady;
			}

			void OnUIReady()
			{
				// Unsubscribes first so the frame hookup runs only for the first UIReady.
				Engine.UIReady -= OnUIReady;
				// We try to cast directly for in some strange situations the frame interface may not be implemented
				IFrame8 frame = Engine.Frame as IFrame8;
				if (frame != null)
					frame.ActiveViewChanged += Invalidate;
				else
				{
					// This fallback would be obsolete if we can be sure that all hosts of ElreVia
					// support the v3.5 interface
					System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
					// 20000 ms: without view-change events the cache is cleared every 20 seconds.
					timer.Interval = 20000;
					timer.Tick += Invalidate;
					timer.Start();
				}
			}

			void Invalidate(object sender, EventArgs e)
			{
				RaiseInvalidateCache();
			}

			protected override bool NeededSystemInstancesAvailable()
			{
				return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName);
			}
		}

		#endregion

	}
}
