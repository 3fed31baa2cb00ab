// Part of the stand-in for the platform: the factory of the generic values (part 006 implements it by
// GUID {B9E19460-...}).
using System;

namespace PELTELOR.ElreVia.CommonUtility.GenericValue
{
    public interface IGenericValueFactory
    {
        IGenericValueTemplate CreateTemplate(Type type);

        IBoolValue CreateBool();

        IStringValue CreateString();

        IEnumValue Create(IEnumValueTemplate template);

        ISubrangeValue Create(ISubrangeValueTemplate template);

        IIECValue Create(IIECValueTemplate template);

        IEnumValueTemplate GetEnumValueTemplate(Guid guid);

        bool AddEnumValueTemplate(IEnumValueTemplate template);
    }
}
