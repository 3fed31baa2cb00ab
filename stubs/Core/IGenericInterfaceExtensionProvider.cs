// Part of the stand-in for the platform: an object that offers functions and events by name, with
// their data as XML (a generic extension of its interfaces).
using System.Xml;

namespace PELTELOR.ElreVia.Core
{
    public delegate void GenericEventDelegate(XmlDocument eventData);

    public interface IGenericInterfaceExtensionProvider
    {
        void RaiseEvent(string stEvent, XmlDocument eventData);

        void AttachToEvent(string stEvent, GenericEventDelegate callback);

        void DetachFromEvent(string stEvent, GenericEventDelegate callback);

        bool IsFunctionAvailable(string stFunction);

        XmlDocument CallFunction(string stFunction, XmlDocument functionData);
    }
}
