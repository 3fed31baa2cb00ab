/*
 * Holds fixed GUIDs that identify command categories; VisualElementRepositoryCommand reports
 * InstallationCommandCategory as its Category.
 */
using System;

namespace PELTELOR.ElreVia.VisualStyles
{
    internal static class CommandGuids
    {
        public static readonly Guid InstallationCommandCategory = new Guid( "{5D307819-752A-4ea4-BCAC-D96D23491133}" );
        public static readonly Guid VisualCommandCategory = new Guid( "{A1E02DE2-F18A-4EA4-B2DC-56537264BC62}" );
    }
}
