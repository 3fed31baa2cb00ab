/*
 * Holds one fixed Guid, exposed as VisualMessageCategory for other code to share.
 */
using System;

namespace PELTELOR.ElreVia.VisuGenerated
{
    static class Guids
    {
        public static readonly Guid VisualMessageCategory = new Guid("{8287E7E9-1EBD-4310-B0F8-4E70247E8C0E}");
    }
}
