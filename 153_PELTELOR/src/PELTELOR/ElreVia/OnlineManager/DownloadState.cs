/*
 * Per-download scratch state: a parent node writer, an opaque state object and a node index, all
 * cleared by Reset.
 */
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.OnlineManager
{
	internal class DownloadState
	{
		public IComplexNodeWriter Parent;
		public object State;

		public void Reset()
		{
			this.Parent = null;
			this.NodeToDelete = -1;
			this.State = null;
		}

		public int NodeToDelete = -1;
	}
}
