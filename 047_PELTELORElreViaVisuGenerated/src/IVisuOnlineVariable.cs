/*
 * Handle to one online variable, as returned by IVisuOnlineManager.RegisterVariable. It reports
 * quality and state and reads the value as object, double or string. It writes in the same three
 * forms, can be suspended, resumed or released, and yields a checksum. Every call except Dispose
 * takes the global context.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)1500)]
	public interface IVisuOnlineVariable
	{
		/// <summary>
		/// IsGood gives a plain bool, while GetState returns the full VarRefState.
		/// </summary>
		bool IsGood(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		VarRefState GetState(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		object GetValue(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		double GetValueAsDouble(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		string GetValueAsString(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		/// <summary>
		/// Resume returns a bool, while Suspend and Release return nothing, so only resuming
		/// reports an outcome.
		/// </summary>
		bool Resume(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		void Release(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		void Suspend(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		void WriteValue(object obj, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		void WriteValueAsDouble(double obj, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		void WriteValueAsString(string obj, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);

		long GetChecksum(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		/// <summary>
		/// Unlike Release, Dispose takes no global context.
		/// </summary>
		void Dispose();
	}

}
