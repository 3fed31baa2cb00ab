// Part of the stand-in for the platform: the application composer's view of an IEC declaration (a
// function block, interface, structure, ...) and where it is, as its compile information finds it.
using System;
using System.Collections.Generic;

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
        IList<IVar> Inputs { get; }
        IList<IVar> Outputs { get; }
        IList<IVar> InOuts { get; }
        /// <summary>The variables of the other sections.</summary>
        IList<IVar> Locals { get; }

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

    /// <summary>A variable of a declaration.</summary>
    public interface IVar
    {
        string Name { get; }
    }

    /// <summary>The declarations of the compiled project that the composer looks up.</summary>
    public interface ICompileInfo
    {
        IDecl FindDeclaration(int nProjectHandle, Guid objectGuid, string stName);
        bool ImplementsInterface(IDecl fb, IDecl itf);
        /// <summary>Whether the text is a literal of the IEC type (in the scope of the function block).</summary>
        bool IsValidLiteral(IDecl fb, string stLiteral, string stType);
    }
}
