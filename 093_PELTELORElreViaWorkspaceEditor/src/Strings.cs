/*
 * Empty type passed as the resource owner in localized string lookups.
 */
using System.Windows.Forms;

namespace PELTELOR.ElreVia.WorkspaceEditor
{
	internal class Strings
	{
	}
}
