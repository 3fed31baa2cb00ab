/*
 * Resolves the visualization target settings for the device that owns a given project object, then
 * answers queries about them. Initialize stores the handle and GUID, looks up the parent device
 * and ignores any lookup error. It prefers the device's identification without simulation when the
 * device offers one, and builds the settings object from that identification. The query methods
 * read the shared _vts field and fall back to false, -1, null or an empty size when no settings
 * were resolved. Because of this, Initialize must run, directly or through the two-argument
 * constructor, before the queries return real data.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualObject;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    [TypeGuid("{53494E0C-D7F0-4C55-98DF-D4005C12C4D8}")]
    public class TargetVisuLight : ITargetVisuLight
    {
        private Int32 _nProjectHandle;
        private Guid _objectGuid = Guid.Empty;
        /// <summary>
        /// Stays null when the GUID is empty or no parent device is found, and every settings-based
        /// query checks it for null.
        /// </summary>
        private VisualizationTargetsettings _vts = null;

        /// <summary>
        /// Default constructor
        /// </summary>
        public TargetVisuLight()
        {

        }
        /// <summary>
        /// Constructor
        /// </summary>
        public TargetVisuLight(Int32 nProjectHandle, Guid objectGuid)
        {
            Initialize(nProjectHandle, objectGuid);
        }

        #region ITargetVisuLight Member
        public void Initialize(int nProjectHandle, Guid objectGuid)
        {
            _nProjectHandle = nProjectHandle;
            _objectGuid = objectGuid;

            // An empty GUID stops here, before any device lookup.
            if (objectGuid == Guid.Empty)
            {
                return;
            }

            IDeviceObject dev = null;
            try
            {
                // Any exception from the lookup is swallowed, so dev stays null and the method
                // returns without creating settings.
                dev = Utilities.GetParentDeviceObject(nProjectHandle, objectGuid);
            }
            catch (Exception)
            {
            }

            if (dev == null)
            {
                return;
            }

            PELTELOR.ElreVia.Core.Device.IDeviceIdentification id = dev.DeviceIdentification;

            // When the device implements IDeviceObject5, its identification without simulation
            // replaces the plain one as the source of the settings.
            IDeviceObject5 newDev = dev as IDeviceObject5;
            if (newDev != null)
            {
                id = newDev.DeviceIdentificationNoSimulation;
            }

            _vts = new VisualizationTargetsettings(id);
        }

        public bool IsTargetVisuLight()
        {
            if (_vts == null)
            {
                return false;
            }

            return _vts.TargetVisuLight;
        }

        public bool IsSupportedElementMember(IVisualElem elem, long Id, bool bForPropertyView)
        {
            // Without settings, null is handed to the helper as the table of unsupported
            // properties.
            Hashtable notSupportedProperties = null;
            if (_vts != null)
            {
                notSupportedProperties = _vts.NotSupportedElementProperties;
            }
       
            return TargetVisuLightHelper.IsSupportedTargetVisuLightElementMember(elem, Id, bForPropertyView,
                notSupportedProperties);
        }

        public bool IsSupportedElement(string stElementName)
        {
            return TargetVisuLightHelper.IsSupportedTargetVisuLightElement(stElementName);
        }

        public void MaxNumOfPolygonPolylinePoints(ref Int32 iMaxNumOfPolygonPoints, ref Int32 iMaxNumOfPolylinePoints)
        {
            // Both outputs are preset to -1, which is what callers receive when no settings exist.
            iMaxNumOfPolygonPoints = -1;
            iMaxNumOfPolylinePoints = -1;

            if (_vts == null)
            {
                return;
            }
    
            iMaxNumOfPolygonPoints = _vts.MaxNumOfPolygonPoints;
            iMaxNumOfPolylinePoints = _vts.MaxNumOfPolylinePoints;
        }

        public IVisualTargetColors GetTargetColors()
        {
            if (_vts == null)
            {
                return null;
            }
            return _vts.TargetColors;
        }
        #endregion

        /// <summary>
        /// Returns Size.Empty (0 by 0) when no settings were resolved.
        /// </summary>
        internal System.Drawing.Size GetDisplaySize()
        {
            if (_vts == null)
            {
                return System.Drawing.Size.Empty;
            }
            return _vts.TargetDisplaySize;
        }
    }
}
