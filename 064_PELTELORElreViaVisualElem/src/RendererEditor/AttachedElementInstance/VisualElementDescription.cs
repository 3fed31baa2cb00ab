/*
 * Pairs the icon, IEC type name and localized display name of a visual element. The static query
 * asks the active visualization profile's repository for its elements and keeps only those that
 * report implementing a given interface. Each match becomes a description built from its first
 * small icon, its type name and its localized name.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;

namespace PELTELOR.ElreVia.VisualElem.RendererEditor.AttachedElementInstance
{
    /// <summary>
    /// The debugger shows each instance by its IEC type name.
    /// </summary>
    [DebuggerDisplay("{_stIECTypeName}")]
    internal sealed class VisualElementDescription
    {
        private Icon _icon;
        private string _stIECTypeName;
        private string _stDisplayName;


        internal VisualElementDescription(Icon icon, string stIECTypeName, string stDisplayName)
        {
            this._icon = icon;
            this._stIECTypeName = stIECTypeName;
            this._stDisplayName = stDisplayName;
        }

        internal string IECTypeName
        {
            get { return _stIECTypeName; }
        }

        internal Icon Icon
        {
            get { return _icon; }
        }

        internal string DisplayName
        {
            get { return _stDisplayName; }
        }

        /// <summary>
        /// Reads the active profile through IVisualizationProfile2 and filters repository elements.
        /// Elements that are not IVisualElementIdentification7 are skipped, and a null element
        /// array yields an empty list rather than null.
        /// </summary>
        internal static ICollection<VisualElementDescription> GetVisualElementsImplementingInterface(string stInterface)
        {
            IVisualizationProfileManager vpm = (IVisualizationProfileManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IVisualizationProfileManager).FullName);
            IVisualizationProfile2 vp2 = vpm.ActiveProfile as IVisualizationProfile2;

            List<VisualElementDescription> retVal = new List<VisualElementDescription>();
            IVisualElementIdentification[] ids = vp2.RepositoryProfile.Content.Elements;

            if (ids != null)
            {
                foreach (IVisualElementIdentification v in ids) 
                {
                    IVisualElementIdentification7 ei7 = v as IVisualElementIdentification7;
                    if (ei7 != null && ei7.IsInterfaceImplemented(stInterface))
                    {
                        Icon icon = null;

                        // Only the first small icon is used; an element without small icons gets a
                        // null icon.
                        Icon[] icons = ei7.SmallIcons;
                        if (icons != null && 0 < icons.Length)
                            icon = icons[0];

                        VisualElementDescription ved = new VisualElementDescription(icon, ei7.TypeName, ei7.LocalizedName);
                       
                        retVal.Add(ved);
                    }
                }
            }

            return retVal;
        }
    }
}
