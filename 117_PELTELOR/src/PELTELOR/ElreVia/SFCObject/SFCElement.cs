/*
 * Base for SFC elements that carry attributes. Attributes are kept twice: _listAttributes is the
 * ordered, serialized list, and _attributes is a lookup by attribute GUID that is rebuilt from the
 * list after clone and deserialization. Both must be changed together. AddAttributes merges a set
 * of attributes: it appends new ones and raises AttributeAdded, or replaces one with the same GUID
 * in place while carrying over its value and ids. Subclasses read required attributes through
 * GetMandatoryAttribute, which throws when one is absent.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.CommonUtility.GenericValue;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.SFCObject
{
    /// <summary> element has id and is eventually item in pool</summary>
    [TypeGuid("{0784F6CD-8590-4b86-9458-2F3CB8F21231}")]
    [StorageVersion("3.3.0.0")]
    public abstract class SFCElement : SFCItem, ISFCElement2
    {
        /// <summary>
        /// The ordered attribute list. Its order is the order that Attributes returns and that the
        /// comparer walks.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.AlwaysUseDefault)]
        [StorageVersion("3.3.0.0")]
        [StorageSaveAsNonGenericCollection("3.3.0.0-3.5.0.255")]
        [DefaultSerialization("Attributes")]
        protected LList<ISFCAttribute> _listAttributes = new LList<ISFCAttribute>();
        /// <summary>
        /// Index from attribute GUID to attribute, filled from _listAttributes in AfterClone and
        /// AfterDeserialize and updated by AddAttributes.
        /// </summary>
        protected LDictionary<Guid, ISFCAttribute> _attributes;

        protected SFCElement()
        {
            _attributes = new LDictionary<Guid, ISFCAttribute>();  
        }


        public abstract void Accept(ISFCElementVisitor sfcvisitor);

        public override ISFCElement Element
        {
            get { return this; }
        }

        /// <summary>
        /// Returns null by default. Subclasses that generate a variable override it.
        /// </summary>
        public virtual string VariableName
        {
            get { return null; }
        }

        public virtual string GetVariableType(string stNamespace)
        {
            return null;
        }

        #region Mandatory attributes

        /// <summary>
        /// Unlike the typed accessors in subclasses, these return null when the attribute is
        /// missing instead of throwing.
        /// </summary>
        public ISFCAttribute Name
        {
            get { return this.GetAttribute(SFCAttributeFactory.GUID_ATTRIBUTE_NAME); }
        }

        public ISFCAttribute Comment
        {
            get { return this.GetAttribute(SFCAttributeFactory.GUID_ATTRIBUTE_COMMENT); }
        }

        public ISFCAttribute Exclude
        {
            get { return this.GetAttribute(SFCAttributeFactory.GUID_ATTRIBUTE_EXCLUDE); }
        }

        public ISFCAttribute Symbol
        {
            get { return this.GetAttribute(SFCAttributeFactory.GUID_ATTRIBUTE_SYMBOL); }
        }

        #endregion


        #region ISFCItem members

        public override long Id
        {
            get
            {
                return base.Id;
            }
            set
            {
                base.Id = value;
                // Each attribute's IdParent follows the element's Id. The cast to SFCAttribute
                // throws for an attribute of any other type.
                foreach(SFCAttribute attribute in _listAttributes)
                {
                    attribute.IdParent = this.Id;
                }
            }
        }

        #endregion

        #region ISFCAttributeContainer members
        public ISFCAttribute[] Attributes
        {
            get { return _listAttributes.ToArray(); }
        }


        public ISFCAttribute GetAttribute(Guid guidAttribute)
        {
            ISFCAttribute attribute;
            if(_attributes.TryGetValue(guidAttribute, out attribute))
                return attribute;
            return null;
        }
        #endregion

        public IInputAssistantCategory[] GetInputAssistantCategories(ISFCItem item)
        {
            // An item's own categories come first. Otherwise an attribute is looked up by its
            // AttributeId through the virtual overload, and any other item yields null.
            if (item.InputAssistantCategories != null) return item.InputAssistantCategories;
            if (item is ISFCAttribute)
                return GetInputAssistantCategories((item as ISFCAttribute).AttributeId);
            return null;
        }

        public virtual IInputAssistantCategory[] GetInputAssistantCategories(Guid guidAttribute)
        {
            // Base mapping: only the name attribute gets categories, namely the element's own.
            // Subclasses extend this for their further attributes.
            if(guidAttribute == SFCAttributeFactory.GUID_ATTRIBUTE_NAME)
                return this.InputAssistantCategories;
            return null;
        }

        #region IGenericObject members

        public override void AfterClone()
        {
            base.AfterClone();
            // The clone's index is its own: the copied one still belongs to the original.
            _attributes = new LDictionary<Guid, ISFCAttribute>();
            // If two attributes share a GUID, the later one in the list holds the index slot.
            foreach(ISFCAttribute attribute in _listAttributes)
            {
                _attributes[attribute.AttributeId] = attribute;
            }
        }

        public override void AfterDeserialize()
        {
            base.AfterDeserialize();
            // Unlike AfterClone, the index is not recreated here, and entries are overwritten by
            // GUID. It is filled before the factory call, so any GetAttribute lookup made during
            // that call sees the loaded attributes.
            foreach(ISFCAttribute attribute in _listAttributes)
            {
                _attributes[attribute.AttributeId] = attribute;
            }
            SFCElementFactory.AddAttribuesTo(this);
        }

        #endregion

        internal void AddAttributes(ISFCAttribute[] attributes)
        {
            if (attributes != null)
            {
                SFCAttribute newAttr;
                ISFCAttribute oldAttr;
                int index;
                foreach (ISFCAttribute attribute in attributes)
                {
                    // The cast throws for attributes not derived from SFCAttribute.
                    newAttr = (SFCAttribute)attribute;
                    // When this.Id reads IDVOID, the attribute's IdParent is left as it was.
                    if (this.Id != IDVOID) newAttr.IdParent = this.Id;
                    // A new GUID is appended to both collections and raises AttributeAdded. A
                    // known GUID replaces the old attribute at the same list position without
                    // raising the event.
                    if (!_attributes.TryGetValue(newAttr.AttributeId, out oldAttr))
                    {
                        _listAttributes.Add((ISFCAttribute)newAttr);
                        _attributes[newAttr.AttributeId] = (ISFCAttribute)newAttr;
                        OnAttributeAdded(new SFCAttributeEventArgs(this, newAttr));
                    }
                    else
                    {
                        index = _listAttributes.IndexOf(oldAttr);
                        // The replacement takes over the old attribute's stored value, Id and
                        // IdParent, so only the attribute object changes, not its data. For
                        // example, an old name value "S1" stays "S1" even if the new attribute
                        // came with "Step".
                        newAttr.Value.Value = oldAttr.Value.Value;
                        newAttr.Id = oldAttr.Id;
                        newAttr.IdParent = oldAttr.IdParent;
                        _listAttributes[index] = newAttr;
                        _attributes[newAttr.AttributeId] = newAttr;
                    }
                }
            }
        }

        protected ISFCAttribute GetMandatoryAttribute(System.Guid attribute)
        {
            ISFCAttribute instance = GetAttribute(attribute);
            // The message names the GUID of the missing attribute.
            if (instance == null)
                throw new System.InvalidOperationException(string.Format("Mandatory attribute {0} not defined!", attribute.ToString()));
            return instance;
        }

        #region events
        //------------------------------------------------------------------------
        // Events
        // - AttributeAdded 
        //------------------------------------------------------------------------
        private WeakMulticastDelegate _ehAttributeAdded;
        public event SFCAttributeEventHandler AttributeAdded
        {
            add { _ehAttributeAdded = WeakMulticastDelegate.CombineUnique(_ehAttributeAdded, value); }
            remove { _ehAttributeAdded = WeakMulticastDelegate.Remove(_ehAttributeAdded, value); }
        }

        protected void OnAttributeAdded(SFCAttributeEventArgs e)
        {
            // Handlers get the sender and the event args packed into an object array. Nothing
            // happens when no handler is attached.
            if (_ehAttributeAdded != null)
                _ehAttributeAdded.Invoke(new object[] { this, e });
        }
        #endregion
    }
}
