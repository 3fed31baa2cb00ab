// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: the DTM catalogue as the frame reads it
// (query, update by a scan of the installed DTMs, save through the frame's catalogue record) and its events.
using System;
using OEMFDTContainer.Runtime.DTMCatalogData;

namespace OEMFDTContainer.Runtime
{
    public interface IDTMCatalog : IDisposable
    {
        DTMCatalogEvents Events { get; }

        /// <summary>The catalogued DTMs whose ProgID and name contain the texts (null or empty: any).</summary>
        DTMInfo[] DTMInfoQuery(string stProgId, string stName);

        /// <summary>Scans the installed DTMs: FoundDtm for each, Progress, then Updated.</summary>
        void Update();

        void Save();
    }

    public delegate void FoundDtmEventHandler(object sender, FoundDtmEventArgs e);

    public delegate void ProgressEventHandler(object sender, ProgressEventArgs args);

    public delegate void DTMCatalogUpdatedEventHandler(object sender, string resultMessage);

    public class DTMCatalogEvents
    {
        public event FoundDtmEventHandler FoundDtm;

        public event DTMCatalogUpdatedEventHandler Updated;

        public event ProgressEventHandler Progress;

        public void OnFoundDtm(object sender, FoundDtmEventArgs e)
        {
            FoundDtm?.Invoke(sender, e);
        }

        public void OnUpdated(object sender, string resultMessage)
        {
            Updated?.Invoke(sender, resultMessage);
        }

        public void OnProgress(object sender, ProgressEventArgs e)
        {
            Progress?.Invoke(sender, e);
        }
    }

    public class FoundDtmEventArgs : EventArgs
    {
        public FoundDtmEventArgs(string stProgId)
        {
            ProgID = stProgId;
            UseForDtmCatalogue = true;
        }

        public string ProgID { get; private set; }

        /// <summary>Whether the DTM goes into the catalogue; a handler may refuse it.</summary>
        public bool UseForDtmCatalogue { get; set; }
    }

    public class ProgressEventArgs : EventArgs
    {
        public enum ProgressType
        {
            real_progress,
            fake_progress
        }

        public ProgressEventArgs(int nProgress, string stMessage, bool bShow, ProgressType type)
        {
            Progress = nProgress;
            Message = stMessage;
            Show = bShow;
            ProgressingType = type;
        }

        public int Progress { get; private set; }

        public string Message { get; private set; }

        public bool Show { get; private set; }

        public ProgressType ProgressingType { get; private set; }
    }
}
