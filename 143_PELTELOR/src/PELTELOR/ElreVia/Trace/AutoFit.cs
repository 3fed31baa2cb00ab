/*
 * A trace command that runs the AutoFit of the trace editor in front. It is shown only when a
 * trace editor is in front and CH allows it for the given menu context. It is enabled only when
 * that editor has data and reports CanAutoFit.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;



namespace PELTELOR.ElreVia.Trace
{
    [TypeGuid("{ABAAA310-DA09-42b9-8CD7-5581D0E31C5F}")]
    [AssociatedOnlineHelpTopic("core.ITraceEditor.Trace.chm::/autofit.htm")]
	public sealed class AutoFit : TraceBaseCommand, IStandardCommand
	{		
		public AutoFit() : base( Strings.Cmd_AutoFit_Name, Strings.Cmd_AutoFit_Description, 0, LoadIcon( "AutoFitSmall.ico" ), LoadIcon( "AutoFitLarge.ico" ) )
		{
		}

		public bool IsVisible(bool bContextMenu)
		{
			ITraceEditor editor = ActiveTrace;
            return (editor != null && CH.TraceInFrontOrActiveForContextMenu(bContextMenu));
		}

		public bool Enabled
		{
			get 
			{
				ITraceEditor editor = ActiveTrace;
				// All three conditions must hold, and the null check comes first so HasData and
				// CanAutoFit never run on a missing editor.
				return (editor != null && editor.HasData() && editor.CanAutoFit);
			}
		}

		protected override void DoExecuteBatch(string[] arguments)
		{
			ITraceEditor editor = ActiveTrace;
			if (editor != null)
			{
				editor.AutoFit();
			}
		}
	}
}
