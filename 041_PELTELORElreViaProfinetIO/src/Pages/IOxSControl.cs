using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.ProfinetIO.IOxS
{
	/// <summary>The IOxS page of a PROFINET IO device: its connector's parameters with their I/O data.</summary>
	internal class IOxSControl : PNIOParameterListPage
	{
		public override string PageName
		{
			get { return "IOxS"; }
		}

		internal void Register(IConnectorEditor editor)
		{
			register(editor);
		}

		internal void Unregister(IConnectorEditor editor)
		{
			unregister(editor);
		}
	}
}
