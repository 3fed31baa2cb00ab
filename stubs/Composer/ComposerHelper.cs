// Part of the stand-in for the platform: the helper class of the application composer
// ({301A10D0-...}): the module repository (the declarations read by the "Read module declarations"
// command), adding top-level, sub-module and reference instances to the primary project, I/O
// mappings, instance paths; and the composer's extensions, which get the helper when first loaded.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Composer
{
    [TypeGuid("{301A10D0-0ED5-405C-B7B7-7640B4C0BCD0}")]
    public class ComposerHelper : IComposerHelper, IModuleHelpers2, IGeneratorHelpers, ICompileHelpers
    {
        private static readonly ModuleRepository s_repository = new ModuleRepository();
        private static List<IComposerExtension2> s_extensions;

        public static ModuleRepository Repository
        {
            get { return s_repository; }
        }

        /// <summary>One instance of each loaded extension, each given a helper.</summary>
        public static IList<IComposerExtension2> Extensions
        {
            get
            {
                if (s_extensions == null)
                {
                    s_extensions = new List<IComposerExtension2>();
                    foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IComposerExtension2).FullName, null))
                    {
                        IComposerExtension2 extension = (IComposerExtension2)ComponentManager.Singleton.CreateInstance(guid);
                        extension.SetComposerHelperClass(new ComposerHelper());
                        s_extensions.Add(extension);
                    }
                }
                return s_extensions;
            }
        }

        public IModuleHelpers ModuleHelpers { get { return this; } }
        public IGeneratorHelpers GeneratorHelpers { get { return this; } }
        public ICompileHelpers CompileHelpers { get { return this; } }

        private readonly DefSpecFactory m_defSpecFactory = new DefSpecFactory();
        public IDefSpecFactory DefSpecFactory { get { return m_defSpecFactory; } }
        public IDefTypeFactory DefTypeFactory { get { return m_defSpecFactory; } }

        public IModuleRepository GetModuleRepository()
        {
            return s_repository;
        }

        public ICompileInfo GetCompileInfo()
        {
            return new CompileInfo();
        }

        public Guid AddToplevelModule(string stInstanceName, IModule module)
        {
            IProject project = SystemInstances.Engine.Projects.PrimaryProject;
            if (project == null || module == null)
                return Guid.Empty;
            return AddInstance(project.Handle, Guid.Empty, stInstanceName, module, module.ToplevelInfo != null, -1);
        }

        public Guid AddSubModuleAtIndex(string stInstanceName, IModule module, int nIndex, IModuleSlotObject slot, IMetaObjectStub parentStub)
        {
            return AddInstance(slot.MetaObject.ProjectHandle, slot.MetaObject.ObjectGuid, stInstanceName, module, false, nIndex);
        }

        public bool IsCompatibleModuleInstance(bool bEditable, IModuleSlotObject slot, IModuleInstanceObject mio)
        {
            IModuleSlotDecl decl = slot == null ? null : slot.Declaration;
            IModule module = mio == null ? null : mio.MetaData;
            if (decl == null || module == null || slot.MetaObject == null || slot.MetaObject.ParentObjectGuid == mio.InstanceGuid)
                return false;
            if (decl.Type == null)
                return true;
            IDecl fb = module.FBDeclaration;
            return fb != null && (string.Equals(fb.Name, decl.Type.Name, StringComparison.OrdinalIgnoreCase)
                || GetCompileInfo().ImplementsInterface(fb, decl.Type));
        }

        public Guid AddReferenceToModule(IModuleInstanceObject target, int nIndex, IModuleSlotObject slot, IMetaObjectStub parentStub)
        {
            Guid guid = Guid.NewGuid();
            SystemInstances.ObjectMgr.AddObject(slot.MetaObject.ProjectHandle, slot.MetaObject.ObjectGuid, guid, new ModuleReferenceObject(target.InstanceGuid), target.InstanceName, nIndex);
            return guid;
        }

        /// <summary>The instance with one slot object a slot of its module.</summary>
        private static Guid AddInstance(int nProjectHandle, Guid parentGuid, string stInstanceName, IModule module, bool bToplevel, int nIndex)
        {
            Guid guid = Guid.NewGuid();
            SystemInstances.ObjectMgr.AddObject(nProjectHandle, parentGuid, guid, new ModuleInstanceObject(module.ModuleName, bToplevel), stInstanceName, nIndex);
            foreach (IModuleSlotDecl slot in module.Slots)
                SystemInstances.ObjectMgr.AddObject(nProjectHandle, guid, Guid.NewGuid(), new ModuleSlotObject(slot.Id), slot.Id, -1);
            return guid;
        }

        public void ChangeIOMapping(IIoConnection connection, IModuleIoDecl decl, IModuleInstanceObject mio, int nProjectHandle)
        {
            mio.SetIoMapping(new Mapping(decl.Id, connection));
        }

        /// <summary>Up from one instance to the common ancestor ("..") and down to the other.</summary>
        public string GetRelativePath(IModuleInstanceObject from, IModuleInstanceObject to)
        {
            IList<string> pathFrom = InstancePath(from).Components;
            IList<string> pathTo = InstancePath(to).Components;
            int nCommon = 0;
            while (nCommon < pathFrom.Count && nCommon < pathTo.Count && pathFrom[nCommon] == pathTo[nCommon])
                nCommon++;
            return string.Join("/", System.Linq.Enumerable.Repeat("..", pathFrom.Count - nCommon).Concat(pathTo.Skip(nCommon)));
        }

        public string GetQualifiedModulePath(int nProjectHandle, IModule module)
        {
            return module.ModuleName;
        }

        public string GetInstFBPath(IModuleRepository repository, IModuleInstance instance, bool bQualified)
        {
            return InstancePath(instance).ToString(".");
        }

        /// <summary>The instance names from the top-level instance down to the instance.</summary>
        public static DPath InstancePath(IModuleInstance instance)
        {
            List<string> names = new List<string>();
            for (IModuleInstance i = instance; i != null; i = i.Parent)
                names.Insert(0, i.InstanceName);
            return new DPath(names);
        }

        private class Mapping : IIoMapping
        {
            internal Mapping(string stDeclId, IIoConnection connection)
            {
                DeclId = stDeclId;
                Connection = connection;
            }

            public string DeclId { get; private set; }
            public IIoConnection Connection { get; private set; }
        }
    }

    /// <summary>The modules declared in the declaration files read last.</summary>
    public class ModuleRepository : IModuleRepository
    {
        private readonly List<IModule> m_modules = new List<IModule>();

        public IList<IModule> AllModules
        {
            get { return m_modules.ToList(); }
        }

        public IList<IModule> ToplevelModules
        {
            get { return m_modules.Where(m => m.ToplevelInfo != null).ToList(); }
        }

        public IModule Find(string stQualifiedName)
        {
            return m_modules.FirstOrDefault(m => string.Equals(m.ModuleName, stQualifiedName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Replaces the modules by those of the declarations.</summary>
        public void SetDeclarations(IEnumerable<ModuleDeclaration> declarations)
        {
            m_modules.Clear();
            foreach (ModuleDeclaration decl in declarations)
            {
                decl.ImplementedBy = new Decl(decl.ImplementedByName, IDecl.DeclarationType.Fb);
                m_modules.Add(new Module(decl));
            }
        }
    }
}
