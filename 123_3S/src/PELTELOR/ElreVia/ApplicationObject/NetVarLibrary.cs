/*
 * Finds the compiled library context and function-block signatures for one network-variable
 * protocol library, and collects the library's configurable parameters. UpdateLanguageModel walks
 * the application's library managers to find the library by title, loading its project if needed,
 * and then refreshes that project's language model. The Find* methods all go through
 * FindSignature. FindSignature resolves the library's precompile context from the display name on
 * first use, caches it, and returns the first signature that carries a given attribute. Parameter
 * merges the inputs marked with the three parameter attributes from the manager, send and receive
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.ApplicationObject
{
    public class NetVarLibrary : INetVarLibrary
    {
        /// <summary>
        /// Component id passed to ComponentManager to create the IManagedLibraryManager, which
        /// supplies a library's file path.
        /// </summary>
        static readonly Guid GUID_MANAGEDLIBRARYMANAGER = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");

        /// <summary>
        /// Compared case-insensitively against library-manager entry titles in UpdateLanguageModel.
        /// </summary>
        string _stLibName = string.Empty;
        /// <summary>
        /// GetLibContextByName splits this into name, version and company; only name and company
        /// are used for matching.
        /// </summary>
        string _stDisplayName = string.Empty;
        /// <summary>
        /// Filled by the first successful FindSignature. It stays null after a failed lookup, so
        /// later calls try again.
        /// </summary>
        IPreCompileContext _precom = null;

        public NetVarLibrary(string stLibName, string stDisplayName)
        {
            _stLibName = stLibName;
            _stDisplayName = stDisplayName;
        }

        #region INetVarLibrary Members

        public string LibraryName
        {
            get { return _stLibName; }
        }

        public string LibraryDisplayName
        {
            get { return _stDisplayName; }
        }

        /// <summary>
        /// Returns true only after the language model of the first library with a matching title
        /// has been updated. Returns false if the application object has an empty guid, no entry
        /// matches, or the matching project cannot be found even after loading.
        /// </summary>
        public bool UpdateLanguageModel(IApplicationObject appl)
        {
            Guid guidLibMan = appl.MetaObject.ObjectGuid;
            if (guidLibMan == Guid.Empty)
                return false;

            IMetaObjectStub mStub = SystemInstances.ObjectMgr.GetMetaObjectStub(appl.MetaObject.ProjectHandle, guidLibMan);
            Guid[] guids = mStub.SubObjectGuids;
            foreach (Guid guid in guids)
            {
                // Only sub-objects whose type implements ILibManObject are opened; other children
                // are skipped.
                if (typeof (ILibManObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(appl.MetaObject.ProjectHandle, guid).ObjectType))
                {
                    ILibManObject libMan = (ILibManObject)SystemInstances.ObjectMgr.GetObjectToRead(appl.MetaObject.ProjectHandle, guid).Object;
                    foreach (ILibManItem item in libMan)
                    {
                        IManagedLibrary libEntry = null;
                        // A placeholder item is followed to its effective resolution, which may be
                        // null and is then skipped. Every other item must be an
                        // IManagedLibManItem, or the cast throws.
                        if (item is IPlaceholderLibManItem)
                        {
                            IPlaceholderLibManItem placeholderItem = (IPlaceholderLibManItem)item;
                            libEntry = placeholderItem.EffectiveResolution;
                        }
                        else
                        {
                            IManagedLibManItem managedItem = (IManagedLibManItem)item;
                            libEntry = managedItem.ManagedLibrary;
                        }

                        if (libEntry != null)
                        {
                            // The title match ignores case, so "netvar" matches "NetVar".
                            if (libEntry.Title.ToUpperInvariant() == _stLibName.ToUpperInvariant())
                            {
                                IManagedLibraryManager libMgr = (IManagedLibraryManager)ComponentManager.Singleton.CreateInstance(GUID_MANAGEDLIBRARYMANAGER);
                                string sPath = libMgr.GetFilePath(libEntry);
                                IProject project = SystemInstances.Engine.Projects.GetProjectByPath(sPath);
                                // The library's project is not found by path until the item is
                                // loaded, so Load is called and the lookup is repeated.
                                if (project == null)
                                {
                                    item.Load();
                                    project = SystemInstances.Engine.Projects.GetProjectByPath(sPath);
                                    if (project == null)
                                        return false;
                                }
                                SystemInstances.Engine.UpdateLanguageModel(project.Handle);
                                // Returns at the first match, so later entries or library managers
                                // with the same title are never examined.
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        #region INetVarLibrary Members

        /// <summary>
        /// Each finder returns null when the library context cannot be resolved or when no
        /// signature carries the attribute.
        /// </summary>
        public ISignature FindTxDiagnosis()
        {
            return FindSignature("NetVarPDO_Tx_Diagnosis");
        }

        public ISignature FindRxDiagnosis()
        {
            return FindSignature("NetVarPDO_Rx_Diagnosis");
        }

        public ISignature FindDataItemDUT()
        {
            return FindSignature("NetVarDataItem");
        }

        public ISignature FindNetVarManager()
        {
            return FindSignature("NetVarManager");
        }

        public ISignature FindTxFB()
        {
            return FindSignature("NetVarPDO_Tx");
        }

        public ISignature FindRxFB()
        {
            return FindSignature("NetVarPDO_Rx");
        }

        #endregion
        #region IABLibrary Members

        /// <summary>
        /// Returns null when the manager block is missing; the send and receive blocks are
        /// optional. Entries are keyed by parameter name and the first one added wins. Manager
        /// parameters therefore take precedence over send ones, and send over receive. Hashtable
        /// keeps no order, so the array order is unspecified.
        /// </summary>
        public INetVarParameter[] Parameter
        {
            get
            {
                ISignature signNetVarManager = FindNetVarManager();
                if (signNetVarManager == null)
                    return null;
                Hashtable h = new Hashtable();
                AddNetVarParameter(signNetVarManager, h);

                ISignature signSend = FindTxFB();
                if (signSend != null)
                    AddNetVarParameter(signSend, h);

                ISignature signReceive = FindRxFB();
                if (signReceive != null)
                    AddNetVarParameter(signReceive, h);

                NetVarParameter[] parameter = new NetVarParameter[h.Values.Count]; 
                h.Values.CopyTo(parameter, 0);
                return parameter;
            }
        }

        /// <summary>
        /// A variable counts as a parameter only when it carries all three attributes (setting,
        /// default value and type). A name already in the table is not added again.
        /// </summary>
        private void AddNetVarParameter(ISignature sign, Hashtable ht)
        {
            foreach (IVariable v in sign.Inputs)
            {
                if (v.HasAttribute(NetVarParameter.NETVARATTR_SETTING) &&
                    v.HasAttribute(NetVarParameter.NETVARATTR_DEFAULTVALUE) &&
                    v.HasAttribute(NetVarParameter.NETVARATTR_TYPE))
                {
                    NetVarParameter p = new NetVarParameter(sign, v);
                    if (!ht.ContainsKey(p.Name))
                    {
                        ht.Add(p.Name, p);   
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Scans AllSignatures in order, so when several signatures carry the attribute the first
        /// one wins.
        /// </summary>
        private ISignature FindSignature(string stAttribute)
        {
            if (_precom == null)
            {
                _precom = GetLibContextByName(_stDisplayName);
                if (_precom == null)
                    return null;
            }
             ISignature[] allSign = _precom.AllSignatures;
             foreach (ISignature sign in allSign)
             {
                 if (sign.HasAttribute(stAttribute))
                 {
                     return sign;
                 }
             }
            return null;
        }

        /// <summary>
        /// Returns the first loaded library context whose path parses to the same name and company,
        /// compared case-insensitively. The version is ignored, so any loaded version matches.
        /// Returns null if stLibraryId itself cannot be parsed or no context matches.
        /// </summary>
        private IPreCompileContext GetLibContextByName(string stLibraryId)
        {
             string name, version, company;
             ILibraryLoader3 libEnum = (ILibraryLoader3)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName);
             if (!libEnum.ParseDisplayName(stLibraryId, out name, out version, out company))
                 return null;

            IPreCompileContext[] allAvailLibraryContexts = SystemInstances.LanguageModelMgr.LibraryContexts;

            foreach (IPreCompileContext item in allAvailLibraryContexts)
            {
                string stVersion, stName, stCompany;
                if (libEnum.ParseDisplayName(item.LibraryPath, out stName, out stVersion, out stCompany) &&
                    String.Compare(name, stName, StringComparison.OrdinalIgnoreCase) == 0 &&
                    String.Compare(company, stCompany, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return item;
                }
            }
            return null;
        }

        #endregion
    }
}
