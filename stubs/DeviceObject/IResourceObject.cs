// Part of the stand-in for the platform: a resource object of a device (implemented by part 030): an
// application to go online with, which gives a language model.
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IResourceObject : IObject, IOnlineApplicationObject, ILanguageModelProvider
    {
    }
}
