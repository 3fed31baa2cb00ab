/*
 * Something a notification action can execute: it has a name and details, makes new instances, and
 * gives searchable text blocks for a table row. It also reads content and replaces text at an
 * editor position.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmNotifiable : IConfigurable
	{
		IAlarmNotifiable NewInstance { get; }
		SearchableTextBlock[] GetSearchableTextBlocks(EditorPosition tablePosition, int iIndex);
		string GetContentString(EditorPosition position);
		IMessage Replace(EditorPosition position, short nPositionOffset, int nLength, string stReplacement);
	}
}
