/*
 * The observation of an alarm: it reports its ObservationType, makes new instances, and yields
 * searchable text blocks. It also reads content at an editor position and replaces text in the
 * context of an alarm group.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IObservationType : IConfigurable
	{
		ObservationType Type { get; }
		IObservationType NewInstance { get; }
		SearchableTextBlock[] GetSearchableTextBlocks(EditorPosition tablePosition);
		string GetContentString(EditorPosition position);
		IMessage Replace(long nPosition, EditorPosition position, short nPositionOffset, int nLength, string stReplacement, IMetaObject moAlarmGroup);
	}
}
