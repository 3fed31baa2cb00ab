/*
 * Builds the protector list lazily on the first read of Protectors. Every type the plugin cache
 * lists under the protector interface's full name is instantiated once. Later reads reuse the same
 * instances without asking the cache again.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.GVLEditor
{
    /// <summary>
    /// Caches <see cref="IGeneratedObjectProtector">IGeneratedObjectProtectors</see> from the plugin cache.
    /// </summary>
	class GeneratableObjectProtectors
	{
		List<IGeneratedObjectProtector> m_protectors;
		public IEnumerable<IGeneratedObjectProtector> Protectors
		{
			get
			{
				if(m_protectors == null)
				{
                    IEnumerable<Guid> guids = ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IGeneratedObjectProtector).FullName,
						null);

					m_protectors = new List<IGeneratedObjectProtector>();
					foreach(Guid guid in guids)
					{
                        IGeneratedObjectProtector protector = (IGeneratedObjectProtector)ComponentManager.Singleton.InstanceFactory.CreateInstance(guid, null);
						m_protectors.Add(protector);
					}
				}
				// Callers get a read-only wrapper, so they cannot add or remove protectors from
				// the cached list.
				return m_protectors.AsReadOnly();
			}
		}
	}
}
