/*
 * Base SFC item holding a numeric id and parent id, both starting at -1, and raising IdChanged
 * with the old id whenever Id takes a new value. Subclasses such as SFCAttribute override its null
 * content answers. Static members build input assistant category sets. Transitions and actions
 * each get a variables category, whose accept callback filters variables, and a local objects
 * category, whose filter delegate selects project objects.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SFCObject
{
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{FFE28A0D-D625-4244-83CC-C873A2EB9ACE}")]
    public class SFCItem : GenericObject2, ISFCItem
    {
        #region Fields

        /// <summary>
        /// -1 is the same value IDVOID returns, so an item keeps the void id until Id is set.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Id")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        protected long _id = -1;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("IdParent")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        protected long _idParent = -1;

        #endregion

        #region ISFCItem Members

        public virtual long Id
        {
            set
            {
                // Assigning the current value does nothing, so IdChanged fires only on a real
                // change; setting 5 over -1 stores 5 and sends args carrying -1.
                if (_id != value)
                {
                    long idOld = _id;
                    _id = value;

                    // Raised after the field is updated, so handlers read the new id from the item
                    // and the old one from the args.
                    OnIdChanged(new SFCItemIdChangedEventArgs(this, idOld));
                }
            }
            get { return _id; }
        }

        public long IdParent
        {
            get { return _idParent; }
            set { _idParent = value; }
        }

        public long IDVOID
        {
            get { return -1; }
        }

        public virtual ISFCElement Element
        {
            get { return null; }
        }

        /// <summary>
        /// Base items have no text content and return null, leaving offset and length untouched;
        /// SFCAttribute overrides this to cut text out of its value.
        /// </summary>
        public virtual string GetContentString(ref short nOffset, ref int nLength, bool bWord)
        {
            return null;
        }

        #endregion

        #region ISFCItemContent Members

        /// <summary>
        /// Returns all input assistant categories valid for this SFC item.
        /// </summary>
        /// <returns>Returns all input assistant categories valid for this SFC item.</returns>
        public virtual InputAssistant.IInputAssistantCategory[] InputAssistantCategories
        {
            get { return null; }
        }

        #endregion

        #region Events

        public event SFCItemIdChangedEventHandler IdChanged
        {
            add { _ehIdChanged = WeakMulticastDelegate.CombineUnique(_ehIdChanged, value); }
            remove { _ehIdChanged = WeakMulticastDelegate.Remove(_ehIdChanged, value); }
        }

        protected virtual void OnIdChanged(SFCItemIdChangedEventArgs e)
        {
            if (_ehIdChanged != null)
                _ehIdChanged.Invoke(this, e);
        }
        private WeakMulticastDelegate _ehIdChanged = null;

        #endregion

        #region Methods

        /// <summary>
        /// Built once during type initialization by reading the TRANS property, so every reader
        /// shares this one array and its objects, while the property itself builds new ones on each
        /// get.
        /// </summary>
        protected static readonly InputAssistant.IInputAssistantCategory[] INPUT_ASSISTANT_CATEGORIES_TIMES = SFCItem.INPUT_ASSISTANT_CATEGORIES_TRANS;

        /// <summary>
        /// Each read creates a new two-element array and a new variables category through
        /// ComponentManager, so callers never share these instances.
        /// </summary>
        protected static InputAssistant.IInputAssistantCategory[] INPUT_ASSISTANT_CATEGORIES_TRANS
        {
            get
            {
                InputAssistant.IInputAssistantCategory[] categories = new InputAssistant.IInputAssistantCategory[2];

                InputAssistant.IVariablesInputAssistantCategory catVariables
                    = (InputAssistant.IVariablesInputAssistantCategory)ComponentManager.Singleton.CreateInstance(Common.GUID_CATEGORY_VARIABLES);

                // Hide the library managers (they cannot be accepted)
                ((InputAssistant.IInputAssistantCategory2)catVariables).SetFlag(InputAssistant.CategoryFlags.HideLibManager, true);
                // The callback decides which variables the category offers.
                catVariables.CallbackVariable = OnTransitionInputAssistantVariableAccept;

                categories[0] = catVariables;

                categories[1] = new LocalObjectsInputAssistantCategory(TransitionFilter);

                return categories;
            }
        }

        /// <summary>
        /// Same shape as the transition set, but with the action accept callback and ActionFilter.
        /// </summary>
        protected static InputAssistant.IInputAssistantCategory[] INPUT_ASSISTANT_CATEGORIES_ACTIONS
        {
            get
            {
                InputAssistant.IInputAssistantCategory[] categories = new InputAssistant.IInputAssistantCategory[2];

                InputAssistant.IVariablesInputAssistantCategory catVariables
                    = (InputAssistant.IVariablesInputAssistantCategory)ComponentManager.Singleton.CreateInstance(Common.GUID_CATEGORY_VARIABLES);

                // Hide the library managers (they cannot be accepted)
                ((InputAssistant.IInputAssistantCategory2)catVariables).SetFlag(InputAssistant.CategoryFlags.HideLibManager, true);
                catVariables.CallbackVariable = OnActionInputAssistantVariableAccept;

                categories[0] = catVariables;

                categories[1] = new LocalObjectsInputAssistantCategory(ActionFilter);

                return categories;
            }
        }

        /// <summary>
        /// Created once and shared by every reader, unlike the transition and action properties.
        /// </summary>
        protected static readonly InputAssistant.IInputAssistantCategory[] INPUT_ASSISTANT_CATEGORIES_JUMPS
            = { new SFCJumpLabelsInputAssistantCategory() };

        protected static readonly InputAssistant.IInputAssistantCategory[] INPUT_ASSISTANT_CATEGORIES_QUALIFIERS
            = { new QualifierInputAssistantCategory() };

        /// <summary>
        /// Accepts arrays of BOOL at once. Otherwise it accepts only BOOL or STRUCT variables that
        /// carry neither the transition nor the property attribute and lack the AutomatImplicit
        /// flag.
        /// </summary>
        internal static bool OnActionInputAssistantVariableAccept(IPreCompileContext pcc,
            ISignature signature,
            IVariable variable,
            ISignature signTopLevel,
            ISignature signCurrent)
        {
            if (variable == null)
                return false;

            if (variable.Type.Class == TypeClass.Array)
            {
                if ((variable.Type as IArrayType).Base.Class == TypeClass.BOOL)
                    return true;
            }

            // Other arrays end here, since Array is neither BOOL nor STRUCT; an array of INT, for
            // example, returns false.
            if (variable.Type.Class != TypeClass.BOOL && variable.Type.Class != TypeClass.STRUCT)
                return false;

            if (variable.HasAttribute("transition") || variable.HasAttribute("property"))
                return false;

            // Only the action filter applies this flag check; the transition filter skips it.
            if (variable.GetFlag(VarFlag.AutomatImplicit))
                return false;

            return true;
        }

        /// <summary>
        /// Uses the action filter's rules, except that it also admits arrays of structs whose
        /// declaration has a BOOL member, and it does not check AutomatImplicit.
        /// </summary>
        internal static bool OnTransitionInputAssistantVariableAccept(IPreCompileContext pcc,
            ISignature signature,
            IVariable variable,
            ISignature signTopLevel,
            ISignature signCurrent)
        {
            if (variable == null)
                return false;

            if (variable.Type.Class == TypeClass.Array)
            {
                if ((variable.Type as IArrayType).Base.Class == TypeClass.BOOL)
                    return true;
            }

            // A path at the variable end should also be allowed.
            if (variable.Type.Class == TypeClass.Array
                && (variable.Type as IArrayType).Base.Class == TypeClass.STRUCT)
            {
                IUserdefType type = (variable.Type as IArrayType).Base as IUserdefType;
                // The declaration is looked up by the type's string form; if none is found, the
                // array falls through and is rejected below.
                ISignature signDeclar = pcc.GetSignature(type.ToString());

                if (signDeclar != null)
                {
                    // The first BOOL member found accepts the whole array.
                    foreach (IVariable var in signDeclar.All)
                    {
                        if (var.Type.Class == TypeClass.BOOL)
                            return true;
                    }
                }
            }

            if (variable.Type.Class != TypeClass.BOOL && variable.Type.Class != TypeClass.STRUCT)
            {
                // Arrays of BOOL already returned at the first array check, so every variable
                // reaching this branch is rejected.
                if (variable.Type.Class != TypeClass.Array
                    || (variable.Type as IArrayType).Base.Class != TypeClass.BOOL)
                {
                    return false;
                }
            }
            // Reached only by BOOL and STRUCT variables, which are then excluded when marked with
            // the transition or property attribute.
            if (variable.HasAttribute("transition") || variable.HasAttribute("property"))
                return false;

            return true;
        }

        /// <summary>
        /// Selects existing objects for the transition list: a property object passes if one of its
        /// sub-objects is a getter accessor, and any object whose type implements ITransitionObject
        /// passes.
        /// </summary>
        protected static bool TransitionFilter(int nProjectHandle, System.Guid objectGuid)
        {
            if (SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
            {
                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
                if (typeof(IPropertyObject).IsAssignableFrom(stub.ObjectType))
                {
                    foreach (System.Guid subObjectGuid in stub.SubObjectGuids)
                    {
                        IMetaObjectStub subStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, subObjectGuid);
                        if (typeof(IPropertyAccessorObject).IsAssignableFrom(subStub.ObjectType))
                        {
                            // Check for getter access, because a property has no "stub.Flags" attribute
                            IMetaObject subMeta = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, subObjectGuid);
                            // The as-cast yields null for non-accessor objects, which are skipped;
                            // a setter-only property falls through to the type test below.
                            IPropertyAccessorObject propObj = subMeta.Object as IPropertyAccessorObject;
                            if ((propObj != null) && propObj.IsGetAccessor)
                                return true;
                        }
                    }
                }

                return (stub != null) && typeof(ITransitionObject).IsAssignableFrom(stub.ObjectType);
            }
            return false;
        }

        /// <summary>
        /// Selects existing objects whose type implements IActionObject for the action list.
        /// </summary>
        protected static bool ActionFilter(int nProjectHandle, System.Guid objectGuid)
        {
            if (SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
            {
                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
                return (stub != null) && typeof(IActionObject).IsAssignableFrom(stub.ObjectType);
            }
            return false;
        }

        #endregion
    }
}
