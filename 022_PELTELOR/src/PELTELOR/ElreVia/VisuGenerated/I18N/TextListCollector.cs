using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TextList;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using System;
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisuGenerated.I18N
{
	[TypeGuid("{876460A4-9BF4-4183-8522-465ACAD3BC37}")]
	public sealed class TextlistCollector : ITextlistCollector2
	{
		#region ITextlistCollector Members

		/// <summary>
		/// Gets the Textlists in the search order defined for the project.
		/// <para>The 1st search list is all Textlist objects below the top level of the project.
		/// The 2nd list is all Textlist objects on the top level of the project.
		/// After that, the top-level Textlist objects of each other project are returned.</para>
		/// </summary>
		public ITextListObject[] GetTextlistsInSearchOrder(int iSearchingProject)
		{
			return GetTextlistsInSearchOrder(iSearchingProject, Guid.Empty);
		}

		/// <summary>
		/// With bInApplication true, this keeps objects that have a parent, meaning they sit below
		/// the top level. With false, it keeps top-level objects only. Returns an empty list when
		/// the project yields no object GUIDs.
		/// </summary>
		private List<IMetaObjectStub> CollectTextlistStubs(int iProjectHandle, bool bInApplication)
		{
			List<IMetaObjectStub> lstTextlistStubs = new List<IMetaObjectStub>();
			Guid[] objectGuids = ObjectManagerAccess.GetAllObjects(iProjectHandle);

			IMetaObjectStub metaObject = null;
			bool isMeetCondition = false;
			if (null != objectGuids)
			{
				foreach (Guid g in objectGuids)
				{
					metaObject = ObjectManagerAccess.GetMetaObjectStub(iProjectHandle, g);
					if (bInApplication)
					{
						isMeetCondition = Guid.Empty != metaObject.ParentObjectGuid;
					}
					else
					{
						isMeetCondition = Guid.Empty == metaObject.ParentObjectGuid;
					}

					if (isMeetCondition)
					{
						// The type check runs only for stubs that passed the parent check.
						isMeetCondition = typeof(ITextListObject).IsAssignableFrom(metaObject.ObjectType);
					}

					if (isMeetCondition)
					{
						lstTextlistStubs.Add(metaObject);
					}
				}
			}

			return lstTextlistStubs;
		}

		public ITextListObject[] GetTextlistsInSearchOrder(int iSearchingProject, System.Guid appGuid)
		{

			// collect the meta object stubs of all textlists. 
			// The order - below the top level of the current project, top level of the current project,
			// top level of all other projects in project order.

			List<IMetaObjectStub> lstTextlistStubs = CollectTextlistStubs(iSearchingProject, true);

			// The order of these lists is the search order. Earlier entries shadow later ones with
			// the same key below.
			List<IMetaObjectStub> lstTextlistStubsInCurrentProject = CollectTextlistStubs(iSearchingProject, false);

			List<IMetaObjectStub> lstTextlistStubsInAllProject = new List<IMetaObjectStub>();
			lstTextlistStubsInAllProject.AddRange(lstTextlistStubs);
			lstTextlistStubsInAllProject.AddRange(lstTextlistStubsInCurrentProject);
			IProject[] allProjects = SystemInstances.Engine.Projects.Projects;
			List<IMetaObjectStub> lstTextlistStubsNotInCurrentProject;
			// Other projects follow in the order of the Projects array. The searching project is
			// skipped because it was already added.
			foreach (IProject prj in allProjects)
			{
				if (prj.Handle != iSearchingProject)
				{
					lstTextlistStubsNotInCurrentProject = CollectTextlistStubs(prj.Handle, false);
					lstTextlistStubsInAllProject.AddRange(lstTextlistStubsNotInCurrentProject);
				}
			}

			// make all unique
			// PTS 1100060: name and project handle are used as unique key instead of guid, because otherwise
			// two textlists with the same name in one project are both added.
			List<ITextListObject> lstTextLists = new List<ITextListObject>();
			IMetaObject metaObject = null;
			ITextListObject textlistObject = null;
			Hashtable ht = new Hashtable();
			Guid gAppGuid;
			foreach (IMetaObjectStub objStub in lstTextlistStubsInAllProject)
			{
				gAppGuid = Utilities.GetApplicationGuid(objStub);
				// Skips lists bound to a different application. A list without an application, or
				// a search with an empty appGuid, keeps all lists.
				if ((gAppGuid != Guid.Empty) && (appGuid != Guid.Empty) && (gAppGuid != appGuid))
				{
					continue;
				}
				// The key is name plus project handle, for example "Errors_3". Within one project,
				// the first list in search order wins. Lists of the same name in different
				// projects are all kept.
				if (!ht.ContainsKey(objStub.Name + "_" + objStub.ProjectHandle))		// PTS 1100060
				{
					metaObject = ObjectManagerAccess.GetObjectToRead(objStub.ProjectHandle, objStub.ObjectGuid);
					// The stub's type was already checked as ITextListObject, so this cast matches
					// it.
					textlistObject = (ITextListObject)metaObject.Object;
					lstTextLists.Add(textlistObject);
					ht.Add(objStub.Name + "_" + objStub.ProjectHandle, null); 	// PTS 1100060
				}
			}
			return lstTextLists.ToArray();
		}

		#endregion
	}
}
