// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: the frame's database records that the
// container reads and writes its data through (the DTM catalogue, the FDT projects with their DTM and topology tables).
using System;

namespace OEMFDTContainer.Runtime.Interface
{
    public interface IDBRecord : IDisposable
    {
        DBRecordEvents Events { get; }

        bool IsLocked { get; }

        bool Lock(UserInformation userInformation, out UserInformation lockedByUser);

        void TriggerDataChangedEvent(string changedData, string changeInfo);

        void Unlock();
    }

    public interface IDTMCatalogRecord : IDBRecord
    {
        /// <summary>The catalogue as XML (null or empty: none stored yet).</summary>
        string Load();

        void Save(string xmlDTMCatalog);
    }

    public interface IProjectRecord : IDBRecord
    {
        string ProjectID { get; }

        string ProjectName { get; }

        IDTMTable DTMTable { get; }

        ITopologyTable TopologyTable { get; }

        string LoadCustomAttributes(string projectID);

        void SaveCustomAttributes(string projectID, string xmlCustomAttributes);

        byte[] LoadEngineeringData(string projectID);

        void SaveEngineeringData(string projectID, byte[] projectData);

        void DeleteProjectRecord(string projectID);
    }

    public interface IDTMRecord
    {
        string DTMID { get; }
    }

    public interface ITopologyRecord
    {
        string NodeID { get; }
    }

    public interface IDTMTable
    {
        IDTMRecord Add(string id);

        int Count();

        IDTMRecord this[int index] { get; }

        IDTMRecord this[string id] { get; }

        void RemoveDTM(string dtmID);
    }

    public interface ITopologyTable
    {
        ITopologyRecord Add(string id);

        int Count();

        void Remove(string id);

        ITopologyRecord this[int index] { get; }

        ITopologyRecord this[string id] { get; }
    }
}
