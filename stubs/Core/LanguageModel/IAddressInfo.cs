// Part of the stand-in for the platform: where a variable lies on the device, as the compiler gives it
// (an absolute area and offset, a bit in it, ...).
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IAddressInfo { }

    public interface IAbsoluteAddressInfo : IAddressInfo { }

    public interface IBitAddressInfo : IAddressInfo { }
}
