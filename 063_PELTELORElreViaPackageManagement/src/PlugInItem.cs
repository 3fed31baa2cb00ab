/*
 * Package item that installs a plugin assembly through the environment's component manager. Plugin
 * identity and checksums come from plugin information that is read from the packaged file once and
 * then cached. The target checksum looks up the same name in the plugin cache, so null there means
 * the plugin is not installed. Create and overwrite both install the file, delete uninstalls by
 * name, and every step reports that a restart is needed. The Simulate methods let a caller check
 * dependencies first: simulated creation throws when any referenced assembly failed to resolve.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Text;
using System.Xml;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// Specifies a managed plugin to be installed or upgraded.
    /// This class is immutable.
    /// </summary>
    [Serializable()]
    internal class PlugInItem : AbstractFileBasedItem, IPlugInItem, IHasAssociatedOnlineHelpTopic
    {
        /// <summary>
        /// Filled lazily by SourcePlugInInfo and then reused for the lifetime of the object.
        /// </summary>
        private IPlugInInformation _sourcePlugInInfo;

        internal PlugInItem(IEnvironment env, XmlElement element, Package package)
            : base(env, element, package)
        {
        }

        //XmlSerializer needs a parameterless ctor
        internal PlugInItem()
        {
        }

        protected override void CheckAllowedElements(XmlElement element)
        {
            XmlHelper.CheckAllowedElementsNoAttributes(element, new String[] { "Path", "Annotation" });
        }

        [Browsable(false)]
        public override ItemKind Kind
        {
            get
            {
                return ItemKind.PlugIn;
            }
        }

        public override string GetKindText()
        {
            return Properties.Resources.PlugInItem;
        }
      
        /// <summary>
        /// Every default property is wrapped again; properties other than Path get an empty
        /// description and no editor override.
        /// </summary>
        protected override PropertyDescriptorCollection GetCustomProperties(Attribute[] attributes)
        {
            PropertyDescriptorCollection baseProps = TypeDescriptor.GetProperties(this, attributes, true);
            PropertyDescriptorCollection coll = new PropertyDescriptorCollection(new PropertyDescriptor[] { });

            foreach (PropertyDescriptor pd in baseProps)
            {
                string stDesc = String.Empty;

                if (pd.Name == "Path")
                    stDesc = PropertyGridStrings.PropertyGridPluginItemDescriptionAttributePath;
               
                // Only Path gets the PathEditor, filtered to "*.plugin.dll".
                coll.Add(new CustomPropertyDescriptor(pd, stDesc, pd.Name == "Path" ? new PathEditor("Plugin |*.plugin.dll") : null));
            }
            return coll;
        }

        public string GetOnlineHelpKeyword()
        {
            return null;
        }

        public string GetOnlineHelpUrl()
        {
            return "ELREVIA_Package_Designer.chm::/PD_PlugIn.htm";
        }

        /// <summary>
        /// Source and target checksums use the same flags, so their results are comparable.
        /// </summary>
        private const CalculateChecksumFlags CALCULATE_CHECKSUM_FLAGS = CalculateChecksumFlags.HashOnlyAssemblyFile | CalculateChecksumFlags.HashOnlyVersionInfo;

        public override String GetDataId(IPackageInstallationContext context)
        {
            // On first use, reading SourcePlugInInfo loads the plugin information from the
            // packaged file.
            return SourcePlugInInfo.Name.ToString();
        }

        public override String GetSourceChecksum(IPackageInstallationContext context)
        {
            return SourcePlugInInfo.CalculateChecksum(CALCULATE_CHECKSUM_FLAGS);
        }

        public override String GetTargetChecksum(IPackageInstallationContext context)
        {
            IPlugInInformation info = _env.ComponentManager.PlugInCache.GetPlugInInformation(SourcePlugInInfo.Name);
            // Null means the cache holds no plugin of that name, so there is no target to compare.
            if (info == null)
                return null;
            return info.CalculateChecksum(CALCULATE_CHECKSUM_FLAGS);
        }

        public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            _env.ComponentManager.InstallPlugIn(Path.ExtractedLocalPath);
            // Plugin changes always report that a restart is needed, unlike library items.
            bNeedRestart = true;
        }

        public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            CreateTarget(context, out bNeedRestart);
        }

        public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            // Uninstalls by the name read from the packaged file, so if the information is not yet
            // cached, the file must still exist at its extracted path.
            _env.ComponentManager.UninstallPlugIn(SourcePlugInInfo.Name);
            bNeedRestart = true;
        }

        public void SimulateCreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            ICollection<String> unresolvedAssemblies;
            // Resolves the assemblies that the packaged plugin references.
            ICollection<ComponentManager.ReferencedAssembly> referencedAssemblies = _env.ComponentManager.ResolvePluginDependencies(Path.ExtractedLocalPath, out unresolvedAssemblies);

            //only throw exception if dependency is not fulfilled
            StringBuilder sbMissingFiles = new StringBuilder();
            foreach (ComponentManager.ReferencedAssembly referencedAssembly in referencedAssemblies)
            {
                // Only the two failure kinds are counted, and each adds its explanation as one
                // line. For example, two missing assemblies give a two-line exception message.
                if (ComponentManager.ReferencedAssembly.AssemblyResolutionType.ResolveFailed_DoesNotExist == referencedAssembly.ResolutionType ||
                    ComponentManager.ReferencedAssembly.AssemblyResolutionType.ResolveFailed_ExistsInGAC == referencedAssembly.ResolutionType)
                {
                    sbMissingFiles.AppendLine(referencedAssembly.Explanation);
                }
            }


            // One ApplicationException lists every missing assembly at once, instead of stopping
            // at the first.
            if (sbMissingFiles.Length > 0)
                throw new ApplicationException(sbMissingFiles.ToString());

            bNeedRestart = true;
        }
        public void SimulateOverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            SimulateCreateTarget(context, out bNeedRestart);
        }

        public void SimulateDeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            // Deletion is not simulated beyond reporting the restart.
            bNeedRestart = true;
        }

        internal IPlugInInformation SourcePlugInInfo
        {
            get
            {
                // The result is cached after the first non-null lookup; a null result is requested
                // again on the next read and trips the debug assert.
                if (_sourcePlugInInfo == null)
                    _sourcePlugInInfo = _env.ComponentManager.GetPlugInInformation(Path.ExtractedLocalPath);

                Debug.Assert(_sourcePlugInInfo != null);
                return _sourcePlugInInfo;
            }
        }

        public override bool RequiresElevation(IPackageInstallationContext context)
        {
            // Every plugin step asks for elevated rights.
            return true;
        }

        protected override bool NeedOptionProtection(IPackageInstallationContext context)
        {
            return false;
        }
    }
}
