/*
 * Extends the embedded diff viewer contract with one Initialize call that takes two project
 * handles, object GUIDs, comparison-ignore flags, side labels and an implementation-object
 * provider.
 */
using System;

using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.SFCObject;

namespace PELTELOR.ElreVia.SFCEditor
{
	#region ISFCEmbeddedDiffViewer
	public interface ISFCEmbeddedDiffViewer : IEmbeddedDiffViewer
	{
		void Initialize(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel,
			string stRightLabel, ISFCImplementationObjectProvider implObjProvider);
	}
	#endregion
}
