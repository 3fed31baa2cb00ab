using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	/// <summary>
	/// Verschiedene Utility Funktionen
	/// </summary>
	public class CANHelper
	{
		/// <summary>
		/// Optimiert die Anzahl zu übertragender Parameter im Konfigurationsrahmen.
		/// </summary>
		/// <param name="deviceToModify">
		/// Das Gerät, dessen Konfiguration auf Downloadparameter hin analysiert und optimiert werden soll.
		/// </param>
		public static void OptimizeConfig(IDeviceObject deviceToModify)
		{
			IConverterFromIEC converterFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
			bool bStaticConfigOptimize = true;
			// Precondition: the device has a REMOTE_DEVICE slave connector. Without one,
			// connectorToUse is null and the next line throws.
			IConnector connectorToUse = GetRemoteDeviceConnector(deviceToModify);
			IParameter4 parameter = connectorToUse.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_SUPPORTEDFUNCTIONS) as IParameter4;
			if (parameter != null)
			{
				// The Download flag is read before it is cleared. The static block below runs only
				// when supported functions were still marked for download on entry, so a second
				// call on the same device skips that block.
				if (parameter.Download == false)
					bStaticConfigOptimize = false;
				parameter.SetDownload(false);
			}
			parameter = connectorToUse.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_SDOTIMEOUT) as IParameter4;
			object constant;
			TypeClass outputTypeClass;
			if (parameter != null)
			{
				try
				{
					converterFromIEC.GetLiteralValue(parameter.Value, out constant, out outputTypeClass);
					uint sdotimeout = System.Convert.ToUInt32(constant);
					// Only a timeout of exactly 1000000 is left out of the download, and any other
					// value is sent. A value that does not parse keeps whatever flag it had,
					// because the exception is swallowed.
					if (sdotimeout == 1000000)
						parameter.SetDownload(false);
					else
						parameter.SetDownload(true);
				}
				catch {}
			}
			// infos from device supported functions must be sent
			if (bStaticConfigOptimize == true)
			{
				parameter = connectorToUse.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_DEVICETYPE) as IParameter4;
				if (parameter != null)
					parameter.SetDownload(false);
				parameter = connectorToUse.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NROFRXPDO) as IParameter4;
				if (parameter != null)
					parameter.SetDownload(false);
				int nIndex = 0;
				// Heartbeat consumer parameters sit 0x10 apart, so index 2 is HEARTBEATCONSUMER1 +
				// 0x20. The walk stops at the first missing ID, so entries after a gap keep their
				// download flag.
				parameter = connectorToUse.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + nIndex * 0x10) as IParameter4;
				while (parameter != null)
				{
					parameter.SetDownload(false);
					nIndex++;
					parameter = connectorToUse.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + nIndex * 0x10) as IParameter4;
				}
				// Parameters 7 to 10 are removed from the set, not just excluded from the
				// download, so they are gone afterwards.
				for (long id = 7; id <= 10; id++)
				{
					if (connectorToUse.HostParameterSet.Contains(id))
						connectorToUse.HostParameterSet.RemoveParameter(id);
				}
				parameter = connectorToUse.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_SYNC) as IParameter4;
				if (parameter != null)
					parameter.SetDownload(false);
				parameter = connectorToUse.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_SYNCWINDOWLENGTH) as IParameter4;
				if (parameter != null)
					parameter.SetDownload(false);
				parameter = connectorToUse.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_EMCYINHIBITTIME) as IParameter4;
				if (parameter != null)
					parameter.SetDownload(false);
			}
		}

		/// <summary>
		/// Prüft die Gültigkeit der angegebenen Belegung bezüglich der über "stDatatype" angegebenen Datentype.
		/// </summary>
		/// <param name="stDatatype">
		/// Datentype der Fremdsoftware (nur CANopen-Basisdatentypen und -Arrays von Ihnen),
		/// z.B. "INT" oder "ARRAY [ 0, 5 ] OF INT".
		/// </param>
		/// <param name="stValues">
		/// Menge der angegebenen Werte, z.B. "0, 0, 64, 120, -32, 0".
		/// </param>
		/// <returns>
		/// <c>true</c>, falls die Belegung zulässig ist bzw. keine Überprüfung möglich ist.
		/// <c>false</c> wird zurückgegeben, falls z.B. die Menge der Werte nicht gültig bezüglich "stDatatype" ist
		/// oder die Werte in keine Beziehung zum Wertebereich von "stDatatype" stehen.
		/// </returns>
		public static bool CheckValues(string stDatatype, string stValues)
		{
			try
			{
				// Upper-casing first turns both "0x1f" and "0X1F" into the IEC form "16#1F".
				stValues = stValues.ToUpperInvariant().Replace("0X", "16#");

				IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stDatatype, false, false, false, false);
				IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
				ICompiledType declType = parser.ParseTypeDeclaration();

				int nTypeSize = declType.Size(null);
				int nBaseTypeSize = declType.BaseType.Size(null);

				// Beachte:
				// Bei Bit-Datentypen (BOOL, Limit ist nBaseTypeSize == 1) kann z.B. keine Wiederholung (z.B. !3#FF)
				// angegeben werden. Abfrage nicht notwendig, da nTypeSize/nBaseTypeSize immer gleich 1 ist,
				// Bit-Typed sind die einzigen Datentypen, wo size/baseTypeSize < 1 ist.

				IToken token;
				bool bOverflow;
				Operator op;
				bool bBCDError;
				ulong dwValue;
				double rValue;
				int nValueStringCount = 0;

				// Prüfung durchführen
				string stValueIEC = declType.BaseType + "#" + stValues.Replace(" ", "").Replace(",", "," + declType.BaseType + "#");
				scanner.Initialize(stValueIEC);
				scanner.GetNext(out token);
				do
				{
					if (token.Type == TokenType.Integer)
					{
						// Mit scanner.GetInteger kann festgestellt werden, ob alle
						// Zeichen des Literals gelesen wurden (decoded==true).
						// Falls "16#" als Basistyp bzw. Typprefix angegeben ist,
						// ist Abfrage nicht notwendig, bei allen Basisdatentypen
						// können auch reelle Zahlen wie 1.0 angegeben werden!
						scanner.GetInteger(token, out dwValue, out bOverflow, out op, out bBCDError);
						// Only a BCD error rejects an integer literal here.
						if (bBCDError == true)
							return false;
					}
					if (token.Type == TokenType.BinLit)
					{
						scanner.GetBoolean(token);
					}
					// A real literal is accepted only when the element type is REAL or LREAL. For
					// any other base type the check fails.
					if (token.Type == TokenType.RealLiteral)
					{
						// real/lreal
						if ((declType.BaseType.Class == TypeClass.Real) || (declType.BaseType.Class == TypeClass.LReal))
						{
							scanner.GetReal(token, out rValue, out op, out bBCDError);
							if (bBCDError == true)
								return false;
						}
						else
							return false;	// falscher Basistyp
					}
					if (token.Type == TokenType.DatatypeLiteral)
					{
						// falscher Basistyp, z.B. ANYBIT#1233
						return false;
					}

					if (token.Type != TokenType.LSQBracket && token.Type != TokenType.Comma)
						nValueStringCount++;
					// Every token other than '[' and ',' counts against the element limit nTypeSize /
					// nBaseTypeSize. An array of six INT elements gives a limit of 6, and a scalar
					// gives 1.
					if (nValueStringCount > nTypeSize / nBaseTypeSize)
						return false;

					scanner.GetNext(out token);
				} while (token.Type != TokenType.EOT);
				return true;
			}
			catch {}

			// Any exception, from parsing the type declaration to the size division, ends in false
			// as well.
			return false;
		}

		/// <summary>
		/// Prüft die Gültigkeit der angegebenen Belegung bezüglich der über "stDatatype" angegebenen Datentype.
		/// </summary>
		/// <param name="stDatatype">
		/// Datentype der Fremdsoftware (nur CANopen-Basisdatentypen und -Arrays von Ihnen),
		/// z.B. "INT" oder "ARRAY [ 0, 5 ] OF INT".
		/// </param>
		/// <param name="byLength">
		/// Länge des Datentyps (benutzt für die Überprüfung des Wertebereichs).
		/// </param>
		/// <param name="stValues">
		/// Menge der angegebenen Werte, z.B. "0, 0, 64, 120, -32, 0".
		/// </param>
		/// <returns>
		/// <c>true</c>, falls die Belegung zulässig ist bzw. keine Überprüfung möglich ist.
		/// <c>false</c> wird zurückgegeben, falls z.B. die Menge der Werte nicht gültig bezüglich "stDatatype" ist
		/// oder die Werte in keine Beziehung zum Wertebereich von "stDatatype" stehen.
		/// </returns>
		public static bool CheckValues(byte byLength, string stDatatype, string stValues)
		{
			IConverterFromIEC converterFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
			stValues = stValues.ToUpperInvariant().Replace("0X", "16#");

			TypeClass outputTypeClass;
			// Types starting with ARRAY skip the literal check. All others must pass
			// CheckValues(stDatatype, stValues) before the range test.
			object value;

			// [!] String (Visible String), die als ARRAY definiert sind, sind erlaubt
			if (stDatatype.ToUpper().StartsWith("ARRAY") || CheckValues(stDatatype, stValues))
			{
				// The SDO object is used here only to classify stDatatype. REAL values are
				// accepted without a range check.
				SDO sdoEntry = new SDO();
				sdoEntry.sDataType = stDatatype;

				// real
				if (sdoEntry.eDataType == TypeClass.Real)
					return true;

				// Zahlenwerte
				try
				{
					long smaxval;
					long sminval;

					bool bSigned = false;
					bSigned = sdoEntry.IsSignedType;
					converterFromIEC.GetInteger(stValues, out value, out outputTypeClass);

					if (bSigned == true)
					{
						// The signed range for byLength bits is -2^(byLength-1) to 2^(byLength-1)
						// - 1. For example, 8 gives -128 to 127 and 16 gives -32768 to 32767.
						smaxval = (long)(Math.Pow(2, byLength)/2) - 1;
						sminval = (long)(Math.Pow(2, byLength)/2)*-1;
						// Convert.ToInt32 throws for a value outside Int32, and the catch turns
						// that into false.
						int valint = Convert.ToInt32(value);
						// Wertebereichsüberwachung für Wert stValues (entspr. stDatatype)
						if (valint < sminval || valint > smaxval)
							return false;
						else
							return true;
					}
					else
					{
						// The unsigned range is 0 to 2^byLength - 1, for example 0 to 255 for 8
						// and 0 to 4294967295 for 32. A negative value makes Convert.ToUInt32
						// throw, which yields false.
						smaxval = (long)Math.Pow(2, byLength) - 1;
						sminval = 0;
						uint valint = Convert.ToUInt32(value);

						// Wertebereichsüberwachung für Wert stValues (entspr. stDatatype)
						if (valint < sminval || valint > smaxval)
							return false;
						else
							return true;
					}
				}
				catch
				{ 
					return false;
				}

			}
			else
				return false;
		}

		/// <summary>
		/// Ermittelt die Einstellungen im Parametersatz des CAN-Managers,
		/// welche die SYNC Funktionalität betreffen. Ist der Knoten kein Manager oder
		/// existiert der Parametersatz nicht, oder sind in ihm die SYNC-Parameter nicht enthalten,
		/// so werden sowohl die rückgegeben Werte bSyncEnable,
		/// uiSyncCobID uiSyncCycleTime bSuppress1006 uiSyncWindowLength auf Null gesetzt.
		/// </summary>
		/// 
		/// <param name="manager">
		/// Der Knoten des CAN-Managers, dessen Parametersatz abgefragt werden soll, oder
		/// der Knoten eines beliebigen Slaves in diesem Geräte, wenn der Slave über ein
		/// explicit Device Verfügen sollte.
		/// </param>
		/// 
		/// <param name="bSyncEnable">
		/// Rückgabewert: <c>true</c>, wenn Synchronization enabled ist.
		/// </param>
		/// 
		/// <param name="uiSyncCobID">
		/// Rückgabewert: Synchronization <c>COB-ID</c>.
		/// </param>
		/// 
		/// <param name="uiSyncCycleTime">
		/// Rückgabewert: Synchronization <c>CycleTime Period</c>.
		/// </param>
		/// 
		/// <param name="bSuppress1006h">
		/// Rückgabewert: <c>true</c>, wenn CANManager den Objekt <c>1006h Communication Cycle Period</c> unterdrücken soll.
		/// </param>
		/// 
		/// <param name="uiSyncWindowLength">
		/// Rückgabewert: Synchronization <c>Window Length</c>.
		/// </param>
		public static void GetCANManagerSyncParameters(IDeviceObject manager, out bool bSyncEnable, out uint uiSyncCobID, out uint uiSyncCycleTime, out bool bSuppress1006h, out uint uiSyncWindowLength)
		{
			// All outputs are set before any lookup, so every exit returns defined values,
			// including a null manager or a swallowed exception. Values read before an exception
			// are kept.
			bSyncEnable		= false;
			uiSyncCobID		= 0x0;
			uiSyncCycleTime	= 0x0;
			bSuppress1006h  = false;
			uiSyncWindowLength = 0x0;

			if (manager == null) return;

			try
			{
				// With no CAN slave connector, connector is null, the Contains call throws, and
				// the values set so far are returned.
				IConnector connector = GetCANManagerConnector(manager);
				if (connector.HostParameterSet.Contains(CANConstants.CAN_SUPPRESS1006H))
				{
					IParameter parameter = connector.HostParameterSet.GetParameter(CANConstants.CAN_SUPPRESS1006H);
					// A value that does not parse still sets the output, because TryParse writes
					// false or 0 on failure. The same holds for the reads below.
					if (!string.IsNullOrEmpty(parameter.Value)) bool.TryParse(parameter.Value, out bSuppress1006h);
				}
				if (connector.HostParameterSet.Contains(CANConstants.CAN_SYNCENABLE))
				{
					IParameter parameter = connector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLE);
					if (!string.IsNullOrEmpty(parameter.Value)) bool.TryParse(parameter.Value, out bSyncEnable);
				}
				// The consumer flag is consulted only when the producer flag is missing, empty or
				// false, so either one enables sync.
				if (!bSyncEnable && connector.HostParameterSet.Contains(CANConstants.CAN_SYNCENABLECONSUMER))
				{
					IParameter parameter = connector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLECONSUMER);
					if (!string.IsNullOrEmpty(parameter.Value)) bool.TryParse(parameter.Value, out bSyncEnable);
				}
				if (connector.HostParameterSet.Contains(CANConstants.CAN_SYNCCOBID))
				{
					IParameter parameter = connector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCCOBID);
					if (!string.IsNullOrEmpty(parameter.Value)) uint.TryParse(parameter.Value, out uiSyncCobID);
				}
				if (connector.HostParameterSet.Contains(CANConstants.CAN_SYNCPERIOD))
				{
					IParameter parameter = connector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCPERIOD);
					// Cycle time and window length are taken only from read-write parameters. A
					// read-only one leaves the output at 0.
					if ((parameter.GetAccessRight(false) == AccessRight.ReadWrite)
                        && !string.IsNullOrEmpty(parameter.Value))
                        uint.TryParse(parameter.Value, out uiSyncCycleTime);
				}
				if (connector.HostParameterSet.Contains(CANConstants.CAN_SYNCWINDOWLENGTH))
				{
					IParameter parameter = connector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCWINDOWLENGTH);
					if ((parameter.GetAccessRight(false) == AccessRight.ReadWrite)
						&& !string.IsNullOrEmpty(parameter.Value))
						uint.TryParse(parameter.Value, out uiSyncWindowLength);
				}
			}
			catch
			{	
			}
		}


		/// <summary>
		/// Überprüft die Eigenschaften des CAN-Slave-Gerätes in einem Geräteeintrag.
		/// </summary>
		/// <param name="mos">
		/// Der zu prüfende Geräteeintrag
		/// </param>
		/// <param name="bIsType">
		/// wird nur gesetzt, falls mos als Gerät bezeichnet wurde, d.h. bei Return-Wert <c>true</c>.
		/// </param>
		/// <param name="iType">
		/// Der zu vergleichende Gerätetyp.
		/// </param>
		/// <returns>
		/// <c>true</c>, falls mos als CAN-Slave-Node markiert und der Eintrag ein Gerät ist.
		/// </returns>
		public static bool CheckDeviceProperties(IMetaObjectStub mos, ref bool bIsType, int iType)
		{
			// The first device property with an identification, or the first explicit connector
			// property, decides. The method then returns true even when the type differs, and
			// bIsType carries the type match.
			bIsType = false;
			foreach (IObjectProperty objProp in mos.Properties)
			{
				if ((objProp is IDeviceProperty) && ((objProp as IDeviceProperty).DeviceIdentification != null))
				{
					bIsType = (objProp as IDeviceProperty).DeviceIdentification.Type == iType;
					return true;
				}
				else if (objProp is IExplicitConProperty)
				{
					bIsType = (objProp as IExplicitConProperty).ModuleType == iType;
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Erstellt einen Identifier, welcher den IEC-Anforderungen entspricht.
		/// Aus allen Zeichen, die unzulässig sind, wird ein <c>'_'</c>
		/// </summary>
		/// <param name="stBase">
		/// Der Bezeichner (Name), aus dem der Identifier erstellt werden soll.
		/// </param>
		/// <returns>
		/// Ein (neuer) Bezeichner.
		/// </returns>
		public static string BuildIecIdentifier(string stBase)
		{
			bool bLowDash = false;
			StringBuilder sbTemp = new StringBuilder();
			// stBase must not be empty, or stBase[0] throws. A leading digit gets a '_' prefix
			// because an IEC identifier cannot start with a digit.
			if ("0123456789".IndexOf(stBase[0]) >= 0)
			{
				sbTemp.Append('_');
				bLowDash = true;
			}
			for (int i = 0; i < stBase.Length; i++)
			{
				char ch = stBase[i];
				// Only ASCII letters and digits are kept, and each run of other characters,
				// umlauts included, becomes one '_'. Example: "3 Axis-Drive!" gives
				// "_3_Axis_Drive" after the trailing '_' is trimmed.
				if ((ch >= '0' && ch <= '9') || ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z')))
				{
					sbTemp.Append(ch);
					bLowDash = false;
				}
				else
				{
					if (!bLowDash)
					{
						sbTemp.Append('_');
						bLowDash = true;
					}
				}
			}
			string result = sbTemp.ToString();
			while (result.EndsWith("_")) //ev. mehrer '_' am Ende des Bezeichners entfernen.
				result = result.Remove(result.Length - 1);

			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(result, false, false, false, false);
			IToken token;
			scanner.GetNext(out token);
			// If the scanner reads the result as anything other than an identifier, a trailing '_'
			// is appended.
			if (token.Type != TokenType.Identifier)
				return result + '_';

			return result;
		}

		/// <summary>
		/// Erstellt aus einem Basisbezeichner einen eindeutigen Nummern-Bezeichner.
		/// Rückgabe ist der Basisbezeichner, evtl.  mit Zahl hinten dran,
		/// falls Basisbezeichner bereits verwendet wird.
		/// </summary>
		/// <param name="nProjectHandle">
		/// The handle of the current confaguration.
		/// </param>
		/// <param name="stBaseName">
		/// The base identifier.
		/// </param>
		/// <param name="hostStub">
		/// Falls Bezeichner schon bei einem Geräteeintrag unter einem anderen Stammgerät als <paramref name="hostStub"/> verwendet wird,
		/// so ist dies nicht schlimm.
		/// </param>
		/// <returns>
		/// Ein eindeutiger Bezeichner.
		/// </returns>
		public static string CreateUniqueIdentifier(int nProjectHandle, string stBaseName, IMetaObjectStub hostStub)
		{
			int i = 1;
			string result = stBaseName;
			while (!CheckUniqueIdentifier(nProjectHandle, result, hostStub))
			{
				// The counter is always appended to the original base, not to the previous
				// attempt. "Drive" gives "Drive_1", "Drive_2", and so on, while "Drive_" gives
				// "Drive_1". The loop ends only when a free name is found.
				if (stBaseName.EndsWith("_"))
					result = stBaseName + i.ToString();
				else
					result = stBaseName + "_" + i.ToString();
				i++;
			}
			return result;
		}

		/// <summary>
		/// Überprüft die Eindeutigkeit eines Identifiers in der Konfiguration.
		/// </summary>
		/// <param name="nProjectHandle">
		/// The handle of the current confaguration
		/// </param>
		/// <param name="stIdentifier">
		/// Ein zu überprüfender Bezeichner.
		/// </param>
		/// <param name="hostStub">
		/// Falls Bezeichner schon bei einem Geräteeintrag unter einem anderen Stammgerät als <paramref name="hostStub"/> verwendet wird,
		/// so ist dies nicht schlimm, d.h. <c>true</c> wird zurückgegeben.
		/// </param>
		/// <returns>
		/// <c>true</c>, falls die Eindeutigkeit erfüllt ist, d.h. falls der Bezeichner bei keinem Gerät unter
		/// hostStub vorkommt.
		/// </returns>
		public static bool CheckUniqueIdentifier(int nProjectHandle, string stIdentifier, IMetaObjectStub hostStub)
		{
			// An empty identifier is never unique, so an empty base starts numbering at "_1".
			if (stIdentifier == "")
				return false;
			Guid[] alldevices = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle, stIdentifier);
			foreach (Guid guid in alldevices)
			{
				IMetaObjectStub objMeta = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
				// jetzt früfen, ob es sich um ein Gerät handelt (Programme, Applikation, Variablen etc. werden ignoriert)
				if (typeof(IDeviceObject).IsAssignableFrom(objMeta.ObjectType))
				{
					// Only device objects with this name count. Without a hostStub, any such
					// device is a conflict. With a hostStub, a device conflicts only when its root
					// is hostStub or its root cannot be resolved.
					if (hostStub == null)
						return false;
					objMeta = GetHostStub(nProjectHandle, guid);
					if (objMeta == null)
						return false;
					if (hostStub.ObjectGuid == objMeta.ObjectGuid)
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Ermittelt von einem Objekt das Stammgeräten im HW-Baum
		/// (falls es sich bei dem Objekt um kein Geräteobjekt handelt, wird recursiv der Elterneintrag durchsucht,
		/// bis das Stammgerät gefunden ist).
		/// War die Suche erfolglos (das Objekt hängt gar nicht im HW-Baum unterhalb des Gerätes),
		/// so wird <c>null</c> zurückgegeben.
		/// </summary>
		/// <param name="nProjectHandle">
		/// The handle of the current confaguration.
		/// </param>
		/// <param name="ObjectGuid">
		/// Das Objekt, von dem das Stammgerät im HW-Baum ermittelt werden soll.
		/// </param>
		/// <returns>
		/// Das Stammgerät im HW-Baum (übereinstimmend mit dem Geräteeintrag), bzw. <c>null</c>,
		/// falls das Objekt gar nicht im HW-Baum vorhanden ist.
		/// </returns>
		internal static IMetaObjectStub GetHostStub(int nProjectHandle, Guid ObjectGuid)
		{
			if (ObjectGuid != Guid.Empty && SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, ObjectGuid))
			{
				IMetaObjectStub objstub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, ObjectGuid);
				// The walk goes up to the topmost object, whose ParentObjectGuid is empty. An
				// empty or unknown guid gives null.
				while (objstub.ParentObjectGuid != Guid.Empty)
				{
					objstub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objstub.ParentObjectGuid);
				}
				return objstub;
			}
			return null;
		}

		/// <summary>
		/// Ermittelt zu einem beliebigem Objekt im CAN-Zweig das Grundobjekt des Zweiges,
		/// normalerweise den CAN-Master. Falls das Objekt gar nicht im CAN-Zweig hängt,
		/// wird <c>null</c> zurückgegeben.
		/// </summary>
		/// <param name="device">
		/// Das bekannte Objekt.
		/// </param>
		/// <returns>
		/// Das Gerät des CAN-Busses bzw. das Stammgerät, oder <c>null</c>.
		/// </returns>
		public static IDeviceObject GetCANBusDevice(IDeviceObject device)
		{
			IMetaObject objmeta = device.MetaObject;
			// The walk starts at the parent, so the device passed in is never returned; the
			// parameter is reused to hold the result. A missing parent ends the loop with null. An
			// exception at one level is ignored, and the walk goes on upward.
			while (objmeta != null && objmeta.ParentObjectGuid != Guid.Empty)
			{
				IMetaObject parentobject = SystemInstances.ObjectMgr.GetObjectToRead(objmeta.ProjectHandle, objmeta.ParentObjectGuid);
				if (parentobject != null)
				{
					device = null;
					try
					{
						if (parentobject.Object is IExplicitConnector)
						{
							IExplicitConnector explCon = parentobject.Object as IExplicitConnector;
							// An explicit CAN connector yields the device that owns it, not the
							// connector itself.
							if (explCon != null && explCon.ModuleType == CANConstants.CAN_TYPE)
							{
								device = explCon.GetDeviceObject();
								return device;
							}
						}
						if (parentobject.Object is IDeviceObject)
						{
							device = parentobject.Object as IDeviceObject;
							if (device != null && device.DeviceIdentification.Type == CANConstants.CAN_TYPE)
							{
								return device;
							}
							else if (device != null && parentobject.ParentObjectGuid == Guid.Empty)
							{
								// A root device is returned whether or not one of its connectors
								// has CAN_TYPE.
								foreach (IConnector conn in device.Connectors)
								{
									if (conn.ModuleType == CANConstants.CAN_TYPE)
									{
										return device;
									}
								}
								return device;
							}
						}
					}
					catch
					{
						;
					}
				}
				objmeta = parentobject;
			}
			return null;
		}


		/// <summary>
		/// Ermittelt zu einem beliebigem Slave-Gerät im CAN-Zweig das zugehörige Master-Gerät.
		/// Ist das Objekt bereits ein Master, so wird nichts zurückgegeben.
		/// Hängt das Objekt gar nicht im CAN-Zweig, wird <c>null</c> zurückgegeben.
		/// </summary>
		/// <param name="slavedevice">
		/// Das bekannte Slave-Gerät
		/// </param>
		/// <returns>
		/// Das Master-Gerät (CANopen-Manager), oder <c>null</c>,
		/// falls der Slave in keinem Master-Zweig hängt.
		/// </returns>
		public static IDeviceObject GetCanOpenManagerDevice(IDeviceObject slavedevice)
		{
			IMetaObject objmeta = slavedevice.MetaObject;
			while (objmeta != null && objmeta.ParentObjectGuid != Guid.Empty)
			{
				IMetaObject parentobject = SystemInstances.ObjectMgr.GetObjectToRead(objmeta.ProjectHandle, objmeta.ParentObjectGuid);
				if (parentobject != null)
				{
					try
					{
						IDeviceObject device = parentobject.Object as IDeviceObject;
						// The first ancestor of type CANOPEN_MANAGER ends the search. The start
						// device itself is not checked, so a manager passed in is matched only by
						// a manager above it.
						if (device != null && device.DeviceIdentification.Type == CANConstants.CANOPEN_MANAGER)
						{
							// Suche nach einem zugehörigem Gerätefenster,
							// falls dieses existiert, dann muss Gerät nicht von der Datenbank geholt werden,
							// sondern kann direkt aus dem Fenster entnommen werden!
							IDeviceEditorFrame devEditorFrame = null;
							IEditor[] editors = SystemInstances.Engine.EditorManager.GetEditors();

							IDeviceObject deviceEditorDevice = null;
							if (editors != null)
							{
								foreach (IEditor editor in editors)
								{
									if (editor.ObjectGuid == parentobject.ObjectGuid)
									{
										devEditorFrame = editor as IDeviceEditorFrame;
										if (devEditorFrame == null)
											break;
										deviceEditorDevice = devEditorFrame.GetDeviceObject(false);
										// The editor's copy replaces the read copy only when it
										// has no meta object or its meta object is open for
										// modification. A matching editor that is not a device
										// editor frame stops the scan, and the read copy is used.
										if (deviceEditorDevice == null || deviceEditorDevice.MetaObject == null
											|| (deviceEditorDevice.MetaObject.IsToModify))
											break;
										else
											deviceEditorDevice = null;
										break; // foreach
									}
								}
							}

							if (deviceEditorDevice != null)
								return deviceEditorDevice;
							else
								return device;
						}
					}
					catch
					{
						;
					}
				}
				objmeta = parentobject;
			}
			return null;
		}


		/// <summary>
		/// Gibt zurück, ob es sich bei dem angegebenen Objekt um ein DTM-Gerät handelt
		/// </summary>
		/// <param name="device">
		/// Das zu untersuchende Objekt
		/// </param>
		/// <returns>
		/// <c>true</c>, falls als Attribute des Gerätes "dtmType" und "dtmProgID" existieren.
		/// </returns>
		public static bool IsDTMDevice(IDeviceObject device)
		{
			if (device != null && device.Attributes != null)
			{
				try
				{
					string stDtmType = device.Attributes["dtmType"];
					string stDtmProgID = device.Attributes["dtmProgID"];
					// Both attributes must exist, but their values are not checked.
					if (stDtmType != null && stDtmProgID != null)
						return true;
				}
				catch
				{ 
					;
				}
			}
			return false;
		}

		public static bool IsModularCANDevice(IDeviceObject candevice)
		{
            foreach (IConnector connector in candevice.Connectors)
            {
                // Returns true as soon as any connector has the module connector type.
                if (connector.ModuleType == CANConstants.CAN_DEVICE_MODULE_CONTYPE)
                {
                    return true;
                }
            }
            return false;
		}

		/// <summary>
		/// Ermittelt zu einem gegebenen Geräteknoten im Baum den Parameter Baudrate.
		/// Ist das Objekt des Knotens kein Gerät, wird 0 zurückgegeben.
		/// </summary>
		public static uint GetBaudrate (IMetaObject device_meta)
		{
			try
			{
				// A null meta object or null object throws, and the result is 0, the same as for a
				// non-device object.
				if (typeof(IDeviceObject).IsAssignableFrom(device_meta.Object.GetType()))
                {
                    return GetBaudrate(device_meta.Object as IDeviceObject);
                }
                return 0;
            }
            catch
            {
                return 0;
            }
        }

		/// <summary>
		/// Ermittelt zu einem gegebenem beliebigem Gerät die Baudraten einstellung.
		/// Ist das gegebene Gerät ein Master, so wird die im Gerät eingestellte Baudrate zurückgegeben. 
		/// Ist das gegebene Gerät ein Slave, so wird die eingestellte Baudrate des dazugehörigen Masters 
		/// zurückgegeben.
		/// </summary>
		public static uint GetBaudrate (IDeviceObject device)
		{
			uint Baudrate = 0;
			IConnector conn = null;
			// Precondition for a CAN_TYPE device: it has a CAN master connector; otherwise conn is
			// null and Contains throws. Without a usable baud rate it falls through to the type
			// check below.
			if (device.DeviceIdentification.Type == CANConstants.CAN_TYPE)
			{
				conn = GetCANBusConnector(device);
				if (conn.HostParameterSet.Contains(CANConstants.CAN_CANBUS_BAUDRATE))
				{
					string sBaudrate = conn.HostParameterSet.GetParameter(CANConstants.CAN_CANBUS_BAUDRATE).Value;
					if (sBaudrate != null && sBaudrate != "")
					{
						// An unparseable value returns 0, because TryParse writes 0 on failure.
						uint.TryParse(sBaudrate, out Baudrate);
						return Baudrate;
					}
				}
			}
			if (device.DeviceIdentification.Type == CANConstants.CANOPEN_MANAGER
				|| device.DeviceIdentification.Type == CANConstants.REMOTE_DEVICE
				|| device.DeviceIdentification.Type == CANConstants.SAFE_REMOTE_DEVICE
				|| device.DeviceIdentification.Type == CANConstants.CAN_MODULE)
			{
				IMetaObject objmeta = SystemInstances.ObjectMgr.GetObjectToRead(device.MetaObject.ProjectHandle, device.MetaObject.ParentObjectGuid);
				if (objmeta != null)
				{
					if (objmeta.Object is IExplicitConnector)
					{
						IExplicitConnector explCon = objmeta.Object as IExplicitConnector;
						if (explCon != null
							&& explCon.ModuleType == CANConstants.CAN_TYPE &&
							explCon.HostParameterSet.Contains(CANConstants.CAN_CANBUS_BAUDRATE))
						{
							string sBaudrate = explCon.HostParameterSet.GetParameter(CANConstants.CAN_CANBUS_BAUDRATE).Value;
							if (sBaudrate != null && sBaudrate != "")
							{
								uint.TryParse(sBaudrate, out Baudrate);
								return Baudrate;
							}
						}
					}
					if (objmeta.Object is IDeviceObject)
					{
						IDeviceObject device_tmp = objmeta.Object as IDeviceObject;
						if (device_tmp != null)
							Baudrate = GetBaudrate(device_tmp);
					}
				}
			}
			return Baudrate;
		}

		/// <summary>
		/// Ermittelt die Zykluszeit im des Busses
		/// </summary>
		/// <param name="canmanagerdevice">
		/// Das Gerät
		/// </param>
		public static long GetBusTaskCycleTime(IDeviceObject canmanagerdevice)
		{
			if (canmanagerdevice is IGenericInterfaceExtensionProvider
				&& ((IGenericInterfaceExtensionProvider)canmanagerdevice).IsFunctionAvailable("GetBusTaskCycleTime"))
			{
				XmlDocument Input = new XmlDocument();
				Input.AppendChild(Input.CreateElement("Input"));
				XmlDocument Output = ((IGenericInterfaceExtensionProvider)canmanagerdevice).CallFunction("GetBusTaskCycleTime", Input);
				// The function result is read as a 32-bit integer, and text that is not one throws
				// out of this method. A result of -1 triggers the fallback to the sync period.
				long lTaskCycleTime = XmlConvert.ToInt32(Output.DocumentElement.InnerText);
				if (lTaskCycleTime == -1)
				{
					bool bSyncEnable = false;
					IConnector connector = CANHelper.GetCANManagerConnector(canmanagerdevice);
					if (connector != null)
					{
						if (connector.HostParameterSet.Contains(CANConstants.CAN_SYNCENABLE))
						{
							string result = string.Empty;
							result = connector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLE).Value;
							if (result != null && result != "")
							{
								bool.TryParse(result, out bSyncEnable);
							}
						}
						
						if (bSyncEnable == true && connector.HostParameterSet.Contains(CANConstants.CAN_SYNCPERIOD))
						{
							IParameter parameter = connector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCPERIOD);
							if (!string.IsNullOrEmpty(parameter.Value))
								long.TryParse(parameter.Value, out lTaskCycleTime);
						}
					}
					// Example: a result of -1 with sync enabled and period "5000" returns 5000.
					// With sync disabled or no period parameter, the result is 0. A period that
					// does not parse also gives 0, because long.TryParse writes 0.
					if (lTaskCycleTime == -1 || bSyncEnable == false)
						lTaskCycleTime = 0;
				}
                return lTaskCycleTime;
			}
			return 0;
		}

		/// <summary>
		/// Gibt true zurück, wenn die Funktion DeviceScan durch den Master unterstützt wird.
		/// </summary>
		/// <param name="managerdevice">
		/// Das Gerät
		/// </param>
		public static bool IsDeviceScanSupported(IDeviceObject2 managerdevice)
		{
            if (managerdevice != null)
            {
                Version cfgVersion = CANConfigVersionManager.GetConfigVersion(managerdevice);
                if (cfgVersion >= new Version(3,5,1,0))
                {
                    if (managerdevice.DriverInfo != null && managerdevice.DriverInfo is IDriverInfo3)
                    {
                        IDriverInfo3 di = (IDriverInfo3)managerdevice.DriverInfo;
                        if (di.DeviceScanSupported)
                            return true;
                        {
                            // This block is reached only when the device-level driver info does
                            // not report support, and explicit connectors never count. Each
                            // connector is cast to IConnector2, and its driver info to
                            // IDriverInfo3, without a type check.
                            foreach (IConnector connector in managerdevice.Connectors)
                            {
                                di = (IDriverInfo3)((IConnector2)connector).DriverInfo;
                                if (di.DeviceScanSupported)
                                    if (!connector.IsExplicit) // we do not use the onclient device scan for explicit connectors
                                        return true;
                            }
                        }
                    }
                }
                else
                {
                    IConnector connector = GetCANManagerConnector(managerdevice);
                    // When the parameter is present, a value that does not parse counts as false.
                    // When it is absent, support is assumed.
                    if (connector != null && connector.HostParameterSet.Contains(CANConstants.CAN_SUPPORTDEVICESCAN))
                    {
                        string result = connector.HostParameterSet.GetParameter(CANConstants.CAN_SUPPORTDEVICESCAN).Value;
                        bool bVal;
                        bool.TryParse(result, out bVal);
                        return bVal;
                    }
                    //doesn't matter if we don't have the parameter, we don't want to break back compability
                    return true;
                }
            }
            return false;
		}
		
		/// <summary>
		/// Gibt das PLC-Geräteobjekt, in welcher der Baum hängt, zurück.
		/// </summary>
		/// <param name="guiddevice">
		/// Der Guid des PLC-Gerätobjektes.
		/// </param>
		public static IDeviceObject GetPLCDevice(Guid guiddevice)
		{
			IDeviceObject resultObj = null;//CAN-PLC
			IMetaObjectStub objMeta = GetPLCMetaObjStub(guiddevice);
			if (objMeta != null)
			{
				IMetaObject outMetaObj = null;
				outMetaObj = SystemInstances.ObjectMgr.GetObjectToRead(objMeta.ProjectHandle, objMeta.ObjectGuid);
				if (outMetaObj != null && outMetaObj.Object != null && outMetaObj.Object is IDeviceObject)
					resultObj = outMetaObj.Object as IDeviceObject;
			}
			return resultObj;
		}
		
		/// <summary>
		/// Gibt das PLC-Geräteobjekt, in welcher der Baum hängt, zurück.
		/// </summary>
		/// <param name="devicestub">
		/// Der Geräteeintrag in einer beliebigen Konfiguration, dessen zugehöriges PLC-Gerätobjekt zurückgegeben werden soll.
		/// </param>
		public static IDeviceObject GetPLCDevice(IMetaObjectStub devicestub)
		{
			IDeviceObject resultObj = null;//CAN-PLC
			IMetaObjectStub objMeta = GetPLCMetaObjStub(devicestub.ObjectGuid);
			if (objMeta != null)
			{
				IMetaObject outMetaObj = null;
				outMetaObj = SystemInstances.ObjectMgr.GetObjectToRead(objMeta.ProjectHandle, objMeta.ObjectGuid);
				if (outMetaObj != null && outMetaObj.Object != null && outMetaObj.Object is IDeviceObject)
					resultObj = outMetaObj.Object as IDeviceObject;
			}
			return resultObj;
		}

		/// <summary>
		/// Gibt den MetaObjectStub des PLC-Geräteobjektes, in welcher der Baum hängt, zurück.
		/// </summary>
		/// <param name="guiddevice">
		/// Der Guid des Objektes (belibig im Baum).
		/// </param>
		public static IMetaObjectStub GetPLCMetaObjStub(Guid guiddevice)
		{
			IMetaObjectStub resultObj = null;//PLC
			int nActualProjectHandle = 0;
			if (guiddevice == Guid.Empty)
				return resultObj;
			// The primary project's handle is used whichever project guiddevice belongs to. With
			// no primary project, the handle stays 0.
			if (SystemInstances.Engine.Projects.PrimaryProject != null)
				nActualProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			resultObj = SystemInstances.ObjectMgr.GetMetaObjectStub(nActualProjectHandle, guiddevice);
			// This returns the topmost object. That object is the PLC only when the tree root is a
			// device, which GetPLCDevice checks.
			while (resultObj != null && resultObj.ParentObjectGuid != Guid.Empty)
			{
				resultObj = SystemInstances.ObjectMgr.GetMetaObjectStub(resultObj.ProjectHandle, resultObj.ParentObjectGuid);
			}
			return resultObj;
		}

		/// <summary>
		/// Gibt das PLC-Geräteobjekt, in welcher der Baum hängt, zurück.
		/// </summary>
		/// <param name="device">
		/// Ein beliebiges Objekt im Baum.
		/// </param>
		public static IDeviceObject GetPLCDevice(IDeviceObject device)
		{
			IDeviceObject resultObj = null;//CAN-PLC
			if (device != null && device.MetaObject != null)
				resultObj = CANHelper.GetPLCDevice(device.MetaObject as IMetaObjectStub);
			return resultObj;
		}

		/// <summary>
		/// Ermittelt den Connector (welcher die ModuleType == CAN_TYPE
		/// und  ConnectorRole == MASTER besitzt) vom gegebenem Geräteobjekt.
		/// </summary>
		/// <param name="CANBus">
		/// Das Geräteobjekt des CAN-Busses.
		/// </param>
		/// <returns>		/// Der Connector oder <c>null</c>.
		/// </returns>
		public static IConnector GetCANBusConnector(IDeviceObject CANBus)
		{
			IConnector CANConnector = null;
			if (CANBus != null && CANBus.Connectors != null)
			{
				foreach (IConnector conn in CANBus.Connectors)
				{
					// The first matching connector in enumeration order wins, and a null device
					// gives null. The other connector getters below follow the same rule.
					if (conn.ModuleType == CANConstants.CAN_TYPE && conn.ConnectorRole == ConnectorRole.MASTER)
					{
						CANConnector = conn;
						break;
					}
				}
			}
			return CANConnector;
		}

		/// <summary>
		/// Ermittelt den Connector (welcher die ModuleType == CAN_TYPE
		/// und  ConnectorRole == SLAVE besitzt) vom gegebenem Geräteobjekt.
		/// </summary>
		/// <param name="CANManager">
		/// Das Geräteobjekt des CAN-Managers.
		/// </param>
		/// <returns>		/// Der Connector oder <c>null</c>.
		/// </returns>
		public static IConnector GetCANManagerConnector(IDeviceObject CANManager)
		{
			IConnector CANConnector = null;
			if (CANManager != null && CANManager.Connectors != null)
			{
				foreach (IConnector conn in CANManager.Connectors)
				{
					if (conn.ModuleType == CANConstants.CAN_TYPE && conn.ConnectorRole == ConnectorRole.SLAVE)
					{
						CANConnector = conn;
						break;
					}
				}
			}
			return CANConnector;
		}

		/// <summary>
		/// Ermittelt den Connector (welcher die ModuleType == REMOTE_DEVICE
		/// und  ConnectorRole == SLAVE besitzt) vom gegebenem Geräteobjekt.
		/// </summary>
		/// <param name="RemoteDevice">
		/// Das Slave-Geräteobjekt.
		/// </param>
		/// <returns>		/// Der Connector oder <c>null</c>.
		/// </returns>
		public static IConnector GetRemoteDeviceConnector(IDeviceObject RemoteDevice)
		{
			IConnector CANConnector = null;
			if (RemoteDevice != null && RemoteDevice.Connectors != null)
			{
				foreach (IConnector conn in RemoteDevice.Connectors)
				{
					if (conn.ModuleType == CANConstants.REMOTE_DEVICE && conn.ConnectorRole == ConnectorRole.SLAVE)
					{
						CANConnector = conn;
						break;
					}
				}
			}
			return CANConnector;
		}


		/// <summary>
		/// Ermittelt den Connector (welcher die ModuleType == CAN_MODULE
		/// und  ConnectorRole == SLAVE besitzt) vom gegebenem Geräteobjekt.
		/// </summary>
		/// <param name="CANModule">
		/// Das Geräteobjekt des CAN-Moduls.
		/// </param>
		/// <returns>		/// Der Connector oder <c>null</c>.
		/// </returns>
		public static IConnector GetCANModuleConnector(IDeviceObject CANModule)
		{
			IConnector CANConnector = null;
			if (CANModule != null && CANModule.Connectors != null)
			{
				foreach (IConnector conn in CANModule.Connectors)
				{
					if (conn.ModuleType == CANConstants.CAN_MODULE && conn.ConnectorRole == ConnectorRole.SLAVE)
					{
						CANConnector = conn;
						break;
					}
				}
			}
			return CANConnector;
		}

		/// <summary>
		/// Prüft, ob es sich bei dem angegebenenen Geräteeintrag um ein CANopen-Slave handelt.
		/// </summary>
		/// <param name="mosdevice">
		/// Der zu prüfende Geräteeintrag.
		/// </param>
		/// <returns>
		/// <c>true</c>, handelt es sich bei <paramref name="mosdevice"/> um ein CANopen-Slave.
		/// </returns>
		public static bool IsCANopenSlave(IMetaObjectStub mosdevice)
		{
			bool bIsType = false;
			foreach (IObjectProperty objProp in mosdevice.Properties)
			{
				// The first device property or explicit connector property decides. A module
				// identification means the entry is not a slave.
				if ((objProp is IDeviceProperty) && ((objProp as IDeviceProperty).DeviceIdentification != null))
				{
					if ((objProp as IDeviceProperty).DeviceIdentification is IModuleIdentification)
						break;
					bIsType = (objProp as IDeviceProperty).DeviceIdentification.Type == CANConstants.REMOTE_DEVICE;
					if (bIsType) break;
					bIsType = (objProp as IDeviceProperty).DeviceIdentification.Type == CANConstants.SAFE_REMOTE_DEVICE;
					break;
				}
				else if (objProp is IExplicitConProperty)
				{
					bIsType = (objProp as IExplicitConProperty).ModuleType == CANConstants.REMOTE_DEVICE;
					if (bIsType) break;
					bIsType = (objProp as IExplicitConProperty).ModuleType == CANConstants.SAFE_REMOTE_DEVICE;
					break;
				}
			}
			return bIsType;
		}

		/// <summary>
		/// Prüft, ob es sich bei dem angegebenenen Geräteeintrag um ein CANopen-Slave handelt.
		/// </summary>
		/// <param name="modevice">
		/// Der zu prüfende Geräteeintrag.
		/// </param>
		/// <returns>
		/// <c>true</c>, handelt es sich bei <paramref name="modevice"/> um ein CANopen-Slave.
		/// </returns>
		public static bool IsCANopenSlave(IMetaObject modevice)
		{
			bool bIsType = false;
			foreach (IObjectProperty objProp in modevice.Properties)
			{
				if ((objProp is IDeviceProperty) && ((objProp as IDeviceProperty).DeviceIdentification != null))
				{
					if ((objProp as IDeviceProperty).DeviceIdentification is IModuleIdentification)
						break;
					bIsType = (objProp as IDeviceProperty).DeviceIdentification.Type == CANConstants.REMOTE_DEVICE;
					if (bIsType) break;
					bIsType = (objProp as IDeviceProperty).DeviceIdentification.Type == CANConstants.SAFE_REMOTE_DEVICE;
					break;
				}
				else if (objProp is IExplicitConProperty)
				{
					bIsType = (objProp as IExplicitConProperty).ModuleType == CANConstants.REMOTE_DEVICE;
					if (bIsType) break;
					bIsType = (objProp as IExplicitConProperty).ModuleType == CANConstants.SAFE_REMOTE_DEVICE;
					break;
				}
			}
			return bIsType;
		}

		/// <summary>
		/// Prüft, ob es sich bei dem angegebenenen Geräteeintrag um ein CAN-I/O-Modul handelt.
		/// </summary>
		/// <param name="modevice">
		/// Der zu prüfende Geräteeintrag.
		/// </param>
		/// <returns>
		/// <c>true</c>, handelt es sich bei <paramref name="modevice"/> um ein CAN-I/O-Modul.
		/// </returns>
		public static bool IsCANopenModule(IMetaObject modevice)
		{
			bool bIsType = false;
			foreach (IObjectProperty objProp in modevice.Properties)
			{
				if ((objProp is IDeviceProperty) && ((objProp as IDeviceProperty).DeviceIdentification != null))
				{
					// A remote device counts as a module only when its parent is itself a CANopen
					// slave. A missing parent gives false.
					if ((objProp as IDeviceProperty).DeviceIdentification.Type == CANConstants.REMOTE_DEVICE
						|| (objProp as IDeviceProperty).DeviceIdentification.Type == CANConstants.SAFE_REMOTE_DEVICE)
					{
						IMetaObjectStub objStubParent = SystemInstances.ObjectMgr.GetMetaObjectStub(modevice.ProjectHandle, modevice.ParentObjectGuid);
						if (objStubParent == null)
							break;
						bIsType = IsCANopenSlave(objStubParent);
					}
					break;
				}
				else if (objProp is IExplicitConProperty)
				{
					bIsType = (objProp as IExplicitConProperty).ModuleType == CANConstants.CAN_MODULE;
					break;
				}
			}
			return bIsType;
		}

		/// <summary>
		/// Ermittelt von einem PLC-Gerät die IO-Applikation der PLC bzw.
		/// des zugehörigen Gerätes.
		/// </summary>
		/// <param name="PLC">
		/// Das PLC-Gerät (bzw. zugehöriges Gerät).
		/// </param>
		/// <returns>
		/// Die Guid der gefundenen IO-Applikation, andernfalls Empty.
		/// </returns>
		public static Guid GetIoApplicationGuid(IDeviceObject PLC)
		{
			Guid applicationGUID = Guid.Empty;
			IDeviceObject2 temp2 = PLC as IDeviceObject2;
			if (temp2 != null
				&& temp2.DriverInfo != null && temp2.DriverInfo is IDriverInfo2)
			{
				// Empty is returned when the device is not IDeviceObject2 or its driver info is
				// not IDriverInfo2.
				applicationGUID = (temp2.DriverInfo as IDriverInfo2).IoApplication;
			}
			return applicationGUID;
		}

		/// <summary>
		/// Collects the IDRVCAN_ObjGetDeviceSupportedFunctions values from parameter set of a remotedevice.
		/// </summary>
		/// <param name="device">The device.</param>
		public static SupportedFunctions GetSupportedFunctions(IDeviceObject device)
		{
			IConverterFromIEC converterFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
			SupportedFunctions sf = new SupportedFunctions();

			IConnector connectorToUse = GetRemoteDeviceConnector(device);
			if (connectorToUse != null && connectorToUse.HostParameterSet.Contains(CANConstants.CAN_DEVICE_SUPPORTEDFUNCTIONS))
			{
				IParameter parameter = connectorToUse.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_SUPPORTEDFUNCTIONS);

				// Sub-elements are read in order. If one is missing, the remaining flags keep
				// their defaults, and earlier entries stay filled.
				try
				{
					sf.dtBaudrateSupported.Add(10, converterFromIEC.GetBoolean(parameter.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_10].Value));
					sf.dtBaudrateSupported.Add(20, converterFromIEC.GetBoolean(parameter.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_20].Value));
					sf.dtBaudrateSupported.Add(50, converterFromIEC.GetBoolean(parameter.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_50].Value));
					sf.dtBaudrateSupported.Add(100, converterFromIEC.GetBoolean(parameter.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_100].Value));
					sf.dtBaudrateSupported.Add(125, converterFromIEC.GetBoolean(parameter.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_125].Value));
					sf.dtBaudrateSupported.Add(250, converterFromIEC.GetBoolean(parameter.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_250].Value));
					sf.dtBaudrateSupported.Add(500, converterFromIEC.GetBoolean(parameter.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_500].Value));
					sf.dtBaudrateSupported.Add(800, converterFromIEC.GetBoolean(parameter.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_800].Value));
					sf.dtBaudrateSupported.Add(1000, converterFromIEC.GetBoolean(parameter.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_1000].Value));

					sf.bHeartbeatProducing = converterFromIEC.GetBoolean(parameter.SubElements[CANConstants.CAN_SUPPORTED_HEARTBEATPRODUCING_SUPPORTED].Value);
					sf.bHeartbeatConsuming = converterFromIEC.GetBoolean(parameter.SubElements[CANConstants.CAN_SUPPORTED_HEARTBEATCONSUMING_SUPPORTED].Value);
					sf.bNodeguarding = converterFromIEC.GetBoolean(parameter.SubElements[CANConstants.CAN_SUPPORTED_NODEGUARDING_SUPPORTED].Value);
					sf.bEMCY = converterFromIEC.GetBoolean(parameter.SubElements[CANConstants.CAN_SUPPORTED_EMCY_SUPPORTED].Value);
					sf.bTIME = converterFromIEC.GetBoolean(parameter.SubElements[CANConstants.CAN_SUPPORTED_TIMESTAMP_SUPPORTED].Value);
					sf.bSyncProducing = converterFromIEC.GetBoolean(parameter.SubElements[CANConstants.CAN_SUPPORTED_SYNC_SUPPORTED].Value);
				}
				catch
				{
				}
			}
			return sf;
		}

		/// <summary>
		/// Compare CANopen DeviceIDs (EDS/DCF -> as hex or long integer).
		/// </summary>
		/// <param name="sDeviceId1">The s device id1.</param>
		/// <param name="sDeviceId2">The s device id2.</param>
		public static bool CompareCANopenDeviceID(string sDeviceId1, string sDeviceId2)
		{
			if (sDeviceId1.Equals(sDeviceId2))
			{
				return true;
			}

			// Old Deviceid format	Value x1x2x3x4X5X6X7X8 when x1x2x3x4 and X5X6X7X8 are Hex-Values
			// New Deviceid format	Value x1x2x3x4_X5X6X7X8 when x1x2x3x4 and X5X6X7X8 are Hex-Values

			bool bOldFormat1 = !sDeviceId1.Contains("_");
			bool bOldFormat2 = !sDeviceId2.Contains("_");
			// Two IDs in the same format match only by exact text, so they are not converted. Only
			// a mixed pair is converted, for example "0000000A_00000010" matches "1016".
			if (bOldFormat1 == bOldFormat2)
			{
				return false;
			}
			if (!bOldFormat1)
			{
				sDeviceId1 = ConvertNewToOldDeviceID(sDeviceId1);
			}
			if (!bOldFormat2)
			{
				sDeviceId2 = ConvertNewToOldDeviceID(sDeviceId2);
			}
			if (sDeviceId1.Equals(sDeviceId2))
			{
				return true;
			}

			return false;
		}


		/// <summary>
		/// Converts the new device ID to old format (example: 00000266_00000001 -> 6141, the decimal values of both parts concatenated).
		/// </summary>
		/// <param name="sDeviceID">The DeviceID in new format.</param>
		public static string ConvertNewToOldDeviceID(string sDeviceID)
		{
			string sDevicePart = sDeviceID;
			string[] sDevSplit = sDevicePart.Split(new char[] { '_' });
			string sTmpHex = sDeviceID;
			uint uiLow = 0;
			uint uiHigh = 0;

			if (sDevSplit.Length >= 2)
			{
				bool bConvLow = uint.TryParse(sDevSplit[0], System.Globalization.NumberStyles.HexNumber, null, out uiLow);
				bool bConvHigh = uint.TryParse(sDevSplit[1], System.Globalization.NumberStyles.HexNumber, null, out uiHigh);
				// If the second part is not hex, the fixed text "00000001" is returned whatever
				// the first part is. If only the first part fails, or there is no '_', the input
				// comes back unchanged.
				if (bConvHigh == false)
				{
					return "00000001";
				}
				if (bConvLow == true)
				{
					// Both parts are parsed as hex and joined in decimal without a separator:
					// "0000000A_00000010" gives "10" + "16" = "1016".
					return uiLow.ToString() + uiHigh.ToString();
				}
			}
			return sTmpHex;
		}
	}
}
