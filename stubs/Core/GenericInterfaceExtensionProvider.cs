// Part of the stand-in for the platform: the base generic interface extension provider ({BB638AD5-...}) that
// views and property nodes create by GUID and hand their events to: it keeps the callbacks attached to each
// event name and calls them when the event is raised; it offers no functions of its own.
using System;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core
{
    [TypeGuid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}")]
    public class GenericInterfaceExtensionProvider : IGenericInterfaceExtensionProvider
    {
        private readonly Dictionary<string, GenericEventDelegate> _events = new Dictionary<string, GenericEventDelegate>();

        public void AttachToEvent(string stEvent, GenericEventDelegate callback)
        {
            GenericEventDelegate callbacks;
            _events.TryGetValue(stEvent, out callbacks);
            _events[stEvent] = callbacks + callback;
        }

        public void DetachFromEvent(string stEvent, GenericEventDelegate callback)
        {
            GenericEventDelegate callbacks;
            if (_events.TryGetValue(stEvent, out callbacks))
                _events[stEvent] = callbacks - callback;
        }

        public void RaiseEvent(string stEvent, XmlDocument eventData)
        {
            GenericEventDelegate callbacks;
            if (_events.TryGetValue(stEvent, out callbacks) && callbacks != null)
                callbacks(eventData);
        }

        public bool IsFunctionAvailable(string stFunction)
        {
            return false;
        }

        public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
        {
            throw new NotSupportedException("The function " + stFunction + " is not available.");
        }
    }
}
