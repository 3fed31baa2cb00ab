// Part of the stand-in for the platform: the network-variable settings of a global variable list
// (implemented by part 109's NetVarProperties).
using System;

namespace PELTELOR.ElreVia.GVLObject
{
    public interface INetVarProperties
    {
        bool Enabled { get; }

        string ProtocolName { get; }

        string TaskName { get; }

        string ListIdentifier { get; }

        bool PackVariables { get; }

        bool Checksum { get; }

        bool Acknowledge { get; }

        bool TransmitCyclic { get; }

        bool TransmitOnChange { get; }

        bool TransmitOnEvent { get; }

        string Interval { get; }

        string MinimumGap { get; }

        string EventVariable { get; }

        Guid guidTaskStartSlot { get; }

        Guid guidTaskEndSlot { get; }

        /// <summary>The value of a parameter of the protocol library; false where none is set.</summary>
        bool GetParameterValue(string stParameterName, out string stValue);

        bool HasEqualSettings(INetVarProperties nwProps);
    }

    public interface INetVarProperties2 : INetVarProperties
    {
        /// <summary>Gives the task slots new GUIDs.</summary>
        void CreateGuids();
    }
}
