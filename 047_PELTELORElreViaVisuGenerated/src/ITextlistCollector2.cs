/*
 * Adds a GetTextlistsInSearchOrder overload that also takes an application Guid alongside the
 * searching project number.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;
using System;
using PELTELOR.ElreVia.TextList;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface ITextlistCollector2 : ITextlistCollector {
		ITextListObject[] GetTextlistsInSearchOrder(int iSearchingProject, Guid appGuid);
	}
}
