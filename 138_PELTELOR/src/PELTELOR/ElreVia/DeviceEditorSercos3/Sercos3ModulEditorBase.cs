/*
 * Builds the editor pages for Sercos III modules. Sercos3ModulEditorBase creates four pages in
 * Reload. Its Pages property picks which of them to show by walking up the object tree to the
 * owning slave device and reading a flag from that device's connector parameters. Save writes all
 * four pages before the base editor. Sercos3ModulSafetyEditorBase does the same for a fixed pair
 * of safety pages, without a base editor, and SectionHelper finds a parameter section by name or
 * adds it when missing. Reload must run before Pages or Save, since the page fields are only
 * filled there.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;


using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceEditorSercos3
{
    /// <summary>
    /// Klasse zum erstellen der Module-Editor-Elemente
    /// </summary>
    public class Sercos3ModulEditorBase : Sercos3BaseEditor
    {
        //Unterelemente um die Umsetzung des Reiters Module übersichtlicher zu machen
        #region Members and private Functions

        //Elemente für den Modul-Editor
        private SercosModulPage _modulPage;
        private SercosModulInitPage _modulInitPage;
        private SercosModulRealTimeDataPage _modulRealtimePage;

        /// <summary>
        /// Shown instead of the real-time data page when the owning slave flags the module as a
        /// drive; see Pages.
        /// </summary>
        private SercosModuleRealTimeDrive _modulDrivePage;
      

        // return the Slave-Device for a module
        private IDeviceObject GetSlaveDevice(IDeviceObject moduledevice)
        {
            // Only ancestors are tested, not the module object itself. The walk ends at an object
            // with an empty parent GUID, or when a parent cannot be read, and then returns null.
            IMetaObject metaobj = moduledevice.MetaObject;
            while (metaobj != null && metaobj.ParentObjectGuid != Guid.Empty)
            {
                IMetaObject parent = SystemInstances.ObjectMgr.GetObjectToRead(metaobj.ProjectHandle, metaobj.ParentObjectGuid);
                if (parent != null)
                {
                    IDeviceObject device = null;
                    try
                    {
                        // An explicit connector of slave type yields its device, and a device
                        // object of slave type is returned directly. Any exception while testing a
                        // parent is swallowed, and the walk goes on from that parent.
                        if (parent.Object is IExplicitConnector)
                        {
                            IExplicitConnector connector = parent.Object as IExplicitConnector;
                            if (connector != null && connector.ModuleType == Sercos3Constants.SERCOSSLAVE_TYPE)
                            {
                                device = connector.GetDeviceObject();
                                return device;
                            }
                        }
                        if (parent.Object is IDeviceObject)
                        {

                            device = parent.Object as IDeviceObject;
                            if (device != null && device.DeviceIdentification.Type == Sercos3Constants.SERCOSSLAVE_TYPE)
                            {
                                return device;
                            }
                        }

                    }
                    catch { }
                }
                metaobj = parent;
            }
            return null;
        }

       
        #endregion




        #region IConnectorEditor
        public override IEditorPage[] Pages
        {
            get
            {
                bool hasparams = true;
                // Starts with three pages: module, real-time or drive, and init. The init page is
                // dropped only when the adaption hides it and the module has no parameters.
                int nrpages = 3;               
                IDeviceObject deviceobj = ConnectorEditorFrame.GetAssociatedDeviceObject(false);
                if (SercosIIIAdaption.HideModuleParamPage)
                {
                    if (Conditions.Parameters.Count == 0)
                    {
                        hasparams = false;
                        nrpages--;
                    }
                }
                bool bIsDriveModule = false;
                // Only if the slave device implements IConnectorChannelId are its connectors
                // checked for the SERCOS_SLAVEFSPTYPE host parameter.
                IDeviceObject drive = GetSlaveDevice(deviceobj);
                if (drive != null)
                {
                    IConnectorChannelId connectorChannelId= drive as IConnectorChannelId;
                    if (connectorChannelId != null)
                    {
                        foreach (IConnector slaveConnector in  drive.Connectors)
                        {
                            if (slaveConnector.HostParameterSet.Contains(Sercos3Constants.SERCOS_SLAVEFSPTYPE))
                            {
                                string value = slaveConnector.HostParameterSet.GetParameter(Sercos3Constants.SERCOS_SLAVEFSPTYPE).Value;
                                try
                                {
                                    // The parameter text is parsed as an IEC integer and converted
                                    // to uint. If any connector's value has bit 0x20000 set, the
                                    // module counts as a drive module: 131073 (0x20001) sets the
                                    // flag, while 65537 (0x10001) does not. Parse or conversion
                                    // failures are ignored and leave the flag unchanged.
                                    var converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                                    object val = null;
                                    TypeClass tc = default(TypeClass);
                                    converter.GetInteger(value, ref val, ref  tc);
                                    uint Value = System.Convert.ToUInt32(val);
                                    if ((Value & 0x20000) != 0)
                                    {
                                        bIsDriveModule = true;
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
                // Order is fixed: module page, then drive or real-time page, then the init page
                // when kept. With the init page hidden, a drive module gets [module, drive], so
                // the array length always matches the pages filled.
                IEditorPage[] pages = new IEditorPage[nrpages];
                {
                    int i = 0;

                    pages[i++] = _modulPage;
                    if (!bIsDriveModule)
                        pages[i++] = _modulRealtimePage;
                    else
                    {
                        pages[i++] = _modulDrivePage;
                    }

                    if (hasparams)
                    {
                        pages[i++] = _modulInitPage;
                    }                    
                    
                    return pages;
                }
            }
        }


        /// <summary>
        /// Laden der Module-Editor-Elemente in den Base Editor
        /// </summary>
        public override void Reload()
        {
            base.Reload();

            // Each page receives this editor, the frame and the connector id before its own
            // Reload, so the frame and id must be set beforehand. All four pages are built, even
            // though Pages shows at most three.
            _modulPage = new SercosModulPage();
            _modulPage.Editor = this;
            _modulPage.ConnectorEditorFrame = ConnectorEditorFrame;
            _modulPage.ConnectorId = ConnectorId;
            _modulPage.Reload();

            _modulInitPage = new SercosModulInitPage();
            _modulInitPage.Editor = this;
            _modulInitPage.ConnectorEditorFrame = ConnectorEditorFrame;
            _modulInitPage.ConnectorId = ConnectorId;
            _modulInitPage.Reload();

            
            _modulRealtimePage = new SercosModulRealTimeDataPage();
            _modulRealtimePage.Editor = this;
            _modulRealtimePage.ConnectorEditorFrame = ConnectorEditorFrame;
            _modulRealtimePage.ConnectorId = ConnectorId;
            _modulRealtimePage.Reload();

            _modulDrivePage = new SercosModuleRealTimeDrive();
            _modulDrivePage.Editor = this;
            _modulDrivePage.ConnectorEditorFrame = ConnectorEditorFrame;
            _modulDrivePage.ConnectorId = ConnectorId;
            _modulDrivePage.Reload();


        }

        /// <summary>
        /// Speichern der Modul-Editor-Eingaben
        /// </summary>
        public override void Save(bool bCommit)
        {
            // All four pages are saved, including those Pages did not return, and the base editor
            // saves last.
            _modulPage.Save(bCommit);
            _modulInitPage.Save(bCommit);
            _modulRealtimePage.Save(bCommit);
            _modulDrivePage.Save(bCommit);
            base.Save(bCommit);
        }
        #endregion


    }



    /// <summary>
    /// Klasse zum erstellen der Module-Editor-Elemente
    /// </summary>
    public class Sercos3ModulSafetyEditorBase : IConnectorEditor, IBaseDeviceEditor
    {
        //Sercos Safety-Editor-Eingabefelder
        private SercosModulSafetyPage _modulPage;
        //Sercos Safety-Editor-Eingabefelder
        private SercosIOMappingSafetyPage _ioPage;

        private IConnectorEditorFrame _ParentFrame;
        private int _ConnectorId;


        #region IConnectorEditor

        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get
            {
                return _ParentFrame;
            }
            set
            {
                // A null frame is ignored, so the previously set frame stays in place.
                if (value == null)
                {
                    return;
                }

                _ParentFrame = value;
            }
        }

        public int ConnectorId
        {
            get
            {
                return _ConnectorId;
            }
            set
            {
                _ConnectorId = value;
            }
        }

        public HideParameterDelegate GetParameterFilter()
        {
            // No parameter filter is supplied to the caller.
            return null;
        }

        public bool HideGenericEditor
        {
            get
            {
                return true;
            }
        }

        public IEditorPage[] Pages
        {
            get
            {
                // Returns the fields as they are; before Reload both entries are null.
                return new IEditorPage[] { _modulPage, _ioPage };
            }
        }


        /// <summary>
        /// Laden der Modul-Editor-Elemente
        /// </summary>
        public void Reload()
        {
            // ConnectorEditorFrame and ConnectorId must be set before Reload, because each page
            // copies their current values. Unlike the base editor, these pages get no Editor
            // reference.
            _modulPage = new SercosModulSafetyPage();
            _modulPage.ConnectorEditorFrame = ConnectorEditorFrame;
            _modulPage.ConnectorId = ConnectorId;
            _modulPage.Reload();


            _ioPage = new SercosIOMappingSafetyPage();
            _ioPage.ConnectorEditorFrame = ConnectorEditorFrame;
            _ioPage.ConnectorId = ConnectorId;
            _ioPage.Reload();


        }




        /// <summary>
        /// Speichern der Modul-Editor-Eingaben
        /// </summary>
        public void Save(bool bCommit)
        {           
            // Reload must have run first; otherwise the page fields are null and Save throws
            // NullReferenceException.
            _modulPage.Save(bCommit);

             _ioPage.Save(bCommit);
        }

        #endregion


    }


    /// <summary>
    /// Hilfsklasse
    /// </summary>
    internal class SectionHelper
    {
        /// <summary>
        /// Sucht eine parameter-section anhand des Namens.
        /// </summary>
        internal static IParameterSection2 FindSection(IParameterSection2[] sections, string stName)
        {

            // Linear search that returns the first section whose Name equals stName, or null for
            // no match or an empty array.
            foreach (IParameterSection2 section in sections)
            {
                if (section.Name == stName)
                {
                    return section;
                }
            }
            return null;
        }

        internal static IParameterSection2 GetOrCreateSection(IParameterSet2 param, IParameterSection2 subsection, string stName)
        {
            IParameterSection2 phys;
            IParameterSection2[] sectionarray;
            // With no subsection, the set's top-level sections are searched; otherwise, the given
            // subsection's own subsections are searched.
            if (subsection == null)
            {

                sectionarray = Array.ConvertAll(param.GetTopLevelSections(), s => (IParameterSection2)s);
            }
            else
            {
                sectionarray = subsection.SubSections;
            }
            phys = FindSection(sectionarray, stName);
            // A missing section is added only when the set has a string table; without one, null
            // is returned. The new section gets a string reference to stName as its name and an
            // empty one as its description, at the same level that was searched.
            if (phys == null && param.StringTable != null)
            {
                IStringTable strTable = param.StringTable;
                if (subsection == null)
                {
                    phys = (IParameterSection2)param.AddParameterSection(strTable.CreateStringRef("", "", stName), strTable.CreateStringRef("", "", ""), -1);
                }
                else
                {
                    phys = subsection.AddSubSection(strTable.CreateStringRef("", "", stName), strTable.CreateStringRef("", "", ""), -1);
                }
            }
            return phys;
        }
    }
}
