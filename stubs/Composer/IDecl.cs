// Part of the stand-in for the platform: the application composer's view of an IEC declaration (a
// function block, interface, structure, ...) and where it is, as its compile information finds it.
using System;

namespace PELTELOR.ElreVia.Composer
{
    /// <summary>Where a declaration is: the project and the object that holds it.</summary>
    public interface IDeclPos
    {
        int ProjectHandle { get; }
        Guid ObjectGuid { get; }
    }

    public interface IDecl : IIECUserDefType
    {
        string Name { get; }
        DeclarationType DeclType { get; }
        IDeclPos Pos { get; }

        public enum DeclarationType
        {
            Fb,
            Intf,
            Struct,
            Meth,
            Union,
            D_Other
        }
    }

    /// <summary>The declarations of the compiled project that the composer looks up.</summary>
    public interface ICompileInfo
    {
        IDecl FindDeclaration(int nProjectHandle, Guid objectGuid, string stName);
        bool ImplementsInterface(IDecl fb, IDecl itf);
    }
}
