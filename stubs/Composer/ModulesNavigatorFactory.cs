// Part of the stand-in for the platform: the application composer's modules view (the structured view
// {1B602951-...} that 009, 021 and 039 name), a navigator of part 090 over the project's module instances
// as 068's POUs view is one over its POUs; a double-click opens the instance's editor.
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.NavigatorControl;

namespace PELTELOR.ElreVia.Composer
{
    [TypeGuid("{1B602951-1910-457d-B59E-5453FF202F68}")]
    public class ModulesNavigatorFactory : IViewFactory
    {
        public static readonly Guid GUID = new Guid("{1B602951-1910-457d-B59E-5453FF202F68}");
        private static readonly Guid GUID_NAVIGATORCONTROL = new Guid("{37311807-6228-42fd-8258-23B4C2669F54}");

        public string Name { get { return "Modules"; } }
        public string Description { get { return "The module instances of the application composer"; } }
        public Icon SmallIcon { get { return null; } }
        public Icon LargeIcon { get { return null; } }

        public IView Create()
        {
            INavigatorControl view = (INavigatorControl)ComponentManager.Singleton.CreateInstance(GUID_NAVIGATORCONTROL);
            view.SetAppearance(null, null, Name, DockingPosition.Left, DockingPosition.All, null, null);
            view.PersistenceGuid = GUID;
            view.EnablePerformAction = true;
            view.SortAscending = true;
            view.SetContent(-1, GUID, ShowsObject, null);
            view.Refill();
            view.PerformAction += OnPerformAction;
            return view;
        }

        /// <summary>An object is shown where its top-level object is a module instance.</summary>
        private static bool ShowsObject(INavigatorControl control, IMetaObjectStub mos, object data)
        {
            while (mos.ParentObjectGuid != Guid.Empty)
                mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
            return typeof(IModuleInstanceObject).IsAssignableFrom(mos.ObjectType);
        }

        private static void OnPerformAction(object sender, EventArgs e)
        {
            ISVNode[] nodes = ((INavigatorControl)sender).SelectedSVNodes;
            if (nodes != null && nodes.Length == 1 && SystemInstances.Engine.Frame != null)
                SystemInstances.Engine.Frame.OpenEditorView(nodes[0].GetMetaObjectStub(), Guid.Empty, null);
        }
    }
}
