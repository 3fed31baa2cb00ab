using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// The LocalizerManager manages all localizer instances. It creates lazy initialized localizer components. 
	/// All localizers are stored in a map.
	/// </summary>
	internal class LocalizerManager
	{
		/// <summary>
		/// Private, so the only instance is the one reached through Singleton.
		/// </summary>
		private LocalizerManager()
		{
		}
		
		public static LocalizerManager Singleton
		{
			get
			{
				// Created on first access.
				if (s_singleton == null)
					s_singleton = new LocalizerManager();
				return s_singleton;
			}
		}

		/// <summary>
		/// Provides a localizer based on its factory identifier.
		/// </summary>
		/// <param name="guidLocalizer"> The localizer's factory identifier</param>
		/// <returns><c>ISFCLocalizer</c> interface</returns>
		public ISFCLocalizer GetLocalizer(Guid guidLocalizer)
		{
			ISFCLocalizer ret;
			// Each localizer ID is created at most once. A null result, or a creation that throws,
			// is still stored, so later calls return null without retrying.
			if (!_factories.TryGetValue(guidLocalizer, out ret))
			{
				ret = null;
				try
				{
					ret = ComponentManager.Singleton.CreateInstance(guidLocalizer) as ISFCLocalizer;
				}
				finally
				{
					_factories[guidLocalizer] = ret;
				}
			}
			return ret;
		}

		private LDictionary<Guid, ISFCLocalizer> _factories = new LDictionary<Guid, ISFCLocalizer>();

		private static LocalizerManager s_singleton = null;
	}
}
