/*
 * Shared types for the logger page: delegate signatures for component, logger-name, entry and
 * error events, an interface giving data nodes a description, the states of the model, the log
 * entry attributes it shows, and the error kinds it reports.
 */
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	internal delegate void ComponentHandler(object sender, ComponentEventArgs args);

	internal delegate void LoggerNamesUpdatedHandler(object sender, LoggerUpdatedEventArgs arg);
	
	internal delegate void EntriesEventHandler(object sender, EntriesAddedEventArgs args);

	internal delegate void ErrorEventHandler(object sender, ErrorEventArgs args);

	internal interface ILoggerPageDataNode
	{
		string Description { get; }
	}

	/// <summary>
	/// The model's progress, from connecting through fetching loggers, components and messages,
	/// plus a clearing state.
	/// </summary>
	internal enum ModelState { Idle, Connecting, GetLoggers, GetComponents, GetMessages, Clear }

	/// <summary>
	/// Enumerates all LogEntry-Object attributes relevant for this Editor.
	/// </summary>
	internal enum LogEntryAttribute
	{
		severity = 0,
		component = 1,
		timestamp = 2,
		user = 3
	}

	internal enum LoggerError
	{
		OVERFLOW = 0,
		LOGGING_NOT_SUPPORTED = 1,
		CONNECTION_FAILED = 2,
		GETTING_LOGGERNAMES_FAILED = 3,
		DEVICE_DISCONNECTED = 4,
		/// <summary>
		/// CUSTOM is the last value, after the five fixed errors numbered 0 to 4.
		/// </summary>
		CUSTOM = 5
	}
}
