// Part of the stand-in for the platform: the network-variable settings of a global variable list
// (implemented by part 109's NetVarProperties).
using System;

namespace PELTELOR.ElreVia.GVLObject
{
    public interface INetVarProperties
    {
        bool Enabled { get; }

        string ProtocolName { get; set; }

        string TaskName { get; set; }

        string ListIdentifier { get; set; }

        bool PackVariables { get; set; }

        bool Checksum { get; set; }

        bool Acknowledge { get; set; }

        bool TransmitCyclic { get; set; }

        bool TransmitOnChange { get; set; }

        bool TransmitOnEvent { get; set; }

        string Interval { get; set; }

        string MinimumGap { get; set; }

        string EventVariable { get; set; }

        Guid guidTaskStartSlot { get; }

        Guid guidTaskEndSlot { get; }

        /// <summary>The value of a parameter of the protocol library; false where none is set.</summary>
        bool GetParameterValue(string stParameterName, out string stValue);

        bool HasEqualSettings(INetVarProperties nwProps);

        /// <summary>Stores the values of the protocol library's parameters.</summary>
        PELTELOR.ElreVia.ApplicationObject.INetVarParameter[] Parameter { set; }
    }

    public interface INetVarProperties2 : INetVarProperties
    {
        /// <summary>Gives the task slots new GUIDs.</summary>
        void CreateGuids();
    }

    public interface INetVarProperties3 : INetVarProperties2
    {
        /// <summary>Reads the settings from the NetvarSettings of an export file's GVL node.</summary>
        bool Import(System.Xml.XmlNode xmlRoot);

        /// <summary>Writes the settings below xmlNodeParent.</summary>
        bool Export(System.Xml.XmlDocument xmlDocument, System.Xml.XmlNode xmlNodeParent);

        /// <summary>The task slots are settable on imported settings.</summary>
        new Guid guidTaskStartSlot { get; set; }

        new Guid guidTaskEndSlot { get; set; }
    }
}
