/*
 * Holds the project converter factories found among the plug-ins and raises the events around a
 * project conversion. The factory list is built lazily on the first Factories or GetFactory call
 * and kept for later calls. Factories that fail to create are traced and left out. Event handlers
 * are kept in weak multicast delegates, and each Raise method invokes them with this manager as
 * the sender.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectManager
{
	/// <summary>
	/// Plug-in manager which keeps track of all registered converter
	/// plug-ins (in register order).
	/// </summary>
	internal class ProjectConverterFactoryManager : IProjectConverterFactoryManager2
	{
		#region IProjectConverterFactoryManager2 Members

		public IProjectConverterFactory[] Factories
		{
			get
			{
				if (_factories == null)
					Initialize();

				System.Diagnostics.Debug.Assert(_factories != null);
				// Returns the cached array itself, not a copy.
				return _factories;
			}
		}

		public IProjectConverterFactory GetFactory(Guid factoryGuid)
		{
			if (_factories == null)
				Initialize();

			System.Diagnostics.Debug.Assert(_factories != null);
			foreach (IProjectConverterFactory factory in _factories)
			{
				// A linear search that compares each factory's TypeGuid attribute. The first match
				// wins, and null means that no factory carries that GUID.
				if (TypeGuidAttribute.FromObject(factory).Guid == factoryGuid)
					return factory;
			}

			return null;
		}

		#endregion

		#region Private/Internal Methods

		private void Initialize()
		{
			LList<IProjectConverterFactory> factories = new LList<IProjectConverterFactory>();
			foreach (Guid factoryGuid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IProjectConverterFactory).FullName, null))
			{
				try
				{
					IProjectConverterFactory factory = (IProjectConverterFactory)ComponentManager.Singleton.CreateInstance(factoryGuid);
					factories.Add(factory);
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine(string.Format("Failed to create project converter factory {0}: {1}", factoryGuid, ex));
				}
			}

			// Set only after the loop, so _factories stays null until the whole list is built. A
			// plug-in cache that returns nothing leaves an empty array, which still counts as
			// initialized.
			_factories = factories.ToArray();
		}

		/// <summary>
		/// Raise the <see cref="IProjectConverterFactoryManager.BeforeProjectConversion"/> event.
		/// </summary>
		/// <param name="converter">The project converter arguments.</param>
		/// <param name="nProjectHandle">The handle of the project.</param>
		public void RaiseBeginProjectConversion(IProjectConverter converter, int nProjectHandle)
		{
			// The null check runs even when nobody has subscribed, so a null converter always
			// throws.
			if (converter == null)
				throw new ArgumentNullException("converter");

			// The event arguments are created only when at least one handler is registered.
			if (_ehBeforeProjectConversion != null)
			{
				ProjectBeforeImportEventArgs args = new ProjectBeforeImportEventArgs(converter, nProjectHandle);
				// Handlers receive the sender and the arguments packed in an object array, in
				// sender-then-arguments order.
				_ehBeforeProjectConversion.Invoke(new object[] { this, args });
			}
		}

		/// <summary>
		/// Raise the <see cref="IProjectConverterFactoryManager.AfterProjectConversion"/> event.
		/// </summary>
		/// <param name="converter">The project converter arguments.</param>
		/// <param name="exProblem">The exception which occurred (or is null if no exception.)</param>
		public void RaiseEndProjectConversion(IProjectConverter converter, int nProjectHandle, Exception exProblem)
		{
			if (converter == null)
				throw new ArgumentNullException("converter");

			if (_ehAfterProjectConversion != null)
			{
				ProjectAfterImportEventArgs args = new ProjectAfterImportEventArgs(converter, nProjectHandle, exProblem);
				_ehAfterProjectConversion.Invoke(new object[] { this, args });
			}
		}

		#region Events

		public event ProjectBeforeImportEventHandler BeforeProjectConversion
		{
			// Subscribing and unsubscribing replace the stored delegate with the value returned by
			// WeakMulticastDelegate.
			add { _ehBeforeProjectConversion = WeakMulticastDelegate.CombineUnique(_ehBeforeProjectConversion, value); }
			remove { _ehBeforeProjectConversion = WeakMulticastDelegate.Remove(_ehBeforeProjectConversion, value); }
		}
		
		public event ProjectAfterImportEventHandler AfterProjectConversion
		{
			add { _ehAfterProjectConversion = WeakMulticastDelegate.CombineUnique(_ehAfterProjectConversion, value); }
			remove { _ehAfterProjectConversion = WeakMulticastDelegate.Remove(_ehAfterProjectConversion, value); }
		}
		
		#endregion

		private IProjectConverterFactory[] _factories;
		private WeakMulticastDelegate _ehBeforeProjectConversion;
		private WeakMulticastDelegate _ehAfterProjectConversion;
		#endregion
	}
}
