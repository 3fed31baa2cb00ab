// Part of the stand-in for the platform: the View command category, the menu of the commands that
// open views.
using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Commands
{
    [TypeGuid("{7550CC92-8A35-4635-A6A8-7B1882215928}")]
    public class ViewCommandCategory : ICommandCategory
    {
        public static readonly Guid Guid = new Guid("{7550CC92-8A35-4635-A6A8-7B1882215928}");

        public string Text
        {
            get { return "View"; }
        }

        public string Description
        {
            get { return "Commands that open views"; }
        }
    }
}
