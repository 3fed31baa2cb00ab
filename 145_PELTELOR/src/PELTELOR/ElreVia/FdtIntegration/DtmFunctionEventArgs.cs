using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>A DTM function (by id) to be shown as a page of the device's editor.</summary>
    public class DtmFunctionEventArgs : EventArgs
    {
        public DtmFunctionEventArgs(IEditor editor, int nFunctionId)
        {
            Editor = editor;
            FunctionId = nFunctionId;
        }

        public IEditor Editor { get; private set; }

        public int FunctionId { get; private set; }
    }

    public delegate void AddingDtmFunctionEventHandler(object sender, DtmFunctionEventArgs e);
}
