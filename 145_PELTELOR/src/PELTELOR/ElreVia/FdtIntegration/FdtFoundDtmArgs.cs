using System;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>A DTM that a catalogue update found: handlers may leave it out of the catalogue or give it another label.</summary>
    public class FdtFoundDtmArgs : EventArgs
    {
        public string DtmProgID { get; set; }

        public bool IgnoreDtm { get; set; }

        public string OverrideDisplayLabel { get; set; }
    }

    public delegate void FdtFoundDtmEventHandler(object sender, FdtFoundDtmArgs e);
}
