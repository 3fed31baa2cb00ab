/*
 * Works out which visualization style applies in a project and queries the style repository.
 * DeriveStyle walks from an object to its visualization manager through
 * Utilities.FindVisualManager and reads the style name from that manager's view settings. An
 * object with no Guid or no parent uses the POU/library option instead, which may gather the
 * styles of all visualization managers in the project. Each path passes a name to
 * Repository.Singleton.FindStyle and reports through the out parameter any name that was found but
 * is not installed. The other members pick the newest installed version of a name and company, or
 * filter a style's entries by type.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualStyles
{
    [TypeGuid("{7E7C31CB-C794-49bf-9B2C-A600D0E832E8}")]
    public class StyleUtilities : IStyleUtilities
    {
        #region IStyleUtilities Members

        public IVisualizationStyle DeriveStyle(int nProjectHandle, Guid gdObject, out string stStyleNotInstalled)
        {
            // An empty object Guid and an object without a parent both fall back to the
            // project-wide POU/library style.
            if (gdObject == Guid.Empty)
                return DerivePoolOrLibStyle(nProjectHandle, out stStyleNotInstalled);
            else
            {
                Guid gdVisuMgr = Guid.Empty;
                IMetaObjectStub metaObj = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObject);
                Guid gdParentGuid = metaObj.ParentObjectGuid;
                if (gdParentGuid == Guid.Empty)
                    return DerivePoolOrLibStyle(nProjectHandle, out stStyleNotInstalled);
                else
                {
                    // Find Visu Manager
                    gdVisuMgr = Utilities.FindVisualManager(nProjectHandle, gdParentGuid);
                    // When no visualization manager is found above the parent, control drops to
                    // the end and returns null with no missing name.
                    if (gdVisuMgr != Guid.Empty)
                        return StyleFromVisuMgr(nProjectHandle, gdVisuMgr, out stStyleNotInstalled);
                }
            }
            stStyleNotInstalled = null;
            return null;
        }

        public string GetDefaultStyleDisplayName()
        {
            // Hardcoded defaults here because it is unlikely that OEM customizations are set before FENVAVEL has it's
            // default visualization installed which results in a visualization profile with no default style.
            string stDefaultName = "Default";
            string stDefaultVendor = "PELTELOR-Smart Software Solutions GmbH";

            // Without IEngine3, no OEM customization is read and the built-in name and vendor are
            // used.
            IEngine3 engine3 = SystemInstances.Engine as IEngine3;

            // Both OEM values must be present. If only one is set, the built-in pair is kept
            // whole, so name and vendor are never mixed.
            if (engine3 != null && engine3.OEMCustomization.HasValue("Visualization", "VisuManagerDefaultStyleVendor")
                && engine3.OEMCustomization.HasValue("Visualization", "VisuManagerDefaultStyleName"))
            {
                stDefaultName = engine3.OEMCustomization.GetStringValue("Visualization", "VisuManagerDefaultStyleName");
                stDefaultVendor = engine3.OEMCustomization.GetStringValue("Visualization", "VisuManagerDefaultStyleVendor");
            }

            IVisualizationStyleIdentification newestDefaultVisuStyle = null;
            foreach (IVisualizationStyleIdentification style in Repository.Singleton.GetAllStyles(stDefaultVendor, stDefaultName, null))
            {
                // Strict greater-than keeps the first style seen among equal versions. A null
                // result means no version of that vendor and name is installed.
                if (newestDefaultVisuStyle == null || style.Version > newestDefaultVisuStyle.Version)
                    newestDefaultVisuStyle = style;
            }

            if (newestDefaultVisuStyle == null)
                return null;

            return newestDefaultVisuStyle.DisplayName;
        }

        public IVisualizationStyle FindNewestInstalledStyle(string stName, string stCompany)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");

            if (stCompany == null)
                throw new ArgumentNullException("stCompany");

            IVisualizationStyleIdentification newestMatchingStyle = null;

            foreach (IVisualizationStyleIdentification style in Repository.Singleton.GetAllStyles(stCompany, stName, null))
            {
                if (newestMatchingStyle == null || style.Version > newestMatchingStyle.Version)
                    newestMatchingStyle = style;
            }

            // A second repository lookup turns the newest identification into the style itself.
            if (newestMatchingStyle != null)
                return Repository.Singleton.FindStyle(newestMatchingStyle);

            return null;
        }

        public ICollection<IVisualizationStyleEntry> FilterStyleEntries(IVisualizationStyle style, VisualizationStyleEntryType typeToFilterFor)
        {
            if (style == null)
                throw new ArgumentNullException("style");

            List<IVisualizationStyleEntry> result = new List<IVisualizationStyleEntry>();

            // Returns a new list in the style's own entry order, or an empty list when nothing
            // matches.
            foreach (IVisualizationStyleEntry entry in style.StyleEntries)
            {
                if (entry.Type == typeToFilterFor)
                    result.Add(entry);
            }

            return result;
        }

        #endregion

        private static IVisualizationStyle StyleFromVisuMgr(int nProjectHandle, Guid gdVisuMgr, out string stStyleNotFound)
        {
            stStyleNotFound = null;

            string stVisuStyle = StyleNameFromVisuManager(nProjectHandle, gdVisuMgr);

            if (stVisuStyle != null)
            {
                IVisualizationStyle style = Repository.Singleton.FindStyle(stVisuStyle);

                // A name that the repository cannot resolve is passed back through stStyleNotFound
                // together with the null result.
                if(style == null)
                    stStyleNotFound = stVisuStyle;

                return style;
            }

            return null;
        }

        private static string StyleNameFromVisuManager(int nProjectHandle, Guid gdVisuMgr)
        {            
            IObjectHandle oh = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, gdVisuMgr);
            // The cast throws if the Guid does not refer to an IVisualManagerObject.
            IVisualManagerObject visuMgrObject = (IVisualManagerObject)oh.Object;

            IVisualManagerViewSettings5 viewSettings = visuMgrObject.ViewSettings as IVisualManagerViewSettings5;

            // View settings without IVisualManagerViewSettings5 give no style name.
            if (viewSettings == null)
                return null;
                      
            return viewSettings.VisualizationStyle;
        }

        private static IVisualizationStyle DerivePoolOrLibStyle(int nProjectHandle, out string stStyleNotInstalled)
        {
            string stStyleName = null;

            // Explicit uses the configured name, and Automatic derives a name, falling back to the
            // configured fallback. Any other option value leaves the name null, so neither a style
            // nor a missing name is returned.
            switch (OptionsHelper.POULibStyleUsage)
            {
                case POULibStyleUsage.Explicit:
                    stStyleName = OptionsHelper.POULibStyleUsageExplicit;
                    break;
                case POULibStyleUsage.Automatic:
                    stStyleName = DeriveStyleFromProjectVisuManagers(nProjectHandle);

                    if (stStyleName == null)
                        stStyleName = OptionsHelper.POULibStyleUsageAutoFallback;
                    break;
            }

            if (stStyleName == null)
            {
                stStyleNotInstalled = null;
                return null;
            }

            IVisualizationStyle style = Repository.Singleton.FindStyle(stStyleName);

            // stStyleNotInstalled is set only when a name exists but FindStyle returns null.
            stStyleNotInstalled = style == null ? stStyleName : null;

            return style;
        }

        private static string DeriveStyleFromProjectVisuManagers(int nProjectHandle)
        {
            // Find Visu Managers
            List<IMetaObjectStub> visuMgrs = new List<IMetaObjectStub>();
            foreach (Guid guid in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
            {
                IMetaObjectStub metaObj = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);

                // Collects every object whose type implements IVisualManagerObject.
                if (typeof(IVisualManagerObject).IsAssignableFrom(metaObj.ObjectType))
                    visuMgrs.Add(metaObj);
            }

            if (visuMgrs.Count == 0)
                return null;

            // A single manager decides alone, even when its style name is null, and a null name
            // then triggers the Automatic fallback.
            if (visuMgrs.Count == 1)
                return StyleNameFromVisuManager(nProjectHandle, visuMgrs[0].ObjectGuid);

            // visuMgrs.Count > 1
            string stFoundStyle = null;

            // With several managers, those without a style are ignored and the rest must agree.
            // For example, S1, null, S1 gives S1, while S1 and S2 give null, as does a set where
            // every style is null.
            foreach (IMetaObjectStub metaObj in visuMgrs)
            {
                string stStyleOfMgr = StyleNameFromVisuManager(metaObj.ProjectHandle, metaObj.ObjectGuid);
                
                if (stStyleOfMgr != null)
                {
                    if (stFoundStyle == null)
                        stFoundStyle = stStyleOfMgr;
                    else if (stFoundStyle != stStyleOfMgr)
                        return null;
                }
            }

            return stFoundStyle;
        }
    }
}
