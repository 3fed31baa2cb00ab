// Part of the stand-in for the platform: the information (author, version, description) stored with
// an application (its class ApplicationInfoObjectProperty is in part 123).
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ApplicationObject
{
    public interface IApplicationInfoObjectProperty : IObjectProperty
    {
        string[] Keys { get; }

        bool ContainsValue(string stKey);

        object GetValue(string stKey);

        void PutValue(string stKey, object value);

        void RemoveValue(string stKey);
    }
}
