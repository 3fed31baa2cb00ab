using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Breakpoints
{
	public partial class BPManager
	{
		/// <summary>
		/// A changed compiled POU makes the cached breakpoint positions out of date: they are
		/// collected again at the next request.
		/// </summary>
		private void OnCompiledPOUChanged(object sender, CompiledPOUChangedEventArgs e)
		{
			_cachedBreakpointPositions.Clear();
		}
	}
}
