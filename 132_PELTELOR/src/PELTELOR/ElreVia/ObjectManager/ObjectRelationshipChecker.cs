/*
 * Decides whether objects may be placed under one another, and checks existing relationships, by
 * asking the plug-in check providers first and then the objects themselves. The providers are
 * created once, in the constructor, and each public method walks them in that order. A provider
 * that throws, or that does not handle the query, is passed over. The first provider that handles
 * the query and refuses ends the call. If none refuses, the factory's or object's own check gives
 * the answer.
 */
using System;
using System.Diagnostics;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectManager
{
	/// <summary>
	/// Implementation of the object relationship manager.
	/// </summary>
	internal class ObjectRelationshipChecker : IObjectRelationshipChecker
	{
		internal ObjectRelationshipChecker()
		{
			// A plug-in that fails to create is left out, so the list holds only the instances
			// that were built.
			foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IObjectRelationshipCheckProvider).FullName, null))
			{
				try
				{
					IObjectRelationshipCheckProvider provider = (IObjectRelationshipCheckProvider)ComponentManager.Singleton.CreateInstance(guid);
					Debug.Assert(provider != null);
					_providers.Add(provider);
				}
				catch
				{
				}
			}
		}

		public bool AcceptsParentObject(int projectHandle, IObjectFactory objectFactory, IObject parentObject)
		{
			if (objectFactory == null)
				throw new ArgumentNullException("objectFactory");

			foreach (IObjectRelationshipCheckProvider provider in _providers)
			{
				try
				{
					bool isHandled, accept;
					// This overload has no index, so it passes -1 where the ordered overload
					// passes the child's index.
					provider.CheckParentObjectAcceptance(projectHandle, objectFactory.ObjectType, objectFactory.EmbeddedObjectTypes, parentObject, -1, out isHandled, out accept);
					// A provider that handles the query and accepts does not end the loop: later
					// providers may still refuse, and the factory still has the final say.
					if (isHandled && !accept)
					{
						return false;
					}
				}
				catch
				{
				}
			}

			return objectFactory.AcceptsParentObject(parentObject);
		}

		public bool AcceptsParentObject(int projectHandle, IObject obj, IObject parentObject)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");
			
			foreach (IObjectRelationshipCheckProvider provider in _providers)
			{
				try
				{
					bool isHandled, accept;
					provider.CheckParentObjectAcceptance(projectHandle, obj, parentObject, out isHandled, out accept);
					if (isHandled && !accept)
					{
						return false;
					}
				}
				catch
				{
				}
			}

			IObject2 obj2 = obj as IObject2;
			// With no parent, an IObject2 is asked whether it may sit at top level, instead of
			// calling AcceptsParentObject with null.
			if (obj2 != null && parentObject == null)
				return obj2.AcceptsTopLevel(projectHandle);

			return obj.AcceptsParentObject(parentObject);
		}

		public bool AcceptsChildObject(int projectHandle, IObject obj, Type childObjectType, Type[] embeddedChildObjectTypes)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			foreach (IObjectRelationshipCheckProvider provider in _providers)
			{
				try
				{
					bool isHandled, accept;
					// This is the same provider call as for a factory, with obj as the would-be
					// parent. The embedded types reach only the providers, not
					// obj.AcceptsChildObject.
					provider.CheckParentObjectAcceptance(projectHandle, childObjectType, embeddedChildObjectTypes, obj, -1, out isHandled, out accept);
					if (isHandled && !accept)
					{
						return false;
					}
				}
				catch
				{
				}
			}

			return obj.AcceptsChildObject(childObjectType);
		}

		public bool AcceptsChildObject(int projectHandle, IOrderedSubObjects obj, Type childObjectType, Type[] embeddedChildObjectTypes, int index)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			if (!(obj is IObject))
				throw new ArgumentException("obj must be an " + typeof(IObject).Name + ".");

			foreach (IObjectRelationshipCheckProvider provider in _providers)
			{
				try
				{
					bool isHandled, accept;
					provider.CheckParentObjectAcceptance(projectHandle, childObjectType, embeddedChildObjectTypes, (IObject)obj, index, out isHandled, out accept);
					if (isHandled && !accept)
					{
						return false;
					}
				}
				catch
				{
				}
			}

			return obj.AcceptsChildObject(childObjectType, index);
		}

		public int CheckRelationships(IObject obj, IObject parentObject, IObject[] childObjects)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			foreach (IObjectRelationshipCheckProvider provider in _providers)
			{
				try
				{
					bool isHandled;
					int result;
					provider.CheckRelationships(obj, parentObject, childObjects, out isHandled, out result);
					// A zero result from a handling provider does not stop the loop; only a
					// non-zero result is returned at once.
					if (isHandled && result != 0)
					{
						return result;
					}
				}
				catch
				{
				}
			}

			return obj.CheckRelationships(parentObject, childObjects);
		}

		private LList<IObjectRelationshipCheckProvider> _providers = new LList<IObjectRelationshipCheckProvider>();
	}
}
