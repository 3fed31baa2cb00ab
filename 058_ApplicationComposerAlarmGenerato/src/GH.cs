using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.LanguageModelUtilities;
using System.Reflection;
using PELTELOR.ElreVia.Composer;

namespace ApplicationComposerAlarmGenerator
{
	/// <summary>
	/// Utility class
	/// </summary>
	public static class GH
	{
		/// <summary>
		/// Auto generated object property
		/// </summary>
		public static readonly Guid GUID_AUTOGENPROP = new Guid("{464CA9FA-12AB-4a3d-8A6D-E610F055506B}");
		/// <summary>
		/// Structured view for devices
		/// </summary>
		public static readonly Guid GUID_SVDEVICES = new Guid("{D9B2B2CC-EA99-4C3B-AA42-1E5C49E65B84}");
		/// <summary>
		/// Structured devices view of the given project
		/// </summary>
		/// <param name="nProj">project handle</param>
		/// <returns>Structured view or null</returns>
		public static IStructuredView SVDevices(int nProj)
		{
			return OM.GetStructuredView(nProj, GUID_SVDEVICES);
		}
		/// <summary>
		/// Primary project handle
		/// </summary>
		public static int PrimaryProject
		{
			get
			{
				return PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;
			}
		}
		/// <summary>
		/// Add an object property to identify the object as auto generated
		/// </summary>
		/// <param name="nProj">Project handle</param>
		/// <param name="gdObj">Guid of the object</param>
		public static void AddAutoGenProperty(int nProj, Guid gdObj)
		{
			// op is null when the guid does not resolve to an IObject. The property is added
			// through the modify wrapper, not through this read-only object.
			IObject op = Resolve<IObject>(nProj, gdObj);
			IObjectProperty ip = CreateInstance<IObjectProperty>(GUID_AUTOGENPROP);
			using (ModifyObjectWrapper<IObject> mow = new ModifyObjectWrapper<IObject>(op))
			{
				mow.Obj.MetaObject.AddProperty(ip);
			}
		}
		/// <summary>
		/// Create and add an object to device tree
		/// </summary>
		/// <typeparam name="T">Required type</typeparam>
		/// <param name="nProj">the project</param>
		/// <param name="gdParent">parent folder guid</param>
		/// <param name="stName">name of the object</param>
		/// <param name="gdType">guid of the object type</param>
		/// <returns>guid of the created object or empty guid</returns>
		public static Guid CreateAndAddObjectOfType<T>(int nProj, Guid gdParent, string stName, Guid gdType)
		{
			// T must be an IObject type. Otherwise Guid.Empty is returned without touching the
			// project.
			if (!typeof(IObject).IsAssignableFrom(typeof(T)))
				return Guid.Empty;
			ISVNode svn = SVDevices(nProj).GetNode(gdParent);
			if (svn == null)
				return Guid.Empty;
			T lfb = default(T);
			Guid gd = Guid.Empty;
			try
			{
				lfb = CreateInstance<T>(gdType);
				Guid gdNew = Guid.NewGuid();
				svn.AddObject(gdNew, (lfb as IObject), stName, -1);
				gd = gdNew;
				AddAutoGenProperty(nProj, gd);
			}
			catch { }
			return gd;
		}
		/// <summary>
		/// Create an object from its factory
		/// </summary>
		/// <typeparam name="T">Type of the object that should be created</typeparam>
		/// <param name="nProj">Project handle where to create it</param>
		/// <param name="gdParent">Project folder where to insert it</param>
		/// <param name="stName">The name of the object</param>
		/// <param name="gdObjFactory">The guid of the object factory</param>
		/// <returns>The guid of the created object</returns>
		public static Guid CreateFactoryAndAddObjectOfType<T>(int nProj, Guid gdParent, string stName, Guid gdObjFactory)
		{
			Guid gd = Guid.Empty;
			try
			{
				IObjectFactory factory = CreateInstance<IObjectFactory>(gdObjFactory);
				if (factory == null)
					return Guid.Empty;
				object o = factory.Create();
				// The created object is checked after Create, and it is discarded if it is not a T
				// or if T is not an IObject type.
				if (!typeof(T).IsAssignableFrom(o.GetType()) || !typeof(IObject).IsAssignableFrom(typeof(T)))
					return Guid.Empty;
				// A null or empty name falls back to the factory's base name, which is then made
				// unique in the target folder.
				string stUniqueName = MakeNameUnique(nProj, gdParent, String.IsNullOrEmpty(stName) ? factory.ObjectBaseName : stName);
				gd = Guid.NewGuid();
				OM.AddObject(nProj, gdParent, gd, o as IObject, stUniqueName, -1);
			}
			catch
			{
				// Any failure, including a failed factory lookup, yields Guid.Empty.
				return Guid.Empty;
			}
			return gd;
		}
		/// <summary>
		/// Enumerate all object of a given type in the project tree, not their childs!
		/// </summary>
		/// <typeparam name="T">Desired type</typeparam>
		/// <param name="nProj">project handle</param>
		/// <param name="gdParent">project folder guid</param>
		/// <returns>Enumeration</returns>
		public static IEnumerable<T> FindSubObjectsOfType<T>(int nProj, Guid gdParent)
		{
			IMetaObjectStub mos = OM.GetMetaObjectStub(nProj, gdParent);
			foreach (Guid gdchild in mos.SubObjectGuids)
			{
				IMetaObjectStub mosub = OM.GetMetaObjectStub(nProj, gdchild);
				// Checking the stub's type before resolving avoids loading children that cannot
				// match.
				if (!typeof(T).IsAssignableFrom(mosub.ObjectType))
					continue;
				T result = Resolve<T>(nProj, mosub.ObjectGuid);
				if (result == null)
					continue;
				yield return result;
			}
		}
		/// <summary>
		/// Enumerate all root objects
		/// </summary>
		/// <typeparam name="T">Desired type</typeparam>
		/// <param name="nProj">project handle</param>
		/// <returns>Enumeration</returns>
		public static IEnumerable<T> FindAllRootsOfType<T>(int nProj)
		{
			foreach (IMetaObjectStub mos in Fun.Map<Guid, IMetaObjectStub>(gd => OM.GetMetaObjectStub(nProj, gd), OM.GetAllObjects(nProj)))
			{
				// A root is an object with no parent guid.
				if (mos.ParentObjectGuid != Guid.Empty || !typeof(T).IsAssignableFrom(mos.ObjectType))
					continue;
				T result = Resolve<T>(nProj, mos.ObjectGuid);
				yield return result;
			}
		}
		/// <summary>
		/// Find the first subobject in a folder of a given type
		/// </summary>
		/// <typeparam name="T">Required type or derived from it</typeparam>
		/// <param name="nProj">Project handle</param>
		/// <param name="gdParent">Guid of the folder</param>
		/// <returns>The first matching object</returns>
		public static Guid FindSubObjectGuidOfType<T>(int nProj, Guid gdParent)
		{
			IMetaObjectStub mos = OM.GetMetaObjectStub(nProj, gdParent);
			foreach (Guid gdchild in mos.SubObjectGuids)
			{
				IMetaObjectStub mosub = OM.GetMetaObjectStub(nProj, gdchild);
				// "First" follows the order of SubObjectGuids. Guid.Empty means no child matches.
				if (typeof(T).IsAssignableFrom(mosub.ObjectType))
					return mosub.ObjectGuid;
			}
			return Guid.Empty;
		}
		/// <summary>
		/// Make an object unique in a folder of the device tree by checking all names, adding a long ongoing number
		/// </summary>
		/// <param name="nProj">Project handle</param>
		/// <param name="gdParent">Project folder where to insert the object</param>
		/// <param name="stName">The original name</param>
		/// <returns>The unique name</returns>
		public static string MakeNameUnique(int nProj, Guid gdParent, string stName)
		{
			IMetaObjectStub mos = OM.GetMetaObjectStub(nProj, gdParent);
			IList<string> SubNames = new List<string>();
			foreach (Guid gdchild in mos.SubObjectGuids)
			{
				IMetaObjectStub mosub = OM.GetMetaObjectStub(nProj, gdchild);
				// Names are compared upper-case invariant, so "Alarm" and "ALARM" collide.
				SubNames.Add(mosub.Name.ToUpperInvariant());
			}
			int i = 1;
			string stBaseName = stName;
			while (SubNames.Contains(stName.ToUpperInvariant()))
			{
				// The suffix is always added to the original name, not stacked. If "Alarm" and
				// "Alarm_1" exist, the result is "Alarm_2".
				stName = stBaseName + "_" + i.ToString();
				i++;
			}
			return stName;
		}
		/// <summary>
		/// Add an object to a project folder
		/// </summary>
		/// <typeparam name="T">Required type or derived type</typeparam>
		/// <param name="nProj">Project handle</param>
		/// <param name="gdParent">Guid of the project folder</param>
		/// <param name="stName">the desired name</param>
		/// <param name="o">The object to be inserted</param>
		/// <returns>The inserted object or null</returns>
		public static T AddObjToFolder<T>(int nProj, Guid gdParent, string stName, T o)
		{
			if (!typeof(IObject).IsAssignableFrom(typeof(T)))
				return default(T);
			ISVNode svn = SVDevices(nProj).GetNode(gdParent);
			if (svn == null)
				return default(T);
			T result = default(T);
			try
			{
				Guid gd = Guid.NewGuid();
				svn.AddObject(gd, o as IObject, stName, -1);
				AddAutoGenProperty(nProj, gd);
				// The object is re-read from the project rather than returning o. Any failure
				// leaves the default value.
				result = Resolve<T>(nProj, gd);
			}
			catch
			{ }
			return result;
		}
		/// <summary>
		/// Access the object manager interface
		/// </summary>
		public static IObjectManager13 OM
		{
			get
			{
				// This is null if the object manager does not implement IObjectManager13.
				return PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr as IObjectManager13;
			}
		}
		/// <summary>
		/// Instantiate an object using the ComponentManager instance
		/// </summary>
		/// <typeparam name="T">Type of the object to be created, should be derived from PELTELOR.ElreVia.Core.Components.IComponent</typeparam>
		/// <param name="gd">Guid of the object to be created</param>
		/// <returns>The created object</returns>
		public static T CreateInstance<T>(Guid gd)
		{
			object o = PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(gd);
			// A created object of the wrong type yields default(T) instead of a cast exception.
			if (!typeof(T).IsAssignableFrom(o.GetType()))
				return default(T);
			return (T)o;
		}
		/// <summary>
		/// Resolve an object from it's guid
		/// </summary>
		/// <typeparam name="T">The type of the object sought for</typeparam>
		/// <param name="nProj">Project handle</param>
		/// <param name="gd">Object guid</param>
		/// <returns>The object or null</returns>
		public static T Resolve<T>(int nProj, Guid gd)
		{
			// This is read access only. For changes, use ResolveW and then Commit.
			IMetaObject mo = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(nProj, gd);
			if (mo == null || !(mo.Object is T))
				return default(T);
			return (T)mo.Object;
		}
		/// <summary>
		/// Resolve an object from the device tree that is to be modified
		/// </summary>
		/// <typeparam name="T">The requested type of the object</typeparam>
		/// <param name="nProj">Project handle</param>
		/// <param name="gd">Guid of the object</param>
		/// <returns>The object or null</returns>
		public static T ResolveW<T>(int nProj, Guid gd)
		{
			IMetaObject mo = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToModify(nProj, gd);
			if (mo == null || !(mo.Object is T))
				return default(T);
			return (T)mo.Object;
		}
		/// <summary>
		/// Commit the object
		/// </summary>
		/// <param name="o">The changed object</param>
		public static void Commit(IObject o)
		{
			// This writes back an object obtained through ResolveW.
			PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.SetObject(o.MetaObject, true, null);
		}
		/// <summary>
		/// Case insensitive comparison
		/// </summary>
		/// <param name="str1">First string</param>
		/// <param name="str2">Second string</param>
		/// <returns>True if same</returns>
		public static bool StrEqIC(string str1, string str2)
		{
			return (String.Compare(str1, str2, StringComparison.InvariantCultureIgnoreCase) == 0);
		}
		/// <summary>
		/// ParseInt helper
		/// </summary>
		/// <param name="stInt">string to parse</param>
		/// <returns>null if cannot be parsed</returns>
		public static int? ParseInt(string stInt)
		{
			try
			{
				// Null, non-numeric and out-of-range input all yield null, because the parse
				// exceptions are caught.
				return stInt == null ? (int?)null : int.Parse(stInt);
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Get the text list of a text
		/// </summary>
		/// <param name="nProj">Project to use</param>
		/// <param name="textRef">text reference</param>
		/// <param name="tlo">out parameter</param>
		/// <returns>The text list -or null</returns>
		public static PELTELOR.ElreVia.TextList.ITextListRow GetTextListRow(int nProj, PELTELOR.ElreVia.Composer.ITextRef textRef, out PELTELOR.ElreVia.TextList.ITextListObject tlo)
		{
			foreach (Guid gd in OM.GetAllObjects(nProj))
			{
				IMetaObjectStub moStub = ApplicationComposerAlarmGenerator.GH.OM.GetMetaObjectStub(nProj, gd);
				// Text lists are matched by type and then by case-insensitive name. The first list
				// holding a matching row ID wins, and tlo refers to that list.
				if (!typeof(PELTELOR.ElreVia.TextList.ITextListObject).IsAssignableFrom(moStub.ObjectType))
					continue;
				if (!StrEqIC(moStub.Name, textRef.TextlistName))
					continue;
				tlo = ApplicationComposerAlarmGenerator.GH.Resolve<PELTELOR.ElreVia.TextList.ITextListObject>(nProj, gd);
				for (int i = 0; i < tlo.Count; i++)
				{
					PELTELOR.ElreVia.TextList.ITextListRow row = tlo.GetTextListRowAt(i);
					if (StrEqIC(row.ID, textRef.Id))
						return row;
				}
			}
			// tlo is null whenever no row is found.
			tlo = null;
			return null;
		}
	}
}
