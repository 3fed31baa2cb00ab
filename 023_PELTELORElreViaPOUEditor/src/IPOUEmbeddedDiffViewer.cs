using System;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.POUEditor
{
	/// <summary>
	/// The compare view of a POU {5D7540D9-C9D7-42bb-839D-2F5572EB9889}: its declaration above, the viewer of
	/// its implementation (given by the language's diff viewer factory) below.
	/// </summary>
	public interface IPOUEmbeddedDiffViewer : IEmbeddedDiffViewer
	{
		void Initialize(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel, IEmbeddedDiffViewer implementationDiffViewer);

		IEmbeddedDiffViewer InterfaceDiffViewer { get; }

		IEmbeddedDiffViewer ImplementationDiffViewer { get; }
	}
}
