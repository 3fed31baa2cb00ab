/*
 * Provides small value types that implement Composer interfaces for parameter values, IO mappings
 * and module instance references. An IoMapping pairs a declaration id with one of four
 * IIoConnection kinds: void, channel, expression or direct connection. Each connection reports its
 * EIoConnectionType and offers Display for presentation and Serialize for a string form. The
 * channel, expression and direct kinds also have a static Parse that builds an object from such a
 * string. The types hold only what their constructors receive and expose it through getters.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ScriptDriverApplicationComposer
{
    #region ParamValue
    /// <summary>
    /// Pairs a declaration id with a value kept as the literal string given, with no parsing or
    /// checking.
    /// </summary>
    class ParamValue : IParamValue
    {
        private string m_stDeclId;
        private string m_stLiteral;

        public ParamValue(string stDeclId, string stLiteral)
        {
            m_stDeclId = stDeclId;
            m_stLiteral = stLiteral;
        }

        public string DeclId
        {
            get { return m_stDeclId; }
        }

        public string Value
        {
            get { return m_stLiteral; }
        }
    }
    #endregion

    #region IoMapping
    class IoMapping : IIoMapping
    {
        private string m_stDeclId;
        private IIoConnection m_target;

        public IoMapping(string stDeclId, IIoConnection target)
        {
            m_stDeclId = stDeclId;
            m_target = target;
        }

        public string DeclId
        {
            get { return m_stDeclId; }
        }

        public IIoConnection Connection
        {
            get { return m_target; }
        }
    }
    #endregion

    #region IoVoidConnection
    /// <summary>
    /// Stands for an unconnected IO; it has no fields, and its serialized form is an empty string,
    /// so its connection type is the only thing that tells it apart.
    /// </summary>
    class IoVoidConnection : IIoVoidConnection
    {
        public EIoConnectionType ConnectionType
	    {
		    get { return global::PELTELOR.ElreVia.Composer.EIoConnectionType.Void; }
	    }

        public string Display()
	    {
		    return ScriptStrings.MI_IoVoid_Display;
	    }

	    public string Serialize()
	    {
		    return "";
	    }
    }
    #endregion

    #region IoChannel
    class IoChannel : IIoChannel
    {
        /// <summary>
        /// Every channel property reads through this locator; DevicePath and SubElemIdPath turn its
        /// path objects into strings with ToString.
        /// </summary>
        private ParamLoc m_loc;

        public IoChannel(ParamLoc loc)
        {
            m_loc = loc;
        }

        public ParamLoc Locator
        {
            get { return m_loc; }
        }

        public string DevicePath
        {
            get { return m_loc.DevicePath.ToString(); }
        }

        public int? ConnectorId
        {
            get { return m_loc.ConnectorId; }
        }

        public uint ParamId
        {
            get { return m_loc.ParameterId; }
        }

        public string SubElemIdPath
        {
            get { return m_loc.SubElemPath.ToString(); }
        }

        public string VisibleElemPath
        {
            get { return m_loc.VisibleParamName; }
        }

	    public EIoConnectionType ConnectionType
	    {
		    get { return global::PELTELOR.ElreVia.Composer.EIoConnectionType.Channel; }
	    }

        public string Display()
	    {
		    // Joins the device path and the visible parameter name with a dot for presentation;
		    // Serialize instead uses the locator's own string form, which Parse hands to
		    // ParamLoc.Parse.
		    return DevicePath + "." + VisibleElemPath;
	    }

	    public string Serialize()
	    {
		    return m_loc.ToString();
	    }

        public static IoChannel Parse(string stValue)
        {
            return new IoChannel(ParamLoc.Parse(stValue));
        }
    }
    #endregion

    #region IoExpression
    class IoExpression : IIoExpression
    {
        private string m_stExpr;

        public IoExpression(string stExpr)
        {
            m_stExpr = stExpr;
        }

	    public EIoConnectionType ConnectionType
	    {
		    get { return global::PELTELOR.ElreVia.Composer.EIoConnectionType.Expression; }
	    }

	    public string Display()
	    {
		    // Display and Serialize both return the raw expression text, and Parse wraps its input
		    // unchanged, so the text goes out and back as is.
		    return Serialize();
	    }

	    public string Serialize()
	    {
		    return m_stExpr;
	    }

        public static IoExpression Parse(string stValue)
        {
            return new IoExpression(stValue);
        }
    }
    #endregion

    #region IoDirectConnection
    class IoDirectConnection : IIoDirectConnection
    {
        private DPath m_pathOtherInstance;
        private string m_stOtherIoId;

        public IoDirectConnection(DPath pathOtherInstance, string stOtherIoId)
        {
            m_pathOtherInstance = pathOtherInstance;
            m_stOtherIoId = stOtherIoId;
        }

	    public EIoConnectionType ConnectionType
	    {
		    get { return global::PELTELOR.ElreVia.Composer.EIoConnectionType.Direct; }
	    }

	    public string Display()
	    {
		    return Serialize();
	    }

	    public string Serialize()
        {
            // Writes the other instance path with '/' as the separator, then a colon, then the IO
            // id, which is the form Parse expects.
            return OtherInstancePath + ":" + OtherIoId;
	    }

	    public string OtherInstancePath
	    {
            get { return m_pathOtherInstance.ToString("/"); }
	    }

	    public string OtherIoId
	    {
            get { return m_stOtherIoId; }
	    }

        public static IoDirectConnection Parse(string stValue)
        {
            // Splits on every colon, so "A/B:X" gives two parts and is accepted, while "A/B" or
            // "A:B:X" throw FormatException; the first part is read back as a DPath with '/' as
            // the separator.
            string[] arParam = stValue.Split(new char[] { ':' });
            if (arParam.Length != 2)
                throw new FormatException("Invalid IoDirectConnection");
            return new IoDirectConnection(new DPath(arParam[0], '/'), arParam[1]);
        }
    }
    #endregion

    #region ModuleInstRef
    class ModuleInstRef : IModuleInstRef
    {
        string m_stDeclId;
        /// <summary>
        /// Filled in the constructor as a new List, so later changes to the sequence the caller
        /// passed in do not reach this object.
        /// </summary>
        List<string> m_instances;

        /// <summary>
        /// Leaves DeclId null and starts with an empty instance list.
        /// </summary>
        public ModuleInstRef()
        {
            m_instances = new List<string>();
        }

        public ModuleInstRef(string stDeclId, IEnumerable<string> instances)
        {
            m_stDeclId = stDeclId;
            m_instances = new List<string>(instances);
        }

        public string DeclId
        {
            get { return m_stDeclId; }
        }

        public IList<string> Instances
        {
            // Returns a read-only wrapper, so callers can't add or remove instances, though the
            // wrapper still shows the underlying list.
            get { return m_instances.AsReadOnly(); }
        }
    }
    #endregion
}
