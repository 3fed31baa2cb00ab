using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.SFCObject
{
    /// <summary> base item of SFC implementation</summary>
    /// <remarks> every item has an id. if id is 0 then item is not referenced otherwise ActiveId is Id of step or transition</remarks>
    /// <stereotype service="true"/>
    /// <status tested="false" reviewed="false">Used by SFCImplementcationObject Component data representation super-type of SFCStep and SFCTransition</status>

    [TypeGuid("{1F5D280C-521C-4754-8CD9-E723F6603D93}")]
    [StorageVersion("3.3.0.0")]
    public abstract class SFCItem : ISFCItem
    {
        protected SFCItem()
        {
        }

        [DefaultDuplication(DuplicationMethod.AlwaysUseDefault)]
        [StorageVersion("3.3.0.0")]
        long m_id;

        [DefaultDuplication(DuplicationMethod.AlwaysUseDefault)]
        [StorageVersion("3.3.0.0")]
        long m_idParent;

        [DefaultDuplication(DuplicationMethod.AlwaysUseDefault)]
        [StorageVersion("3.3.0.0")]
        [StorageSaveAsNonGenericCollection("3.3.0.0-3.5.0.255")]
        [DefaultSerialization("Props")]
        LList<object> m_propList = new LList<object>();

        public abstract ISFCElement Element
        {
            get;
        }

        #region object members

        /// <returns>hash code</returns>
        public override int GetHashCode()
        {
            // Reading Id may first set up the parent link and assign the Id, so the hash is the Id
            // as it stands after that.
            InitIdParent();
            return Id.GetHashCode();
        }

        #endregion

        #region IArchivable interface

        /// <value>archive to store, return null if none</value>
        /// <remarks> overwrite if more information needs to be stored than just m_idActive</remarks>
        public virtual IArchive Archive
        {
            get
            {
                IArchive archive;

                archive = _Pouobject.VarDeclObjectShell.Engine.ArchiveManager.CreateArchive();
                archive.CurrentVersion = ImplementationObjectComponent.VERSION_IMPLEMENTATION;
                archive[Common.CONST_ID] = Id;
                return archive;
            }
            set
            {
                lock (this)
                {
                    // An archived Id of 0 is replaced by a fresh Id from the board's generator.
                    // The factory's attribute set is then added to the element.
                    Id = value.ReadLong(Common.CONST_ID);
                    if (Id == 0)
                        Id = this.Element.Board.IDGen.Get();
                    if (this is ISFCElement)
                    {
                        (this as ISFCElement).AddAttributes(SFCElementFactory.CreateAttributes(this as ISFCElement));
                    }
                }
            }
        }
        #endregion

        #region IShallowClone interface

        public virtual object ShallowClone()
        {
            ISFCItem item = (ISFCItem)GenericCloner.ShallowClone(this);
            // Each attribute is cloned and added to the clone, so the two do not share attribute
            // objects.
            if (item is ISFCAttributeContainer)
            {
                foreach (ISFCAttribute attr in this.Element.Attributes)//list of real attributes without the whole bunch inbetween usually with default strings!
                {
                    ISFCAttribute attrCloned =
                        ((ISFCAttribute)(attr.ShallowClone()));
                    (item as ISFCAttributeContainer).AddAttributes(
                        new ISFCAttribute[] {attrCloned});
                }
            }
            // The clone keeps this Id unless Duplicate is true, which the base class never
            // reports.
            if (Duplicate)
                item.Id = Element.Board.IDGen.Get();
            return item;
        }

        #endregion

        #region IGenericObject interface

        /// <summary>
        /// Always false here, and the setter discards the value; subclasses decide whether clones
        /// get new Ids.
        /// </summary>
        virtual public bool Duplicate
        {
            get
            { return false; }
            set { }
        }

        /// <summary>Called after an object was deserialized.</summary>
        /// <remarks>Has to be implemented if the object wants to do additional processing.</remarks>
        public virtual void AfterDeserialize()
        {
            InitIdParent();
            // Attributes are only re-created for items that already carry an Id.
            if (Id != IDVOID)
            {
                if (this is ISFCAttributeContainer)
                {
                    (this as ISFCAttributeContainer).AddAttributes(
                        SFCElementFactory.CreateAttributes(this as ISFCAttributeContainer));
                }
            }
        }

        /// <summary>Called before an object is serialized.</summary>
        /// <remarks>Has to be implemented if the object wants to do additional processing.</remarks>
        public virtual void BeforeSerialize() { }

        /// <summary>Called after an object was cloned.</summary>
        /// <remarks>Has to be implemented if the object wants to do additional processing.</remarks>
        // is needed for onlyref objects that have become links but do not have
        // the presence of id for it
        public virtual void AfterClone()
        {
            InitIdParent();
        }

        #endregion

        /// <summary>
        /// Reading the Id first tries to set up the parent link, which may touch the parent ids of
        /// every SFC item of the POU.
        /// </summary>
        public virtual long Id
        {
            get
            {
                InitIdParent();
                return m_id;
            }
            set
            {
                m_id = value;
            }
        }

        private void InitIdParent()
        {
            // Parent still unset: ask the owning POU's implementation object to initialise the SFC
            // items' parents. Without an owning POU nothing happens.
            if (m_idParent == IDVOID)
            {
                IPouObject pouObject = _Pouobject;
                if (pouObject != null)
                    pouObject.ImplementationObject.InitSFCItemsIdParent();
            }
            else if (m_id == IDVOID)
                Id = Element.Board.IDGen.Get();
        }

        /// <summary>
        /// Null when the item has no element or no owning shell.
        /// </summary>
        public IPouObject _Pouobject
        {
            get
            {
                IVarDeclObjectShell objectShell = _VarDeclObjectShell;
                if (objectShell == null)
                    return null;
                else
                    return objectShell.PouObject;
            }
        }

        /// <summary>
        /// The board owner must be an IVarDeclObjectShell; any other owner makes the cast throw.
        /// </summary>
        public IVarDeclObjectShell _VarDeclObjectShell
        {
            get
            {
                ISFCElement element = Element;
                if (element == null)
                    return null;
                else
                    return (IVarDeclObjectShell)element.Board.Owner;
            }
        }
                
        public virtual long IdParent
        {
            get
            {
                return m_idParent;
            }
            set
            {
                m_idParent = value;
                // Clearing the parent also clears the Id, so an item detached from its container
                // loses its identity.
                if (m_idParent == IDVOID)
                    Id = IDVOID;
            }
        }

        internal long IDVOID
        {
            get
            { return PELTELOR.ElreVia.Core.Engine.EngineIDGen.IDVOID; }
        }

        /// <summary>
        /// These arrays are resolved once, when the type is first used, so the engine's object
        /// manager must be available by then. They are shared by all elements of a kind.
        /// </summary>
        internal static IInputAssistantCategory[] INPUT_ASSISTANT_CATEGORIES_ACTIONS =
            new IInputAssistantCategory[] {
                SystemInstances.Engine.ObjectManager.Find<IInputAssistantCategory>(typeof(SFCActionTypeInputAssistantCategory))
            };

        internal static IInputAssistantCategory[] INPUT_ASSISTANT_CATEGORIES_QUALIFIERS =
            new IInputAssistantCategory[] {
                SystemInstances.Engine.ObjectManager.Find<IInputAssistantCategory>(typeof(SFCQualifierAttributeInputAssistantCategory))
            };

        internal static IInputAssistantCategory[] INPUT_ASSISTANT_CATEGORIES_JUMPS =
                new IInputAssistantCategory[] {
                SystemInstances.Engine.ObjectManager.Find<IInputAssistantCategory>(typeof(SFCJumpAttributeInputAssistantCategory))
                };

        internal static IInputAssistantCategory[] INPUT_ASSISTANT_CATEGORIES_TIMES =
                    new IInputAssistantCategory[] {
                SystemInstances.Engine.ObjectManager.Find<IInputAssistantCategory>(typeof(SFCTimeAttributeInputAssistantCategory))
                    };

        internal static IInputAssistantCategory[] INPUT_ASSISTANT_CATEGORIES_TRANS =
                        new IInputAssistantCategory[] {
                SystemInstances.Engine.ObjectManager.Find<IInputAssistantCategory>(typeof(SFCTransitionAttributeInputAssistantCategory))
                        };

        /// <summary>
        /// Null by default; SFCElement.GetInputAssistantCategories then falls back to categories
        /// chosen per attribute.
        /// </summary>
        public virtual IInputAssistantCategory[] InputAssistantCategories
        {
            get { return null; }
        }
    }
}
