// Part of the stand-in for the platform: the composer's compile information: a declaration is found by
// its name among the objects of the project (the stand-in compiler compiles no application, so it
// knows no implemented interfaces).
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Composer
{
    public class Decl : IDecl
    {
        private readonly int m_nProjectHandle;
        private readonly Guid m_objectGuid;

        /// <summary>A declaration whose place is looked up in the primary project when asked.</summary>
        public Decl(string stName, IDecl.DeclarationType type) : this(stName, type, -1, Guid.Empty)
        {
        }

        public Decl(string stName, IDecl.DeclarationType type, int nProjectHandle, Guid objectGuid)
        {
            Name = stName;
            DeclType = type;
            m_nProjectHandle = nProjectHandle;
            m_objectGuid = objectGuid;
        }

        public string Name { get; private set; }
        public IDecl.DeclarationType DeclType { get; private set; }

        /// <summary>The object of the name in the project (an empty guid where there is none).</summary>
        public IDeclPos Pos
        {
            get
            {
                if (m_nProjectHandle >= 0)
                    return new DeclPos(m_nProjectHandle, m_objectGuid);
                IProject project = SystemInstances.Engine.Projects.PrimaryProject;
                if (project == null)
                    return new DeclPos(-1, Guid.Empty);
                return new DeclPos(project.Handle, CompileInfo.FindObject(project.Handle, Name));
            }
        }

        public override bool Equals(object obj)
        {
            Decl other = obj as Decl;
            return other != null && string.Equals(other.Name, Name, StringComparison.OrdinalIgnoreCase) && other.DeclType == DeclType;
        }

        public override int GetHashCode()
        {
            return Name.ToUpperInvariant().GetHashCode();
        }

        private class DeclPos : IDeclPos
        {
            internal DeclPos(int nProjectHandle, Guid objectGuid)
            {
                ProjectHandle = nProjectHandle;
                ObjectGuid = objectGuid;
            }

            public int ProjectHandle { get; private set; }
            public Guid ObjectGuid { get; private set; }
        }
    }

    public class CompileInfo : ICompileInfo
    {
        /// <summary>The declaration of the name if an object of the project has that name, else null.</summary>
        public IDecl FindDeclaration(int nProjectHandle, Guid objectGuid, string stName)
        {
            Guid found = FindObject(nProjectHandle, stName);
            return found == Guid.Empty ? null : new Decl(stName, IDecl.DeclarationType.D_Other, nProjectHandle, found);
        }

        public bool ImplementsInterface(IDecl fb, IDecl itf)
        {
            return false;
        }

        internal static Guid FindObject(int nProjectHandle, string stName)
        {
            foreach (Guid guid in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
            {
                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
                if (string.Equals(stub.Name, stName, StringComparison.OrdinalIgnoreCase))
                    return guid;
            }
            return Guid.Empty;
        }
    }
}
