// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: a running DTM instance as the frame sees it
// (its state, online and transfer calls, its parameters as XML, its data set, functions and help).
using System;
using OEMFDTContainer.Runtime.DTMCatalogData;
using OEMFDTContainer.Runtime.Xml;

namespace OEMFDTContainer.Runtime
{
    public interface IDTMProxy : IDisposable
    {
        /// <summary>The id of the DTM instance in its FDT project.</summary>
        string DTMID { get; }

        DTMStateEnum DTMState { get; }

        bool IsBusy { get; }

        bool IsOnline { get; }

        /// <summary>Whether the DTM communicates with its device (online, upload, download).</summary>
        bool SupportsOnlineFunctions { get; }

        DeviceTypeInfo DTMDeviceTypeInfo { get; }

        /// <summary>Connects the DTM to its device; false where it is not offline.</summary>
        bool GoOnline();

        /// <summary>Disconnects the DTM from its device; false where it is not online.</summary>
        bool GoOffline();

        /// <summary>Reads the device's parameters into the DTM's data set.</summary>
        bool Upload();

        /// <summary>Writes the DTM's data set into the device.</summary>
        bool Download();

        /// <summary>Stops a running transfer; false where none runs.</summary>
        bool CancelTransfer();

        /// <summary>The parameters of the data set as XML (DtmParameters/Parameter elements with name and value).</summary>
        string GetParameterXml();

        /// <summary>Takes the values of the parameters named in the XML into the data set.</summary>
        void SetParameterXml(string stXml);

        /// <summary>The data set as the frame stores and exports it (XML).</summary>
        string Data { get; }

        DTMFunctionXml GetFunctions();

        HelpInfo[] GetHelpInfos();
    }
}
