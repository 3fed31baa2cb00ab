// Part of the stand-in for the platform: the events of an SFC chart's items (part 117 raises them): an
// element added to or removed from a container, an item's id changed, an attribute added to an element,
// an attribute's value changed.
using System;

namespace PELTELOR.ElreVia.SFCObject
{
    public delegate void SFCElementEventHandler(object sender, SFCElementEventArgs e);

    public class SFCElementEventArgs : EventArgs
    {
        private readonly ISFCElement _element;

        public SFCElementEventArgs(ISFCElement element)
        {
            _element = element;
        }

        public ISFCElement Element
        {
            get { return _element; }
        }
    }

    public delegate void SFCItemIdChangedEventHandler(object sender, SFCItemIdChangedEventArgs e);

    public class SFCItemIdChangedEventArgs : EventArgs
    {
        private readonly ISFCItem _item;
        private readonly long _lOldId;

        public SFCItemIdChangedEventArgs(ISFCItem item, long lOldId)
        {
            _item = item;
            _lOldId = lOldId;
        }

        public ISFCItem Item
        {
            get { return _item; }
        }

        public long OldId
        {
            get { return _lOldId; }
        }
    }

    public delegate void SFCAttributeEventHandler(object sender, SFCAttributeEventArgs e);

    public class SFCAttributeEventArgs : EventArgs
    {
        private readonly ISFCElement _element;
        private readonly ISFCAttribute _attribute;

        public SFCAttributeEventArgs(ISFCElement element, ISFCAttribute attribute)
        {
            _element = element;
            _attribute = attribute;
        }

        public ISFCElement Element
        {
            get { return _element; }
        }

        public ISFCAttribute Attribute
        {
            get { return _attribute; }
        }
    }

    public delegate void SFCAttributeValueChangedEventHandler(object sender, SFCAttributeValueChangedEventArgs e);

    public class SFCAttributeValueChangedEventArgs : EventArgs
    {
        private readonly ISFCAttribute _attribute;
        private readonly string _stOldValue;

        public SFCAttributeValueChangedEventArgs(ISFCAttribute attribute, string stOldValue)
        {
            _attribute = attribute;
            _stOldValue = stOldValue;
        }

        public ISFCAttribute Attribute
        {
            get { return _attribute; }
        }

        public string OldValue
        {
            get { return _stOldValue; }
        }
    }
}
