// Part of the stand-in for the platform: converts the GUID structure of native libraries to a Guid.
using System;

namespace PELTELOR.ElreVia.PInvoke
{
    public static class GUIDConverter
    {
        public static Guid ToGuid(GUID guid)
        {
            return new Guid((int)guid.Data1, (short)guid.Data2, (short)guid.Data3, guid.Data4);
        }
    }
}
