/*
 * Reads a device's EDS description from one of the device object's additional files, parses it as
 * INI-style text into an IniFile, and builds parameter, parameter-group and assembly lists plus
 * keyed tables from it. All reading happens once, in the constructor. The stream is opened, Load
 * fills _iniFile, and the "params", "groups" and "Assembly" sections are parsed in that order. A
 * module-type switch then builds either the IO_Info view with the ParamClass config assembly or
 * the Connection Manager view, and the stream is closed. The public getters resolve entry keys
 * into parameters, assemblies, sizes and values, and the nested classes read further sections of
 * the same _iniFile through their parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.IniFiles;
using PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP;
using PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet;


namespace PELTELOR.ElreVia.DeviceEditorCIP
{
    /// <summary>
    /// When the device has no EDS file reference, or the file cannot be opened, every list stays
    /// empty and _iniFile, IOInfo and ConnectionManager stay null, so callers of the public fields
    /// must check for null.
    /// </summary>
    public class CIPEDSFile 
    {
        /// <summary>
        /// Open only while ReadAllObjects runs; CloseEdsFile closes it but leaves the reference
        /// set.
        /// </summary>
        Stream _stream;
        private List<CIPParameterGroup> _paramgrouplist = new List<CIPParameterGroup>();
        private List<CIPParameter> _parameterlist = new List<CIPParameter>();
        private List<CIPAssembly> _assemblylist = new List<CIPAssembly>();
        IDeviceObject _device = null;
        /// <summary>
        /// Maps the raw key of a "params" entry, such as "param3", to its parsed CIPParameter;
        /// filled by ReadParameterSection and read by GetParam and GetParameterOfGroup.
        /// </summary>
        private Hashtable _htParameters = new Hashtable();
        /// <summary>
        /// Maps the raw key of an "Assembly" entry, such as "assem100", to its CIPAssembly; read by
        /// GetAssembly.
        /// </summary>
        private Hashtable _htAssemblies = new Hashtable();
        /// <summary>
        /// Copied from the connector in the constructor; ReadAllObjects switches on it to decide
        /// which extra sections to read.
        /// </summary>
        int iModuleType = 0;
        /// <summary>
        /// Once a failed open has set this, OpenEdsFile no longer tries to open the stream.
        /// </summary>
        private bool _bFileMissing = false;
        /// <summary>
        /// Number taken from the CfgAssembly entry of ParamClass; it stays 0 when that entry is
        /// absent or unparsable, or when the module type is not 49, and GetConfigAssembly treats 0
        /// as no config assembly.
        /// </summary>
        private UInt32 uiCfgAssembly;

        /// <summary>
        /// Null until an EDS stream has been opened and loaded; both nested section classes read
        /// from it in their constructors, so they can only be created after Load.
        /// </summary>
        public IniFile _iniFile;
        public ConnectionManagerSection ConnectionManager;
        public IOInfoSection IOInfo;

        /// <summary>
        /// Parsing runs entirely inside this constructor, and any exception thrown while parsing
        /// leaves it after ReadAllObjects has closed the stream in its finally block.
        /// </summary>
        public CIPEDSFile (IConnector con)
        {

            _device = con.GetDeviceObject();
            iModuleType = (int)con.ModuleType;
            ReadAllObjects();
          
        }

        /// <summary>
        /// Becomes true as soon as the device has an EDS file reference, even if opening that file
        /// then fails.
        /// </summary>
        private bool _bHasEDSFile = false;
        public bool HasEDSFile
        {
            get
            {
                return _bHasEDSFile;
            }
        }

        private void OpenEdsFile()
        {
            // Both the device object and its DeviceInfo are required; otherwise _stream stays null
            // and ReadAllObjects skips all parsing.
            if (_device != null && _device.DeviceInfo != null)
            {

                IRepositoryFileReference file = _device.DeviceInfo.AdditionalFiles["Common.File.EDS.NativeDescription"];
               
                if (file != null)
                {
                    _bHasEDSFile = true;
                    try
                    {
                        if (this._bFileMissing == false)
                        {
                            _stream = file.OpenFileStream();
                        }
                    }
                    catch
                    {
                        // A failed open is reported through the message service and recorded
                        // instead of thrown, so construction still completes, with empty lists.
                        SystemInstances.Engine.MessageService.Error(Strings.EDSFileNotFound);
                        this._bFileMissing = true;
                    }


                }
            }
        }

        private void CloseEdsFile ()
        {
            if (_stream != null)
            {
                _stream.Close();
            }
        }

        /// <summary>
        /// Parses EDS text line by line into _iniFile. A line starting with '[' opens a new
        /// section. Lines before the first section, blank lines and lines starting with '$' are
        /// skipped. An entry whose ';' sits on the same line is stored at once. Otherwise the entry
        /// is collected across the following lines until its text ends with ';'.
        /// </summary>
        private void Load (StreamReader sr)
        {
            string line = null;

            int i;
            IniSection section = null;
            bool bMultilineEntry = false;
         
            string stMultilineEntry = String.Empty;
            while ((line = sr.ReadLine()) != null)
            {
                line = line.Trim();
               
                // A header line also ends any pending multiline entry, and the text collected so
                // far is dropped without being stored.
                if (line.StartsWith("["))
                {
                    bMultilineEntry = false;
                  // Read section header
                    i = line.IndexOf(']');
                    // Without a closing bracket, the rest of the line after '[' becomes the
                    // section name.
                    if (i == -1)
                    {
                        i = line.Length;
                    }
                   section = new IniSection();
                   section.SetSectionName(line.Substring(1,i-1));
                   _iniFile.AddSection(section);
                }
                else if (section != null && !line.StartsWith("$") && line != String.Empty) // Comments
                {
                    // Outside a multiline entry, only lines containing '=' start an entry; other
                    // lines are ignored.
                    if (!bMultilineEntry)
                    {
                        i = line.IndexOf('=');
                        if (i != -1)
                        {

                            // section entries
                            int j = line.IndexOf(';');
                            // Single-line case: the key is everything before the first '=' and the
                            // value runs from after it to the first ';', neither trimmed. For
                            // example, "Param1 = 0,6;" gives the key "Param1 " and the value "
                            // 0,6".
                            if (j != -1)
                            {
                                string stValue = line.Substring (i+1,j-i-1);

                                section.AddSectionEntry (line.Substring (0,i ), stValue);
                            }
                            else
                            {
					
                                // No ';' on this line, so the entry continues on later lines; only
                                // a '$' comment is cut from this first part.
                                bMultilineEntry = true;
                                i = line.IndexOf('$');
                                if (i != -1)
                                {
                                    stMultilineEntry = line.Substring(0,i);
                                }
                                else
                                {
                                    stMultilineEntry = line;
                                }
                                    
                             }
                        }
                    }
                    else
                    {
                        // Comments must be erased ("$")
                        i = line.IndexOf ('$');
                        // Continuation lines lose their '$' comment and surrounding spaces and are
                        // appended with no separator. For example, "Param1 =" followed by "0,6,"
                        // and "7;" builds "Param1 =0,6,7;".
                        if (i != -1)
                        {
                            line = line.Substring (0,i).Trim();
                        }
                        stMultilineEntry += line;

                        // The entry is complete when the collected text ends with ';'. It is split
                        // at the first '=' and the last ';', so ';' characters inside the value
                        // survive.
                        if (stMultilineEntry.EndsWith (";"))
                        {
                            i = stMultilineEntry.IndexOf('=');
                            int j = stMultilineEntry.LastIndexOf(';');
                            string stValue = stMultilineEntry.Substring(i + 1, j - i - 1);
                           
                            section.AddSectionEntry (stMultilineEntry.Substring (0,i ), stValue);
                            stMultilineEntry = string.Empty;
                            bMultilineEntry = false;
                         }
                    }
                }


             }

        }



        /// <summary>
        /// Opens, loads and parses the EDS in a fixed order. Parameters come first, so any
        /// parameter lookup made through this instance while assembly lines are parsed already sees
        /// every parameter.
        /// </summary>
        private List<CIPParameter> ReadAllObjects()
        {
        
                OpenEdsFile();
                
                try
                {
                if (_stream != null)
                {
                    // A fresh IniFile is created only when a stream exists, which is why _iniFile
                    // is null whenever no EDS could be opened.
                    _iniFile = new IniFile();

                    Load(new StreamReader(_stream));

                    ReadParameterSection();
                    ReadParameterGroupSection();
                    ReadAssemblySection();
                    
                    // Module type 49 gets the IO_Info view and the CfgAssembly number, module type
                    // 101 gets the Connection Manager view, and any other type gets neither.
                    switch (iModuleType)
                    {
                        case 49:
                            IOInfo = new IOInfoSection(this);
                            ReadParamClassSection();
                            break;
                        case 101: // Ethernet
                            ConnectionManager = new ConnectionManagerSection(this);
                            break;
                        default:
                            break;
                    }

                }
                }
                finally
                {
                // Closing runs even when parsing throws, so the stream is not left open.
                CloseEdsFile();
                }
            
           
            return _parameterlist;
        }

        private void ReadParameterGroupSection()
        {
          
            // Entries are fetched by the indices 1 through GetCount(). Only keys starting with
            // "group" are parsed, and groups whose line fails ParseGroupLine (empty name or no
            // valid members) are dropped.
            IniSection sec = _iniFile.Find ("groups");
            if (sec != null)
            {

                for (int i = 0; i < sec.GetCount(); i++)
                {
                    IniSectionEntry secent = sec.GetSectionEntry (i+1);
                    string stKey =  secent.GetKey();
                    if (stKey.StartsWith ("group"))
                    {
                        CIPParameterGroup paramgroup = new CIPParameterGroup();
                        
                        if (paramgroup.ParseGroupLine(secent.GetValue()))
                        {
                            _paramgrouplist.Add(paramgroup);
                        }
                    }

                }
            }
        }

        private void ReadParameterSection()
        {
            // Each entry whose key starts with "param" becomes a CIPParameter, whether or not
            // ParseParamLine succeeds, and is stored in both the list and _htParameters.
            IniSection sec = _iniFile.Find ("params");
            if (sec != null)
            {

                for (int i = 0; i < sec.GetCount(); i++)
                {
                    IniSectionEntry secent = sec.GetSectionEntry (i+1);
                    string stKey =  secent.GetKey();
                    if (stKey.StartsWith ("param"))
                    {
                        CIPParameter param = new CIPParameter ();
                        param.ParseParamLine(secent.GetValue());

                        // look for enum section
                        IniSectionEntry secentenum = sec.GetSectionEntry("enum" + stKey.Substring(5));
                        if (secentenum != null) 
                        {
                            param.ParseEnumLine(secentenum.GetValue());
                        } 
                        else if (param.stDatatype.Trim().ToUpperInvariant() == "BOOL")
                        {
                            // for boolean parameters, add default enum values
                            if (param.enumtypelist == null)
                            {
                                param.enumtypelist = new List<EnumType>();
                            }
                            var falseEntry = new EnumType();
                            var trueEntry = new EnumType();
                            falseEntry.stEnumString = "FALSE";
                            falseEntry.usEnumValue = 0;
                            param.enumtypelist.Add(falseEntry);
                            trueEntry.stEnumString = "TRUE";
                            trueEntry.usEnumValue = 1;
                            param.enumtypelist.Add(trueEntry);
                        }
                        _parameterlist.Add (param);
                        // Hashtable.Add throws ArgumentException on a repeated key, so two entries
                        // with the same key abort construction.
                        _htParameters.Add (stKey,param);
                        }
                }
            }
        }

        private void ReadAssemblySection()
        {

            // Each "assem" entry is parsed with this instance passed in, and stored in both the
            // list and _htAssemblies. A repeated key throws from Hashtable.Add.
            IniSection sec = _iniFile.Find("Assembly");
            if (sec != null)
            {
                for (int i = 0; i < sec.GetCount(); i++)
                {
                    IniSectionEntry secent = sec.GetSectionEntry(i + 1);
                    string stKey = secent.GetKey();
                    if (stKey.StartsWith ("assem"))
                    {
                        CIPAssembly assem = new CIPAssembly();
                        assem.ParseAssemblyLine(stKey, secent.GetValue(), this);
                        _assemblylist.Add(assem);
                        _htAssemblies.Add(stKey, assem);
                    }
                }
            }

        }


        private void ReadParamClassSection()
        {
            // Only the first key that matches "cfgassembly", ignoring case and surrounding spaces,
            // is used; the method returns right after parsing it.
            IniSection sec = _iniFile.Find("ParamClass");
            if (sec != null)
            {
                for (int i = 0; i < sec.GetCount(); i++)
                {
                    IniSectionEntry secent = sec.GetSectionEntry(i + 1);
                    string stKey = secent.GetKey();
                    if (stKey.ToLowerInvariant().Trim().Equals("cfgassembly"))
                    {
                        System.Globalization.NumberStyles numbstyle = System.Globalization.NumberStyles.None;
                        string stNumber = secent.GetValue().Trim().ToLowerInvariant();
                        // A "0x" prefix selects hexadecimal, so "0x64" is parsed as 100 and
                        // GetConfigAssembly later looks up "assem100". Without the prefix, the
                        // text is parsed as a decimal integer.
                        if (stNumber.StartsWith("0x"))
                        {
                            numbstyle = System.Globalization.NumberStyles.HexNumber;
                            stNumber = stNumber.Replace("0x", "");

                        }
                        else
                        {
                            numbstyle = System.Globalization.NumberStyles.Integer;
                        }

                        // If parsing fails, TryParse sets uiCfgAssembly to 0, which
                        // GetConfigAssembly reads as no config assembly.
                        UInt32.TryParse(stNumber, numbstyle, null, out uiCfgAssembly);
                        return;
                    }  
                }
            }
            

        }
        /// <summary>
        /// Returns the internal list itself, so changes made by callers affect this instance.
        /// </summary>
        public List<CIPAssembly> GetAllAssemblies
        {
            get
            {
               return this._assemblylist;
            }
        }
        /// <summary>
        /// Returns the internal list itself, in file order, so changes made by callers affect this
        /// instance.
        /// </summary>
        public List<CIPParameter> GetAllParameters
        {
            get
            {
                return this._parameterlist;
            }
        }

        /// <summary>
        /// Lowercases the argument before the lookup, so it only finds parameters whose stored key
        /// is lowercase. Returns null for any name not starting with "param" or not in the table.
        /// </summary>
        public CIPParameter GetParam (string stParam)
        {
            string st = stParam.ToLowerInvariant();
            if (st.StartsWith("param") && _htParameters.Contains(st))
            {
                return (CIPParameter)_htParameters[st];
            }

            return null;
        }

        public List<CIPParameterGroup> GetParamGroupList()
        {
            return _paramgrouplist;
        }

        /// <summary>
        /// Builds a new list in MemberList order by turning each member number into a key; for
        /// example, member 3 becomes "param3". Numbers without a parameter are skipped, and a null
        /// group gives an empty list.
        /// </summary>
        public List<CIPParameter> GetParameterOfGroup(CIPParameterGroup ParamGroup)
        {
            List<CIPParameter> aRetPars = new List<CIPParameter>();
            if (ParamGroup != null)
            {
                string st;
                CIPParameter par;
                                
                foreach (UInt32 ui in ParamGroup.MemberList)
                {
                    st = "param" + ui.ToString();
                    if (_htParameters.Contains(st))
                    {
                        par = (CIPParameter)_htParameters[st];
                        if (par != null)
                        {
                            aRetPars.Add(par);
                        }
                    }
                }
            }

             return aRetPars;
            
        }

        /// <summary>
        /// The ref param receives the lookup result even when this returns false. The default text
        /// is parsed as a plain decimal. When no parameter is found, uiSize is left untouched, and
        /// when parsing fails it is set to 0.
        /// </summary>
        public bool GetParamDefaultSize (string stParam, ref UInt32 uiSize, ref CIPParameter param)
        {
            param = GetParam (stParam);
            return param != null && UInt32.TryParse(param.stDefault, out uiSize);
        }

         /// <summary>
         /// Same rules as GetParam: the argument is lowercased, must start with "assem", and gives
         /// null when not found.
         /// </summary>
         public CIPAssembly GetAssembly (string stAssembly)
        {
            string st = stAssembly.ToLowerInvariant();
            if (st.StartsWith("assem") && _htAssemblies.Contains(st))
            {
                return (CIPAssembly)_htAssemblies[st];
            }

            return null;
        }

        /// <summary>
        /// Only a CfgAssembly number read from ParamClass can produce a result; otherwise the
        /// result is null.
        /// </summary>
        public CIPAssembly GetConfigAssembly()
        {
            if (uiCfgAssembly != 0)
            {
                return this.GetAssembly("assem" + this.uiCfgAssembly.ToString());
            }

            return null;
        }

         /// <summary>
         /// Fills uiSize from the assembly's stored size. When that size is not valid but the
         /// assembly has parameters, a stored size of 0 is replaced by the sum of the parameter
         /// sizes and the call succeeds. A nonzero stored size is returned as it is.
         /// </summary>
         public bool GetAssemblyDataSize (string stAssembly, ref UInt32 uiSize, bool bReadOnly) 
        {
            CIPAssembly assem = GetAssembly (stAssembly);
            if (assem != null)
            {
                uiSize = assem.uiSize;
                if (assem.bSizeValid == false)
                {
                    if (assem.AssemblyParameters.Count > 0)
                    {
                        if (uiSize == 0)
                        {
                            // When bReadOnly is true, read-only parameters are left out. For
                            // example, with sizes 2 and 4 where the 4-byte one is read-only, the
                            // result is 2 with bReadOnly true and 6 with it false.
                            foreach (CIPParameter par in assem.AssemblyParameters)
                            {
                                if (bReadOnly == false || par.IsReadonly == false)
                                {
                                    uiSize += par.byDataSize;
                                }
                            }
                        }
                        return true;
                    } 
                }
                // This is reached both for a valid size and for an invalid size with no
                // parameters; in the second case the method returns false, yet uiSize has already
                // been overwritten.
                return assem.bSizeValid;
            }
            return false;
        }
 

        /// <summary>
        /// Convenience overload that discards the parameter found by the full overload.
        /// </summary>
        public bool TryParseValue(string stNumParam, System.Globalization.NumberStyles numberstyle, ref UInt32 uiValue, bool bReadOnly)
        {
        
            CIPParameter param = null;
            return TryParseValue(stNumParam, numberstyle, ref uiValue, ref param, bReadOnly);
 
        }
        /// <summary>
        /// Turns a text into a number in three ways, tried in order: as a literal in the given
        /// style, then as an assembly key giving its data size, then as a parameter key giving its
        /// parsed default. An empty string returns false without changing uiValue.
        /// </summary>
        public bool TryParseValue (string stNumParam, System.Globalization.NumberStyles numberstyle, ref UInt32 uiValue, ref CIPParameter param, bool bReadOnly)
        {

            bool breturn = false;
            if (stNumParam != String.Empty)
            {
                // If the literal parse fails it sets uiValue to 0, and the method then tries the
                // text as an assembly key, returning at once if that succeeds, then as a parameter
                // key; for example, "param5" with a default of "8" yields 8 and true. When the
                // literal parse succeeds, 0 counts as failure, while a parameter default of 0
                // still counts as success.
                if (!UInt32.TryParse(stNumParam, numberstyle, null, out uiValue))
                {
                    // could be an assembly
                    if (GetAssemblyDataSize(stNumParam, ref uiValue, bReadOnly))
                    {
                        return true;
                    }
                    else if (GetParamDefaultSize(stNumParam, ref uiValue, ref param))
                    {
                        breturn = true;
                    }
                     
                }
                else 
                {
                    if (uiValue > 0) breturn = true;
                }

            }

            return breturn;
        }


        /// <summary>
        /// View of the Connection Manager section, built only for module type 101. It reads the
        /// parent's _iniFile and so relies on Load having run.
        /// </summary>
        public class ConnectionManagerSection
        {
       
            CIPEDSFile _EDSFile;
            private List<EthernetIPConnection> _connectionlist = new List<EthernetIPConnection>();
            private Hashtable _htConnections = new Hashtable();

             public ConnectionManagerSection (CIPEDSFile EDSFile)
          {
              _EDSFile = EDSFile;
              ReadConnectionManagerSection();
          }

            void ReadConnectionManagerSection()
            {
                // Keys starting with "connection" are parsed with the parent file passed in; only
                // lines that parse successfully are kept, and a repeated key throws from
                // Hashtable.Add.
                IniSection sec = _EDSFile._iniFile.Find("Connection Manager");
                if (sec != null)
                {
                    for (int i = 0; i < sec.GetCount(); i++)
                    {
                        IniSectionEntry secent = sec.GetSectionEntry(i + 1);
                        string stKey = secent.GetKey();
                        if (stKey.StartsWith("connection"))
                        {
                            EthernetIPConnection connection = new EthernetIPConnection();
                            if (connection.ParseConnectionLine(secent.GetValue(), _EDSFile))
                            {
                                this._connectionlist.Add(connection);
                                this._htConnections.Add(stKey, connection);
                            }
                        }
                    }
                }
            }
            public List<EthernetIPConnection> GetAllConnections
            {
                get
                {
                    return this._connectionlist;
                }
            }
        }

        /// <summary>
        /// View of the IO_Info section, built only for module type 49. It collects numbered input
        /// and output entries, the Default bitmask and one connection per supported type.
        /// </summary>
        public class IOInfoSection
        {
            private CIPEDSFile _EDSFile;
            /// <summary>
            /// Flags ORed together from each connection type that parsed successfully.
            /// </summary>
            private DeviceNetConnection.ConnectionType eSupportedConnectionTypes;
            /// <summary>
            /// Bitmask taken from the Default entry; aDefaultConnections maps bit 0x01 to polled,
            /// 0x02 to strobed, 0x04 to COS and 0x08 to cyclic.
            /// </summary>
            private UInt16 uiDefaultConnections;
            private List<DeviceNetIOEntry> _InputList = new List<DeviceNetIOEntry>();
            private List<DeviceNetIOEntry> _OuputList = new List<DeviceNetIOEntry>();
            private Hashtable _htInputEntries = new Hashtable();
            private Hashtable _htOutputEntries = new Hashtable();
            /// <summary>
            /// Keyed by a single ConnectionType value, holding at most one connection per type.
            /// </summary>
            private Hashtable _htConnections = new Hashtable();


            public IOInfoSection(CIPEDSFile EDSFile)
            {
                _EDSFile = EDSFile;
                ReadIOInfoSection();
            }

            void ReadIOInfoSection()
            {
                // The first pass reads the inputs, outputs and Default entry, so the entry tables
                // are complete before the second pass parses the connection lines with this object
                // passed in.
                IniSection sec = _EDSFile._iniFile.Find("IO_Info");
                if (sec != null)
                {
                    for (int i = 0; i < sec.GetCount(); i++)
                    {
                        IniSectionEntry secent = sec.GetSectionEntry(i + 1);
                        
                        string stKey = secent.GetKey();
                        
                        if (stKey.ToLowerInvariant().StartsWith("input"))
                        {
                            UInt32 ui = 0;
                            // The number is whatever is left after removing "input"; for example,
                            // "Input1" gives 1. Keys without a decimal number are skipped, and a
                            // repeated number throws from Hashtable.Add.
                            if (UInt32.TryParse(stKey.ToLowerInvariant().Trim().Replace("input", ""), out ui))
                            {
                                DeviceNetIOEntry ioentry = new DeviceNetIOEntry();

                                if (ioentry.ParseIOEntryLine(secent.GetValue(), _EDSFile))
                                {
                                    _htInputEntries.Add(ui, ioentry);
                                    _InputList.Add(ioentry);
                                }
                            }
                        }
                        else if (stKey.ToLowerInvariant().StartsWith("output"))
                        {
                            UInt32 ui = 0;
                            if (UInt32.TryParse(stKey.ToLowerInvariant().Trim().Replace("output", ""), out ui))
                            {
                                DeviceNetIOEntry ioentry = new DeviceNetIOEntry();

                                if (ioentry.ParseIOEntryLine(secent.GetValue(), _EDSFile))
                                {
                                    _htOutputEntries.Add(ui, ioentry);
                                    _OuputList.Add(ioentry);
                                }
                            }
                        }
                        else if (stKey.ToLowerInvariant().Equals("default"))
                        {
                            // Uses the same hex-or-decimal rule as CfgAssembly; a parse failure
                            // leaves the Default bitmask at 0, so no default connections are
                            // returned.
                            System.Globalization.NumberStyles numbstyle = System.Globalization.NumberStyles.None;
                            string stNumber = secent.GetValue().Trim().ToLowerInvariant();
                            if (stNumber.StartsWith("0x"))
                            {
                                numbstyle = System.Globalization.NumberStyles.HexNumber;
                                stNumber = stNumber.Replace("0x", "");

                            }
                            else
                            {
                                numbstyle = System.Globalization.NumberStyles.Integer;
                            }

                            UInt16.TryParse(stNumber, numbstyle, null, out this.uiDefaultConnections);
                        }



                    }

                    // Parse supported connection types
                    for (int i = 0; i < sec.GetCount(); i++)
                    {
                        // Second pass: pollinfo, strobeinfo, cosinfo and cyclicinfo each produce
                        // one typed connection.
                        IniSectionEntry secent = sec.GetSectionEntry(i + 1);

                        string stKey = secent.GetKey();

                        if (stKey.ToLowerInvariant().Equals("pollinfo"))
                        {
                            DeviceNetConnection conn = new DeviceNetConnection();
                            if (conn.ParseConnectionLine(secent.GetValue(), this))
                            {
                                conn.Type = DeviceNetConnection.ConnectionType.POLLED;

                                // Only the first line of each type that parses successfully is
                                // kept; later ones are parsed and then dropped.
                                if (!this._htConnections.ContainsKey(DeviceNetConnection.ConnectionType.POLLED))
                                {
                                    eSupportedConnectionTypes |= DeviceNetConnection.ConnectionType.POLLED;
                                    this._htConnections.Add(DeviceNetConnection.ConnectionType.POLLED, conn);
                                }
                            }
                        }

                        else if (stKey.ToLowerInvariant().Equals("strobeinfo"))
                        {
                            DeviceNetConnection conn = new DeviceNetConnection();
                            if (conn.ParseConnectionLine(secent.GetValue(), this))
                            {
                                conn.Type = DeviceNetConnection.ConnectionType.STROBED;

                                if (!this._htConnections.ContainsKey(DeviceNetConnection.ConnectionType.STROBED))
                                {
                                    eSupportedConnectionTypes |= DeviceNetConnection.ConnectionType.STROBED;
                                    this._htConnections.Add(DeviceNetConnection.ConnectionType.STROBED, conn);
                                }
                            }
                        }
                        
                        else if (stKey.ToLowerInvariant().Equals("cosinfo"))
                        {
                            DeviceNetConnection conn = new DeviceNetConnection();
                            if (conn.ParseConnectionLine(secent.GetValue(), this))
                            {
                                conn.Type = DeviceNetConnection.ConnectionType.COS;
                                if (!this._htConnections.ContainsKey(DeviceNetConnection.ConnectionType.COS))
                                {
                                    eSupportedConnectionTypes |= DeviceNetConnection.ConnectionType.COS;
                                    this._htConnections.Add(DeviceNetConnection.ConnectionType.COS, conn);
                                }
                            }
                        }
                        else if (stKey.ToLowerInvariant().Equals("cyclicinfo"))
                        {
                            DeviceNetConnection conn = new DeviceNetConnection();
                            if (conn.ParseConnectionLine(secent.GetValue(), this))
                            {
                                conn.Type = DeviceNetConnection.ConnectionType.CYCLIC;
                                if (!this._htConnections.ContainsKey(DeviceNetConnection.ConnectionType.CYCLIC))
                                {
                                    eSupportedConnectionTypes |= DeviceNetConnection.ConnectionType.CYCLIC;
                                    this._htConnections.Add(DeviceNetConnection.ConnectionType.CYCLIC, conn);
                                }
                            }
                        }
                    }
                }
            }

            public DeviceNetConnection.ConnectionType SupportedConnectionTypes
            {
                get
                {
                    return eSupportedConnectionTypes;
                }
            }
            /// <summary>
            /// Builds a new list on each call, in the order polled, strobed, COS, cyclic. A bit
            /// counts only if a connection of that type was actually parsed; for example, a Default
            /// of 0x05 gives polled and COS when both exist.
            /// </summary>
            public List<DeviceNetConnection> aDefaultConnections
            {
                get
                {
                    List<DeviceNetConnection> aDefaultConns = new List<DeviceNetConnection>();
                    if ((uiDefaultConnections & 0x01) != 0)
                    {
                        if (_htConnections.ContainsKey(DeviceNetConnection.ConnectionType.POLLED))
                        {
                            aDefaultConns.Add((DeviceNetConnection)_htConnections [DeviceNetConnection.ConnectionType.POLLED]);
                        }
                    }
                    if ((uiDefaultConnections & 0x02) != 0)
                    {
                        if (_htConnections.ContainsKey(DeviceNetConnection.ConnectionType.STROBED))
                        {
                            aDefaultConns.Add((DeviceNetConnection)_htConnections[DeviceNetConnection.ConnectionType.STROBED]);
                        }
                    }
                    if ((uiDefaultConnections & 0x04) != 0)
                    {
                        if (_htConnections.ContainsKey(DeviceNetConnection.ConnectionType.COS))
                        {
                            aDefaultConns.Add((DeviceNetConnection)_htConnections[DeviceNetConnection.ConnectionType.COS]);
                        }
                    }
                    if ((uiDefaultConnections & 0x08) != 0)
                    {
                        if (_htConnections.ContainsKey(DeviceNetConnection.ConnectionType.CYCLIC))
                        {
                            aDefaultConns.Add((DeviceNetConnection)_htConnections[DeviceNetConnection.ConnectionType.CYCLIC]);
                        }
                    }
                    return aDefaultConns;

                }
            }

            /// <summary>
            /// Matches the key exactly, so a combination of several flags finds nothing, because
            /// only single types are stored.
            /// </summary>
            public DeviceNetConnection GetConnectionByType (DeviceNetConnection.ConnectionType eType)
            {
                if (_htConnections.ContainsKey(eType))
                {
                    return (DeviceNetConnection)_htConnections[eType];
                }
                return null;
            }


            public List<DeviceNetIOEntry> InputList
            {
                get
                {
                    return _InputList;
                }
            }

            public List<DeviceNetIOEntry> OutputList
            {
                get
                {
                    return _OuputList;
                }
            }

            /// <summary>
            /// A missing number makes the Hashtable indexer return null, so the result is null.
            /// </summary>
            public DeviceNetIOEntry GetInputByKey(UInt32 uiId)
            {
                return (DeviceNetIOEntry)_htInputEntries[uiId];
            }

            /// <summary>
            /// Keeps, in file order, every input whose compatibility field shares at least one flag
            /// with eType.
            /// </summary>
            public List <DeviceNetIOEntry> GetInputsByCompatibilityMask (DeviceNetConnection.ConnectionType eType)
            {
                List<DeviceNetIOEntry> aRet = new List<DeviceNetIOEntry>();
                foreach (DeviceNetIOEntry ioentry in _InputList)
                {
                    if ((ioentry.eCompatibilityField & eType) != 0)
                    {
                        aRet.Add(ioentry);
                    }
                }
                return aRet;
            }

            public DeviceNetIOEntry GetOutputByKey(UInt32 uiId)
            {
                return (DeviceNetIOEntry)_htOutputEntries[uiId];
            }

            /// <summary>
            /// Same filter as for inputs, applied to the output list.
            /// </summary>
            public List <DeviceNetIOEntry> GetOutputsByCompatibilityMask (DeviceNetConnection.ConnectionType eType)
            {
                List<DeviceNetIOEntry> aRet = new List<DeviceNetIOEntry>();
                foreach (DeviceNetIOEntry ioentry in _OuputList)
                {
                    if ((ioentry.eCompatibilityField & eType) != 0)
                    {
                        aRet.Add(ioentry);
                    }
                }
                return aRet;
            }
 
        }


    }
}
