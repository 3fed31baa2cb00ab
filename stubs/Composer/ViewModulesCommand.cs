// Part of the stand-in for the platform: View > Modules, opens the application composer's modules view.
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Composer
{
    [TypeGuid("{5C3A9E21-7B4D-4F18-9A63-2E8D1C0B7F45}")]
    public class ViewModulesCommand : AbstractViewCommand
    {
        public override string Name { get { return "Modules"; } }
        public override string Description { get { return "Opens the view of the module instances."; } }
        public override Icon SmallIcon { get { return null; } }
        public override Icon LargeIcon { get { return null; } }
        public override string[] BatchCommand { get { return new[] { "view", "modules" }; } }
        protected override Guid FactoryGuid { get { return ModulesNavigatorFactory.GUID; } }
    }
}
