/*
 * Builds a list of typed wrappers for the visualization clients found among the direct children of
 * one visualization-manager object, and answers questions about them: whether any needs files
 * downloaded, and which clients are target or web clients. The constructor reads only meta-object
 * stubs and sorts each child into a web, target or HMI wrapper by its object type, checking in
 * that order; children matching none of these are dropped. Each wrapper keeps its stub and loads
 * the full client object from the object manager only on first access to the protected
 * ClientObject, then caches it. RequiresFileDownload is fixed for each wrapper kind, except HMI
 * wrappers, where it depends on whether the stub is an HMI target client.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualObject
{
    internal class ClientsCollection
    {
        /// <summary>
        /// Filled once by the constructor, in the order of the manager's sub-object GUIDs; no other
        /// member adds or removes entries.
        /// </summary>
        private List<ClientInfo> _clients = new List<ClientInfo> ();

        public ClientsCollection(int projectHandle, Guid visuMgrGuid)
        {
            IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, visuMgrGuid);
            foreach (Guid guid in stub.SubObjectGuids)
            {
                IMetaObjectStub substub = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, guid);
                // The checks run in order, so a type implementing both the web and target
                // interfaces becomes a web wrapper only. HMI target client objects also go to the
                // HMI wrapper, which then reports that it needs a download.
                if (typeof (IWebVisualizationObject).IsAssignableFrom(substub.ObjectType))
                    _clients.Add(new WebVisuClientInfo(substub));
                else if (typeof (ITargetVisualizationObject).IsAssignableFrom(substub.ObjectType))
                    _clients.Add(new TargetVisuClientInfo(substub));
                else if (typeof (IHMIVisualizationObject).IsAssignableFrom(substub.ObjectType)
                         || typeof(HMITargetVisualizationClientObject).IsAssignableFrom(substub.ObjectType))
                {
                    _clients.Add(new HMIClientInfo(substub));
                }
            }
        }

        /// <summary>
        /// Returns true at the first wrapper that needs a download. Returns false for an empty
        /// collection or one holding only non-target HMI wrappers, because web and target wrappers
        /// always report true.
        /// </summary>
        public bool AnyRequiresFilesDownload
        {
            get
            {
                foreach (ClientInfo client in _clients)
                {
                    if (client.RequiresFileDownload)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Builds a whole filtered list just to count it, so each read walks the entire collection.
        /// </summary>
        public bool ContainsTargetvisu
        {
            get { return GetTargetVisus().Count > 0; }
        }

        public bool ContainsWebvisu
        {
            get { return GetWebVisus().Count > 0; }
        }

        public ICollection<TargetVisuClientInfo> GetTargetVisus()
        {
            return FilterByType<TargetVisuClientInfo>();
        }

        public ICollection<WebVisuClientInfo> GetWebVisus()
        {
            return FilterByType<WebVisuClientInfo>();
        }

        /// <summary>
        /// Returns a new list with the wrappers whose runtime type is T or derives from it, in
        /// collection order, so callers can change the result without touching the collection.
        /// Example: with clients [web, HMI, target] and T = WebVisuClientInfo, the result holds one
        /// item.
        /// </summary>
        private ICollection<T> FilterByType<T>() where T : ClientInfo
        {
            List<T> result = new List<T>();

            foreach (ClientInfo client in _clients)
            {
                if (client is T)
                    result.Add((T) client);
            }

            return result;
        }
    }


    /// <summary>
    /// Base class for wrappers of IVisualizationClient objects.
    /// Because of lazy initalization of this interface, this class should
    /// not be access intensively.
    /// </summary>
    internal abstract class ClientInfo
    {
        /// <summary>
        /// Stays null until ClientObject is first read, then holds the loaded client object for the
        /// rest of the wrapper's life.
        /// </summary>
        private IVisualizationClientObject _clientLazy;
        private IMetaObjectStub _mos;

        public abstract bool RequiresFileDownload { get;}

        protected ClientInfo(IMetaObjectStub mos)
        {
            // These assertions run only in debug builds; in a release build a null stub is stored
            // anyway and fails on the first property access.
            Debug.Assert(mos != null, "mos != null");
            Debug.Assert(typeof (IVisualizationClientObject).IsAssignableFrom(mos.ObjectType),
                         "typeof(IVisualizationClientObject).IsAssignableFrom(mos.ObjectType)");
        
            _mos = mos;
        }

        public int ClientObjectProjectHandle
        {
            get { return _mos.ProjectHandle; }
        }

        public Guid ClientObjectGuid
        {
            get { return _mos.ObjectGuid; }
        }

        public string ClientName
        {
            get
            {
                return _mos.Name;
            }
        }

        protected IVisualizationClientObject ClientObject
        {
            get
            {
                if (_clientLazy != null)
                    return _clientLazy;
                    
                // Loaded through the object manager using the stub's project handle and GUID; a
                // failed cast throws InvalidCastException here, not in the constructor.
                _clientLazy = (IVisualizationClientObject)SystemInstances.ObjectMgr.GetObjectToRead(_mos.ProjectHandle, _mos.ObjectGuid).Object;
                return _clientLazy;
            }
        }
    }


    internal class TargetVisuClientInfo : ClientInfo
    {
        public TargetVisuClientInfo(IMetaObjectStub mosTargetVisu) : base(mosTargetVisu)
        {
            Debug.Assert(typeof(ITargetVisualizationObject).IsAssignableFrom(mosTargetVisu.ObjectType),
                "typeof(ITargetVisualizationObject).IsAssignableFrom(mosTargetVisu.ObjectType)");
        }

        public ITargetVisualizationViewSettings ViewSettings
        {
            get
            {
                // The first read triggers the lazy load; the cast relies on the type that the
                // constructor asserts.
                return ((ITargetVisualizationObject) ClientObject).ViewSettings;
            }
        }

        public override bool RequiresFileDownload
        {
            get { return true; }
        }
    }


    internal class HMIClientInfo : ClientInfo
    {
        private bool _isHmiTarget;

        public HMIClientInfo(IMetaObjectStub mosHMI) : base(mosHMI)
        {
            // Decided once, from the stub type: HMI target client objects need a file download,
            // other HMI objects do not. Only the non-target case is asserted.
            _isHmiTarget = typeof (HMITargetVisualizationClientObject).IsAssignableFrom(mosHMI.ObjectType);
            if(!_isHmiTarget)
                Debug.Assert(typeof(IHMIVisualizationObject).IsAssignableFrom(mosHMI.ObjectType), 
                "typeof(IHMIVisualizationObject).IsAssignableFrom(mosHMI.ObjectType)");
        }

        public override bool RequiresFileDownload
        {
            get { return _isHmiTarget; }
        }
    }


    internal class WebVisuClientInfo : ClientInfo
    {
        public WebVisuClientInfo(IMetaObjectStub mosWebvisu) : base(mosWebvisu)
        {
            Debug.Assert(typeof(IWebVisualizationObject).IsAssignableFrom(mosWebvisu.ObjectType), 
                "typeof(IWebVisualizationObject).IsAssignableFrom(mosWebvisu.ObjectType)");
        }

        public IWebVisualizationViewSettings ViewSettings
        {
            get
            {
                return ((IWebVisualizationObject) ClientObject).ViewSettings;
            }
        }

        public override bool RequiresFileDownload
        {
            get { return true; }
        }
      
        /// <summary>
        /// The inverse of the client's RequiresDownloadedVisualization flag; reading it loads the
        /// client object if that has not happened yet.
        /// </summary>
        public bool ClientWebVisu
        {
            get
            {
                return ! ClientObject.RequiresDownloadedVisualization;
            }
        }
        
        /// <summary>
        /// Reads through ViewSettings, so the first access also loads the client object.
        /// </summary>
        public string StartVisu
        {
            get
            {
                return ViewSettings.StartVisu;
            }
        }
    }
}
