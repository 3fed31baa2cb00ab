/*
 * Exposes trace parameter lookups through IParamHelper. The simple queries hand their arguments
 * straight to PH, while GetParamType and GetParamInfo parse the string into a ParamLoc, find the
 * parameter instance and read its element's type and layout. GetParamInfo packs size, offset,
 * identifiers and type class into a ParamInfo, whose State names the first check that failed.
 * ParamInfo itself only stores the values it is given.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using System.Diagnostics;
using System;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// Provides ElreVia functions for the trace parameters
    /// </summary>
    [TypeGuid("{352C5672-4B3F-4768-A3F9-C114027F5870}")]
    public class ParamHelper : IParamHelper
    {
        /// <summary>
        /// checks if a string matches the ParamLoc pattern
        /// </summary>
        /// <param name="stParam">string to check</param>
        /// <returns>is parameter location</returns>
        public bool IsParamLoc(string stParam)
        {
            return PH.IsParamLoc(stParam);
        }

        /// <summary>
        /// gets the visible name of the variable to which the string path points
        /// </summary>
        /// <param name="stParamLoc">the path to look for</param>
        /// <param name="bParamString">passed on to the lookup</param>
        /// <returns>the visible name to display</returns>
        public string VisibleName(string stParamLoc, bool bParamString)
        {
            // The third argument is passed as false here.
            return PH.VisibleName(stParamLoc, bParamString, false);
        }

        public bool ParameterExists(string stParamLoc)
        {
            return PH.ParameterExists(stParamLoc);
        }

        public string FindParamLocByDisplayPath(int nProj, Guid gdApp, string stDisplayPath)
        {
            var pl = PH.FindParamLocByDisplayPath(nProj, gdApp, stDisplayPath);
            // Null when no location matches, otherwise the location's string form.
            return pl == null ? null : pl.ToString();
        }

        /// <summary>
        /// Gets the type for a parameter, or null if it is not found
        /// </summary>
        /// <param name="stParam">the parameter</param>
        /// <returns>the type</returns>
        public IType GetParamType(string stParam)
        {
            ParamLoc pl = ParamLoc.Parse(stParam);
            // An unparsable string and an unknown parameter both end in null.
            if (pl == null)
            {
                return null;
            }

            ParamInst pi = PH.FindParameter(pl);
            if (pi != null)
            {
                string stType = null;
                // A declared base type takes precedence over the element's own type string.
                if (pi.Element.HasBaseType)
                {
                    stType = pi.Element.BaseType;
                }
                else
                {
                    stType = pi.Element.GetTypeString();
                }
                return Helper.ParseType(stType);
            }
            return null;
        }

        public IParamInfo GetParamInfo(string stParam)
        {
            var pi = new ParamInfo();
            // State starts as OK and each failed check overwrites it; fields not reached keep
            // their defaults.
            pi.State = EParamState.OK;

            ParamLoc pl = ParamLoc.Parse(stParam);
            if (pl == null)
            {
                pi.State = EParamState.InvalidParamLoc;
            }
            else
            {
                ParamInst pinst = PH.FindParameter(pl);
                if (pinst == null)
                {
                    pi.State = EParamState.NotFound;
                }
                else
                {
                    // is tracable...
                    pi.AddressFlags = AddressFlags.BIT;

                    // Parameters of the system record get the PARAMETER flag, all others keep BIT.
                    if (TraceManager.IsSystemRecordParam(pinst.Parameter))
                    {
                        pi.AddressFlags = AddressFlags.PARAMETER;
                    }

                    uint uiBitsize = (uint)pinst.Element.GetBitSize();
                    pi.Bitsize = uiBitsize;
                    
                    // Size rounds up to whole bytes, e.g. 12 bits give 1 plus 1 for the remainder,
                    // 2 bytes, and 65 bits give 9 and fail the size check.
                    pi.Size = uiBitsize / 8;
                    if (uiBitsize % 8 != 0)
                    {
                        pi.Size += 1;
                    }
                    if (pi.Size > 8)
                    {
                        // actually uiBitsize > 64 only :)
                        pi.State = EParamState.DataTypeTooBig;
                    }
                    else
                    {
                        uint uiOffsetInBit = (uint)pinst.Element.GetBitOffset();
                        // Offset is the whole-byte part and BitOffset the remainder, e.g. bit 19
                        // gives byte 2 and bit 3, while bit 16 gives byte 2 and BitOffset -1 for a
                        // byte-aligned value.
                        pi.Offset = uiOffsetInBit / 8;
                        if (uiOffsetInBit % 8 == 0)
                        {
                            pi.BitOffset = -1;
                        }
                        else
                        {
                            pi.BitOffset = (int)(uiOffsetInBit % 8);
                        }
                        // Identifiers are set before the type check, so they are filled even when
                        // State ends as InvalidVariable.
                        pi.ParameterId = (uint)pinst.Parameter.Id;
                        pi.ModuleType = (uint)pinst.ModuleType;
                        pi.Instance = (uint)pinst.Instance;

                        // ensure that this is possible:
                        string stType = pinst.Element.GetTypeString();
                        // Enumerations are checked through their base type instead of the enum
                        // name.
                        if (pinst.Element.IsEnumeration)
                        {
                            stType = pinst.Element.BaseType;
                        }
                        ICompiledType ct = Helper.ParseType(stType);
                        // Only type classes accepted by Helper.IsTraceType are stored; otherwise
                        // Clazz keeps its default and State becomes InvalidVariable.
                        if (Helper.IsTraceType(ct.Class))
                        {
                            pi.Clazz = ct.Class;
                        }
                        else
                        {
                            pi.State = EParamState.InvalidVariable;
                        }
                    }
                }
            }
            return pi;
        }

    }


    /// <summary>
    /// Contains the information about a parameter.
    /// </summary>
    internal sealed class ParamInfo : IParamInfo
    {
        public EParamState State
        {
            get { return _eParamState; }
            set { _eParamState = value; }
        }
        public AddressFlags AddressFlags
        {
            get { return _eAddressFlags; }
            set { _eAddressFlags = value; }
        }
        public uint Bitsize
        {
            get { return _uiBitsize; }
            set { _uiBitsize = value; }
        }
        public uint Size
        {
            get { return _uiBytesize; }
            set { _uiBytesize = value; }
        }
        public uint Offset
        {
            get { return _uiOffset; }
            set { _uiOffset = value; }
        }
        public int BitOffset
        {
            get { return _iBitOffset; }
            set { _iBitOffset = value; }
        }
        public uint ParameterId
        {
            get { return _uiParameterId; }
            set { _uiParameterId = value; }
        }
        public uint ModuleType
        {
            get { return _uiModuleType; }
            set { _uiModuleType = value; }
        }
        public uint Instance
        {
            get { return _uiInstance; }
            set { _uiInstance = value; }
        }
        public TypeClass Clazz
        {
            get { return _clazz; }
            set { _clazz = value; }
        }

        /// <summary>
        /// Backing fields keep their default values until GetParamInfo assigns them.
        /// </summary>
        private EParamState _eParamState;
        private AddressFlags _eAddressFlags;
        private uint _uiBitsize;
        private uint _uiBytesize;
        private uint _uiParameterId;
        private uint _uiModuleType;
        private uint _uiInstance;
        private uint _uiOffset;
        private int _iBitOffset;
        private TypeClass _clazz;
    }

}
