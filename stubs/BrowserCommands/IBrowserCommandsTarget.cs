// Part of the stand-in for the platform: a view (a browser) whose selection the cross reference
// commands search for.
using System;

namespace PELTELOR.ElreVia.BrowserCommands
{
    public interface IBrowserCommandsTarget
    {
        bool GetSelectionForCrossReferenceCommand(ref string stExpression, ref Guid guidObject);
    }
}
