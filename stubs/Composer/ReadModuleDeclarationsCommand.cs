// Part of the stand-in for the platform: the application composer's command "Read Module
// Declarations" ({32B0EB92-...}): reads the module declaration files (*.module) of a folder (the
// batch argument; without one, the folder "Modules" beside the program) into the module repository.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Composer
{
    [TypeGuid("{32B0EB92-CE70-43b8-83D8-1AEACD8181E2}")]
    public class ReadModuleDeclarationsCommand : IStandardCommand
    {
        private static readonly Guid GUID_COMPOSERCATEGORY = new Guid("{7E3C1F4A-9B52-4D8E-A0C6-3F1B2D5E8A70}");

        public Guid Category { get { return GUID_COMPOSERCATEGORY; } }
        public string Name { get { return "Read Module Declarations"; } }
        public string Description { get { return "Reads the module declarations into the module repository."; } }
        public string ToolTipText { get { return Name; } }
        public Icon SmallIcon { get { return null; } }
        public Icon LargeIcon { get { return null; } }
        public bool Enabled { get { return true; } }
        public string[] BatchCommand { get { return new[] { "composer", "readmoduledecls" }; } }

        public static string DefaultFolder
        {
            get { return Path.Combine(ComponentManager.Singleton.RootFolder, "Modules"); }
        }

        public string[] CreateBatchArguments()
        {
            return new[] { DefaultFolder };
        }

        public void ExecuteBatch(string[] arguments)
        {
            string stFolder = arguments != null && arguments.Length > 0 ? arguments[0] : DefaultFolder;
            ComposerHelper.Repository.SetDeclarations(!Directory.Exists(stFolder) ? Enumerable.Empty<ModuleDeclaration>()
                : Directory.GetFiles(stFolder, "*.module").OrderBy(f => f, StringComparer.Ordinal).Select(ModuleDeclaration.ReadFile).ToList());
        }

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu;
        }
    }
}
