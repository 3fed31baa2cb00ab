using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.POUEditor
{
	/// <summary>
	/// Contains/collects/maintains all hooks of type T.
	/// </summary>
	/// <typeparam name="T">type of hook which shall be accessed by this hook collection</typeparam>
	class HookCollection<T> : IEnumerable<T>
	{
		List<T> _collection;

		#region IMPL IEnumerable
		public IEnumerator<T> GetEnumerator()
		{
			return Collection.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable)Collection).GetEnumerator();
		}	
		#endregion
		
		internal IEnumerable<T> Collection
		{
			get
			{
				// Hooks are found and instantiated once, on first use, and the same instances are
				// returned afterwards.
				if( _collection == null )
				{
					IEnumerable<Guid> hooks = Core.Components.ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(T).FullName, null);

					_collection = new List<T>();

					foreach( Guid g in hooks )
					{
						object instance = ComponentManager.Singleton.InstanceFactory.CreateInstance(g, null);
						// An instance that is not a T makes this cast throw to the enumerating
						// caller.
						_collection.Add((T)instance);
					}
				}
				return _collection;
			}
		}
	}
}
