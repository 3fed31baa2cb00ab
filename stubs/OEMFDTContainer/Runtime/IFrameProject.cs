// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: an FDT project of the frame (its id, the
// DTM instances started in it and their events).
namespace OEMFDTContainer.Runtime
{
    public interface IFrameProject
    {
        string ProjectID { get; }

        IDTMList DTMs { get; }
    }

    public interface IDTMList
    {
        DTMListEvents Events { get; }

        int Count { get; }

        /// <summary>The running DTM instance of the id, null where none runs.</summary>
        IDTMProxy this[string dtmID] { get; }
    }

    /// <summary>What the frame gives the container to read and write the DTM catalogue through.</summary>
    public interface IFrameDatabase
    {
        Interface.IDTMCatalogRecord DTMCatalogRecord { get; }
    }
}
