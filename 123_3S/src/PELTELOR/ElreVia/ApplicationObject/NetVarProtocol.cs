using System;
using System.Text;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.GVLObject;
namespace PELTELOR.ElreVia.ApplicationObject
{
	/// <summary>
	///	This class represents a complete network variable protocol. A protocol stands for a certain field bus, e. g. CANOpen. Every application can contain more then one protocols.
	/// Every protocol consits of a set of NetVarManagers (usually called mapping entries) and each might have some network variable objects. The total number of tx and rx PDOs of all managers 
	/// corresponds to the number of tx and rx PDOs of the protocol. Each mapping entry might also be called via task containing a unique task id.
	/// </summary>	
	public class NetVarProtocol
	{
		private bool							_bMotorolaByteOrder;
		private string							_stProtocolName = string.Empty;
		private INetVarTargetSettings			_nwTS;
		private INetVarLibrary					_netVarLib;
		private int								_nSenderCount;
		private int								_nReceiverCount;
		private ArrayList						_alNetVarManager = new ArrayList();

		public static string COMPO_PADDRESS			= "pAddress";
		public static string COMPO_NDATALEN			= "nDataLen";
		public static string COMPO_INHIBITTIMER		= "InhibitTimer";
		public static string COMPO_REPEATTIMER		= "RepeatTimer";
		public static string COMPO_PDATAITEMS		= "pDataItems";
		public static string COMPO_NDATAITEMS		= "nDataItems";
		public static string COMPO_BWITHCHECKSUM	= "bWithChecksum";
		public static string COMPO_BYCHECKSUM		= "byChecksum";
		public static string COMPO_BWITHACKNOWLEDGE = "bWithAcknowledge";
		public static string COMPO_PBEXPRESSION		= "pbExpression";
		public static string COMPO_NINDEX			= "nIndex";
		public static string COMPO_NSUBINDEX		= "nSubIndex";
		public static string COMPO_DIAGNOSISTX		= "pNetVarPDO_Tx_Diagnosis";
		public static string COMPO_DIAGNOSISRX		= "pNetVarPDO_Rx_Diagnosis";
		public static string COMPO_BBYTESWAP		= "bByteSwap";
		public static string COMPO_TIMEOUT			= "TimeOut";
		public static string COMPO_NNETVARPDO_RX	= "nNetVarPDO_Rx";
		public static string COMPO_NNETVARPDO_TX	= "nNetVarPDO_Tx";
		public static string COMPO_PNETVARPDO_RX	= "pNetVarPDO_Rx";
		public static string COMPO_PNETVARPDO_TX	= "pNetVarPDO_Tx";

		private static string PREFIX_NETVARDATAITEM = "DataItems_";
		private static string PREFIX_NETVARTXPDOS	= "TxPDOs_";
		private static string PREFIX_NETVARRXPDOS	= "RxPDOs_";
		private static string PREFIX_NETVARTXDIAG	= "NetVarTxDiag_";
		private static string PREFIX_NETVARRXDIAG	= "NetVarRxDiag_";
		private static string PREFIX_NETVARMANAGER	= "NetVarManager_";

		// signatures
		private ISignature _signNetVarManager;
		private ISignature _signTxFB;
		private ISignature _signRxFB;
		private ISignature _signDataItem;
		private ISignature _signDiagnosisTx;
		private ISignature _signDiagnosisRx;

		/// <summary>
		/// Constructor with protocol name, network variable target settings and the network variable library used by the protocol.
		/// </summary>
		/// <param name="stProtocolName"></param>
		/// <param name="nwTS"></param>
		/// <param name="netVarLib"></param>
		/// <param name="bMotorolaByteOrder"></param>
		public NetVarProtocol(string stProtocolName, INetVarTargetSettings nwTS, INetVarLibrary netVarLib, bool bMotorolaByteOrder)
		{
			_stProtocolName = stProtocolName;
			_nwTS = nwTS;	
			_netVarLib = netVarLib;
			_bMotorolaByteOrder = bMotorolaByteOrder;
		}

		/// <summary>
		/// Method adds a new NetVarObject to the NetWorkvariable protocol. The object is added to an existing mapping entry with equal settings or to a new one. If the sender count of all objects combined exceeds the 
		/// max number of supported transmitting PDOs, it won't be added. This applies to receiving objects as well.
		/// </summary>
		/// <param name="nwObject"></param>
		/// <param name="stError"> During process error message.</param>
		/// <returns>TRUE if successful FALSE otherwise.</returns>
		public bool AddObject(NetVarObject nwObject, out string stError)
		{			
			// The counter is raised before the limit check, so the object being added already
			// counts: with a sender limit of 4, the fifth sender is rejected. A rejected object
			// stays counted.
			if(nwObject.IsSender)
			{
				_nSenderCount++;
			}
			else
			{
				_nReceiverCount++;
			}
			
			// check if max # pdos for send and receive is reached
			if(_nwTS is INetVarTargetSetting2)
			{
				INetVarTargetSetting2 tsProto = _nwTS as INetVarTargetSetting2;
				if(_nSenderCount > tsProto.GetMaxNumSender(_stProtocolName))
				{
					stError = Helper.I18N("MaxNumOfSenderReached", new object[] { tsProto.GetMaxNumSender(_stProtocolName) });
					return false;
				}
				if(_nReceiverCount > tsProto.GetMaxNumReceiver(_stProtocolName))
				{
					stError = Helper.I18N("MaxNumOfReceiverReached", new object[] { tsProto.GetMaxNumReceiver(_stProtocolName) });
					return false;
				}
			}
			
			// Grouping uses these properties. Objects with equal task settings must share one
			// manager, because a manager is bound to a single task.
			INetVarProperties nwVarProps = nwObject.NetVarProperties;
						
			//search for already existing manager			
			foreach(NetVarManager nwManager in _alNetVarManager)
			{
				// A NetVarManager can only contain NetVarObjects with equal task settings!
				if(nwManager.HasEqualSettings(nwVarProps))
				{
					// The first manager with equal settings takes the object, and its result is
					// returned as is. No new manager is created, even if this add fails.
					return nwManager.AddObject(nwObject, out stError);
				}
			}			
			
			//create new NetVarManager			
			NetVarManager nwNewManager = new NetVarManager(nwVarProps, _netVarLib, _nwTS);
			// The new manager is only added to the list after it accepted the object, so no empty
			// manager is ever stored.
			if(!nwNewManager.AddObject(nwObject, out stError))
			{
				return false;
			}
			_alNetVarManager.Add(nwNewManager);
						
			return true;
		}
		
		/// <summary>
		/// Method adds code to the start of all variable mapping entries belonging to the given task.
		/// </summary>
		/// <param name="stTaskName"></param>
		/// <param name="alStartCode"></param>
		public void AddTaskStartCode(string stTaskName, ArrayList alStartCode)
		{
			foreach(NetVarManager nwManager in _alNetVarManager)
			{
				if(nwManager.TaskName == stTaskName)
				{
					nwManager.AddTaskStartCode(alStartCode);					
				}
			}
		}

		/// <summary>
		/// Method adds code to the end of all variable mapping entries belonging to the given task.
		/// </summary>
		/// <param name="stTaskName"></param>
		/// <param name="alEndCode"></param>
		public void AddTaskEndCode(string stTaskName, ArrayList alEndCode)
		{
			foreach(NetVarManager nwManager in _alNetVarManager)
			{
				if(nwManager.TaskName == stTaskName)
				{
					nwManager.AddTaskEndCode(alEndCode);
				}
			}
		}

		/// <summary>
		/// Method appends network variable global variables to the interface part of the global variable list.
		/// Following definitions are added:
		/// <list>
		///		<item>Global data item initialization</item>
		///		<item>Tx PDO diagnosis variable</item>
		///		<item>Rx PDO diagnosis variable</item>
		///		<item>Tx PDOs</item>
		///		<item>Rx PDOs</item>
		///		<item>Network variable mapping entries used to map the PDOs to the various bus components</item>
		///	</list>
		/// </summary>
		/// <param name="appl">Application the GVL is written to.</param>
		/// <param name="sbInterface">Interface section of GVL.</param>
		/// <param name="sbErrors">Errors signaled during task network variable protocol creation..</param>
		public void AddGlobalDefinitions(ApplicationObject appl, StringBuilder sbInterface, StringBuilder sbErrors)
		{	
			sbInterface.Append("\t" + NetVarLanguageModel.GetMessageGuidPragma(appl.MetaObject.ObjectGuid));
			string stErrorInit = string.Empty;
			// Init must run before everything below. It resolves the library signatures that
			// Check-free steps like AddDataItemInit and AddTxPDOs dereference by name.
			if(!Init(appl, out stErrorInit))
			{
				sbErrors.Append("\r\n" + NetVarLanguageModel.GetMessageGuidPragma(appl.MetaObject.ObjectGuid));
				sbErrors.Append("\r\n" + NetVarLanguageModel.GetErrorPragma(stErrorInit));
				return;
			}
			
			Guid objectGuid = Guid.Empty;
			if (!Check(out stErrorInit, out objectGuid))
			{
				// The GUID of the conflicting object is used when Check found one. Otherwise the
				// error is attributed to the application itself.
				sbErrors.Append("\r\n" + NetVarLanguageModel.GetMessageGuidPragma(objectGuid == Guid.Empty ? appl.MetaObject.ObjectGuid : objectGuid));
				sbErrors.Append("\r\n" + NetVarLanguageModel.GetErrorPragma(stErrorInit));
				return;
			}

			// if there are no PDOs no code will be generated
			if(PDOCountSend == 0 && PDOCountReceive == 0)
			{
				return;
			}
			
			// add data item initialization
			string stVarDataItems = AddDataItemInit(sbInterface);
			
			// tx diagnosis
			string stVarTxDiag = AddTxDiagnosis(sbInterface);
			
			// rx diagnosis
			string stVarRxDiag = AddRxDiagnosis(sbInterface);
			
			// add tx PDOs
			string stVarTxPDOs = AddTxPDOs(sbInterface, stVarDataItems, stVarTxDiag);
			
			// add rx PDOs
			string stVarRxPDOs = AddRxPDOs(sbInterface, stVarDataItems, stVarRxDiag);
						
			// add NetVarManager FB
			DefineNetVarManager(sbInterface, stVarTxPDOs, stVarRxPDOs); 
		}
		
		public string ProtocolName
		{
			get {return _stProtocolName;}
		}
		
		#region private members
		
		/// <summary>
		/// Recomputed on every access by summing all managers, so it always reflects the current
		/// manager list.
		/// </summary>
		private int PDOCountSend
		{
			get
			{
				int nCount = 0;
				foreach(NetVarManager nwManager in _alNetVarManager)
				{
					nCount += nwManager.PDOCountSend;
				}
				return nCount;
			}
		}
	
		private int PDOCountReceive
		{
			get
			{
				int nCount = 0;
				foreach(NetVarManager nwManager in _alNetVarManager)
				{
					nCount += nwManager.PDOCountReceive;
				}
				return nCount;
			}
		}
		
		/// <summary>
		/// Method initializes the implementation of the network variable protocol library by finding all needed components. 
		/// If some component can't be found by signature, an error message is returned.
		/// </summary>
		/// <param name="stError"></param>
		/// <returns>TRUE if all signatures where found, FALSE otherwise.</returns>
		private bool Init(ApplicationObject appl, out string stError)
		{
			// Components are resolved in a fixed order and the first missing one stops the search.
			// Every failure yields the same message with the library name.
			stError = string.Empty;
			
			_signNetVarManager = _netVarLib.FindNetVarManager();
			if(_signNetVarManager == null)
			{
				stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidNetVarLibrary");
				stError = string.Format(stError, _netVarLib.LibraryName);
				return false;
			}
			
			_signTxFB = _netVarLib.FindTxFB();
			if(_signTxFB == null)
			{
				stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidNetVarLibrary");
				stError = string.Format(stError, _netVarLib.LibraryName);
				return false;
			}

			_signRxFB = _netVarLib.FindRxFB();
			if(_signRxFB == null)
			{
				stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidNetVarLibrary");
				stError = string.Format(stError, _netVarLib.LibraryName);
				return false;
			}

			_signDataItem = _netVarLib.FindDataItemDUT();
			if(_signDataItem == null)
			{
				stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidNetVarLibrary");
				stError = string.Format(stError, _netVarLib.LibraryName);
				return false;
			}

			_signDiagnosisTx = _netVarLib.FindTxDiagnosis();
			if(_signDiagnosisTx == null)
			{
				stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidNetVarLibrary");
				stError = string.Format(stError, _netVarLib.LibraryName);
				return false;
			}

			_signDiagnosisRx = _netVarLib.FindRxDiagnosis();
			if(_signDiagnosisRx == null)
			{
				stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidNetVarLibrary");
				stError = string.Format(stError, _netVarLib.LibraryName);
				return false;
			}
			
			// The Check* calls dereference the signatures found above, so they have to come after
			// all the null checks.
			if(!CheckNetVarManagerFB())
			{
				stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidNetVarLibrary");
				stError = string.Format(stError, _netVarLib.LibraryName);
				return false;
			}

			if(!CheckDataItemDUT())
			{
				stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidNetVarLibrary");
				stError = string.Format(stError, _netVarLib.LibraryName);
				return false;
			}

			if(!CheckTxFB())
			{
				stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidNetVarLibrary");
				stError = string.Format(stError, _netVarLib.LibraryName);
				return false;
			}

			if(!CheckRxFB())
			{
				stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidNetVarLibrary");
				stError = string.Format(stError, _netVarLib.LibraryName);
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Method checks that unique task ids and list identifiers are not used twice and that the size of every variable type fits into its PDO.
		/// </summary>
		/// <param name="stError">Error message.</param>
		/// <param name="objectGuid">Guid of the object causing a task id conflict, Guid.Empty otherwise.</param>
		/// <returns>True if successful, false otherwise.</returns>
		public bool Check(out string stError, out Guid objectGuid)
		{
			stError = string.Empty;
			objectGuid = Guid.Empty;
			// Unique task IDs must not repeat across all managers of this protocol. List
			// identifiers only have to be unique within one manager.
			Hashtable htUniqueTaskIds = new Hashtable();

			foreach(NetVarManager nwManager in _alNetVarManager)
			{
				if(nwManager.HasUniqueTaskId)
				{
					if(htUniqueTaskIds.ContainsKey(nwManager.UniqueTaskId))
					{
						if(nwManager.NetVarObjects.Count > 0)
						{
							// A conflicting manager without objects leaves objectGuid as
							// Guid.Empty. The caller then falls back to the application GUID.
							objectGuid = ((NetVarObject)nwManager.NetVarObjects[0]).ObjectGuid;
						}
						stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "IdAlreadyUsedInAnotherTask");
						stError = string.Format(stError, nwManager.UniqueTaskIdMember, nwManager.UniqueTaskId);
						return false;
					}
					else
					{
						htUniqueTaskIds.Add(nwManager.UniqueTaskId, "");
					}
				}

				// Send and receive lists share this identifier set, so a send list and a receive
				// list of the same manager may not use the same identifier.
				ArrayList alListIdentifier = new ArrayList();

				// check list identifier
				ArrayList alList = null;
				for(int i=0; i<2; i++)
				{				
					alList = nwManager.PDOListSend;
					if(i==1)
					{
						alList = nwManager.PDOListReceive;
					}
					
					foreach(NetVarPDOList nwList in alList)
					{
						// list identifier has to be unique within the mapping entry
						if(alListIdentifier.IndexOf(nwList.ListIdentifier) >= 0)
						{
							stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ListIdentifierAlreadyUsed");
							stError = string.Format(stError, nwList.ListIdentifier);
							return false;
						}
						alListIdentifier.Add(nwList.ListIdentifier);

						// check variable types
						foreach(NetVarPDO nwPDO in nwList.PDOs)
						{
							foreach(NetVarVariable nwVary in nwPDO.Variables)
							{
								// check if a type is bigger then the packet size
								if(nwVary.TypeSize > nwPDO.PacketSize)
								{
									stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DataTypesGreaterThanPacketSizeNotSupported");
									return false;
								}
								if(nwVary.TypeSize == 0)
								{
									stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NwVarsInternalError");
									return false;
								}
							}
						}
					}
				}
			}
			
			return true;			
		}
		
		/// <summary>
		/// First part where code undle global variables is added. For more detailed description see AddGlobalDefinitions
		/// </summary>
		/// <param name="sb">StringBuilder object</param>
		/// <returns>Name of the data item variable, "DataItems_" followed by the protocol name.</returns>
		private string AddDataItemInit(StringBuilder sb)
		{
			// define datatype DataItem and initialize variable with pointer to variable
			int nOffset = 0; 
			// Data items are numbered across all managers in one sequence, with the send lists of
			// a manager first and then its receive lists. This must match the iteration order that
			// sets each PDO's start index.
			StringBuilder sbVarInit = new StringBuilder();

			foreach(NetVarManager nwManager in _alNetVarManager)
			{				
				ArrayList alList = null;
				
				for(int i=0; i<2; i++)
				{				
					alList = nwManager.PDOListSend;
					if(i==1)
					{
						alList = nwManager.PDOListReceive;
					}
					
					foreach(NetVarPDOList nwList in alList)
					{
						foreach(NetVarPDO nwPDO in nwList.PDOs)
						{
							// The PDO stores the index of its first variable in the shared data
							// item array. For example, a PDO following two PDOs with 3 and 2
							// variables gets index 5.
							nwPDO.SetIndexInDataItems(nOffset);
							foreach(NetVarVariable nwVary in nwPDO.Variables)
							{
								// The comma is only written before entries after the first, since
								// nOffset counts the entries already written.
								if(nOffset > 0)
								{
									sbVarInit.Append(", \r\n\t\t");
								}
								else
								{
									sbVarInit.Append("\r\n\t\t");
								}
								sbVarInit.AppendFormat("({0} := ADR({1})", COMPO_PADDRESS, nwVary.VarName);
								
								// add negative sign to size if type is string or wstring
								if(nwVary.VarType != null)
								{
									int nSize = nwVary.TypeSize;
									if(nwVary.VarType.Class == TypeClass.String || 
										nwVary.VarType.Class == TypeClass.WString)
									{
										nSize *= -1;
									}
									sbVarInit.AppendFormat(", {0} := {1}", COMPO_NDATALEN, nSize);
								}
								sbVarInit.Append(")");
														
								nOffset++;						
							}
						}	
					}
				}
			}
			if(sbVarInit.Length > 0)
			{
				sbVarInit.Insert(0, " := [");
				sbVarInit.Append("]");
			}
			
			// The count is turned into the upper array bound: 3 items give ARRAY[0..2]. With no
			// items the bound is clamped to 0, and ARRAY[0..0] is declared without an initializer.
			nOffset--;
			if(nOffset < 0)
			{
				nOffset = 0;
			}

			string stVarDataItems = PREFIX_NETVARDATAITEM + ProtocolName;
			// Spaces and dots in the protocol name are replaced, because the name becomes part of
			// an identifier. The same rule applies to all generated names.
			stVarDataItems = stVarDataItems.Replace(" ", "_");
			stVarDataItems = stVarDataItems.Replace(".", "_");
			sb.Append("\t" + NetVarLanguageModel.ATTRIBUTE_INIT_ON_ONLCHANGE + "\r\n");
			sb.Append("\t" + stVarDataItems +": ");
			// e.g. ARRAY[0..2] etc.
			sb.AppendFormat("ARRAY[0..{0}] OF {1}{2};\r\n", nOffset, _signDataItem.Name, sbVarInit.ToString());
			
			return stVarDataItems;
		}
		
		/// <summary>
		/// Method generates ARRAY OF [xDiagnosis types] for each Tx/Rx PDO
		/// </summary>
		/// <param name="sb"></param>
		/// <returns>Returns variable name.</returns>
		private string AddTxDiagnosis(StringBuilder sb)
		{
			// define all Tx diagnosis variables
			string stVarDiag = PREFIX_NETVARTXDIAG+ ProtocolName;
			stVarDiag = stVarDiag.Replace(" ", "_");
			stVarDiag = stVarDiag.Replace(".", "_");
			sb.Append("\t" + NetVarLanguageModel.ATTRIBUTE_INIT_ON_ONLCHANGE + "\r\n");
			sb.Append("\t" + stVarDiag +": ");			
			
			// There is one diagnosis entry per send PDO, so the upper bound is the count minus
			// one, clamped to 0.
			int nCount = PDOCountSend-1;
			if(nCount < 0)
			{
				nCount = 0;
			}

			sb.AppendFormat("ARRAY[0..{0}] OF {1};\r\n", nCount, _signDiagnosisTx.Name);

			return stVarDiag;
		}

		/// <summary>
		/// Method generates ARRAY OF [xDiagnosis types] for each Tx/Rx PDO
		/// </summary>
		/// <param name="sb"></param>
		/// <returns>Returns variable name.</returns>
		private string AddRxDiagnosis(StringBuilder sb)
		{
			// define all Rx diagnosis variables
			string stVarDiag = PREFIX_NETVARRXDIAG+ ProtocolName;
			stVarDiag = stVarDiag.Replace(" ", "_");
			stVarDiag = stVarDiag.Replace(".", "_");
			sb.Append("\t" + NetVarLanguageModel.ATTRIBUTE_INIT_ON_ONLCHANGE + "\r\n");
			sb.Append("\t" + stVarDiag +": ");			
			
			// There is one diagnosis entry per receive PDO, so the upper bound is the count minus
			// one, clamped to 0.
			int nCount = PDOCountReceive-1;
			if(nCount < 0)
			{
				nCount = 0;
			}

			sb.AppendFormat("ARRAY[0..{0}] OF {1};\r\n", nCount, _signDiagnosisRx.Name);

			return stVarDiag;
		}

		/// <summary>
		/// Method generates ARRAY OF [NetVarProtocol types] and aggreagates initialization
		/// </summary>
		/// <param name="sb">Stringbuilder object with GVL structure.</param>
		/// <param name="stVarDataItems">Variable name, e.g. DataItems.</param>
		/// <param name="stVarDiag">Variable name, e.g. TxDiagnosis/RxDiagnosis.</param>
		/// <returns>Name-String of variable, e.g. Tx_PDOs.</returns>
		private string AddTxPDOs(StringBuilder sb, string stVarDataItems, string stVarDiag)
		{
			// define all Tx PDOs
			int nPDOIndex = 0;
			StringBuilder sbVarInit = new StringBuilder();
			foreach(NetVarManager nwManager in _alNetVarManager)
			{
				// This records the position of the manager's first send PDO in the shared array.
				// DefineNetVarManager points the manager at that element.
				nwManager.IndexInTxPDOs = nPDOIndex;
				foreach(NetVarPDOList nwList in nwManager.PDOListSend)
				{
					foreach(NetVarPDO nwPDO in nwList.PDOs)
					{
						if(nPDOIndex > 0)
						{
							sbVarInit.Append(", \r\n\t\t");
						}
						else
						{
							sbVarInit.Append("\r\n\t\t");
						}
						
						// nPDOIndex is the global position of this PDO in the Tx array. It is
						// passed on, so the PDO can address its slot in the diagnosis array.
						sbVarInit.Append(nwPDO.GetTxInit(nwList.NetVarProperties, _netVarLib, _signTxFB, stVarDataItems, stVarDiag, nPDOIndex));
						nPDOIndex = nPDOIndex + 1;
					}										
				}									
			}

			string stVar = PREFIX_NETVARTXPDOS + ProtocolName;
			stVar = stVar.Replace(" ", "_");
			stVar = stVar.Replace(".", "_");
			if(sbVarInit.Length > 0)
			{
				sbVarInit.Insert(0, " := [");
				sbVarInit.Append("]");
			}
			
			// The count becomes the upper bound of the array, clamped to 0 when there are no send
			// PDOs.
			nPDOIndex = nPDOIndex - 1;
			if(nPDOIndex < 0)
			{
				nPDOIndex = 0;
			}
			
			sb.Append("\t" + NetVarLanguageModel.ATTRIBUTE_INIT_ON_ONLCHANGE + "\r\n");
			sb.Append("\t" + stVar +": ");
			// e.g. ARRAY[0..2] etc.
			sb.AppendFormat("ARRAY[0..{0}] OF {1}{2};\r\n", nPDOIndex, _signTxFB.Name, sbVarInit.ToString());

			return stVar;
		}
		
		/// <summary>
		/// Method generates ARRAY OF [NetVarProtocol types] and aggreagates initialization
		/// </summary>
		/// <param name="sb">Stringbuilder object with GVL structure.</param>
		/// <param name="stVarDataItems">Variable name, e.g. DataItems.</param>
		/// <param name="stVarDiag">Variable name, e.g. TxDiagnosis/RxDiagnosis.</param>
		/// <returns>Name-String of variable, e.g. Rx_PDOs.</returns>
		private string AddRxPDOs(StringBuilder sb, string stVarDataItems, string stVarDiag)
		{
			// define all Rx PDOs
			int nPDOIndex = 0;
			StringBuilder sbVarInit = new StringBuilder();
			foreach(NetVarManager nwManager in _alNetVarManager)
			{
				// This records the position of the manager's first receive PDO in the shared
				// array. DefineNetVarManager points the manager at that element.
				nwManager.IndexInRxPDOs = nPDOIndex;
				foreach(NetVarPDOList nwList in nwManager.PDOListReceive)
				{
					foreach(NetVarPDO nwPDO in nwList.PDOs)
					{
						if(nPDOIndex > 0)
						{
							sbVarInit.Append(", \r\n\t\t");
						}
						else
						{
							sbVarInit.Append("\r\n\t\t");
						}
						
						sbVarInit.Append(nwPDO.GetRxInit(nwList.NetVarProperties, _netVarLib, _signRxFB, stVarDataItems, stVarDiag, nPDOIndex));
						nPDOIndex = nPDOIndex + 1;
					}										
				}							
			}

			string stVar = PREFIX_NETVARRXPDOS + ProtocolName;
			stVar = stVar.Replace(" ", "_");
			stVar = stVar.Replace(".", "_");
			if(sbVarInit.Length > 0)
			{
				sbVarInit.Insert(0, " := [");
				sbVarInit.Append("]");
			}
			
			// The count becomes the upper bound of the array, clamped to 0 when there are no
			// receive PDOs.
			nPDOIndex = nPDOIndex - 1;
			if(nPDOIndex < 0)
			{
				nPDOIndex = 0;
			}
			
			sb.Append("\t" + NetVarLanguageModel.ATTRIBUTE_INIT_ON_ONLCHANGE + "\r\n");
			sb.Append("\t" + stVar +": ");
			// e.g. ARRAY[0..2] etc.
			sb.AppendFormat("ARRAY[0..{0}] OF {1}{2};\r\n", nPDOIndex, _signRxFB.Name, sbVarInit.ToString());

			return stVar;
		}
		
		/// <summary>
		/// Method generates ARRAY OF [NetVarManager types] and adds this to variable definition section in GVL.
		/// </summary>
		/// <param name="sb">StringBuilder with variable definition section</param>
		/// <param name="stVarNameTxPDOArray">Name-String of variable TxPDO.</param>
		/// <param name="stVarNameRxPDOArray">Name-String of variable RxPDO.</param>
		private void DefineNetVarManager(StringBuilder sb, string stVarNameTxPDOArray, string stVarNameRxPDOArray)
		{
			for(int i = 0; i < _alNetVarManager.Count; i ++)
			{
				NetVarManager nmManager = _alNetVarManager[i] as NetVarManager;
				
				// Managers without any PDOs get no variable and no VarNWMan. The list index i
				// still goes into the name, so two managers of the same task get distinct names.
				if(nmManager.PDOCountReceive > 0 || nmManager.PDOCountSend > 0)
				{
					// generated NetVarManager variables are unique within each network
					string stVarNetVarManager = PREFIX_NETVARMANAGER + ProtocolName + "_" + nmManager.TaskName + "_" + i.ToString() ;
					stVarNetVarManager = stVarNetVarManager.Replace(" ", "_");
					stVarNetVarManager = stVarNetVarManager.Replace(".", "_");
					sb.Append("\t" + NetVarLanguageModel.ATTRIBUTE_INIT_ON_ONLCHANGE + "\r\n");
					sb.AppendFormat("\t{0}: {1} := ", stVarNetVarManager, _signNetVarManager.Name);
					
					// add PDO-counts and pointer to array of PDOs, Tx
					sb.AppendFormat("({0} := {1}, ", COMPO_NNETVARPDO_TX, nmManager.PDOCountSend-1);
					
					if(nmManager.PDOCountSend > 0)
					{
						sb.AppendFormat("{0} := ADR({1}[{2}]), ", COMPO_PNETVARPDO_TX, stVarNameTxPDOArray, nmManager.IndexInTxPDOs);
					}
					else
					{
						sb.AppendFormat("{0} := 0, ", COMPO_PNETVARPDO_TX);
					}

					sb.AppendFormat("{0} := {1}, ", COMPO_NNETVARPDO_RX, nmManager.PDOCountReceive-1);
					if(nmManager.PDOCountReceive > 0)
					{
						sb.AppendFormat("{0} := ADR({1}[{2}]), ", COMPO_PNETVARPDO_RX, stVarNameRxPDOArray, nmManager.IndexInRxPDOs);
					}
					else
					{
						sb.AppendFormat("{0} := 0, ", COMPO_PNETVARPDO_RX);
					}

					// iterate through NetVarManager library parameters				
					INetVarProperties nwVarProps = nmManager.NetVarProperties;
					// Only library parameters belonging to the manager signature are emitted. A
					// value missing in the properties falls back to the parameter default.
					foreach(INetVarParameter nwParam in _netVarLib.Parameter)
					{
						if(nwParam.Signature != _signNetVarManager)
						{
							continue;			
						}
						
						string stValue = string.Empty;			
						if(!nwVarProps.GetParameterValue(nwParam.Name, out stValue))
						{
							stValue = nwParam.DefaultValue;
						}
						stValue = NetVarLanguageModel.FormatInitValue(stValue, nwParam.Type);
						sb.AppendFormat("{0} := {1}, ", nwParam.VariableName, stValue);
					}

					string stByteSwap = "FALSE";
					if(_bMotorolaByteOrder)
					{
						stByteSwap = "TRUE";
					}
					// bByteSwap is always the last component, because it closes the initializer
					// list without a trailing comma.
					sb.AppendFormat("{0} := {1});\r\n", COMPO_BBYTESWAP, stByteSwap);			
					// The generated variable name is stored on the manager, so code generated
					// later can refer to this instance.
					nmManager.VarNWMan = stVarNetVarManager;					
				}
			}						
		}
		
		/// <summary>
		/// Method checks if Tx FB has all required variables.
		/// </summary>
		/// <returns>True if successful, false otherwise.</returns>
		private bool CheckTxFB()
		{
			if(!FindCompo(_signTxFB.Inputs, COMPO_NINDEX))
			{
				return false;
			}
			if(!FindCompo(_signTxFB.Inputs, COMPO_NSUBINDEX))
			{
				return false;
			}					
			if(!FindCompo(_signTxFB.Inputs, COMPO_INHIBITTIMER))
			{
				return false;
			}					
			if(!FindCompo(_signTxFB.Inputs, COMPO_REPEATTIMER))
			{
				return false;
			}					
			if(!FindCompo(_signTxFB.Inputs, COMPO_PDATAITEMS))
			{
				return false;
			}					
			if(!FindCompo(_signTxFB.Inputs, COMPO_NDATAITEMS))
			{
				return false;
			}					
			if(!FindCompo(_signTxFB.Inputs, COMPO_BWITHCHECKSUM))
			{
				return false;
			}					
			if(!FindCompo(_signTxFB.Inputs, COMPO_BYCHECKSUM))
			{
				return false;
			}					
			if(!FindCompo(_signTxFB.Inputs, COMPO_BWITHACKNOWLEDGE))
			{
				return false;
			}					
			if(!FindCompo(_signTxFB.Inputs, COMPO_PBEXPRESSION))
			{
				return false;
			}					
			if(!FindCompo(_signTxFB.Inputs, COMPO_DIAGNOSISTX))
			{
				return false;
			}					
			return true;
		}

		/// <summary>
		/// Method checks if Rx FB has all required variables.
		/// </summary>
		/// <returns>True if successful, false otherwise.</returns>
		private bool CheckRxFB()
		{
			if(!FindCompo(_signRxFB.Inputs, COMPO_NINDEX))
			{
				return false;
			}
			if(!FindCompo(_signRxFB.Inputs, COMPO_NSUBINDEX))
			{
				return false;
			}					
			if(!FindCompo(_signRxFB.Inputs, COMPO_NDATAITEMS))
			{
				return false;
			}					
			if(!FindCompo(_signRxFB.Inputs, COMPO_PDATAITEMS))
			{
				return false;
			}					
			if(!FindCompo(_signRxFB.Inputs, COMPO_TIMEOUT))
			{
				return false;
			}					
			if(!FindCompo(_signRxFB.Inputs, COMPO_BYCHECKSUM))
			{
				return false;
			}					
			if(!FindCompo(_signRxFB.Inputs, COMPO_DIAGNOSISRX))
			{
				return false;
			}					
			return true;
		}
	
	
		/// <summary>
		/// Method checks if network variable data item has all required variables.
		/// </summary>
		/// <returns>True if successful, false otherwise.</returns>
		private bool CheckDataItemDUT()
		{
			// A data item is a data type rather than a block, so all its members are searched
			// instead of only inputs.
			if(!FindCompo(_signDataItem.All, COMPO_PADDRESS))
			{
				return false;
			}
			if(!FindCompo(_signDataItem.All, COMPO_NDATALEN))
			{
				return false;
			}
			return true;
		}
			
		/// <summary>
		/// Method checks if NetVarManager FB has all required variables.
		/// </summary>
		/// <returns>True if successful, false otherwise.</returns>
		private bool CheckNetVarManagerFB()
		{
			if(!FindCompo(_signNetVarManager.Inputs, COMPO_NNETVARPDO_RX))
			{
				return false;
			}
			if(!FindCompo(_signNetVarManager.Inputs, COMPO_PNETVARPDO_RX))
			{
				return false;
			}					
			if(!FindCompo(_signNetVarManager.Inputs, COMPO_NNETVARPDO_TX))
			{
				return false;
			}					
			if(!FindCompo(_signNetVarManager.Inputs, COMPO_PNETVARPDO_TX))
			{
				return false;
			}					
			if(!FindCompo(_signNetVarManager.Inputs, COMPO_BBYTESWAP))
			{
				return false;
			}					
			return true;
		}
		
		/// <summary>
		/// Method checks if the given variables contain variable stCompoName by linear search algorithm.
		/// </summary>
		/// <param name="vars"></param>
		/// <param name="stCompoName"></param>
		/// <returns>True if the variables contain stCompoName, false otherwise.</returns>
		private static bool FindCompo(IVariable[] vars, string stCompoName)
		{
			foreach(IVariable nwVar in vars)
			{
				// The match ignores case, so a library may spell a component name with different
				// casing.
				if(nwVar.Name.ToUpperInvariant() == stCompoName.ToUpperInvariant())
				{
					return true;
				}
			}
			return false;
		}
		
		#endregion
	}
}
