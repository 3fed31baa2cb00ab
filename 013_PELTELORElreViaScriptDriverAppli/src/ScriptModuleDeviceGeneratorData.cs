using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ScriptDriverApplicationComposer
{
	/***
    // <summary>
    /// Implementiert die Schnittstelle IScriptModuleDeviceGeneratorData.
    /// Kapselt die Klasse PELTELOR.ElreVia.Composer.IDevGenDecl.
    /// </summary>
    */
	public class ScriptModuleDeviceGeneratorData : IScriptModuleDeviceGeneratorData, IEquatable<IScriptModuleDeviceGeneratorData>
	{
		/// <summary>
		/// Every getter reads this on each call, so results reflect the declaration at read time,
		/// not at construction.
		/// </summary>
		private IDevGenDecl m_Decl;
		
		/***
        // <summary>
        /// Konstruktor.
        /// </summary>
        // <param name="decl">Das zu kapselnde Objekt vom Typ IDevGenDecl.</param>
        */
		public ScriptModuleDeviceGeneratorData(IDevGenDecl decl)
		{
			m_Decl = decl;
		}
	
		/***
        // <summary>
        /// Eine Liste aller generierten angehängten Devices.
        /// </summary>
        */
		public IList<IScriptModuleGeneratedDevice> generated_devices
		{
			get
			{
				// The lambda creates a new wrapper per declaration, so wrappers from separate
				// reads are distinct objects and must be compared with Equals, not by identity.
				return SDH.CreatePythonListOfTpye<IScriptModuleGeneratedDevice>(
							Fun.Map(decl => new ScriptModuleGeneratedDevice(decl), m_Decl.GeneratedDevices)
							);
			}
		}
		/***
        // <summary>
        /// Eine Liste aller I/O-Deklarationen.
        /// </summary>
        */
		public IList<IScriptModuleGeneratedIO> generated_ios
		{
			get 
			{
				// As with generated_devices, each read builds new I/O wrappers.
				return SDH.CreatePythonListOfTpye<IScriptModuleGeneratedIO>(
							Fun.Map(decl => new ScriptModuleGeneratedIO(decl), m_Decl.GeneratedIOs)
							);
			}
		}
		/***
        // <summary>
        /// Eine Liste der generierten Applikationsobjektreferenzen.
        /// </summary>
        */
		public IList<IScriptModuleGeneratedInstRef> generated_inst_refs
		{
			get 
			{
				// As with generated_devices, each read builds new instance-reference wrappers.
				return SDH.CreatePythonListOfTpye<IScriptModuleGeneratedInstRef>(
							Fun.Map(decl => new ScriptModuleGeneratedInstRef(decl), m_Decl.GeneratedInstRefs)
							);
			}
		}

		/***
        // <summary>
        /// Eine Liste von generierten Parametern.
        /// </summary>
        */
		public IList<IScriptModuleGeneratedDeviceParameter> generated_device_parameters
		{
			get 
			{
				// Flattens the keyed parameter groups into one list, and each parameter carries
				// the key it was filed under as its target_id. For example, key "A" with two
				// parameters and key "B" with one give three entries, the first two with target_id
				// "A". Order follows the key enumeration of the dictionary.
				List<IScriptModuleGeneratedDeviceParameter> liste = new List<IScriptModuleGeneratedDeviceParameter>();
				// An empty dictionary yields an empty list.
				foreach(string stKey in m_Decl.GeneratedParameters.Keys)
				{
					// AddRange enumerates the mapped sequence before the loop moves on, so each
					// wrapper gets the key of the current iteration.
					liste.AddRange(Fun.Map(decl => 
					                       	new ScriptModuleGeneratedDeviceParameter(decl, stKey), 
					                       		m_Decl.GeneratedParameters[stKey] ));
				}
				return SDH.CreatePythonListOfTpye(liste);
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
		public bool Equals(IScriptModuleDeviceGeneratorData other)
		{
			// Only wrappers of this class can be equal, so any other implementation, including
			// null, gives false.
			if (!(other is ScriptModuleDeviceGeneratorData))
				return false;
			// Only this typed overload compares wrapped declarations. object.Equals and
			// GetHashCode stay inherited.
			return (((ScriptModuleDeviceGeneratorData)other).m_Decl.Equals(m_Decl));
		}

		#endregion
	}
	
	/***
    // <summary>
    /// Implementiert die Schnittstelle IScriptModuleGeneratedDevice.
    /// Kapselt die Klasse PELTELOR.ElreVia.Composer.IGenDevDeviceDecl.
    /// </summary>
    */
	public class ScriptModuleGeneratedDevice : IScriptModuleGeneratedDevice, IEquatable<IScriptModuleGeneratedDevice>
	{
		private IGenDevDeviceDecl m_Decl;
		
		/***
        // <summary>
        /// Konstruktor.
        /// </summary>
        // <param name="decl">Das zu kapselnde Objekt vom Typ IGenDevDeviceDecl.</param>
        */
		public ScriptModuleGeneratedDevice(IGenDevDeviceDecl decl)
		{
			m_Decl = decl;
		}

		/***
        // <summary>
        /// Gibt die LORVARA-ProjectID des anzuhängenden Devices zurück.
        /// </summary>
        */
		public string device_id
		{
			get 
			{
				return m_Decl.DeviceID;
			}
		}
		
		/***
        // <summary>
        /// Die LORVARA-DeviceID des gewünschten Eltern-Devices ist hier verfügbar.
        /// </summary>
        */
		public string parent_device_id
		{
			get 
			{
				// A null parent id comes back as an empty string, so scripts can test it without a
				// None check.
				if (null == m_Decl.ParentDeviceID)
					return string.Empty;
				return m_Decl.ParentDeviceID;
			}
		}
		
		/***
        // <summary>
        /// Wenn es sich um ein Wildcard-Device handelt,
        /// kann hier der Wildcard-Typ abgefragt werden.
        /// <p><see cref="PELTELOR.ElreVia.Composer.IGenDevWildcardDecl.WildcardTypes"/></p>
        /// </summary>
        */
		public string wildcard_type
		{
			get 
			{
				// Only wildcard declarations carry a type, returned via ToString. Other
				// declarations give an empty string.
				if (m_Decl is IGenDevWildcardDecl)
					return ((IGenDevWildcardDecl)m_Decl).WildcardType.ToString();
				return string.Empty;
			}
		}
		
		/***
        // <summary>
        /// Wenn es sich um ein Wildcard-Device handelt,
        /// kann hier die Beschreibung abgefragt werden.
        /// </summary>
        */
		public string wildcard_description
		{
			get 
			{
				if (m_Decl is IGenDevWildcardDecl)
					return ((IGenDevWildcardDecl)m_Decl).Description.ToString();
				return string.Empty;
			}
		}
		
		/***
        // <summary>
        /// Wenn es sich um ein Wildcard-Device handelt,
        /// kann hier die maximale Anzahl
        /// beschrieben sein. Andernfalls ist dieser Wert 0.
        /// </summary>
        */
		public int flexible_wildcard_maximum
		{
			get 
			{
				// Only flexible wildcard declarations carry a maximum. Every other declaration
				// reports 0.
				if (m_Decl is IGenDevFlexiWildcardDecl)
					return ((IGenDevFlexiWildcardDecl)m_Decl).MaxDevices;
				return 0;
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
		public bool Equals(IScriptModuleGeneratedDevice other)
		{
			if (!(other is ScriptModuleGeneratedDevice))
				return false;
			return (((ScriptModuleGeneratedDevice)other).m_Decl.Equals(m_Decl));
		}

		#endregion
	}

	/***
    // <summary>
    /// Implementiert die Schnittstelle IScriptModuleGeneratedIO.
    /// Kapselt die Klasse PELTELOR.ElreVia.Composer.IGenDevIODecl.
    /// </summary>
    */
	public class ScriptModuleGeneratedIO : IScriptModuleGeneratedIO, IEquatable<IScriptModuleGeneratedIO>
	{
		private IGenDevIODecl m_Decl;
		
		/***
        // <summary>
        /// Konstruktor.
        /// </summary>
        // <param name="decl">Das zu kapselnde Objekt vom Typ IGenDevIODecl.</param>
        */
		public ScriptModuleGeneratedIO(IGenDevIODecl decl)
		{
			m_Decl = decl;
		}

		/***
        // <summary>
        /// ID der zu diesem I/O-Modul gehörenden LORVARA-I\O gibt es hier.
        /// </summary>
        */
		public string io_id
		{
			get 
			{
				return m_Decl.IOID;
			}
		}
		
		/***
        // <summary>
        /// Der Eltern-LORVARA-I\O gibt es hier.
        /// </summary>
        */
		public string parent_id
		{
			get 
			{
				// A null parent id reads as an empty string.
				if (null == m_Decl.ParentID)
					return string.Empty;
				return m_Decl.ParentID;
			}
		}
		
		/***
        // <summary>
        /// Handelt es sich hier um einen I\O-Demand,
        /// ist eine Beschreibung möglich.
        /// </summary>
        */
		public string demanded_description
		{
			get 
			{
				// Non-demand I/Os give an empty description.
				if (m_Decl is IGenDevIODemandDecl)
					return ((IGenDevIODemandDecl)m_Decl).Desc;
				return string.Empty;
			}
		}
		
		/***
        // <summary>
        /// Handelt es sich hier um einen I\O-Demand,
        /// gibt es hier eine Liste von Eigenschaften,
        /// die der geforderte I\O erfüllen muss.
        /// </summary>
        */
		public IList<string> demanded_properties
		{
			get 
			{
				// This always returns a list, empty for non-demand I/Os, so scripts can iterate
				// without a None check.
				if (m_Decl is IGenDevIODemandDecl)
					return SDH.CreatePythonListOfTpye<string>(((IGenDevIODemandDecl)m_Decl).Properties);
				return SDH.CreatePythonListOfTpye<string>(new List<string>());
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
		public bool Equals(IScriptModuleGeneratedIO other)
		{
			if (!(other is ScriptModuleGeneratedIO))
				return false;
			return (((ScriptModuleGeneratedIO)other).m_Decl.Equals(m_Decl));
		}
		
		#endregion
	}
	
	/***
    // <summary>
    /// Implementiert die Schnittstelle IScriptModuleGeneratedInstRef.
    /// Kapselt die Klasse PELTELOR.ElreVia.Composer.IGenDevInstRefDecl.
    /// </summary>
    */
	public class ScriptModuleGeneratedInstRef : IScriptModuleGeneratedInstRef, IEquatable<IScriptModuleGeneratedInstRef>
	{
		private IGenDevInstRefDecl m_Decl;
		
		/***
        // <summary>
        /// Konstruktor.
        /// </summary>
        // <param name="decl">Das zu kapselnde Objekt vom Typ IGenDevInstRefDecl.</param>
        */
		public ScriptModuleGeneratedInstRef(IGenDevInstRefDecl decl)
		{
			m_Decl = decl;
		}

		/***
        // <summary>
        /// ID der zu diesem Praxisobjekt gehörenden LORVARA gibt es hier.
        /// </summary>
        */
		public string inst_ref_id
		{
			get 
			{
				return m_Decl.InstRefID;
			}
		}
		
		/***
        // <summary>
        /// Der Eltern-LORVARA-I\O gibt es hier.
        /// </summary>
        */
		public string parent_id
		{
			get 
			{
				// A null parent id reads as an empty string.
				if (null == m_Decl.ParentID)
					return string.Empty;
				return m_Decl.ParentID;
			}
		}
		
		/// <summary>
		/// Wenn der demand für einen Wert ist,
		/// kann hier eine Beschreibung abgerufen werden.
        /// <p>Factory Wert</p>
		/// </summary>
		public string demanded_description
		{
			get 
			{
				// Non-demand references give an empty description.
				if (m_Decl is IGenDevInstRefDemandDecl)
					return ((IGenDevInstRefDemandDecl)m_Decl).Desc;
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Wenn der demand für einen Wert ist,
		/// kann hier eine Propertyliste abgerufen werden.
        /// <p>Factory Wert</p>
		/// </summary>
		public IList<string> demanded_properties
		{
			get 
			{
				// This always returns a list, empty for non-demand references.
				if (m_Decl is IGenDevInstRefDemandDecl)
					return SDH.CreatePythonListOfTpye<string>(((IGenDevInstRefDemandDecl)m_Decl).Properties);
				return SDH.CreatePythonListOfTpye<string>(new List<string>());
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
		public bool Equals(IScriptModuleGeneratedInstRef other)
		{
			if (!(other is ScriptModuleGeneratedInstRef))
				return false;
			return (((ScriptModuleGeneratedInstRef)other).m_Decl.Equals(m_Decl));
		}

		#endregion
	}

	/***
    // <summary>
    /// Implementiert die Schnittstelle IScriptModuleGeneratedDeviceParameter.
    /// Kapselt die Klasse PELTELOR.ElreVia.Composer.IGenDevParameterDecl.
    /// </summary>
    */
	public class ScriptModuleGeneratedDeviceParameter : IScriptModuleGeneratedDeviceParameter, IEquatable<IScriptModuleGeneratedDeviceParameter>
	{
		private IGenDevParameterDecl m_Decl;
		/// <summary>
		/// The dictionary key from generated_device_parameters, which is not part of equality.
		/// </summary>
		private string m_TargetID;
		
		/***
        // <summary>
        /// Konstruktor.
        /// </summary>
        // <param name="decl">Das zu kapselnde Objekt vom Typ IGenDevParameterDecl.</param>
        // <param name="targetId">Das gewünschte Ziel-Device.</param>
        */
		public ScriptModuleGeneratedDeviceParameter(IGenDevParameterDecl decl, string targetId)
		{
			m_Decl = decl;
			m_TargetID = targetId;
		}

		/// <summary>
		/// Die LORVARA-ID des Parameterobjekts.
		/// </summary>
		public string internal_id
		{
			get 
			{
				return m_Decl.ID;
			}
		}
		
		/// <summary>
		/// Die ID des Parameters, der mit diesem
		/// Parameterobjekt verlinkt ist.
		/// </summary>
		public string connected_parameter_id
		{
			get 
			{
				return m_Decl.ParameterID.ToString();
			}
		}
		
		/// <summary>
		/// Die ID des Connectors, der mit diesem
		/// Parameterobjekt verlinkt ist.
		/// </summary>
		public string connected_connector_id
		{
			get 
			{
				// A missing connector reads as an empty string.
				if (null == m_Decl.ConnectorID)
					return string.Empty;
				return m_Decl.ConnectorID.ToString();
			}
		}
		
		/// <summary>
		/// Der Element-Pfad des Devices, bei dem
		/// dieser Parameter gesetzt werden soll.
		/// </summary>
		public string connected_element_path
		{
			get 
			{
				return m_Decl.ElemPath;
			}
		}
		
		/***
        // <summary>
        /// Handelt es sich hier um einen AddParameter-Parameter,
        /// so ist hier der Parametername zu finden.
        /// </summary>
        */
		public string add_parameter_name
		{
			get 
			{
				// This is empty unless the declaration is an AddParameter declaration, and
				// add_parameter_type follows the same rule.
				if (m_Decl is IGenDevAddParameterDecl)
					return ((IGenDevAddParameterDecl)m_Decl).ParameterName;
				return string.Empty;
			}
		}
		
		/***
        // <summary>
        /// Handelt es sich hier um einen AddParameter-Parameter,
        /// so ist hier der Parametertyp zu finden.
        /// </summary>
        */
		public string add_parameter_type
		{
			get 
			{
				if (m_Decl is IGenDevAddParameterDecl)
					return ((IGenDevAddParameterDecl)m_Decl).ParameterType;
				return string.Empty;
			}
		}
		
		/***
        // <summary>
        /// Handelt es sich hier um einen SetParameter-Parameter,
        /// so ist hier der Wert zu finden.
        /// </summary>
        */
		public string set_parameter_value
		{
			get 
			{
				// This is empty unless the declaration is a SetParameter declaration.
				if (m_Decl is IGenDevSetParameterDecl)
					return ((IGenDevSetParameterDecl)m_Decl).Value;
				return string.Empty;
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
		public bool Equals(IScriptModuleGeneratedDeviceParameter other)
		{
			if (!(other is ScriptModuleGeneratedDeviceParameter))
				return false;
			// Only the wrapped declaration is compared, so wrappers of one declaration under
			// different target ids compare equal.
			return (((ScriptModuleGeneratedDeviceParameter)other).m_Decl.Equals(m_Decl));
		}

		#endregion

		/// <summary>
		/// Die ID des Ziel-IO-Demands, auf dem die Aktion durchgeführt werden soll.
		/// </summary>
		public string target_id 
		{
			get { return m_TargetID; }
		}
	}
}
