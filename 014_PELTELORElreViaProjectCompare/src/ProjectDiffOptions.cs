namespace PELTELOR.ElreVia.ProjectCompare
{
	/// <summary>
	/// How two projects are compared (see <see cref="IProjectDiffOptions"/>); by default nothing is ignored and
	/// equal projects are reported.
	/// </summary>
	internal class ProjectDiffOptions : IProjectDiffOptions
	{
		public bool IgnoreWhitespace { get; set; }

		public bool IgnoreComments { get; set; }

		public bool IgnoreProperties { get; set; }

		public bool CollapseRenames { get; set; }

		public bool ShowProjectsAreEqualMessage { get; set; } = true;

		public AssumeEqualDelegate AssumeEqualCallback { get; set; }

		public AssumeFailureDelegate MarkAsFailureCallback { get; set; }
	}
}
