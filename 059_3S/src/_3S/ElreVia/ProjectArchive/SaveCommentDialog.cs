namespace PELTELOR.ElreVia.ProjectArchive
{
	using System.Windows.Forms;

	using PELTELOR.ElreVia.Core.OnlineHelp;

	[AssociatedOnlineHelpTopic("core.FileCommands.File.chm::/Project_Archive_Save_Send_Archive.htm")]
	public partial class SaveCommentDialog : Form
	{
	}
}
