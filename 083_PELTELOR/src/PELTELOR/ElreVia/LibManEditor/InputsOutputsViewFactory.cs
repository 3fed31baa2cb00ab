/*
 * Supplies a view factory that decides whether an object can be shown as an inputs/outputs view,
 * and builds that view. AcceptsObject and CreateView both look up signature-or-property info from
 * the item, the object GUID and the parent object GUID found through the project handle. A caller
 * that checks AcceptsObject first therefore gets a view initialized from non-null info.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.LibManObject;

using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.LibManEditor
{
    [TypeGuid("{004A3CAF-3951-43a4-8791-47DC217FB232}")]
    public class InputsOutputsViewFactory : ILibManEditorViewFactory2, ILibManEditorViewFactory
    {
        #region ILibManEditorViewFactory Members

        public Control CreateView(ILibManItem item, int nProjectHandle, Guid objectGuid, ILibManEditor owner)
        {
            // The parent GUID is resolved from the project handle before the lookup. The result
            // goes to Initialize unchecked, so it can be null if AcceptsObject was skipped.
            SignatureOrPropertyInfo pouInfo = Common.GetSignatureOrPropertyInfo(item, objectGuid, Common.GetParentObjectGuid(nProjectHandle, objectGuid));
            
            InputsOutputsView view = new InputsOutputsView();
            view.Initialize(pouInfo);
            return view;
        }

        public Control CreateView(ILibManItem item, int nProjectHandle, Guid objectGuid)
        {
            // Forwards with a null owner. The four-argument overload never reads owner, so both
            // overloads build the same view.
            return CreateView(item, nProjectHandle, objectGuid, null);
        }

        public Icon LargeIcon
        {
            // Both sizes return the same icon.
            get { return SmallIcon; }
        }

        public string Description
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InputsOutputsViewFactory_Description"); }
        }

        public string Name
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InputsOutputsViewFactory_Name"); }
        }

        public Icon SmallIcon
        {
            get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.LibManEditor.Resources.InputsOutputsView.ico"); }
        }

        #endregion

        #region ILibManEditorViewFactory2 Members

        public bool AcceptsObject(ILibManItem item, int nProjectHandle, Guid objectGuid)
        {
            // Objects that pass the parameter-list test are refused even when signature info
            // exists, so this factory does not also claim them.
            if (ParameterViewFactory.TestParameterList(item, nProjectHandle, objectGuid))
                return false;

            return Common.GetSignatureOrPropertyInfo(item, objectGuid, Common.GetParentObjectGuid(nProjectHandle, objectGuid)) != null;
        }
        #endregion
    }
}
