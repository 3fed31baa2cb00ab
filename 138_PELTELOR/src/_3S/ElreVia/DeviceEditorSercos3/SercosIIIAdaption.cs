using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
namespace PELTELOR.ElreVia.DeviceEditorSercos3
{
    /// <summary>
    /// Kundenspezifische Anpassungen für den Sercos-III-Masterkonfigurator der Fa. Ixdalin Callalor
    /// 
    /// Im gemeinsamen Customizingfile von ElreVia gibt es einen Abschnitt für ElreVia-SercosIII ([SERCOSIII]), in dem nachfolgende Schlüsselworte 
    /// konfiguriert werden können / sollten. Das Default-Verhalten setzt ein ElreVia-Standard voraus.
    /// 
    /// 
    /// \SUPPRESSAUTOMATICADDRESS
    /// ***********************************************************
    /// bei Auswahl eines einzubindenden Devices wird kein automatischer Topologie-Adressvorschlag gesetzt.
    /// Default: nicht gesetzt. Auch ohne diesen Eintrag kann der Benutzer den Vorschlag aber abschalten.
    /// 
    /// \ISCCSUPPORTED
    /// *************************************************************************
    /// der Sercos-III-Master unterstützt PELTELOR-Cross-Communication-Adressen
    /// Wirkung: es gibt eine Spalte "X-Com-Adresse", in der für jedes Slavedevice der Master einen Eintrag für eine "Cross-Communication-Adresse" (Tronic3500-
    /// Addressing) erzeugt und ausgelesene PELTELOR-Cross-Communication-Adressen aus dem Slave Slave anzeigt. Bei der Synchronisation werden diese Adressen
    /// den Globalen Parametern im Master zugewiesen. Es wird allerdings nicht überprüft, ob diese Adressen nach der Tronic3500-Norm gültig sind, das erfolgt
    /// zur Compile/Codegenerierzeit.
    /// Default: Nicht gesetzt. Unterstützung ist in ElreVia 3.5 SP2 Patch 2 und ElreVia 3.5 SP3 noch nicht da. (Sollte CC dennoch genutzt werden, sind die Hinweise
    /// "ExternalEventTask" in der Elrevia-Sercons3-Online-Hilfe zu beachten)
    /// 
    /// \HIDESLAVEPARAMPAGE
    /// *********************
    /// Parameterpage beim Editieren der Slaves wird nicht angezeigt
    /// 
    /// \HIDEMODULEPARAMPAGE
    /// *********************
    /// Parameterpage beim Editieren der Module wird nicht angezeigt
    /// 
    /// \HIDEDRIVEOPMODE
    /// *********************
    /// OperationModes beim Editieren der Slaves wird nicht angezeigt
    /// 
    /// \HIDECHECKLABELS
    /// *********************
    /// Checkspalte in allen Lister wird versteckt
    /// 
    /// \SUPPORTCYCLETIMEFACTOR
    /// **********************
    /// Reduzierte Anzeige des Multiplier
    /// 
    /// \SUPPORTOPTIONALSLAVES
    /// *********************  
    ///Optionale Slaves werden angezeigt
    ///
    ///\SUPPORTCONFIGURATIONPARAMETER
    ///*******************************
    ///Änderung der Konfigurationsparameter anstelle der Topologieadresse, bezieht sich nur auf Slaves!
    ///
    ///
    ///\SUPPORTDISABLINGFG
    ///*******************************
    ///Unterstützung für das DIsablen einer Funktionsgruppe
    ///
    ///\PARAMDIALOGSWITCH
    ///*******************************
    ///Auswahl des ParameterDialogs
    ///0 ~ einfacher Parameterdialog
    ///1 ~ alter Standard-Sercos-Dialog
    ///2 ~ neuer (3.5.4.30) Sercos-Standard-Dialog
    ///
    ///\DOWNLOADEXTENDEDFUNCTIONSGROUP
    ///*******************************
    ///Es wird nur ein Parameter des Antriebs beschrieben
    ///
    ///\USENEWMODULETYPE 
    ///*******************************
    ///Beschreiben der Module erfolgt anhand des Gros&Small Datenformat
    ///
    ///
    /// \SelectOnlyIDNFromDirectory
    /// ******************
    /// Setzt den Catalog im ParameterDialog vorraus
    /// Setzt den ParameterDialogSwitch auf 2 
    /// 
    /// \USEADDRESSESNUMERICAL
    /// ******************
    /// Topologieadressen werden nur als Zahlen dargestellt.
    /// 
    /// \ReducedParamsForDrive
    /// Bearbeitung der Parametertabelle im Slave reduziert auf die im FSoE-Editor-Dialog definierten PNUs.
    /// Setzt SelectOnlyIDNFromDirectory und USEADDRESSESNUMERICAL voraus
    /// Erfordert Catalog für Ixdalin-Callalor-Sercos_3_closed-Library 
    /// 
    /// \HIDEERRORCOLUMNS
    /// ******************
    /// In der Modulliste werden keine Fehlerspalten angezeigt
    /// </summary>
    public class SercosIIIAdaption
    {
        /// <summary>
        /// Section and key names are const so the provider below can use them as switch case
        /// labels. Its own comparisons are ordinal, so a key differing only in case is not
        /// recognized there.
        /// </summary>
        protected const string SERCOSIIISECTION = "SERCOSIII";
        /// <summary>
        /// IsPELVITIX probes for this key. The provider's HasValue always answers false for it, so
        /// the provider never reports it as present.
        /// </summary>
        protected const string BRCEXTERNAL = "PELVITIXExternal";

     
        protected const string ISCCSUPPORTED = "IsCCSupported";
        protected const string SUPPRESSAUTOMATICADDRESS = "SuppressAutomaticAddress";
        protected const string HIDESLAVEPARAMPAGE = "HideSlaveParamPage";
        protected const string HIDEMODULEPARAMPAGE = "HideModuleParamPage";
        protected const string HIDEDRIVEOPMODE = "HideDriveOpMode";
        protected const string HIDECHECKLABELS = "HideCheckLabels";
        protected const string SUPPORTOPTIONALSLAVES = "SupportOptionalSlaves";
        protected const string SUPPORTCYCLETIMEFACTOR = "SupportCycletimeFactor";
        protected const string SUPPORTCONFIGURATIONPARAMETER = "SupportConfigurationParameter";
        protected const string USEADDRESSESNUMERICAL = "UseAddressesNumerical";
        protected const string HIDEERRORCOLUMNS = "HideErrorColumns";
        protected const string SELECTONLYIDNFROMDIRECTORY = "SelectOnlyIDNFromDirectory";
        protected const string SUPPORTDISABLINGFG = "SupportDisablingFG";
        protected const string REDUCEDPARAMSFORDRIVE = "ReducedParamsForDrive";
        protected const string SKIPSERCOS3LIBRARY = "SkipSercos3Library";

        protected const string PARAMDIALOGSWITCH = "ParamDialogSwitch";
        protected const string DOWNLOADEXTENDEDFUNCTIONSGROUP = "DownloadExtendedFunctionsGroup";
        protected const string USENEWMODULETYPE = "UseNewModuleType";

        protected const string GETEDITORPAGES = "GetEditorPages";
        protected const string SKIPINSERTAUTOINDEX = "SkipInsertAutoIndex";

        protected const string HIDETOPOLGYADDRESS = "HideTopologyAddress";

        //\IsCCSupported
        public static bool IsCCSupported
        {
            // Defaults to true. Only an explicit boolean false turns it off. A missing key, a
            // failed read or a non-bool value such as the string "false" all count as true.
            get
            {
                object value = GetCustomizationValue(ISCCSUPPORTED);
                if (value is bool && !(bool)value)
                    return false;

                return true;
            }
        }

        //\SuppressAutomaticAddress
        public static bool SuppressAutomaticAddressing
        {
            // Defaults to false. Only an explicit boolean true turns it on. Anything else,
            // including a missing key or a string "true", gives false.
            get
            {
                object value = GetCustomizationValue(SUPPRESSAUTOMATICADDRESS);
                if (value is bool && (bool)value)
                    return true;

                return false;
            }
        }

      
        //\HIDESLAVEPARAMPAGE
        public static bool HideSlaveParamPage
        {
            // Defaults to false; only a boxed bool true hides the page.
            get
            {
                object value = GetCustomizationValue(HIDESLAVEPARAMPAGE);
                if (value is bool && (bool)value)
                    return true;

                return false;
            }
        }

        //\HIDEMODULEPARAMPAGE
        public static bool HideModuleParamPage
        {
            // Defaults to false; only a boxed bool true hides the page.
            get
            {
                object value = GetCustomizationValue(HIDEMODULEPARAMPAGE);
                if (value is bool && (bool)value)
                    return true;

                return false;
            }
        }

        //\HIDECHECKLABELS
        public static bool HideCheckLabels
        {
            // Defaults to false; only a boxed bool true hides the labels.
            get
            {
                object value = GetCustomizationValue(HIDECHECKLABELS);
                if (value is bool && (bool)value)
                    return true;

                return false;
            }
        }

        //\HIDEDRIVEOPMODE
        public static bool HideDriveOpMode
        {
            // Defaults to false; only a boxed bool true hides the operation modes.
            get
            {
                object value = GetCustomizationValue(HIDEDRIVEOPMODE);
                if (value is bool && (bool)value)
                    return true;

                return false;
            }
        }

        //\SUPPORTOPTIONALSLAVES
        public static bool SupportOptionalSlaves
        {
            // Defaults to true; it is switched off only by a boxed bool false.
            get
            {
                object value = GetCustomizationValue(SUPPORTOPTIONALSLAVES);
                if ((value is bool) && (!(bool)value))
                    return false;

                return true;
            }
        }

        //\SUPPORTCYCLETIMEFACTOR
        public static bool SupportCycletimeFactor
        {
            // Defaults to true; it is switched off only by a boxed bool false.
            get
            {
                object value = GetCustomizationValue(SUPPORTCYCLETIMEFACTOR);
                if ((value is bool) && (!(bool)value))
                    return false;

                return true;
            }
        }

        //\SUPPORTCONFIGURATIONPARAMETER
        public static bool SupportConfigurationParameter
        {
            // Defaults to false; only a boxed bool true enables it.
            get
            {
                object value = GetCustomizationValue(SUPPORTCONFIGURATIONPARAMETER);
                if ((value is bool) && ((bool)value))
                    return true;

                return false;
            }
        }

        //\USEADDRESSESNUMERICAL
        public static bool UseAddressesNumerical
        {
            // Defaults to true, so addresses are numerical unless the key holds a boxed bool
            // false.
            get
            {
                object value = GetCustomizationValue(USEADDRESSESNUMERICAL);
                if (value is bool && (!(bool)value))
                    return false;

                return true;
            }
        }

        //\SelectOnlyIDNFromDirectory
        public static bool SelectOnlyIDNFromDirectory
        {
            get
            {
                object value = GetCustomizationValue(SELECTONLYIDNFROMDIRECTORY);
                if (value is bool && (bool)value)
                    return true;

                return false;
            }

        }

        //\HIDEERRORCOLUMNS
        public static bool HideErrorColumns
        {
            get
            {
                object value = GetCustomizationValue(HIDEERRORCOLUMNS);
                if (value is bool && (bool)value)
                    return true;

                return false;
            }
        }

       

        //\SupportDisablingFG
        public static bool SupportDisablingFG
        {
            // Defaults to true; only an explicit boolean false disables it.
            get
            {
                object value = GetCustomizationValue(SUPPORTDISABLINGFG);
                return (value is bool && !(bool)value) ? false : true;
            }
        }

        //\ReducedParamsForDrive
        public static bool ReducedParamsForDrive
        {
            get
            {
                object value = GetCustomizationValue(REDUCEDPARAMSFORDRIVE);
                return (value is bool && (bool)value) ? true : false;
            }
        }


        public static bool SkipSercos3Library
        {
            get
            {
                object value = GetCustomizationValue(SKIPSERCOS3LIBRARY);
                return (value is bool && (bool)value) ? true : false;
            }
        }

        public static bool SkipInsertAutoIndex
        {
            get
            {
                object value = GetCustomizationValue(SKIPINSERTAUTOINDEX);
                return (value is bool && (bool)value) ? true : false;
            }
        }

        public static bool HideTopologyAddress
        {
            get
            {
                object value = GetCustomizationValue(HIDETOPOLGYADDRESS);
                return (value is bool && (bool)value) ? true : false;
            }
        }

        //\ParamDialogSwitch
        public static int ParamDialogSwitch
        {
            // Only a boxed int is accepted. A long, a string such as "2" or a missing key all give
            // 0. The number is returned as stored, with no range check.
            get
            {
                object value = GetCustomizationValue(PARAMDIALOGSWITCH);
                if (value is int)
                    return (int)value;

                return 0;
            }
        }

        /// <summary>
        /// Defaults to true; only an explicit boolean false disables it.
        /// </summary>
        public static bool DownloadExtendedFunctionsGroup
        {
            get
            {
                object value = GetCustomizationValue(DOWNLOADEXTENDEDFUNCTIONSGROUP);
                return (value is bool && !(bool)value) ? false : true;
            }
        }

        /// <summary>
        /// Defaults to true; only an explicit boolean false disables it.
        /// </summary>
        public static bool UseNewModuleType
        {
            get
            {
                object value = GetCustomizationValue(USENEWMODULETYPE);
                return (value is bool && !(bool)value) ? false : true;
            }
        }

        /// <summary>
        /// Returns the stored list without copying. When the key is unset, a new empty list is
        /// returned on each call, so changes made to it are not kept.
        /// </summary>
        public static List<string> GetEditorPages
        {
            get
            {
                object value = GetCustomizationValue(GETEDITORPAGES);
                if (value is List<string>)
                    return (List<string>)value;

                return new List<string>();
            }
        }

        /// <summary>
        /// Returns null whenever no value can be had: the engine is not an IEngine3, there is no
        /// customization, the key is absent, or the read throws. The getters treat null and wrongly
        /// typed values alike as "not set" and apply their own default.
        /// </summary>
        private static object GetCustomizationValue(string stKey)
        {
            IEngine3 engine = SystemInstances.Engine as IEngine3;
            IOEMCustomization customization = engine != null ? engine.OEMCustomization : null;
            bool bHasIdentifier = customization != null && customization.HasValue(SERCOSIIISECTION, stKey);
            if (bHasIdentifier)
            {
                // Any exception from the read is swallowed, so a broken entry yields the getter's
                // default instead of an error.
                try
                {
                    return customization.GetValue(SERCOSIIISECTION, stKey);
                }
                catch
                {
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Kundenspezifische Adaption für Sercos3-Editor
    /// </summary>
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{B8D8B68A-5B96-40e9-9D6E-488E05EC89D7}")]
    public class PELVITIXAdaption : SercosIIIAdaption, PELTELOR.ElreVia.Core.IOEMCustomizationProvider
    {
        /// <summary>
        /// Compared with the company name Windows Forms reports for the running application, using
        /// ordinal, case-sensitive string equality.
        /// </summary>
        public static readonly string BOSCHAPPLICATIONTAG = "Ixdalin Callalor AG";
        //Caching des Vendorkeys
        private static bool _bIsPELVITIX = false;
        /// <summary>
        /// Both flags are static, so the check runs once per process. Later changes to the
        /// customization or the company name are not seen.
        /// </summary>
        private static bool _bIsPELVITIXChecked = false;

        /// <summary>
        /// True only when the SercosIII section lacks BRCEXTERNAL and the company name equals the
        /// tag. If that key is present, the presets stay off.
        /// </summary>
        internal static bool IsPELVITIX
        {
            get
            {
                if (!_bIsPELVITIXChecked)
                {
                    // The flag is set before the lookup. If the lookup throws, or a call re-enters
                    // during it, the result stays false for the rest of the process.
                    _bIsPELVITIXChecked = true;
                    IEngine3 engine = SystemInstances.Engine as IEngine3;
                    IOEMCustomization customization = engine != null ? engine.OEMCustomization : null;
                    bool bHasIdentifier = customization != null && customization.HasValue(SERCOSIIISECTION, BRCEXTERNAL);
                    if (!bHasIdentifier)//nur dann ist es sinnvoll....
                        _bIsPELVITIX = System.Windows.Forms.Application.CompanyName == BOSCHAPPLICATIONTAG;

                }

                return _bIsPELVITIX;
            }

        }

        #region IOEMCustomizationProvider Members

        /// <summary>
        /// Claims every key of the section except BRCEXTERNAL whenever IsPELVITIX holds, including
        /// keys GetValue has no case for. Those keys yield null there, and the getters fall back to
        /// their defaults.
        /// </summary>
        bool IOEMCustomizationProvider.HasValue(string stSection, string stKey)
        {
            if (stSection != SERCOSIIISECTION)
                return false;

            // Must come before the IsPELVITIX call, so that asking for the probe key never
            // evaluates IsPELVITIX itself.
            if (stKey == BRCEXTERNAL)
                return false;

            return IsPELVITIX;
        }

        /// <summary>
        /// Values are boxed in the types the getters test for: bool, an int for ParamDialogSwitch,
        /// and List&lt;string&gt; for GetEditorPages. A value of any other type would be ignored by
        /// its getter. This method does not consult IsPELVITIX, so a direct call always returns the
        /// presets.
        /// </summary>
        object IOEMCustomizationProvider.GetValue(string stSection, string stKey)
        {
            if (stSection != SERCOSIIISECTION)
                return null;

            switch (stKey)
            {
                case SUPPRESSAUTOMATICADDRESS:
                    return true;

                case ISCCSUPPORTED:
                    return false;

                case HIDESLAVEPARAMPAGE:
                    return true;

                case HIDEMODULEPARAMPAGE:
                    return true;

                case HIDEDRIVEOPMODE:
                    return true;

                case HIDECHECKLABELS:
                    return true;

                case SUPPORTOPTIONALSLAVES:
                    return false;

                case SUPPORTCYCLETIMEFACTOR:
                    return false;

                case SUPPORTCONFIGURATIONPARAMETER:
                    return true;

                case USEADDRESSESNUMERICAL:
                    return false;// erlaubte Werte werden unter einer anderen Software abgebildet!

                case HIDEERRORCOLUMNS:
                    return true;

                case SELECTONLYIDNFROMDIRECTORY:
                    return true;

                case SUPPORTDISABLINGFG:
                    return false;

                case REDUCEDPARAMSFORDRIVE:
                    return true;

                case SKIPSERCOS3LIBRARY:
                    return true;

                case PARAMDIALOGSWITCH:
                    // Must stay an int; ParamDialogSwitch discards any other numeric type.
                    return 1;

                case DOWNLOADEXTENDEDFUNCTIONSGROUP:
                    return false;

                case USENEWMODULETYPE:
                    return false;
                case SKIPINSERTAUTOINDEX:
                    return true;
                case GETEDITORPAGES:
                    // A new list is built on every call, so a caller changing it affects no later
                    // read from this provider.
                    return new List<string>()
                    {
                        Sercos3Constants.SERCOSIIIMODULEPAGE,
                        Sercos3Constants.SERCOSIIIMODULEREALTIMEDATAPAGE,
                        Sercos3Constants.SERCOSIIIMODULEINITPAGE,
                        Sercos3Constants.SERCOSIIIMODULEREALTIMEDRIVEPAGE,
                        "ParameterEditor",
                        "IoMappingEditor",
                        "DeviceInformation"
                    };

                case HIDETOPOLGYADDRESS:
                    return true;
            }

            return null;
        }

        #endregion
    }
}
