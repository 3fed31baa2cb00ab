// Part of the stand-in for the platform: a module of the application composer's repository, made from
// its declaration: sections "MetaData", "Toplevel", "Parameters" (sub-sections "Param : <id>"), "IO"
// ("Input : <id>", "Output : <id>") and "Slots" ("Slot : <id>"); the other sections belong to the
// extensions, whose declaration creators read them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PELTELOR.ElreVia.Composer
{
    public class Module : IModule
    {
        private readonly ModuleDeclaration m_decl;
        private readonly Dictionary<string, IExtensionDecl> m_extensionDecls = new Dictionary<string, IExtensionDecl>(StringComparer.OrdinalIgnoreCase);

        public Module(ModuleDeclaration decl)
        {
            m_decl = decl;
            ISec secParams = ModuleDeclaration.FindSec(decl.Secs, "Parameters");
            Params = secParams == null ? new List<IModuleParamDecl>() : secParams.Secs.Select(s => (IModuleParamDecl)new ParamDecl(s)).ToList();
            ISec secIo = ModuleDeclaration.FindSec(decl.Secs, "IO");
            Ios = secIo == null ? new List<IModuleIoDecl>() : secIo.Secs.Select(s => (IModuleIoDecl)new IoDecl(s)).ToList();
            ISec secSlots = ModuleDeclaration.FindSec(decl.Secs, "Slots");
            Slots = secSlots == null ? new List<IModuleSlotDecl>() : secSlots.Secs.Select(s => (IModuleSlotDecl)new SlotDecl(s)).ToList();
            ISec secToplevel = ModuleDeclaration.FindSec(decl.Secs, "Toplevel");
            ToplevelInfo = secToplevel == null ? null : new ToplevelInfoDecl(secToplevel);
            MetaData = new MetaDataDecl(ModuleDeclaration.FindSec(decl.Secs, "MetaData"));
            InstanceRefs = new List<IModuleInstRefDecl>();
            VarArrays = new List<IModuleVarArray>();
            ProxyDecls = new List<IModuleProxyDecl>();
        }

        public IMDecl Declaration
        {
            get { return m_decl; }
        }

        public string ModuleName { get { return m_decl.Name; } }
        public IList<IModuleParamDecl> Params { get; private set; }
        public IList<IModuleIoDecl> Ios { get; private set; }
        public IList<IModuleSlotDecl> Slots { get; private set; }
        public IList<IModuleInstRefDecl> InstanceRefs { get; private set; }
        public IList<IModuleVarArray> VarArrays { get; private set; }
        public IModuleToplevelInfo ToplevelInfo { get; private set; }
        public IModuleMetaData MetaData { get; private set; }
        public IList<IModuleProxyDecl> ProxyDecls { get; private set; }

        public IDecl FBDeclaration
        {
            get { return m_decl.ImplementedBy; }
        }

        public EModuleDeclFlags Flags
        {
            get
            {
                ISec sec = ModuleDeclaration.FindSec(m_decl.Secs, "MetaData");
                return (IsTrue(ModuleDeclaration.DefValue(sec, "DisableParametersPage")) ? EModuleDeclFlags.DisableParametersPage : 0)
                    | (IsTrue(ModuleDeclaration.DefValue(sec, "DisableToplevelPage")) ? EModuleDeclFlags.DisableToplevelPage : 0);
            }
        }

        /// <summary>What the creator of that id among the composer's extensions reads (once), or null.</summary>
        public IExtensionDecl GetExtensionDecl(string stId)
        {
            IExtensionDecl extensionDecl;
            if (!m_extensionDecls.TryGetValue(stId, out extensionDecl))
            {
                foreach (IComposerExtension2 extension in ComposerHelper.Extensions)
                {
                    IDeclSpec spec = extension.DeclSpec;
                    IExtensionDeclCreator creator = spec == null || spec.Creators == null ? null
                        : spec.Creators.FirstOrDefault(c => string.Equals(c.Id, stId, StringComparison.OrdinalIgnoreCase));
                    if (creator != null)
                    {
                        extensionDecl = creator.Read(m_decl);
                        break;
                    }
                }
                m_extensionDecls[stId] = extensionDecl;
            }
            return extensionDecl;
        }

        internal static bool IsTrue(string stValue)
        {
            return string.Equals(stValue, "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        private static int ToInt(string stValue, int nDefault)
        {
            int n;
            return int.TryParse(stValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? n : nDefault;
        }

        private class ParamDecl : IModuleParamDecl3
        {
            internal ParamDecl(ISec sec)
            {
                Id = sec.Target;
                Name = ModuleDeclaration.DefValue(sec, "Name") ?? sec.Target;
                Description = ModuleDeclaration.DefValue(sec, "Desc") ?? "";
                InitialValue = ModuleDeclaration.DefValue(sec, "Default") ?? "";
                Type = ModuleDeclaration.DefValue(sec, "Type") ?? "";
                VarPath = ModuleDeclaration.DefValue(sec, "Variable") ?? "";
                Min = ModuleDeclaration.DefValue(sec, "Min");
                Max = ModuleDeclaration.DefValue(sec, "Max");
            }

            public string Id { get; private set; }
            public string Name { get; private set; }
            public string Description { get; private set; }
            public string InitialValue { get; private set; }
            public string Type { get; private set; }
            public string VarPath { get; private set; }
            public string Min { get; private set; }
            public string Max { get; private set; }
        }

        private class IoDecl : IModuleIoDecl
        {
            internal IoDecl(ISec sec)
            {
                Id = sec.Target;
                DisplayName = ModuleDeclaration.DefValue(sec, "Name") ?? sec.Target;
                Description = ModuleDeclaration.DefValue(sec, "Desc") ?? "";
                Dir = string.Equals(sec.Name, "Output", StringComparison.OrdinalIgnoreCase) ? EModuleIo.eOutput : EModuleIo.eInput;
                Type = ModuleDeclaration.DefValue(sec, "Type") ?? "";
                VarPath = ModuleDeclaration.DefValue(sec, "Variable") ?? "";
            }

            public string Id { get; private set; }
            public string DisplayName { get; private set; }
            public string Description { get; private set; }
            public EModuleIo Dir { get; private set; }
            public string Type { get; private set; }
            public string VarPath { get; private set; }
        }

        private class SlotDecl : IModuleSlotDecl
        {
            internal SlotDecl(ISec sec)
            {
                Id = sec.Target;
                Role = ModuleDeclaration.DefValue(sec, "Role") ?? "";
                Ownership = IsTrue(ModuleDeclaration.DefValue(sec, "Reference")) ? ESlotOwnership.eSO_Reference : ESlotOwnership.eSO_SubModule;
                MaxConnections = ToInt(ModuleDeclaration.DefValue(sec, "Max"), 1);
                MinConnections = ToInt(ModuleDeclaration.DefValue(sec, "Min"), 0);
                SlotType = IsTrue(ModuleDeclaration.DefValue(sec, "Connectable")) ? ESlotType.ConnectableSlot : MaxConnections > 1 ? ESlotType.eST_Multi : ESlotType.eST_Single;
                string stType = ModuleDeclaration.DefValue(sec, "Type");
                Type = stType == null ? null : new Decl(stType, IDecl.DeclarationType.Intf);
                VarPath = ModuleDeclaration.DefValue(sec, "Variable") ?? "";
                ArraySizeVarPath = ModuleDeclaration.DefValue(sec, "ArraySize") ?? "";
                InstPrefix = ModuleDeclaration.DefValue(sec, "InstPrefix") ?? "";
                Pragmas = new List<string>();
            }

            public string Id { get; private set; }
            public string Role { get; private set; }
            public ESlotOwnership Ownership { get; private set; }
            public ESlotType SlotType { get; private set; }
            public IDecl Type { get; private set; }
            public string VarPath { get; private set; }
            public string ArraySizeVarPath { get; private set; }
            public string InstPrefix { get; private set; }
            public int MinConnections { get; private set; }
            public int MaxConnections { get; private set; }
            public IList<string> Pragmas { get; private set; }
        }

        private class MetaDataDecl : IModuleMetaData
        {
            internal MetaDataDecl(ISec sec)
            {
                Description = ModuleDeclaration.DefValue(sec, "Desc") ?? "";
                Category = ModuleDeclaration.DefValue(sec, "Category") ?? "";
                InstPrefix = ModuleDeclaration.DefValue(sec, "InstPrefix") ?? "";
            }

            public string Description { get; private set; }
            public string Category { get; private set; }
            public string InstPrefix { get; private set; }
            /// <summary>The declarations name no icon: the application icon.</summary>
            public System.Drawing.Icon SmallIcon { get { return System.Drawing.SystemIcons.Application; } }
        }

        private class ToplevelInfoDecl : IModuleToplevelInfo
        {
            internal ToplevelInfoDecl(ISec sec)
            {
                GVLName = ModuleDeclaration.DefValue(sec, "GVLName") ?? "";
                DefaultHome = ModuleDeclaration.DefValue(sec, "Home") ?? "";
                Pragmas = new List<string>();
                CustomTasks = new List<IModuleCustomTaskInfo>();
            }

            public string GVLName { get; private set; }
            public string DefaultHome { get; private set; }
            public IList<string> Pragmas { get; private set; }
            public IList<IModuleCustomTaskInfo> CustomTasks { get; private set; }

            /// <summary>The declaration has no standard tasks of its own.</summary>
            public IModuleStandardTaskInfo GetStandardTaskinfo(EStandardTask task)
            {
                return null;
            }
        }
    }
}
