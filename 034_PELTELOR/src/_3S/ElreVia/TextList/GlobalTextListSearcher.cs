using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Options;


namespace PELTELOR.ElreVia.TextList
{
	/// <summary>
	/// This class is used by TextEditions to find a GlobalTextList in the project, where a textentry searched for is located.
    /// GlobalTextLists inside an app are preferred over GlobalTextLists in the pool if existing, although they are not located 
    /// following their path in the project tree.
	/// </summary>
	[TypeGuid("{3FD0BDD1-F4C3-4E69-B5F6-1C9DE5476845}")]
	public class GlobalTextListSearcher : IGlobalTextListSearcher
	{
		/// <summary>
		/// Matches the TypeGuid attribute of GlobalTextListObject, so ComponentManager creates that
		/// class from it.
		/// </summary>
		private static readonly Guid GUID_GLOBALTEXTLISTOBJECTTYPE = new Guid("{63784CBB-9BA0-45e6-9D69-BABF3F040511}");		// GUID of the GlobalTextListObject-Type 
		/// <summary>
		/// Fixed object GUID given to every pool list created here, so the pool list has the same
		/// GUID in each project.
		/// </summary>
		private static readonly Guid GUID_GLOBALTEXTLISTOBJECT = new Guid("{B5430773-3042-47d6-A6D3-28650A6CE532}");			// GUID of the GlobalTextListObject

		private int _iSearchingProjectHandle;
		private IMetaObjectStub _mosSearchingObject;
		private Boolean _bApplicationGuid;							// if TRUE the given GUID is an application GUID
		private Guid _appGuid = Guid.Empty;

		/// <summary>
		/// Constructor
		/// </summary>
		public GlobalTextListSearcher() : base()
		{ }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="iSearchingProject">Handle of the project where the given object is located.</param>
		/// <param name="gdSearchingObject">Guid of the object which wants to have a reference for a textlist entry.</param>
		/// <param name="bApplicationGuid">flag which indicates if the GUID is an application GUID ( ignored in TransferReference() of TextListSearcher )</param>
		public GlobalTextListSearcher(int iSearchingProject,  Guid gdSearchingObject, bool bApplicationGuid) : base()
		{
            Initialize(iSearchingProject, gdSearchingObject, bApplicationGuid);
        }

		/// <summary>
		/// Initialize the Searcher.
		/// </summary>
		/// <param name="iSearchingProject">Handle of the project where the given object is located.</param>
		/// <param name="gdSearchingObject">Guid of the object which wants to have a reference for a textlist entry.</param>
		/// <param name="bApplicationGuid">flag which indicates if the GUID is an application GUID</param>
		public void Initialize(int iSearchingProject, Guid gdSearchingObject, bool bApplicationGuid)
		{
			_iSearchingProjectHandle = iSearchingProject;
			_bApplicationGuid = bApplicationGuid;

			// Get the MetaObject of the object being compiled (commonly a POU).
			_mosSearchingObject = SystemInstances.ObjectMgr.GetMetaObjectStub(_iSearchingProjectHandle, gdSearchingObject);

			// If the given object is not an application, we take the GUID from the parent object if that is an application.
			if (!_bApplicationGuid && _mosSearchingObject.ParentObjectGuid != Guid.Empty)	
			{
				IMetaObjectStub mosParent;

				// The parents are walked upwards until an application or the top level is reached.
				mosParent = SystemInstances.ObjectMgr.GetMetaObjectStub(_iSearchingProjectHandle, _mosSearchingObject.ParentObjectGuid);
				while (!typeof(IApplicationObject).IsAssignableFrom(mosParent.ObjectType) && mosParent.ParentObjectGuid != Guid.Empty)
					mosParent = SystemInstances.ObjectMgr.GetMetaObjectStub(_iSearchingProjectHandle, mosParent.ParentObjectGuid);

				// check if parent is an applicationObject
                if (typeof(IApplicationObject).IsAssignableFrom(mosParent.ObjectType))
				{
					_bApplicationGuid = true;
                    _appGuid = mosParent.ObjectGuid;
				}
			}
            else if (_bApplicationGuid)
			{
                // With bApplicationGuid set, the searching object is itself the application.
                _appGuid = _mosSearchingObject.ObjectGuid;
			}
		}

		/// <summary>
		/// Searches all GlobalTextLists for the given text. If the text is not found, the GlobalTextList
		/// of the application (with /ts) or of the pool is returned; it is created if not existing.
		/// </summary>
		/// <param name="stText">Text to search for.</param>
		/// <param name="bExists">Flag which indicates if the text is already in the GlobalTextList.</param>
		/// <param name="stId">Reference-Id of the TextList-Text</param>
		/// <returns>The GlobalTextList containing the text, else the Pool GlobalTextList or the AppGlobalTextList in case of /ts.</returns>
		public IMetaObjectStub SearchForTextList(String stText, out bool bExists, out string stId)
		{
		    // Lists are tried in the order ObjectMgr returns them, and the first list holding the
		    // text wins.
		    List<IMetaObjectStub> allGlobalTextLists = FindAllGlobalTextListsInSearchOrder();

		    foreach (IMetaObjectStub mosTextList in allGlobalTextLists)
		    {
		        if (this.CheckTextListForEntry(mosTextList, stText, out stId))
		        {
		            bExists = true;
		            return mosTextList;
		        }
		    }

		    bExists = false;
		    stId = string.Empty;
		    // The application's list is used only when an application GUID is known and pool
		    // objects are disabled. Otherwise the pool list is used, even for an object inside an
		    // application.
		    if (_appGuid != Guid.Empty && Utilities.NoPoolObjects)
		    {
		        return FindAppGlobalTextList(allGlobalTextLists);
		    }
		    return FindPoolGlobalTextList(allGlobalTextLists);
		}

		/// <summary>
		/// Gets the fist GlobalTextList, that is a PoolObject. 
		/// If no one is existing, it is created here.
		/// </summary>
		/// <param name="allGlobalTextLists"></param>
		/// <returns></returns>
		public IMetaObjectStub FindPoolGlobalTextList(List<IMetaObjectStub> allGlobalTextLists)
		{
			foreach (IMetaObjectStub mosGTextList in allGlobalTextLists)
			{
                // A list without a parent is a pool list.
                if (mosGTextList.ParentObjectGuid == Guid.Empty)
                    return mosGTextList;
			}
			// if no GlobalTextList was found -> create one directly
			return this.CreateGlobalTextList();
		}

		/// <summary>
		/// Gets the fist GlobalTextList, that is an App object. 
		/// If no one is existing, it is created here.
		/// </summary>
		/// <param name="allGlobalTextLists"></param>
		/// <returns></returns>
		public IMetaObjectStub FindAppGlobalTextList(List<IMetaObjectStub> allGlobalTextLists)
		{
			foreach (IMetaObjectStub mosGTextList in allGlobalTextLists)
			{
                // When called from SearchForTextList in this mode, the list holds only lists under
                // _appGuid, so the first one with a parent belongs to this application.
                if (mosGTextList.ParentObjectGuid != Guid.Empty)
                    return mosGTextList;
			}
			// if no GlobalTextList was found -> create one directly
			return this.CreateGlobalTextList();
		}


		/// <summary>
		/// Initializes all GlobalTextList-Objects in the order they will be searched (App's first, then Pool).
		/// </summary>
		private List<IMetaObjectStub> FindAllGlobalTextListsInSearchOrder()
		{
            List<IMetaObjectStub> guids = new List<IMetaObjectStub>();
            foreach (Guid guid in SystemInstances.ObjectMgr.GetAllObjects(this._iSearchingProjectHandle))
            {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(this._iSearchingProjectHandle, guid);
                // The filter is by IGlobalTextListObject, so any implementing type counts, not
                // only GlobalTextListObject.
                if(typeof(IGlobalTextListObject).IsAssignableFrom(mos.ObjectType))
                {
                    // With pool objects disabled, only lists directly under _appGuid are
                    // collected. With no application GUID the top-level lists are collected.
                    if (Utilities.NoPoolObjects)
                    {
                        if (mos.ParentObjectGuid == _appGuid)
                        {
                            guids.Add(mos);
                        }
                    }
                    else
                        guids.Add(mos);
                }
            }
			return guids;
		}

		/// <summary>
		/// Creates an GlobalTextListObject inside a CP.ApplicationPool or an ApplicationObject whether the object specified object is.
		/// </summary>
		/// <remarks>The created GlobalTextListObject will not be shown in the object tree until the folder be collapsed and refreshed.</remarks>
		/// <returns>A stub to the newly created object.</returns>
		private IMetaObjectStub CreateGlobalTextList()
		{
			IObject obj = (IObject)ComponentManager.Singleton.CreateInstance(GUID_GLOBALTEXTLISTOBJECTTYPE);
			Guid guidObjectGuid = System.Guid.NewGuid();
			Guid guidParent = _appGuid;
            // Without an application, or with pool objects allowed, the list goes to the top level
            // under the fixed GUID. Otherwise it goes under the application with a fresh GUID.
            if (_appGuid == Guid.Empty || !Utilities.NoPoolObjects)
            {
                guidParent = Guid.Empty;
                guidObjectGuid = GUID_GLOBALTEXTLISTOBJECT; 
            }

            Guid guidNewObject = SystemInstances.ObjectMgr.AddObject(_iSearchingProjectHandle, guidParent, guidObjectGuid, obj, "GlobalTextList", -1);

            // Runs only once the new list has been added to the project, and with no batch
            // arguments.
            UpdateTextIdsCommand cmdUpdateText = new UpdateTextIdsCommand();
            cmdUpdateText.ExecuteBatch(new string[] { });
			return SystemInstances.ObjectMgr.GetMetaObjectStub(this._iSearchingProjectHandle, guidNewObject);
		}


		/// <summary>
		/// Checks if the given MetaObject is a TextList and if so, it searches for the given text in this textList.
		/// </summary>
		/// <param name="mosTextList">moOject to check.</param>
		/// <param name="stSearchedEntry">Text to search for.</param>
		/// <param name="stId">Id of the text row.</param>
		/// <returns><c>true</c> if the given MetaObject is a TextList and and contains the given text, else <c>false</c>. </returns>
		private bool CheckTextListForEntry(IMetaObjectStub mosTextList, String stSearchedEntry, out string stId)
		{
            // The full object is read for each list. A stub whose object does not implement
            // ITextListObject makes this cast throw.
            ITextListObject obj = (ITextListObject)SystemInstances.ObjectMgr.GetObjectToRead(mosTextList.ProjectHandle, mosTextList.ObjectGuid).Object;
			int nRow = 0;
			if (obj.ContainsText(stSearchedEntry, 1, out nRow))
			{
				// nRow set by ContainsText is the row index passed on here.
				ITextListRow tlRow = obj.GetTextListRowAt(nRow);
				stId = tlRow.ID;
				return true;
			}
			stId = string.Empty;
			return false;
		}


	}
}
