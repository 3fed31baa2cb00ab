/*
 * Holds the fixed identifier of the item selection editor factory.
 */
using System;

namespace PELTELOR.ElreVia.SymbolConfigEditor
{
	public static class CommonGuids
	{
        public static readonly Guid ItemSelectionEditorFactory = new Guid("{DBDCEEFC-47CC-4406-8DBF-2A90E78EC5DE}");
	}
}
