using System;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.TransitionEditor
{
	/// <summary>
	/// The compare view of a transition {DB2373D1-8B63-4a41-B9F1-460A8EF7F7E0}: a shell around the viewer of
	/// its implementation, which the language's diff viewer factory gives.
	/// </summary>
	public interface ITransitionEmbeddedDiffViewer : IEmbeddedDiffViewer
	{
		void Initialize(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel, IEmbeddedDiffViewer implementationDiffViewer);
	}
}
