// Part of the stand-in for the platform: the IEC types as the application composer's declarations
// name them (a slot's type is a user-defined type: a function block or an interface).
namespace PELTELOR.ElreVia.Composer
{
    public interface IIECType
    {
    }

    /// <summary>POINTER TO Base.</summary>
    public interface IIECPointerType : IIECType
    {
        IIECType Base { get; }
    }

    /// <summary>A type declared in the project (function block, interface, structure, ...).</summary>
    public interface IIECUserDefType : IIECType
    {
        string Name { get; }
        IDeclPos Pos { get; }
    }
}
