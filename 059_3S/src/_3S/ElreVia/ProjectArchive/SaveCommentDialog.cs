namespace _3S.ElreVia.ProjectArchive
{
	using System.Windows.Forms;

	using _3S.ElreVia.Core.OnlineHelp;

	[AssociatedOnlineHelpTopic("core.FileCommands.File.chm::/Project_Archive_Save_Send_Archive.htm")]
	public partial class SaveCommentDialog : Form
	{
	}
}
