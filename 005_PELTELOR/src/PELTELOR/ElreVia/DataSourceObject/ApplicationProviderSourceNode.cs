/*
 * Builds a tree node for a project application that a data source provider can offer as a source,
 * taking its icon, name, object guid and project handle from a metadata stub. When asked, the
 * constructor adds a child node for each sub-application and each child fills its own children the
 * same way, so one call yields the whole application subtree. The base class's Add sets each
 * child's parent to this node.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// This node class represents a project application for a data source provider.
    ///  </summary>
    internal class ApplicationProviderSourceNode : DataSourceProviderSourceNodeBase
    {
        /// <summary>
        /// Fallback icon, used when the frame returns no icon for the application object.
        /// </summary>
        internal static readonly Icon APPLICATION_SOURCE_ICON = SystemInstances.Engine.ResourceManager.GetIcon(typeof(ApplicationProviderSourceNode),
                "PELTELOR.ElreVia.DataSourceObject.Resources.ApplicationSmall.ico");

        Guid _objectGuid;  // guid of the application
        int _nProjectHandle;

        public ApplicationProviderSourceNode(IMetaObjectStub mosApp, bool bFillChildren)
        {
            if (mosApp == null)
                throw new ArgumentNullException("mosApp");

            Icon icon = SystemInstances.Engine.Frame.GetIconForObject(mosApp, false);
            Icon = icon != null ? icon : APPLICATION_SOURCE_ICON;
            Name = mosApp.Name;
            _objectGuid = mosApp.ObjectGuid;
            _nProjectHandle = mosApp.ProjectHandle;
            if (bFillChildren)
                FillChildren();
        }


        #region DataSourceProviderSourceNodeBase overrides
        /// <summary>
        /// Always true, which lets StandardPLCDataSourceProviderBase.ProviderSource accept this
        /// node; device nodes return false.
        /// </summary>
        public override bool Selectable
        {
            get { return true; }
        }

        /// <summary>
        /// Read together with ProjectHandle by the ProviderSource setter to assign the chosen
        /// application.
        /// </summary>
        public Guid ApplicationGuid
        {
            get { return _objectGuid; }
        }

        public int ProjectHandle
        {
            get { return _nProjectHandle; }
        }
        #endregion

        /// <summary>
        /// Fills the child nodes. Recursively call this node class initializer.
        /// </summary> 
        private void FillChildren()
        {
            // Each child completes its own subtree before it is added here, so recursion depth
            // follows how deeply sub-applications are nested.
            foreach (IMetaObjectStub moApp in Utilities.GetSubApplications(_nProjectHandle, _objectGuid))
            {
                this.Add(new ApplicationProviderSourceNode(moApp, true));
            }
        }
    }
}
