// Part of the stand-in for the platform: the message categories of the compiler (the build messages,
// whose errors and warnings the status bar counts) and of the precompile (the check of the code as it
// is typed). The compiler of the platform writes to them; parts find them by their [TypeGuid].
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Messages
{
    [TypeGuid("{97F48D64-A2A3-4856-B640-75C046E37EA9}")]
    public class BuildMessageCategory : IMessageCategory
    {
        public string Text
        {
            get { return "Build"; }
        }
    }

    [TypeGuid("{217bc73e-759b-4a3c-bfa1-991c938a6541}")]
    public class PrecompileMessageCategory : IMessageCategory
    {
        public string Text
        {
            get { return "Precompile"; }
        }
    }
}
