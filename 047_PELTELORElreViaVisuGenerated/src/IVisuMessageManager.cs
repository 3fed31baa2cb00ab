/*
 * Takes errors and warnings, each with a long source position, and a current visualization that
 * can be set and removed. Initialize takes a project handle and a GUID, and Filter can only be
 * written. No member takes the global context.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using System;
	
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IVisuMessageManager
	{
		void Initialize(int iProjectHandle, Guid gdVisualObject);
		void SetCurrentVisualization(IVisualisationIEC visualization);
		void RemoveCurrentVisualization();
		
		void AddError(string stErrMsg, long lSourcePosition);
		void AddWarning(string stMsg, long lSourcePosition);
		
		bool Filter
		{
			set;
		}
	}
}
