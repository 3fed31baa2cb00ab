/*
 * An alarm group that also provides language models and adds a read-only internal ID.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmGroupObject3 : IAlarmGroupObject, PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelProvider3, PELTELOR.ElreVia.DataSourceObject.ITextualDataSourceLanguageModelProvider
	{
		uint InternalID { get; }
	}
}
