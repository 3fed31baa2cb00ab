/*
 * Keeps one shared table of script wrappers for the object manager's factories, keyed by each
 * factory's type guid and built once on the first read of the lazy instance. The indexer returns
 * one factory by guid, and search_factories_for filters the same table by the guid of the object
 * type each factory produces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverSystem
{
	internal class ScriptObjectFactories : IScriptObjectFactories
	{
		internal static readonly Lazy<ScriptObjectFactories> S_INSTANCE = new Lazy<ScriptObjectFactories>();

		/// <summary>
		/// Filled in a field initializer, so the factory list is read only when Lazy&lt;T&gt;
		/// constructs the instance; duplicate type guids make ToDictionary throw.
		/// </summary>
		private readonly Dictionary<Guid, ScriptObjectFactory> _factories = SystemInstances.ObjectMgr.ObjectFactoryManager.Factories
		                                                                                 .ToDictionary(
		                                                                                               factory =>
		                                                                                               TypeGuidAttribute.
		                                                                                                       FromObject(
		                                                                                                           factory).Guid,
		                                                                                               factory =>
		                                                                                               new ScriptObjectFactory(
		                                                                                                   factory));

		public IScriptObjectFactory this[Guid factory_guid]
		{
			// Throws KeyNotFoundException for an unknown factory guid.
			get { return _factories[factory_guid]; }
		}

		public IEnumerable<IScriptObjectFactory> search_factories_for(Guid typeguid)
		{
			// A linear scan comparing exact type guids; no match yields an empty sequence.
			foreach (var candidate in _factories.Values)
			{
				if (candidate.object_type == typeguid)
				{
					yield return candidate;
				}
			}
		}


		public IEnumerator<IScriptObjectFactory> GetEnumerator()
		{
			return _factories.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _factories.Values.GetEnumerator();
		}
	}
}
