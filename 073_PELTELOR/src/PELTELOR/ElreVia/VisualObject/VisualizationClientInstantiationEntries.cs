/*
 * Defines what is stored per visualization for client instantiation: a base entry holding the
 * visualization's identification and a per-client behaviour table. It has two kinds. The explicit
 * entry adds a serialized numeric id. The available entry is a runtime helper built from a meta
 * object stub. It records which clients instantiate the visualization by default, and it answers
 * whether the visualization uses default input actions. To answer that, it lazily scans the visual
 * object, read through the object manager, and caches the result.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualObject.Instantiation;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Base class for available entries and explicit ones
    /// serialized yes
    /// </summary>
    public abstract class VisualizationInstantiationEntryBase
        : GenericObject2
        , IVisualizationClientInstantiationEntryBase
    {
        #region Serialized
        /// <summary>
        /// Only the identification constructor guarantees this is non-null; after the parameterless
        /// constructor it stays null unless something else fills it.
        /// </summary>
        [StorageVersion(StorageVersion.StorageVersion_3_4_0_0)]
        [DefaultSerialization("VisuId")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected IVisualObjectIdentification _objectIdent;

        /// <summary>
        /// Created inline so every entry, whichever constructor ran, has a behaviour table to read
        /// from and write to.
        /// </summary>
        [DefaultSerialization("Behaviour")]
        [StorageVersion(StorageVersion.StorageVersion_3_4_0_0)]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected VisualizationInstantiationClientBehaviour _clientsBehaviour = new VisualizationInstantiationClientBehaviour();
        #endregion
        #region Constructors
        protected VisualizationInstantiationEntryBase()
        {
        }
        
        protected VisualizationInstantiationEntryBase(IVisualObjectIdentification identification)
        {
            if (identification == null)
            {
                throw new ArgumentNullException("identification");
            }
            this._objectIdent = identification;
        }
        #endregion

        #region Visualization interface
        public IVisualObjectIdentification Visualization
        {
            get
            {
                return _objectIdent;
            }
        }
        
        /// <summary>
        /// Delegates to the behaviour table, which matches the client by its Equals and GetHashCode
        /// and yields Unspecified when nothing was stored for that client.
        /// </summary>
        public VisualizationClientInstantiationBehaviour GetBehaviourForClient(IVisualizationClientsReference client)
        {
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            return _clientsBehaviour.GetBehaviourByClient(client);
        }
        
        /// <summary>
        /// Writing a behaviour for a client that compares equal to one already stored replaces the
        /// earlier value.
        /// </summary>
        public void SetBehaviourForClient(IVisualizationClientsReference client, VisualizationClientInstantiationBehaviour behaviour)
        {
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            _clientsBehaviour.SetBehaviourByClient(client, behaviour);
        }
        #endregion
        #region internal services
        /// <summary>
        /// Hands out the live table, not a copy, so changes made through the returned object change
        /// this entry.
        /// </summary>
        internal VisualizationInstantiationClientBehaviour GetClientsBehaviour()
        {
            return _clientsBehaviour;
        }
        #endregion
    }

    /// <summary>
    /// serialized yes (keep id)
    /// </summary>
    [TypeGuid("{28102C5E-89A3-48b7-8C0C-C747111B6AB8}")]
    [StorageVersion(StorageVersion.StorageVersion_3_4_0_0)]
    public class VisualizationInstantiationExplicitEntry
        :VisualizationInstantiationEntryBase
         , IVisualizationClientInstantiationExplicitEntry
    {
        #region Serialized
        [StorageVersion(StorageVersion.StorageVersion_3_4_0_0)]
        [DefaultSerialization("Id")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        private long _id;
        #endregion
        #region Constructors
        public VisualizationInstantiationExplicitEntry()
        {
        }
        
        /// <summary>
        /// The id is stored as given, with no uniqueness check here.
        /// </summary>
        internal VisualizationInstantiationExplicitEntry(long id, IVisualObjectIdentification identification)
            :base(identification)
        {
            this._id = id;
        }

        /// <summary>
        /// Always builds a new identification object from the stub, so the null check in the base
        /// constructor cannot fail on this path.
        /// </summary>
        internal VisualizationInstantiationExplicitEntry(long id, IMetaObjectStub mos)
            : this(id, new PELTELOR.ElreVia.VisualObject.Instantiation.VisualObjectIdentification(mos, true))
        {
        }
        #endregion

         #region Visualization interface
        /// <summary>
        /// the internal id of this entry
        /// for implementation in target, so that target can
        /// decide fast whether it must be keept or eliminated
        /// this is simply the '_nVisuId' value of the object
        /// or take an id generated on the fly (increment internal VisuManager value)
        /// </summary>
        public long Id
        {
            get
            {
                return this._id;
            }
        }
         #endregion
    }

    /// <summary>
    /// serialized NO
    /// just a helper used while generation, NOT to be stored because default behaviour may change!
    /// </summary>
    public class VisualizationInstantiationAvailableEntry
        :VisualizationInstantiationEntryBase
         , IVisualizationClientInstantiationAvailableEntry2
        , IVisualizationClientInstantiationAvailableEntry
    {
        //not serialized 
        private bool? _referencesStandardInputDialogs;
        /// <summary>
        /// Taken from the stub at construction and used later to read the visual object from the
        /// same project when the input-dialog flag is computed.
        /// </summary>
        private int _projectHandle;
        #region Runtime
        /// <summary>
        /// Runtime-only set of the clients for which this visualization defaults to Instantiate; it
        /// is filled once in the constructor.
        /// </summary>
        private VisualizationClientReferencesSet _downloadedForClients = new VisualizationClientReferencesSet();
        #endregion
        #region Constructors
        public VisualizationInstantiationAvailableEntry()
        {
        }

        /// <summary>
        /// A null activeByDefault leaves the set empty, so every client defaults to
        /// DoNotInstantiate. A null referencesStdInputDialogs defers the input-dialog check until
        /// ReferencesStandardInputDialogs is first read. The base constructor argument is evaluated
        /// from mos before the assert below runs.
        /// </summary>
        public VisualizationInstantiationAvailableEntry(IVisualizationClientsReference[] activeByDefault, IMetaObjectStub mos, bool? referencesStdInputDialogs)
            :base(new PELTELOR.ElreVia.VisualObject.Instantiation.VisualObjectIdentification(mos, true))
        {
            System.Diagnostics.Debug.Assert(mos != null, "mos != null");
         
            if (activeByDefault != null)
            {
                foreach (IVisualizationClientsReference client in activeByDefault)
                {
                    this._downloadedForClients.Add(client);
                }
            }
            _projectHandle = mos.ProjectHandle;
            this._referencesStandardInputDialogs = referencesStdInputDialogs;
        }

        #endregion
        #region Visualization interface
        /// <summary>
        /// Default behaviour depends only on membership in the set passed at construction. A client
        /// listed in activeByDefault gets Instantiate, and any other client gets DoNotInstantiate;
        /// this method never returns Unspecified.
        /// </summary>
        public VisualizationClientInstantiationBehaviour GetDefaultBehaviourForClient(IVisualizationClientsReference client)
        {
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            if (_downloadedForClients.Contains(client))
            {
                return VisualizationClientInstantiationBehaviour.Instantiate;
            }

            return VisualizationClientInstantiationBehaviour.DoNotInstantiate;
        }

        /// <summary>
        /// if true this visualization is not to be downloaded
        /// since it references one of the standard runtime input
        /// dialogs that cannot be instantiated in the connection dialog
        /// </summary>
        public bool ReferencesStandardInputDialogs
        {
            // Works as a lazy cache: a value passed to the constructor is returned directly;
            // otherwise the first read runs the scan once and stores the result, so later reads
            // skip it.
            get
            {
                if (_referencesStandardInputDialogs.HasValue)
                {
                    return _referencesStandardInputDialogs.Value;
                }
                
                _referencesStandardInputDialogs = CheckForStandardInputDialogReference();
                return _referencesStandardInputDialogs.Value;                
            }
         }

        /// <summary>
        /// Returns true on the first default action found and false only if none exists. It looks
        /// first at every input action on every element of the flattened element list, then at the
        /// hotkeys of the visual object. The object is fetched for reading by the stored project
        /// handle and the identification's object GUID.
        /// </summary>
        private bool CheckForStandardInputDialogReference()
        {
            //check all input events and actions, check all global hotkeys

            //THIS NEEDS TO BE CALLED WHEN PROJECT OTHER THAN OPENED CURRENTLY IS NOT CHANGING (OR READ LOCK IS EXPECTED TO BE KEPT)
            IVisualObject visuObj = (IVisualObject)(SystemInstances.ObjectMgr.GetObjectToRead(_projectHandle, _objectIdent.ObjectGuid)).Object;

            // The element list is flattened so that nested elements are scanned as well as
            // top-level ones.
            FlatVisualElementList lst = new FlatVisualElementList(visuObj.VisualElemList);
            foreach (IVisualElem elem in lst.FlatElements)
            {
                // Elements that do not implement IVisualElem8 have no input events to inspect and
                // are skipped.
                IVisualElem8 iVisElem = elem as IVisualElem8;
                if (iVisElem != null)
                {
                    foreach (IInputEvent evn in iVisElem.InputEvents)
                    {
                        foreach (IInputAction act in evn.Actions)
                        {
                            IInputActionTypeDefault actDefault = act as IInputActionTypeDefault;
                            if (actDefault != null && actDefault.ActionTypeIsDefault)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            // Hotkeys are only checked on visual objects that implement IVisualObject4; for others
            // this part is skipped and the result rests on the element scan alone.
            IVisualObject4 iVO4 = visuObj as IVisualObject4;
            IHotkeysConfiguration iHotkeys = iVO4 != null ? iVO4.Hotkeys : null;
            if (iHotkeys != null)
            {
                foreach (IHotkeyInput hkyInpt in iHotkeys.ConfiguredHotkeys)
                {
                    // Only hotkeys whose action is a standard-action wrapper with a non-null inner
                    // action can count as a default action.
                    IExecuteStandardAction execAct = hkyInpt.InputAction as IExecuteStandardAction;
                    if (execAct != null && execAct.InputAction != null)
                    {
                        IInputActionTypeDefault actDefault = execAct.InputAction as IInputActionTypeDefault;
                        if (actDefault != null && actDefault.ActionTypeIsDefault)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
