// Part of the stand-in for the platform: a text control that leaves some standard commands (undo, redo, ...)
// to the view around it instead of handling them itself.
using System;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface ISuppressStandardControlHandling
    {
        /// <summary>True if the standard command of the given GUID is to be run by the view, not by the control.</summary>
        bool HandleStandardCommandByView(Guid gdStandardCommand);
    }
}
