using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using ApplicationComposerAlarmGenerator;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ScriptDriverApplicationComposer
{
	/***
    // <summary>
    /// Implementiert die Schnittstelle IScriptModuleAlarmGeneratorData.
    /// Kapselt die Klasse PELTELOR.ElreVia.ApplicationComposerAlarmGenerator.IAlarmExtensionDecl.
    /// </summary>
    */
	public class ScriptModuleAlarmGeneratorData : IScriptModuleAlarmGeneratorData, IEquatable<IScriptModuleAlarmGeneratorData>
	{
		private IAlarmExtensionDecl m_Decl;
		/// <summary>
		/// The project index is handed to every alarm wrapper for text-list lookups, and it is not
		/// part of equality.
		/// </summary>
		private int m_nProj;
		
		/***
        // <summary>
        /// Konstruktor.
        /// </summary>
        // <param name="decl">Das zu kapselnde Objekt vom Typ IAlarmExtensionDecl.</param>
        // <param name="nProj">Das zu verwendende Projekt.</param>
        */
		public ScriptModuleAlarmGeneratorData(IAlarmExtensionDecl decl, int nProj)
		{
			m_Decl = decl;
			m_nProj = nProj;
		}
		
		/***
        // <summary>
        /// Eine Liste von IScriptModuleSetAlarm-Interfaces.
        /// </summary>
        */
		public IList<IScriptModuleSetAlarm> set_alarms
		{
			get 
			{
				// Every alarm wrapper gets the same project index as this object.
				return SDH.CreatePythonListOfTpye<IScriptModuleSetAlarm>(
							Fun.Map(alarm => new ScriptModuleSetAlarm(alarm, m_nProj), m_Decl.SetAlarms)
							);
			}
		}

		#region object overrides

		//to identify objects
		/***
        // <summary>
        /// Überprüft, ob das aktuelle Object mit dem Übergabeparameter Objekt gleich ist.
        /// </summary>
        // <param name="other">Das Objekt mit dem Verglichen werden soll.</param>
        // <returns>Gibt true zurück, wenn die Objekte gleich sind ansonsten false.</returns>
        */
		public bool Equals(IScriptModuleAlarmGeneratorData other)
		{
			// Other implementations and null give false, and only m_Decl is compared.
			if (!(other is ScriptModuleAlarmGeneratorData))
				return false;
			return (((ScriptModuleAlarmGeneratorData)other).m_Decl.Equals(m_Decl));
		}

		#endregion
	}

	/***
    // <summary>
    /// Implementiert die Schnittstelle IScriptModuleSetAlarm.
    /// Kapselt die Klasse PELTELOR.ElreVia.ApplicationComposerAlarmGenerator.ISetAlarm.
    /// </summary>
    */
	public class ScriptModuleSetAlarm : IScriptModuleSetAlarm, IEquatable<IScriptModuleSetAlarm>
	{
		private ISetAlarm m_Alarm;
		/// <summary>
		/// The -1 initializer is always overwritten by the constructor.
		/// </summary>
		private int m_nProj = -1;
		
		/***
        // <summary>
        /// Konstruktor.
        /// </summary>
        // <param name="alarm">Das zu kapselnde Objekt vom Typ ISetAlarm.</param>
        // <param name="nProj">Das zu verwendende Projekt.</param>
        */
		public ScriptModuleSetAlarm(ISetAlarm alarm, int nProj)
		{
			m_Alarm = alarm;
			m_nProj = nProj;
		}

		/// <summary>
		/// Der Name des Alarms.
		/// </summary>
		public string alarm_id
		{
			get 
			{
				return m_Alarm.AlarmID;
			}
		}
		
		/// <summary>
		/// Die Funktionsaufruf-Flags, an denen dieser Alarm
		/// überprüft wird.
		/// </summary>
		public string module_call_flags
		{
			get 
			{
				return m_Alarm.ModuleCallFlags.ToString();
			}
		}
		
		/// <summary>
		/// Die Bezeichnung des Alarms.
        /// <p>
        /// Sie liefert den in der TextList eingetragenen
        /// Eintrag der Alarmbezeichnung.
        /// </p>
		/// </summary>
		public string message
		{
			get 
			{
				// Message is a text-list key, and its text is resolved against project m_nProj on
				// every read.
				return SDH.GetTextListEntry(m_nProj, m_Alarm.Message);
			}
		}
		
		/// <summary>
		/// Die Alarmklasse.
		/// </summary>
		public string alarm_class
		{
			get 
			{
				return m_Alarm.Class;
			}
		}
		
		/// <summary>
		/// Ein Latch-Eingang (2 vorhanden).
        /// Ist die Variable nicht gesetzt, wird ein leerer String
        /// zurückgegeben.
		/// </summary>
		public string latch_var_1
		{
			get 
			{
				// Unset latch, deactivation, pending-time and higher-priority inputs read as empty
				// strings.
				if (null == m_Alarm.LatchVar1)
					return string.Empty;
				return m_Alarm.LatchVar1;
			}
		}
		
		/// <summary>
		/// Ein Latch-Eingang (2 vorhanden).
        /// Ist die Variable nicht gesetzt, wird ein leerer String
        /// zurückgegeben.
		/// </summary>
		public string latch_var_2
		{
			get 
			{
				if (null == m_Alarm.LatchVar2)
					return string.Empty;
				return m_Alarm.LatchVar2;
			}
		}
		
		/// <summary>
		/// Der Variableneingang für die Deaktivierung
		/// </summary>
		public string deactivation
		{
			get 
			{
				if (null == m_Alarm.Deactivation)
					return string.Empty;
				return m_Alarm.Deactivation;
			}
		}

		/// <summary>
		/// Variableneingang für die Verzögerungszeit
		/// </summary>
		public string pending_time
		{
			get 
			{
				if (null == m_Alarm.PendingTime)
					return string.Empty;
				return m_Alarm.PendingTime;
			}
		}
		
		/// <summary>
		/// Die ID des höheren Alarms
		/// </summary>
		public string higher_prio_alarm_id
		{
			get 
			{
				if (null == m_Alarm.HigherPrioAlarmID)
					return string.Empty;
				return m_Alarm.HigherPrioAlarmID;
			}
		}
		
		/// <summary>
		/// Valid unter AlarmChange:
        /// Die zu prüfende Variable.
        /// <p>
        /// Valid unter AlarmCompare:
        /// Die zu prüfende Variable.
        /// </p>
        /// <p>
        /// Valid unter AlarmRange:
        /// Die zu prüfende Variable.
        /// </p>
		/// </summary>
		public string expression
		{
			get 
			{
				// Alarm kinds are tested in the order change, compare, range, and the first match
				// wins. Any other alarm kind gives an empty string here, as in the getters below.
				if (m_Alarm is ISetAlarmChange)
				{
					if (null == ((ISetAlarmChange)m_Alarm).Expression)
						return string.Empty;
					return ((ISetAlarmChange)m_Alarm).Expression;
				} else if (m_Alarm is ISetAlarmCompare)
				{
					if (null == ((ISetAlarmCompare)m_Alarm).Expression)
						return string.Empty;
					return ((ISetAlarmCompare)m_Alarm).Expression;
				} else if (m_Alarm is ISetAlarmRange)
				{
					if (null == ((ISetAlarmRange)m_Alarm).Expression)
						return string.Empty;
					return ((ISetAlarmRange)m_Alarm).Expression;
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Valid unter AlarmChange:
		/// String leer.
        /// <p>
        /// Valid unter AlarmCompare:
        /// Ein Vergleichsoperator.
        /// </p>
        /// <p>
        /// Valid unter AlarmRange:
		/// String leer.
        /// </p>
		/// </summary>
		public string comparer
		{
			get 
			{
				if (m_Alarm is ISetAlarmChange)
				{
					return string.Empty;
				} else if (m_Alarm is ISetAlarmCompare)
				{
					// Only compare alarms have an operator, returned via ToString.
					return ((ISetAlarmCompare)m_Alarm).Comparer.ToString();
				} else if (m_Alarm is ISetAlarmRange)
				{
					return string.Empty;
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Valid unter AlarmChange:
		/// String leer.
        /// <p>
        /// Valid unter AlarmCompare:
        /// Eine Variable deren Wert in der Vergleichsoperation ausgewertet
        /// wird.
        /// </p>
        /// Valid unter AlarmRange:
        /// Variable für die Untergrenze des Alarmbereichs.
        /// </p>
		/// </summary>
		public string limit_expression_1
		{
			get 
			{
				if (m_Alarm is ISetAlarmChange)
				{
					return string.Empty;
				} else if (m_Alarm is ISetAlarmCompare)
				{
					// limit_expression_1 holds the compared expression for compare alarms but the
					// low bound for range alarms.
					if (null == ((ISetAlarmCompare)m_Alarm).CompareExpression)
						return string.Empty;
					return ((ISetAlarmCompare)m_Alarm).CompareExpression;
				} else if (m_Alarm is ISetAlarmRange)
				{
					if (null == ((ISetAlarmRange)m_Alarm).AreaLow)
						return string.Empty;
					return ((ISetAlarmRange)m_Alarm).AreaLow;
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Valid unter AlarmChange:
		/// String leer.
        /// <p>
        /// Valid unter AlarmCompare:
        /// string leer.
        /// </p>
        /// Valid unter AlarmRange:
        /// Variable für die Obergrenze des Alarmbereichs.
        /// </p>
		/// </summary>
		public string limit_expression_2
		{
			get 
			{
				if (m_Alarm is ISetAlarmChange)
				{
					return string.Empty;
				} else if (m_Alarm is ISetAlarmCompare)
				{
					return string.Empty;
				} else if (m_Alarm is ISetAlarmRange)
				{
					if (null == ((ISetAlarmRange)m_Alarm).AreaHigh)
						return string.Empty;
					return ((ISetAlarmRange)m_Alarm).AreaHigh;
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Valid unter AlarmChange:
		/// Immer false.
        /// <p>
        /// Valid unter AlarmCompare:
		/// Immer false.
        /// </p>
        /// <p>
        /// Valid unter AlarmRange:
        /// Ist die Untergrenze Teil des Bereichs
        /// (Kleiner/Gleich oder einfach Kleiner),
        /// wird hier <i>true</i> zurückgegeben.
        /// </p>
		/// </summary>
		public bool include_limit_1
		{
			get 
			{
				if (m_Alarm is ISetAlarmChange)
				{
					return false;
				} else if (m_Alarm is ISetAlarmCompare)
				{
					return false;
				} else if (m_Alarm is ISetAlarmRange)
				{
					// This is set only for range alarms. Change, compare and other alarms report
					// false for include_limit_1, include_limit_2 and inside_range.
					return ((ISetAlarmRange)m_Alarm).LowIncludeBorder;
				}
				return false;
			}
		}
		
		/// <summary>
		/// Valid unter AlarmChange:
		/// Immer false.
        /// <p>
        /// Valid unter AlarmCompare:
		/// Immer false.
        /// </p>
        /// <p>
        /// Valid unter AlarmRange:
        /// Ist die Obergrenze Teil des Bereichs
        /// (Größer/Gleich oder einfach Größer),
        /// wird hier <i>true</i> zurückgegeben.
        /// </p>
		/// </summary>
		public bool include_limit_2
		{
			get 
			{
				if (m_Alarm is ISetAlarmChange)
				{
					return false;
				} else if (m_Alarm is ISetAlarmCompare)
				{
					return false;
				} else if (m_Alarm is ISetAlarmRange)
				{
					return ((ISetAlarmRange)m_Alarm).HighIncludeBorder;
				}
				return false;
			}
		}
		
		/// <summary>
		/// Valid unter AlarmChange:
		/// Immer false.
        /// <p>
        /// Valid unter AlarmCompare:
		/// Immer false.
        /// </p>
        /// <p>
        /// Valid unter AlarmRange:
        /// Wenn Alarmbereich <i>true</i> soll hier <i>true</i>
        /// zurückgegeben werden
        /// </p>
		/// </summary>
		public bool inside_range
		{
			get 
			{
				if (m_Alarm is ISetAlarmChange)
				{
					return false;
				} else if (m_Alarm is ISetAlarmCompare)
				{
					return false;
				} else if (m_Alarm is ISetAlarmRange)
				{
					return ((ISetAlarmRange)m_Alarm).InsideRange;
				}
				return false;
			}
		}
		
		/// <summary>
		/// Valid unter AlarmChange:
		/// Immer 0.0.
        /// <p>
        /// Valid unter AlarmCompare:
		/// Der Wert der zuweisbaren Hysterese.
        /// </p>
        /// <p>
        /// Valid unter AlarmRange:
        /// Der Wert der zuweisbaren Hysterese.
        /// </p>
		/// </summary>
		public double hysteresis
		{
			get 
			{
				if (m_Alarm is ISetAlarmChange)
				{
					// Change alarms and unknown kinds report 0.0, while compare and range alarms
					// report their own hysteresis.
					return 0.0;
				} else if (m_Alarm is ISetAlarmCompare)
				{
					return ((ISetAlarmCompare)m_Alarm).Hysteresis;
				} else if (m_Alarm is ISetAlarmRange)
				{
					return ((ISetAlarmRange)m_Alarm).Hysteresis;
				}
				return 0.0;
			}
		}

		#region object overrides

		//to identify objects
		/***
        // <summary>
        /// Überprüft, ob das aktuelle Object mit dem Übergabeparameter Objekt gleich ist.
        /// </summary>
        // <param name="other">Das Objekt mit dem Verglichen werden soll.</param>
        // <returns>Gibt true zurück, wenn die Objekte gleich sind ansonsten false.</returns>
        */
		public bool Equals(IScriptModuleSetAlarm other)
		{
			// Equality uses only the wrapped alarm, not the project index.
			if (!(other is ScriptModuleSetAlarm))
				return false;
			return (((ScriptModuleSetAlarm)other).m_Alarm.Equals(m_Alarm));
		}

		#endregion
	}
}
