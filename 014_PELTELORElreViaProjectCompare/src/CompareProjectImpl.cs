namespace PELTELOR.ElreVia.ProjectCompare
{
	/// <summary>
	/// One side of a compare (see <see cref="ICompareProject"/>): the project handle, its label, and whether the
	/// project is closed, or its file deleted, when the side is replaced.
	/// </summary>
	internal class CompareProjectImpl : ICompareProject
	{
		internal CompareProjectImpl(int nProjectHandle, string stLabel, bool bCloseProject, bool bDeleteProject)
		{
			ProjectHandle = nProjectHandle;
			Label = stLabel;
			CloseProject = bCloseProject;
			DeleteProject = bDeleteProject;
		}

		public int ProjectHandle { get; private set; }

		public string Label { get; private set; }

		public bool CloseProject { get; private set; }

		public bool DeleteProject { get; private set; }
	}
}
