// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: the host control of an ActiveX user
// interface of a DTM. Under Mono there is no COM: the control stays empty and has no OCX.
using System.ComponentModel;
using System.Windows.Forms;

namespace OEMFDTContainer.Runtime.ActiveX
{
    public class ActiveXHost : Control, ISupportInitialize
    {
        public ActiveXHost(string stClsid)
        {
            Clsid = stClsid;
        }

        public string Clsid { get; private set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public object GetOcx()
        {
            return null;
        }
    }
}
