using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TaskConfigUtilities;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Text;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.TextDocument;

namespace PELTELOR.ElreVia.DataSourceObject.Obsolete
{
    internal abstract class ProviderLanguageModel_Textual
    {
        #region fields from former ProviderLanguageModelHelper

        /// <summary>
        /// _provider supplies names, GUIDs, driver type names and communication settings;
        /// _xmlWriter receives the pou element and then the two method elements, in the order
        /// CreateSnippet writes them.
        /// </summary>
        protected readonly StandardPLCDataSourceProviderBase _provider;
        protected readonly XmlWriter _xmlWriter;

        #endregion

        #region Constructor

        /// <summary>
        /// Protected constructor
        /// </summary>
        protected ProviderLanguageModel_Textual(StandardPLCDataSourceProviderBase provider, XmlWriter xmlWriter)
        {
            Debug.Assert(provider != null, "provider != null");
            Debug.Assert(xmlWriter != null, "xmlWriter != null");

            this._provider = provider;
            this._xmlWriter = xmlWriter;
        }

        #endregion

        #region Create snippets and load them to plc logic

        /// <summary>
        /// Creates all necessary snippets in the plc logic to coopertae with the plc
        /// </summary>
        /// <returns></returns>
        internal bool CreateSnippet()
        {
            // The helper is given this instance so that its properties can call the virtual hooks
            // that the concrete subclass overrides.
            LanguageModelHelper lmh = new LanguageModelHelper(this, this._provider.MetaObject.Name);

            // Index FBInit:
            string stFb = Common.GetFunctionBlockName(_provider.MetaObject.Name, "InitProvider", true);
            // The interface and body strings are computed while the arguments are evaluated, so
            // all helper work for the block happens before its pou element is opened.
            CreateFunctionBlock(_xmlWriter, stFb, lmh.InitFbInterface, lmh.InitFbBody, _provider.MetaObject.ObjectGuid, SignatureFlag.AllSignatures);

            // Daten fuer Driver initialisieren
            System.Guid gdMyInitInitializeInBuilding = _provider.LMGuids["{78DA3743-18E7-4359-AB12-9B9F67022146}"];
            // The GUID looked up under the same fixed key is written as the function block's id
            // and as each method's pou-id, which ties both methods to the block written just
            // before.
            CreateMethod(_xmlWriter, gdMyInitInitializeInBuilding, "Initialize", lmh.InitFbMyInitInterface, lmh.InitFbMyInitBody, _provider.MetaObject.ObjectGuid, SignatureFlag.AllSignatures);

            // Daten fuer die DataSource initialisieren
            CreateMethod(_xmlWriter, gdMyInitInitializeInBuilding, "InitializeDataSource", lmh.InitFbMyInitDataSourceInterface, lmh.InitFbMyInitDataSourceBody, _provider.MetaObject.ObjectGuid, SignatureFlag.AllSignatures);

            // Always returns true; failures in the helper surface as exceptions, or as an empty
            // body for InitializeDataSource.
            return true;
        }

        private void CreateMethod(XmlWriter writer, Guid gdPou, string stName, string stInterface, string stBody, Guid objectGuid, SignatureFlag sf)
        {
            writer.WriteStartElement("method");
            writer.WriteAttributeString("inhibit-online-change", XmlConvert.ToString(true));
            writer.WriteAttributeString("id", XmlConvert.ToString(_provider.LMGuids[stName]));
            writer.WriteAttributeString("pou-id", XmlConvert.ToString(gdPou));
            writer.WriteAttributeString("name", stName);
            writer.WriteElementString("interface", GetMessageGuidPragma(objectGuid) + Utilities.GetSignatureFlagAttribute(sf) + stInterface);
            writer.WriteElementString("body", GetMessageGuidPragma(objectGuid) + stBody);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Same element layout as CreateMethod, but with element name pou and without pou-id; its
        /// id comes from the fixed LMGuids key.
        /// </summary>
        private void CreateFunctionBlock(XmlWriter writer, string stName, string stInterface, string stBody, Guid objectGuid, SignatureFlag sf)
        {
            writer.WriteStartElement("pou");
            writer.WriteAttributeString("inhibit-online-change", XmlConvert.ToString(true));
            writer.WriteAttributeString("id", XmlConvert.ToString(_provider.LMGuids["{78DA3743-18E7-4359-AB12-9B9F67022146}"]));
            writer.WriteAttributeString("name", stName);
            writer.WriteElementString("interface", GetMessageGuidPragma(objectGuid) + Utilities.GetSignatureFlagAttribute(sf) + stInterface);
            writer.WriteElementString("body", GetMessageGuidPragma(objectGuid) + stBody);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Doubled braces in the format string produce literal braces; for a GUID g the result is
        /// {nobp}{messageguid 'g'} followed by a newline, with g in the default hyphenated format.
        /// </summary>
        private static string GetMessageGuidPragma(Guid gdObject)
        {
            return string.Format("{{nobp}}{{messageguid '{0}'}}\n", gdObject);
        }

        #endregion

        #region Feature
        
        /// <summary>
        /// Additional code for producing the Init instance type. The
        /// protocol specific property component should override this
        /// to produce its specific code.
        /// </summary>
        protected virtual string AdditionalInitFbInterfaceCode { get { return null; } }

        /// <summary>
        /// Additional code for producing the Init instance code. The
        /// protocol specific property component should override this
        /// to produce its specific code.
        /// </summary>
        protected virtual string AdditionalInitFbBodyCode { get { return null; } }

        /// <summary>
        /// Additional code for producing the Init method code.
        /// </summary>
        /// <param name="stInitInstance">The name of the Init variable to be initialized.</param>
        /// <returns>The complementary code provided by descendant classes.</returns>
        protected virtual string AdditionalInitMethodCode(string stInitInstance) { return null; }

        protected void AddNetworkLocationInitCode(string stInitInstance, PlcCommNetworkScanSearchTypeFlags searchFlags, StringBuilder sb)
        {
            if (_provider._Communication.SearchByNetworkLocation)
            {
                string stCompileError = string.Empty;
                if ((searchFlags & PlcCommNetworkScanSearchTypeFlags.UpstreamOnlyResolution) != 0)
                {   // ChildOf is not supported by DSE (which supports NetworkScan)
                    stCompileError = string.Format("{{IF NOT defined(CMPROUTER_AVAILABLE)}}\r\n" +
                        "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t{{error '{0}' show_compile}}\r\n" +
                        "\t\t\t\t\t\t\t\t\t\t\t\t\t\t{{END_IF}}", Strings.SearchForChildOfUsNotSupportedByDevice);
                }
                sb.AppendFormat("\r\n" +
                        "\t\t\t\t\t\t{{IF defined(variable:DSD_STANDARDMONITORING_VERSION_ATLEAST_3_2_0_1)}}\r\n" +
                        "\t\t\t\t\t\t\t{0}.addrResolutionInfo.stParentRelations := '{1}';\r\n" +
                        "\t\t\t\t\t\t\t{3}\r\n" +
                        "\t\t\t\t\t\t{{ELSE}}\r\n" +
                        "\t\t\t\t\t\t\t{{error '{2}' show_compile}}\r\n" +
                        "\t\t\t\t\t\t{{END_IF}}", stInitInstance, _provider._Communication.NetworkScanChildOf,
                        Strings.NetworkRelativeSearchNotSupportedByLib, stCompileError);
            }
        }


        #endregion

        #region Language model helper (former LanguageModelHelper)

        /// <summary>
        /// Creates the code of this driver.
        /// </summary>
        private class LanguageModelHelper
        {
            #region Fields

            /// <summary>
            /// Each base is concatenated with the provider object's name; e.g. object name Ds1
            /// gives __DriverDs1, __initGeneralDs1 and __initStandardPLCDs1. ServiceBuffer is used
            /// without a suffix, which is possible because it is declared inside the function
            /// block.
            /// </summary>
            private const string DriverInstBase = "__Driver";
            private const string DriverGeneralInitBase = "__initGeneral";
            private const string DriverInitBase = "__initStandardPLC";
            private const string ServiceBuffer = "__serviceBuffer";

            private readonly StandardPLCDataSourceProviderBase _provider;
            private readonly ProviderLanguageModel_Textual _providerLM;
            private string _stObjectName;
            /// <summary>
            /// Scratch buffer shared by InitFbInterface and InitFbMyInitDataSourceBody;
            /// GetReturnValue returns its content and empties it, so each property normally starts
            /// from an empty buffer.
            /// </summary>
            private StringBuilder _sbTemp = new StringBuilder();

            #endregion

            #region Constructor

            /// <summary>
            /// Constructor
            /// </summary>
            public LanguageModelHelper(ProviderLanguageModel_Textual lmProvider, string stObjectName)
            {
                Debug.Assert(lmProvider != null, "lmProvider != null");

                this._provider = lmProvider._provider;
                this._providerLM = lmProvider;
                _stObjectName = stObjectName;
            }

            #endregion

            #region Feature

            public string InitFbInterface
            {
                get
                {   // declare local variables           
                    string stFbInitInstName = Common.GetFunctionBlockName(_stObjectName, "InitProvider", true);

                    // When we have the AddressDerivationType targetAdress we can not unlock the code of our 
                    // instance FB_Init, because the properties may change anytime in the pou (and so the fb interface),
                    // like in ApplyMyInitValues() which isn't called automatically [DERIV2].
                    // The instances of the FB can not be modified anyway, because this FB is always re-created from the property pages.
                    // So in connection with {attribute 'hide'} we don't need to unlock the interface.
                    // [DERIV3] When we use the address derivation we need an fb interface structure similar to DS1. We use implicit off/on tags now.
                    if (_provider._Communication.AddressDerivationType != PlcCommAddressDerivation.NetworkScan)
                    {   // targetAdress:
                        _sbTemp.Append("{implicit on}\r\n");
                        _sbTemp.AppendFormat("{{attribute 'hide'}}\r\nFUNCTION_BLOCK {0}\r\n", stFbInitInstName);
                        _sbTemp.Append("VAR\r\n");
                        _sbTemp.AppendFormat("{0} : {1};\r\n", DriverInstance, _provider.DriverTypeName);
                        _sbTemp.AppendFormat("{0} : Standard_Monitoring_Data_Server_Driver.Dataserver_Interfaces.DriverInitInfo;\r\n", DriverGeneralInit);
                        _sbTemp.AppendFormat("{0} : {1};\r\n", DriverInit, _provider.DriverInitTypeName);
                        // The inclusive upper bound is ServiceBufferSize divided by 4; e.g. 1024
                        // bytes gives ARRAY[0..256] OF DWORD.
                        _sbTemp.AppendFormat("{0} : ARRAY[0..{1}] OF DWORD;", ServiceBuffer,
                            _provider._Communication.ServiceBufferSize / 4);  // bytes -> dwords


                        // A null or empty hook result adds nothing, and END_VAR follows directly.
                        string st = _providerLM.AdditionalInitFbInterfaceCode;
                        if (!string.IsNullOrEmpty(st))
                            _sbTemp.Append(st);
                        _sbTemp.Append("END_VAR\r\n");
                        _sbTemp.Append("{implicit off}\r\n");

                    }
                    else
                    {   // networkScan:
                        _sbTemp.Append("{implicit on}\r\n");
                        _sbTemp.AppendFormat("{{attribute 'hide'}}\r\nFUNCTION_BLOCK {0}\r\n", stFbInitInstName);
                        _sbTemp.Append("VAR\r\n");
                        _sbTemp.AppendFormat("{0} : {1};\r\n", DriverInstance, _provider.DriverTypeName);
                        _sbTemp.AppendFormat("{0} : Standard_Monitoring_Data_Server_Driver.Dataserver_Interfaces.DriverInitInfo;\r\n", DriverGeneralInit);
                        _sbTemp.AppendFormat("{0} : {1};\r\n", DriverInit, _provider.DriverInitTypeName);
                        _sbTemp.AppendFormat("{0} : ARRAY[0..{1}] OF DWORD;", ServiceBuffer,
                            _provider._Communication.ServiceBufferSize / 4);  // bytes -> dwords


                        string st = _providerLM.AdditionalInitFbInterfaceCode;
                        if (!string.IsNullOrEmpty(st))
                            _sbTemp.Append(st);
                        _sbTemp.Append("END_VAR\r\n");
                        _sbTemp.Append("{implicit off}\r\n");
                    }
                    return GetReturnValue();
                }
            }

            /// <summary>
            /// Yields an empty string unless the subclass supplies body code, so the function block
            /// body is empty by default.
            /// </summary>
            public string InitFbBody
            {
                get
                {
                    string stBody = _providerLM.AdditionalInitFbBodyCode;
                    if (stBody != null && stBody.Length > 0)
                        return stBody;
                    else
                        return string.Empty;
                }
            }

            /// <summary>
            /// Only the method header is produced; Initialize declares no variables of its own.
            /// </summary>
            public string InitFbMyInitInterface
            {
                get
                {
                    return string.Format("METHOD {0}: BOOL\r\n", "Initialize");
                }
            }

            /// <summary>
            /// Builds the Initialize body in two stages. stBody collects the subclass's method code
            /// plus login, credential and stop-mode settings, chosen by compiler version and
            /// LoginType. That text is then placed as {3} inside a fixed block, which fills the
            /// init structures and calls the driver's Initialize with their addresses.
            /// </summary>
            public string InitFbMyInitBody
            {
                get
                {
                    string stInitInstance = DriverInit;

                    string stProperties = _providerLM.AdditionalInitMethodCode(stInitInstance);
                    StringBuilder stBody = new StringBuilder(1000);
                    if (!string.IsNullOrEmpty(stProperties))
                        stBody.Append(stProperties);

                    if (Common.CompilerVersionManager.CompilerVersionToUse() < new Version(3, 3, 0, 0) && _provider._Communication.LoginType == LoginType.Always)
                    {
                        stBody.AppendLine(string.Format("{0}.bWithDeviceLogin := TRUE;\r\n", stInitInstance));
                    }

                    if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 3, 0, 0))
                    {
                        if (_provider._Communication.UpdateWhileInStop)
                        {
                            stBody.AppendLine("" +
                                "{IF NOT defined(variable:DSD_STANDARDMONITORING_VERSION_ATLEAST_3_3_0_0)}");
                            string stCompileError = string.Format(Strings.NewerDriverVersionLib_Param_Error, "3.3.0.0");
                            stBody.AppendLine(string.Format("\t{{error '{0}' show_compile}}", stCompileError));
                            stBody.AppendLine("{ELSE}");
                            stBody.AppendLine(string.Format("\t{0}.bUpdateInStopMode := TRUE;", stInitInstance));
                            stBody.AppendLine("{END_IF}");
                        }
                        if (_provider._Communication.LoginType != LoginType.Never)
                        {
                            stBody.AppendLine(string.Format("{0}.bWithDeviceLogin := TRUE;\r\n", stInitInstance));
                        }
                        if (_provider._Communication.LoginType == LoginType.CredentialsNeeded)
                        {
                            stBody.AppendLine(string.Format("{0}.bAskForCredentials := FALSE;\r\n", stInitInstance));
                            stBody.AppendLine(string.Format("{0}.credentials.stUser := '{1}';\r\n", stInitInstance, EscapeIecString(_provider._Communication.Credentials.UserName)));
                            stBody.AppendLine(string.Format("{0}.credentials.stPassword := '{1}';\r\n", stInitInstance, EscapeIecString(_provider._Communication.Credentials.Password)));
                        }
                    }

                    if (_provider._Communication.AddressDerivationType != PlcCommAddressDerivation.NetworkScan)
                    {
                        StringBuilder sbCommParams = new StringBuilder(500);

                        // With an empty target address on compiler GE_V34_1, a compile error line
                        // is put ahead of the block; the block itself is still generated.
                        if (CompilerVersions.GE_V34_1 && string.IsNullOrEmpty(_provider._Communication.TargetAddress))
                        {
                            sbCommParams.AppendLine(string.Format("{{error '{0}' show_compile}}", Strings.MissingCommunicationAddress_Error));
                        }

                        // {2} is ORed with Customer_Standard to form the data tag, and {9} is
                        // DriverInitVersion minus one; e.g. a DriverInitVersion of 5 writes
                        // dwDataVersion := 4.
                        sbCommParams.AppendFormat("{{implicit on}}\r\n" +
                            "\t\t\t\t\t\t\t{0}.dwDataSize := DINT_TO_DWORD(SIZEOF({1}));\r\n" +
                            "\t\t\t\t\t\t\t{0}.dwDataTag := Data_Server.Dataserver_Interfaces.DriverInitConstants.Customer_Standard OR {2};\r\n" +
                            "\t\t\t\t\t\t\t{0}.dwDataVersion := {9};\r\n" +
                            "\t\t\t\t\t\t\t{3}\r\n" +
                            "\t\t\t\t\t\t\t{1}.stPlcAddr := '{4}';\r\n" +
                            "\t\t\t\t\t\t\t{1}.udiInitialCommBufferSize := {5};\r\n" +
                            "\t\t\t\t\t\t\t{1}.pServiceBuffer := ADR({6});\r\n" +
                            "\t\t\t\t\t\t\t{1}.ServiceBufferSize := {7};\r\n" +
                            "\t\t\t\t\t\t\t{8}.Initialize('', ADR({0}), ADR({1}));\r\n" +
                            "\t\t\t\t\t\t\t{{implicit off}}",
                            DriverGeneralInit, DriverInit, _provider.DriverInitTypeConstantName, stBody, _provider._Communication.TargetAddress, 
                            _provider._Communication.InitialCommBufferSize, ServiceBuffer, _provider._Communication.ServiceBufferSize, 
                            DriverInstance, // actual driver instance 
                            _provider.DriverInitVersion - 1); // -1 because the versions always point to the NEXT version when coming from/going to application
                        return sbCommParams.ToString();
                    }
                    else
                    {
                        string stCompileError = String.Format("{{error '{0}' show_compile}}\r\n", Strings.NewerDriverVersionLib_Error);


                        return string.Format("{{implicit on}}" +
                            "{{IF defined(variable:DSD_STANDARDMONITORING_VERSION_ATLEAST_3_1_2_0)}}\r\n" +
                            "\t\t\t\t\t\t\t{0}.dwDataSize := DINT_TO_DWORD(SIZEOF({1}));\r\n" +
                            "\t\t\t\t\t\t\t{0}.dwDataTag := Data_Server.Dataserver_Interfaces.DriverInitConstants.Customer_Standard OR {2};\r\n" +
                            "\t\t\t\t\t\t\t{0}.dwDataVersion := {9};\r\n" +
                            "\t\t\t\t\t\t\t{3}\r\n" +
                            "\t\t\t\t\t\t\t{1}.stPlcAddr := '{4}';\r\n" +
                            "\t\t\t\t\t\t\t{1}.udiInitialCommBufferSize := {5};\r\n" +
                            "\t\t\t\t\t\t\t{1}.pServiceBuffer := ADR({6});\r\n" +
                            "\t\t\t\t\t\t\t{1}.ServiceBufferSize := {7};\r\n" +
                            "\t\t\t\t\t\t\t{8}.Initialize('', ADR({0}), ADR({1}));\r\n" +
                            "                            {{ELSE}}\r\n" +
                            "                            {10}\r\n" +
                            "                            {{END_IF}}\r\n" +
                            "\t\t\t\t\t\t\t{{implicit off}}",
                            DriverGeneralInit, DriverInit, _provider.DriverInitTypeConstantName, stBody, _provider._Communication.TargetAddress,
                            _provider._Communication.InitialCommBufferSize, ServiceBuffer, _provider._Communication.ServiceBufferSize,
                            DriverInstance, // actual driver instance 
                            _provider.DriverInitVersion - 1, // -1 because the versions always point to the NEXT version when coming from/going to application
                            stCompileError);
                    }
                }
            }

            public string InitFbMyInitDataSourceInterface
            {
                get
                {
                    // Declares a pointer input, so the body below reaches the data source's
                    // members by dereferencing pDataSource.
                    return string.Format("METHOD {0}: BOOL\r\n" +
                        "VAR_INPUT\r\n" +
                        "\tpDataSource: POINTER TO DataSource;\r\n" +
                        "END_VAR\r\n", "InitializeDataSource");
                }
            }

            /// <summary>
            /// Sets the update rate and driver reference on the data source. The driver2 and
            /// driver3 assignments compile only when the matching data server version variable is
            /// defined and the driver type carries the matching attribute.
            /// </summary>
            public string InitFbMyInitDataSourceBody
            {
                get
                {
                    try
                    {
                        // Initialize DataSource properties:
                        // [0] CycleTime
                        _sbTemp.Append("{implicit on}\r\n");
                        _sbTemp.AppendFormat("pDataSource^._dwUpdateRate := {0};\r\n", _provider._Communication.CycleTime);

                        // [1] Driver
                        // it is very important that the FB instance has the 
                        // atttribute 'hide', because the address of the instance
                        // can change when persistent variables are added. 
                        // Please see: 12373
                        _sbTemp.AppendFormat("pDataSource^._driver := {0};\r\n", DriverInstance);

                        // If this is a V3-driver we also need to set the pointer to the driver
                        _sbTemp.AppendFormat("{{IF defined(variable:__DATASERVER_VERSION_3_0_2_1) AND hasattribute(pou:{0}, 'ImplementsDataSourceDriver2')}}\r\n" +
                                            "\tpDataSource^._driver2 := {1};\r\n" +
                                            "{{END_IF}}\r\n" +
                                            "{{IF defined(variable:__DATASERVER_VERSION_3_1_3_0) AND hasattribute(pou:{0}, 'ImplementsDataSourceDriver3')}}\r\n" +
                                            "\tpDataSource^._driver3 := {1};\r\n" +
                                            "{{END_IF}}\r\n", _provider.DriverTypeName, DriverInstance);

                        // THIS MIGHT cause wrong line counts in debugging of lm
                        _sbTemp.Append("{implicit off}\r\n");

                        return GetReturnValue();
                    }
                    catch (Exception)
                    {
                        // Any exception yields an empty body instead of propagating to
                        // CreateSnippet.
                        return string.Empty;
                    }
                }
            }

            #endregion

            #region Private

            /// <summary>
            /// Clear the SB and return its content.
            /// </summary>
            private string GetReturnValue()
            {
                // Remove(0, Length) empties the builder after its content is taken, so the next
                // property starts with an empty buffer.
                string stReturn = _sbTemp.ToString();
                _sbTemp.Remove(0, _sbTemp.Length);
                return stReturn;
            }

            /// <summary>
            /// Escapes '$' and the single quote for use inside an IEC string literal.
            /// </summary>
            private static string EscapeIecString(string st)
            {
                // Null is passed through, and string.Format turns it into an empty literal. Dollar
                // signs are doubled before quotes are escaped, so the added $ are not doubled
                // again; e.g. a$b'c becomes a$$b$'c.
                if (st == null)
                    return null;
                return st.Replace("$", "$$").Replace("'", "$'");
            }

            private string DriverInstance
            {
                get { return DriverInstBase + _stObjectName; }
            }

            private string DriverGeneralInit
            {
                get { return DriverGeneralInitBase + _stObjectName; }
            }

            private string DriverInit
            {
                get { return DriverInitBase + _stObjectName; }
            }

            #endregion
        }

        #endregion
    }
}
