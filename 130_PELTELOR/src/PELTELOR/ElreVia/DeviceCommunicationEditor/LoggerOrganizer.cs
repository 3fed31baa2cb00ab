/*
 * Keeps one shared registry of OnlineLogger objects, grouped by device Guid, so repeated requests
 * for the same device and logger identifier return the same logger along with the entries it has
 * collected. The instance is built on first access to Instance. It subscribes to the engine's
 * primary-project switch, which empties the registry.
 */
using PELTELOR.ElreVia.Core.Online;
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    class LoggerOrganizer
    {
        /// <summary>
        /// For each device Guid there is at most one logger per logger identifier, because
        /// GetLogger adds a logger only after failing to find a match.
        /// </summary>
        private Dictionary<Guid, List<OnlineLogger>> _logger = new Dictionary<Guid, List<OnlineLogger>>();

		private static LoggerOrganizer _instance;
		internal static LoggerOrganizer Instance
        {
			get
            {
				if (_instance == null)
					_instance = new LoggerOrganizer();
				return _instance;
			}
		}
		
        private LoggerOrganizer() 
        {
			Core.SystemInstances.Engine.Projects.AfterPrimaryProjectSwitched += new Core.PrimaryProjectSwitchedEventHandler(Projects_AfterPrimaryProjectSwitched);
		}
		
		/// <summary>
		/// Switching the primary project drops all loggers, so the next GetLogger call builds fresh
		/// ones.
		/// </summary>
		void Projects_AfterPrimaryProjectSwitched(Core.IProject oldProject, Core.IProject newProject) {
			if (this._logger != null)
				this._logger.Clear();
		}
		
        /// <summary>
        /// Loggers are matched by LoggerInfo.Identifier. deviceAddress and loggerInfo are used only
        /// when a new logger must be created, and an existing match is returned without calling
        /// Reset.
        /// </summary>
        internal OnlineLogger GetLogger(Guid deviceGuid, IDeviceAddress deviceAddress, LoggerInfo loggerInfo)
        {
			OnlineLogger logger = null;
			if (_logger == null)
				_logger = new Dictionary<Guid, List<OnlineLogger>>();
            if (!this._logger.ContainsKey(deviceGuid))
            {
                _logger[deviceGuid] = new List<OnlineLogger>();
                logger = new OnlineLogger(deviceAddress);
                logger.Reset(loggerInfo);
                _logger[deviceGuid].Add(logger);
            }
            else
            {
                foreach (OnlineLogger tempLogger in _logger[deviceGuid])
                {
                    if (tempLogger.Info.Identifier.Equals(loggerInfo.Identifier))
                    {
                        logger = tempLogger;
                        break;
                    }
                }
                if (logger == null)
                {
                    logger = new OnlineLogger(deviceAddress);
                    logger.Reset(loggerInfo);
                    _logger[deviceGuid].Add(logger);
                }
            }
            return logger;
        }
		
        /// <summary>
        /// Throws KeyNotFoundException when GetLogger was never called for this device Guid.
        /// </summary>
        internal List<OnlineLogger> GetLoggers(Guid deviceGuid)
        {
			return this._logger[deviceGuid];
        }
		
        /// <summary>
        /// Drops the whole registry; GetLogger creates a new empty dictionary on its next call.
        /// </summary>
        internal void ClaerLoggers()
		{
			this._logger = null;
		}

    }
}
