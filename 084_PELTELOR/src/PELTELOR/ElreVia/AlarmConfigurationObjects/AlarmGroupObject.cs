using System;
using static PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration.Utils;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using System.Collections;
using System.Diagnostics;
using PELTELOR.ElreVia.Utilities;
using System.Collections.Generic;
using PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration;
using PELTELOR.ElreVia.DataSourceObject;
using PELTELOR.ElreVia.TextList;
using System.Linq;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	[StorageVersion("3.4.3.0")]  // VersionString: 3.4.3 SP11 PL8
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{21F4ED1D-EC95-4666-820E-4ABF64D93D6B}")]
	sealed class AlarmGroupObject : AlarmConfigurationChildObject, IAlarmGroupObject3
	{
		// Persistent Daten
		[StorageVersion("3.4.3.0")]
		[DefaultDuplication(DuplicationMethod.ResetDefaultValue)]
		[DefaultSerialization("InternalID")]
		private uint _uiID = 0;

		[StorageVersion("3.4.3.0")]  // VersionString: 3.4.3 SP11 PL8
		[DefaultDuplication(DuplicationMethod.ResetDefaultValue)]
		[DefaultSerialization("Deactivation")]
		private string _stDeactivation = String.Empty;

		/// <summary>
		/// Kept when the object is copied to another project, dropped when copied within the same
		/// project.
		/// </summary>
		[DefaultSerialization("TextListReference")]
		[StorageVersion("3.4.3.0")]  // VersionString: 3.4.3 SP11 PL8
		[DefaultDuplication(DuplicationMethod.IgnoreIfCopiedToSameProject)]
		NameGuidReference _textListReference = null;

		[DefaultSerialization("AlarmStorage")]
		[StorageVersion("3.4.3.0")]  // VersionString: 3.4.3 SP11 PL8
		[DefaultDuplication(DuplicationMethod.IgnoreIfCopiedToSameProject)]
		NameGuidReference _alarmStorageReference = null;

		// Temporäre Daten
		PELTELOR.ElreVia.TextList.ITextListObject _textList = null;
		IAlarmStorageObject _alarmStorage = null;

		/// <summary>
		/// Keyed by the alarm ID string; values are IAlarm.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.IgnoreIfCopiedToSameProject)]  // VersionString: 3.4.3 SP11 PL8
		[DefaultSerialization("Alarms")]
		[StorageVersion("3.4.3.0")]  // VersionString: 3.4.3 SP11 PL8
		Hashtable _htAlarms = new Hashtable();
		/// <summary>
		/// Built lazily on the first GetAlarm(uint). Null means not built yet. AddAlarm and
		/// RemoveAlarm keep it in step only once it exists.
		/// </summary>
		Dictionary<uint, IAlarm> _htAlarmsByInternalID = null;

		Dictionary<IAlarm, long> _htEnumValuesByAlarms = null;
		[DefaultDuplication(DuplicationMethod.IgnoreIfCopiedToSameProject)]
		[DefaultSerialization("LanguageModelData")]
		[StorageVersion("3.4.3.0")]  // VersionString: 3.4.3 SP11 PL8
		AlarmGroupLanguageModelData _alarmGroupLanguageModelData = new AlarmGroupLanguageModelData();

		private AlarmIdGenerator _idGen = new AlarmIdGenerator();

		/// <summary>
		/// Orders alarms ascending by internal ID. Enum values and the ST code order depend on
		/// this.
		/// </summary>
		private class AlarmComparer : IComparer<IAlarm>
		{
			public int Compare(IAlarm x, IAlarm y)
			{
				return x.InternalID.CompareTo(y.InternalID);
			}
		}

		public AlarmGroupObject()
			:
			base()
		{
			// Subscribes to the system-wide text list notifier so ID renames in the referenced
			// list reach this group.
			PELTELOR.ElreVia.TextList.ITextListObjectChangeNotifier changeNotifier =
				(PELTELOR.ElreVia.TextList.ITextListObjectChangeNotifier)Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(PELTELOR.ElreVia.TextList.ITextListObjectChangeNotifier).FullName);
			changeNotifier.TextListRowChanged += new PELTELOR.ElreVia.TextList.TextListRowEventHandler(OnTextListRowChanged);

			// 0 means no ID assigned yet; OnObjectMgr_ObjectAdded relies on this.
			_uiID = 0;  // id for alarm group
		}

		/// <summary>
		/// Removes the handler added in the constructor.
		/// </summary>
		~AlarmGroupObject()
		{
			PELTELOR.ElreVia.TextList.ITextListObjectChangeNotifier changeNotifier =
				(PELTELOR.ElreVia.TextList.ITextListObjectChangeNotifier)Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(PELTELOR.ElreVia.TextList.ITextListObjectChangeNotifier).FullName);
			changeNotifier.TextListRowChanged -= new PELTELOR.ElreVia.TextList.TextListRowEventHandler(OnTextListRowChanged);
		}

		/// <summary>
		/// Only changes in column 0 of a text list are handled. The list counts as ours if its guid
		/// or its name matches the stored reference.
		/// </summary>
		void OnTextListRowChanged(object sender, TextListRowChangedEventArgs e)
		{
			if (0 == e.ColumnIndex && null != _textListReference && Guid.Empty != e.ObjectGuid)
			{
				IMetaObject objTextList = SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid);

				if (e.ObjectGuid.Equals(_textListReference.Guid) || objTextList.Name.Equals(_textListReference.Name))
				{
					// Guid and project handle are captured before the updates, because
					// UpdateHigherPrioAlarmReferences needs them if _metaObject is gone by then.
					Guid g = Guid.Empty;
					int iProjectHandle = -1;
					if (null != _metaObject)
					{
						g = _metaObject.ObjectGuid;
						iProjectHandle = _metaObject.ProjectHandle;
					}

					// IDs are renamed before the higher-priority references are updated.
					UpdateAlarmID(e);
					UpdateHigherPrioAlarmReferences(e, g, iProjectHandle);
				}
			}
		}

		protected override void OnObjectMgr_ObjectModified(int nProjectHandle, Guid objectGuid)
		{
			if (_textListReference != null)
			{
				// Drops the cached text list so the TextList getter loads the modified one again.
				if (objectGuid.Equals(_textListReference.Guid))
				{
					_textList = null;
				}
				// When this group itself was modified in the same project, the reference keeps its
				// guid but takes the group's name. A lookup by name then searches for a text list
				// named like the group.
				if (_metaObject != null)
				{
					Guid g = _metaObject.ObjectGuid;
					if (g.Equals(objectGuid))
					{
						int id = _metaObject.ProjectHandle;
						if (id.Equals(nProjectHandle))
						{
							// new Name for TextList
							_textListReference = new NameGuidReference(_textListReference.Guid, _metaObject.Name);
							_textList = null;
						}
					}
				}
			}
			// Every modified object is read here, but only alarm classes are handled further.
			IMetaObject mo = Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
			if ( typeof(IAlarmClassObject).IsAssignableFrom((mo.Object).GetType()) )
			{
				IAlarmClassObject alarmClass = (IAlarmClassObject)mo.Object;
				PELTELOR.ElreVia.ObjectManagerUtilities.IObjectManagerUtilities3 omu3 =
					AlarmCommon.ObjectManagerUtilities as PELTELOR.ElreVia.ObjectManagerUtilities.IObjectManagerUtilities3;

				bool bChanged = false;
				IAlarm[] alarms = Alarms;
				if (alarms != null)
				{
					for (int i = 0; i < alarms.Length; i++)
					{
						IAlarmClassObject alCl = null;
						try
						{
							alCl = alarms[i].GetAlarmClass(nProjectHandle);
							if (alCl != null && alCl.MetaObject != null &&
								alarmClass.MetaObject.ObjectGuid.Equals(alCl.MetaObject.ObjectGuid))
							{
								// update alarm reference if they have the same parent object
								if (null != omu3 && omu3.HaveSameParent(_metaObject, mo, typeof(IAlarmConfigurationObject)))
								{
									alarms[i].SetAlarmClass(alarmClass);
								}

								bChanged = true;
							}
						}
						catch (AlarmClassNotFoundException)
						{
							// no changes needed
						}
					}
				}

				if (bChanged)
				{
					SetChanged();
				}
			}
		}

		/// <summary>
		/// Alarms that refer to the removed class, or whose class can no longer be resolved, lose
		/// their class reference. Removing a text list only drops the cache; the reference stays so
		/// the getter can search by name.
		/// </summary>
		protected override void OnObjectMgr_ObjectRemoved(Type objectType, int iProjectHandle, Guid objectGuid, Guid parentObjectGuid, string objectName)
		{
			if (typeof(IAlarmClassObject).IsAssignableFrom(objectType))
			{
				IAlarm[] alarms = Alarms;
				if (alarms != null)
				{
					for (int i = 0; i < alarms.Length; i++)
					{
						try
						{
							IAlarmClassObject alCl = alarms[i].GetAlarmClass(iProjectHandle);
							if ( alCl != null )
							{
								Guid id = alCl.MetaObject.ObjectGuid;
								if (id.Equals(objectGuid) && (alCl.MetaObject.ProjectHandle == iProjectHandle))
								{
									// remove alarm refrence
									alarms[i].SetAlarmClass(null);
								}
							}
						}
						catch (AlarmClassNotFoundException)
						{
							// remove alarm refrence
							alarms[i].SetAlarmClass(null);
						}
					}
				}
			}
			else if (typeof(ITextListObject).IsAssignableFrom(objectType))
			{
				_textList = null;
			}
		}

		protected override void OnObjectMgr_ObjectAdded(int iProjectHandle, Guid objectGuid)
		{
			IMetaObjectStub stub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, objectGuid);

			if ( typeof(ITextListObject).IsAssignableFrom(stub.ObjectType) )
			{
				bool bRef = false;
				if (_textListReference != null)
				{
					try
					{
						IMetaObjectStub stubRef = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, _textListReference.Guid);
						bRef = true;
					}
					catch
					{
						// no info needed, object was deleted
					}
				}

				// Our referenced text list no longer resolves and a list named like this group
				// appeared. Marking the group changed lets it pick up the new list.
				if (!bRef && _metaObject != null && stub.Name.Equals(_metaObject.Name))
				{
					// find new object with same name
					SetChanged();
				}
			}
			else if ( typeof(IAlarmGroupObject).IsAssignableFrom(stub.ObjectType) )
			{
				// set Id if it's not already set
				IMetaObject metaObjToModify = null;
				try
				{
					metaObjToModify = Core.SystemInstances.ObjectMgr.GetObjectToModify(stub.ProjectHandle, stub.ObjectGuid);
				}
				catch (System.Exception)
				{
				}
				if (metaObjToModify != null)
				{
					AlarmGroupObject alGroup = metaObjToModify.Object as AlarmGroupObject;
					if ( alGroup != null && alGroup._uiID == 0 )
					{
						IMetaObject parentObject = Core.SystemInstances.ObjectMgr.GetObjectToRead(stub.ProjectHandle, stub.ParentObjectGuid);
						AlarmConfigurationObject alConfigObj = parentObject.Object as AlarmConfigurationObject;

						Debug.Assert( null != alConfigObj, "Class AlarmGroupObject needs an instance of AlarmConfigurationObject as parent object" );

						Core.Objects.IUniqueIdGenerator idGen = alConfigObj.GetChildElementUniqueIdGenerator();
						alGroup._uiID = (uint)idGen.GetNext(true);
					}

					// The modifiable object is handed back whether or not an ID was assigned.
					Core.SystemInstances.ObjectMgr.SetObject(metaObjToModify, true, null);
				}
			}
		}

		void SetChanged()
		{
			IMetaObject mo = GetChangeableObject();
			if (null != mo)
			{
				Core.SystemInstances.ObjectMgr.SetObject(mo, true, null);
			}
		}

		/// <summary>
		/// Returns _metaObject if it is already modifiable, otherwise a modifiable instance fetched
		/// from the object manager. Returns null when there is no meta object or the fetch fails.
		/// Callers pass the result back with SetObject.
		/// </summary>
		IMetaObject GetChangeableObject()
		{
			IMetaObject moTextList = null;
			if (null != _metaObject)
			{
				if (null != _metaObject && _metaObject.IsToModify)
				{
					moTextList = _metaObject;
				}
				else
				{
					try
					{
						moTextList = Core.SystemInstances.ObjectMgr.GetObjectToModify( _metaObject.ProjectHandle, _metaObject.ObjectGuid );
					}
					catch
					{
						// ignore it
					}
				}
			}

			return moTextList;
		}

		/// <summary>
		/// Works on the modifiable copy of this group, not on this instance. The alarm is removed
		/// and added again because the hashtable key is the ID; changing the ID in place would
		/// leave it under its old key.
		/// </summary>
		void UpdateAlarmID(TextListRowChangedEventArgs e)
		{
			IAlarm alarm = GetAlarm(e.OldValue);
			if (null != alarm)
			{
				IMetaObject mo = GetChangeableObject();
				if (null != mo)
				{
					IAlarmGroupObject ago = (IAlarmGroupObject)mo.Object;
					alarm = ago.GetAlarm(e.OldValue);
					if (null == alarm)
					{
						// die Id wird in einer tieferliegenden Objekthierarchiestufe verwendet, also ausstieg
						SystemInstances.ObjectMgr.SetObject(mo, false, null);
						return;
					}

					ago.RemoveAlarm(alarm);
					alarm.ID = e.NewValue;
					ago.AddAlarm(alarm);

					Core.SystemInstances.ObjectMgr.SetObject(mo, true, null);
				}
			}
		}

		/// <summary>
		/// Collects the IDs of alarms whose higher-priority alarm was the old value first. It then
		/// looks them up again in the modifiable copy and sets them to the new value there.
		/// </summary>
		void UpdateHigherPrioAlarmReferences(TextListRowChangedEventArgs e, Guid gdObject, int iProjectHandle)
		{
			IAlarm[] alarms = Alarms;
			if (alarms != null)
			{
				Dictionary<string, object> dict = new Dictionary<string, object>();
				for (int i = 0; i < alarms.Length; i++)
				{
					if (alarms[i].HigherPrioAlarm != null && e.OldValue.Equals(alarms[i].HigherPrioAlarm))
					{
						dict.Add(alarms[i].ID, null);
					}
				}

				if (0 < dict.Count)
				{
					// set reference to AlarmGroupObject
					if (null == _metaObject && !gdObject.Equals( Guid.Empty ) && -1 != iProjectHandle)
					{
						_metaObject = Core.SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle,  gdObject );
					}

					IMetaObject mo = GetChangeableObject();

					if (null != mo)
					{
						IAlarmGroupObject ago = (IAlarmGroupObject)mo.Object;
						foreach (string strID in dict.Keys)
						{
							IAlarm al = ago.GetAlarm(strID);
							al.HigherPrioAlarm = e.NewValue;
						}

						// set alarm group object changed
						Core.SystemInstances.ObjectMgr.SetObject(mo, true, null);
					}
				}
			}
		}

		public Guid Namespace
		{
			get
			{
				return Guids.ALARM_GROUP_NAMESPACE;
			}
		}

		#region properties

		internal NameGuidReference TextListReference
		{
			get
			{
				return _textListReference;
			}
			set
			{
				_textListReference = value;
			}
		}

		public uint InternalID
		{
			get
			{
				return _uiID;
			}
		}

		/// <summary>
		/// Gets or sets the deactivation condition.
		/// It is used to build the ST language model.
		/// </summary>
		/// <example>For deactivation condition there are possible entries: 
		/// NAME := &lt;name of variable, property or function&gt;
		/// NAME := !&lt;name of variable, property or function&gt;
		/// NAME := 0..255</example>
		public string Deactivation
		{
			get
			{
				return _stDeactivation;
			}
			set
			{
				_stDeactivation = value;
			}
		}

		/// <summary>
		/// Gets the alarms. The sort order is the internal id of alarm.
		/// </summary>
		public IAlarm[] Alarms
		{
			get
			{
				int nCount = _htAlarms.Count;
				IAlarm[] alarms = new IAlarm[nCount];
				int i = 0;
				foreach (object obj in _htAlarms.Values)
				{
					alarms[i] = (IAlarm)obj;
					i++;
				}

				List<IAlarm> alarmList = new List<IAlarm>();
				alarmList.AddRange(alarms);
				alarmList.Sort(new AlarmComparer());
				alarms = alarmList.ToArray();

				return alarms;
			}
		}

		/// <summary>
		/// Alarms are keyed by their ID string, and an alarm whose ID is already present is ignored
		/// without notice. An internal ID of 0, or one already held by another alarm, is replaced
		/// by the next free value from the group's generator.
		/// </summary>
		public void AddAlarm(IAlarm alarm)
		{
			if (!_htAlarms.ContainsKey(alarm.ID))
			{
				if (alarm.InternalID == 0 || null != FindAlarmByInternalID(alarm.InternalID))
				{
					Alarm intAlarm = alarm as Alarm;
					Debug.Assert( null != intAlarm, "Class AlarmGroupObject needs an instance of Alarm in method AddAlarm" );
					intAlarm.InternalID = (uint)_idGen.GetNext(true);
					// check if this id is already in use
					while (null != FindAlarmByInternalID(intAlarm.InternalID))
					{
						intAlarm.InternalID = (uint)_idGen.GetNext(true);
					}
				}
				// Marks the final internal ID as used so the generator never hands it out again.
				// RemoveAlarm never unmarks it, so IDs of removed alarms are not reused.
				_idGen.Use(alarm.InternalID);

				_htAlarms.Add(alarm.ID, alarm);

				if (null != _htAlarmsByInternalID)
				{
					Debug.Assert(!_htAlarmsByInternalID.ContainsKey(alarm.InternalID), 
						"!_htAlarmsByInternalID.ContainsKey(alarm.InternalID)");
					_htAlarmsByInternalID.Add(alarm.InternalID, alarm);
				}

				// Enum values are positions in internal-ID order, so any add or remove can shift
				// the values of other alarms.
				FillEnumValuesHashtable();
			}
		}

		public void RemoveAlarm(IAlarm alarm)
		{
			// bei eigenen Textlisten wird die AlarmListe auch enthalten sein, nicht aber bei globalen
			if (_htAlarms.ContainsKey(alarm.ID))
			{
				_htAlarms.Remove(alarm.ID);

				if (null != _htAlarmsByInternalID)
				{
					_htAlarmsByInternalID.Remove(alarm.InternalID);
				}

				FillEnumValuesHashtable();
			}
			else
			{
				Debug.Assert( false, String.Format( "Alarm with ID '{0}' not found in hashtable", alarm.ID ) );
			}
		}

		public IAlarm GetAlarm(string stID)
		{
			IAlarm ret = null;
			if (_htAlarms.ContainsKey(stID))
			{
				ret = (IAlarm)_htAlarms[stID];
				Debug.Assert(stID.Equals(ret.ID), "ID of alarm is not equal to key in hashtable");
			}

			return ret;
		}

		public IAlarm GetAlarm(uint uiID)
		{
			if (null == _htAlarmsByInternalID)
			{
				_htAlarmsByInternalID = new Dictionary<uint, IAlarm>();
				IAlarm[] alarms = Alarms;

				if (alarms != null)
				{
					for (int i = 0; i < alarms.Length; i++)
					{
						// Uses the indexer instead of Add so duplicate internal IDs do not throw;
						// the alarm written last wins.
						this._htAlarmsByInternalID[alarms[i].InternalID] = alarms[i];
					}
				}
			}

			IAlarm ret = null;
			_htAlarmsByInternalID.TryGetValue(uiID, out ret);
			return ret;
		}

		IAlarm FindAlarmByInternalID(uint id)
		{
			// Linear scan over the hashtable itself, so it is correct even while the lazy lookup
			// is missing or out of date.
			return Fun.Find<IAlarm>(alarm => alarm.InternalID == id, _htAlarms.Values.Cast<IAlarm>());
		}

		#region ILanguageModelProvider Members

		/// <summary>
		/// Gets the text list of all alarms.
		/// </summary>
		public PELTELOR.ElreVia.TextList.ITextListObject TextList
		{
			// Cache rules: a cached list whose meta object is gone counts as deleted. A missing
			// list is reloaded by guid, then by name. Needs _metaObject when a reload happens, and
			// throws TextListNotFoundException if neither guid nor name resolves. Returns null
			// when no reference is set.
			get
			{
				// check if referenced object was deleted
				if (null != _textList && null == _textList.MetaObject)
				{
					_textList = null;
				}

				if (null == _textList && null != _textListReference)
				{
					int iProjectHandle = _metaObject.ProjectHandle;

					try
					{
						IMetaObject moTextList = Core.SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, _textListReference.Guid);
						_textList = (ITextListObject)moTextList.Object;
					}
					catch (InvalidObjectGuidException)
					{
						// object with reference not available anymore
						// try to find object with same name
						string stTextListName = _textListReference.Name;
						IMetaObject moTextList = AlarmCommon.ObjectManagerUtilities.FindObject(iProjectHandle, typeof(ITextListObject), stTextListName);
						if (null == moTextList)
						{
							throw new TextListNotFoundException(stTextListName);
						}
						_textList = (ITextListObject)moTextList.Object;
					}
				}

				return _textList;
			}
		}

		#endregion

		/// <summary>
		/// Gets the IAlarmStorageObject object which is assigned to this 
		/// AlarmGroupObject.
		/// </summary>
		/// <exception cref="AlarmStorageNotFoundException">if alarm storage is not found.</exception>
		public IAlarmStorageObject GetAlarmStorage(int iProjectHandle)
		{
			// check if object reference was deleted
			if ((null == _alarmStorage && null != _alarmStorageReference) ||
				(null != _alarmStorage && null == _alarmStorage.MetaObject))
			{
				try
				{
					IMetaObject moAlStorage = Core.SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, _alarmStorageReference.Guid);
					_alarmStorage = (IAlarmStorageObject)moAlStorage.Object;
				}
				catch (InvalidObjectGuidException)
				{
					// object with reference not available anymore
					// try to find object with same name
					string stAlarmStorageName = _alarmStorageReference.Name;
					IMetaObject moAlStorage = AlarmCommon.ObjectManagerUtilities.FindObject(iProjectHandle, typeof(IAlarmStorageObject), stAlarmStorageName);
					if (null == moAlStorage)
					{
						throw new AlarmStorageNotFoundException(stAlarmStorageName);
					}
					_alarmStorage = (IAlarmStorageObject)moAlStorage.Object;
				}
			}

			return _alarmStorage;
		}

		/// <summary>
		/// Sets the alarm storage. This link is used to update the alarm storage links in the 
		/// AlarmGroupObject objects. With methods GetAlarmStorage_ and GetLinksToObject_ the 
		/// links are checked.
		/// </summary>
		public void SetAlarmStorage(IAlarmStorageObject value)
		{
			_alarmStorage = value;

			if (null == value)
			{
				_alarmStorageReference = null;
			}
			else
			{
				_alarmStorageReference = new NameGuidReference(_alarmStorage.MetaObject.ObjectGuid, _alarmStorage.MetaObject.Name);
			}
		}

		/// <summary>
		/// Sets the TextList object which is assigned to this AlarmGroupObject.
		/// </summary>
		/// <param name="textListObject">to get the name of textlist.</param>
		public void SetTextList(PELTELOR.ElreVia.TextList.ITextListObject textListObject)
		{
			NameGuidReference nameGuidObjRef = new NameGuidReference(textListObject.MetaObject.ObjectGuid, textListObject.MetaObject.Name);
			_textList = textListObject;
			this.TextListReference = nameGuidObjRef;
		}
		#endregion

		#region ST Model
		/// <summary>
		/// Gets the ST language model.
		/// </summary>
		/// <returns>the language model.</returns>
		/// <example>APG_Alarm := 
		/// (
		///	 setvalue := adrSetValue,
		///	 setvalue := adrSetValue,
		///	 name := 'group_name'
		/// );
		/// </example>
		public string GetLanguageModel2(out List<List<string>> codeTables)
		{
			codeTables = new List<List<string>>();
			return DoGetLanguageModel(codeTables, null, null, null);
		}

		/// <summary>
		/// Code generation for these objects is executed with GetLanguageModel2.
		/// </summary>
		public bool NeedsContextForLanguageModelProvision 
		{ 
			get { return false; } 
		}


		/// <summary>
		/// Returns the ST language model for the variable declaration part.
		/// </summary>
		/// <returns>the ST language model for the variable declaration part.</returns>
		/// <example>APG_Alarm : PELTELOR_ALARM.ALARM_GROUP :=
		/// (
		///	 set_value := ADR( g_messages ),
		///	 reset_value := ADR( g_messages_reset ),
		///	 name := 'LIST_ALARM_CLASS'
		/// );
		/// </example>
		public string GetLanguageModel()
		{
			return DoGetLanguageModel(null, null, null, null);
		}

		/// <summary>
		/// Gets the ST language model.
		/// </summary>
		/// <param name="stPrefix">the prefix.</param>
		/// <param name="stAppPath">the app path.</param>
		/// <param name="dutMembers">the dut members.</param>
		/// <returns></returns>
		public string GetLanguageModel(string stPrefix, string stAppPath, ICollection<IDutEntryMember> dutMembers)
		{
			return DoGetLanguageModel(null, stPrefix, stAppPath, dutMembers);
		}

		/// <summary>
		/// Returns the ST language model.
		/// </summary>
		/// <returns>the ST language model.</returns>
		/// <example>APG_Alarm := 
		/// (
		///	 setvalue := adrSetValue,
		///	 setvalue := adrSetValue,
		///	 name := 'group_name'
		/// );
		/// </example>
		private string DoGetLanguageModel(List<List<string>> codeTables, string stPrefix, string stAppPath, ICollection<IDutEntryMember> dutMembers)
		{
			// The visu-relevant check runs before any code is generated and needs _metaObject.
			EventListener.CheckVisuRelevantAlarmObjectChanged(this.GetType(), _metaObject.ProjectHandle, _metaObject.ObjectGuid, _metaObject.ObjectGuid);
			AlarmGroupSTCodeGenerator generator = new AlarmGroupSTCodeGenerator(this, stPrefix, stAppPath, dutMembers);
			return generator.GetLanguageModel(codeTables);
		}
		#endregion

		/// <summary>
		/// Returns a dictionary with key: internalID, value = list of alarms using the value of 
		/// internalID. Therefore a list is needed instead of a single value to use the 
		/// property Key of _htAlarms. It is 'Member 'System.Collections.Hashtable.Item.get' has no 
		/// side effects' + build error in case of _htAlarms[internalID]. Seems like a bug of .NET compiler.
		/// </summary>
		/// <returns></returns>
		Dictionary<uint, List<IAlarm>> FillDictInternalId2AlarmsUsingThatId()
		{
			Dictionary<uint, List<IAlarm>> dictInternalId2Alarms = new Dictionary<uint, List<IAlarm>>();

			List<IAlarm> lstAlarm;
			foreach (IAlarm alarm in _htAlarms.Values)
			{
				if (!dictInternalId2Alarms.TryGetValue(alarm.InternalID, out lstAlarm))
				{
					lstAlarm = new List<IAlarm>();
					dictInternalId2Alarms.Add(alarm.InternalID, lstAlarm);
				}

				lstAlarm.Add(alarm);
			}

			return dictInternalId2Alarms;
		}

		/// <summary>
		/// Internal method, not for public use.
		/// Checks if there are any alarms with duplicate internal IDs.
		/// </summary>
		/// <returns>True if there are any alarms with duplicate internal IDs, false otherwise.</returns>
		internal bool ContainsAmbigousAlarmIDs()
		{
			Dictionary<uint, List<IAlarm>> dictInternalId2Alarms = FillDictInternalId2AlarmsUsingThatId();
			foreach (KeyValuePair<uint, List<IAlarm>> pair in dictInternalId2Alarms)
			{
				if (pair.Value.Count > 1)
				{
					return true;
				}
			}

			return false;
		}
		/// <summary>
		/// Internal method, not for public use.
		/// Enumerates all alarms in the alarm group and distributes non-ambigous
		/// internal IDs if object alarm group contains any alarms with duplicate
		/// internal IDs.
		/// </summary>
		/// <returns>True if distribution has been succesful, false if distribution has failed or was not neccessary.</returns>
		internal bool DistributeInternalAlarmIDs()
		{
			// create intID-keyed dictionary to find ambigous IDs
			// b3134_Disputed_error_2491__AlarmIDs_WinCE_9_Invalid_XOR_result_for_methAdr_IAlarm
			 Dictionary<uint,List<IAlarm>> dictInternalId2Alarms = FillDictInternalId2AlarmsUsingThatId();

			// get maximum intID value
			uint max = Fun.Foldl1<uint>(dictInternalId2Alarms.Keys, System.Math.Max);

			// if hashtable contains ambigous key values, distribute internal IDs
			bool hasUpdatedAlarms = false;
			foreach (KeyValuePair<uint, List<IAlarm>> pair in dictInternalId2Alarms)
			{
				if (pair.Value.Count > 1)
				{
					hasUpdatedAlarms = true;

					// start with index 1 to use existing ID of index 0 space
					for (int i = 1; i < pair.Value.Count; i++)
					{
						Alarm alc = pair.Value[i] as Alarm;
						Debug.Assert(null != alc, "Class AlarmGroupObject needs an instance of Alarm in method DistributeInternalAlarmIDs");
						alc.InternalID = ++max;
					}

					// force rebuilding of internal dictionary at next call
					_htAlarmsByInternalID = null;
				}
			}

			_idGen.Use(max);

			if (hasUpdatedAlarms)
			{
				FillEnumValuesHashtable();
			}

			return hasUpdatedAlarms;
		}

		internal void ReleaseAlarmClassReferences(int nProjectHandle)
		{
			IAlarm[] alarms = Alarms;
			if (alarms != null)
			{
				for (int i = 0; i < alarms.Length; i++)
				{
					Alarm al = alarms[i] as Alarm;

					if (null != al)
					{
						al.ReleaseAlarmClassReference(nProjectHandle);
					}
				}
			}
		}

		internal AlarmGroupLanguageModelData LanguageModelData { get { return _alarmGroupLanguageModelData; } }

		internal string MessageGuidPragma
		{
			get
			{
				Guid gdObj = Guid.Empty;
				if (null != _metaObject)
				{
					gdObj = _metaObject.ObjectGuid;
				}

				// The doubled braces are String.Format escapes. The result looks like
				// {nobp}{messageguid '<object guid>'} plus a newline, with Guid.Empty when there
				// is no meta object.
				return String.Format("{{nobp}}{{messageguid '{0}'}}\n", gdObj);
			}
		}

		#region SearchableObject
		/// <summary>
		/// Makes the row identifier for table cells readable for end user.
		/// </summary>
		/// <param name="iRowIdentifier">The row identifier.</param>
		/// <returns>Human readable row identifier.</returns>
		protected override string RowIdentifierToString( int iRowIdentifier, EmbeddedSubelement subElement )
		{
			foreach( string key in _htAlarms.Keys )
			{
				if( iRowIdentifier == key.GetHashCode() )
				{
					return String.Format(Strings.PositionTextID_Text, key);
				}
			}
			return String.Format(Strings.PositionTextID_Text, iRowIdentifier);
		}
		#endregion


		#region ISearchableObject3 Members

		/// <summary>
		/// Overloaded version because ISearchableObject3 extends ISearchableObject.
		/// </summary>
		public SearchableTextBlock[] GetSearchableTextBlocks(long nPosition, int nLength)
		{
			// Position and length are ignored; all blocks are always returned.
			return GetSearchableTextBlocks();
		}

		/// <summary>
		/// Get all the searchable strings.
		/// </summary>
		public SearchableTextBlock[] GetSearchableTextBlocks()
		{
			List<SearchableTextBlock> blocksList = new List<SearchableTextBlock>();

			// determine deactivation condition
			if ( !String.IsNullOrEmpty( _stDeactivation ) )
			{
				AddSearchableTextBlock( blocksList, _stDeactivation, EditorPosition.DeactivationConditionText );
			}

			IAlarm[] alarms = Alarms;
			if (alarms != null && 0 < alarms.Length)
			{
				for (int i = 0; i < alarms.Length; i++)
				{
					// Row identifiers must be computed the same way here, in RowIdentifierToString
					// and in DetermineAlarm.
					int rowIdentifier = alarms[i].ID.GetHashCode();
					int iCol = 0;
					EditorPosition position = 0;

					// determine alarm ID
					if (!String.IsNullOrEmpty(alarms[i].ID))
					{
						iCol = AlarmColumnLookup.GetColumnIndex(AlarmProperty.ID);
						position = CodeGeneration.Utils.EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.AlarmGroupTable, rowIdentifier, (byte)iCol);
						AddSearchableTextBlock(blocksList, alarms[i].ID, position);
					}

					// determine deactivation condition
					if (!String.IsNullOrEmpty(alarms[i].Deactivation))
					{
						iCol = AlarmColumnLookup.GetColumnIndex(AlarmProperty.DeactivationCondition);
						position = CodeGeneration.Utils.EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.AlarmGroupTable, rowIdentifier, (byte)iCol);
						AddSearchableTextBlock(blocksList, alarms[i].Deactivation, position);
					}

					// determine Min Pending Time
					if (!String.IsNullOrEmpty(alarms[i].MinPendingTime))
					{
						iCol = AlarmColumnLookup.GetColumnIndex(AlarmProperty.MinPendingTime);
						position = CodeGeneration.Utils.EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.AlarmGroupTable, rowIdentifier, (byte)iCol);
						AddSearchableTextBlock(blocksList, alarms[i].MinPendingTime, position);
					}

					// determine Latch Variable 1
					if (!String.IsNullOrEmpty(alarms[i].LatchVariable1))
					{
						iCol = AlarmColumnLookup.GetColumnIndex(AlarmProperty.LatchVariable1);
						position = CodeGeneration.Utils.EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.AlarmGroupTable, rowIdentifier, (byte)iCol);
						AddSearchableTextBlock(blocksList, alarms[i].LatchVariable1, position);
					}

					// determine Latch Variable 2
					if (!String.IsNullOrEmpty(alarms[i].LatchVariable2))
					{
						iCol = AlarmColumnLookup.GetColumnIndex(AlarmProperty.LatchVariable2);
						position = CodeGeneration.Utils.EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.AlarmGroupTable, rowIdentifier, (byte)iCol);
						AddSearchableTextBlock(blocksList, alarms[i].LatchVariable2, position);
					}

					// determine observation type
					if (null != alarms[i].ObservationType)
					{
						iCol = AlarmColumnLookup.GetColumnIndex(AlarmProperty.ObservationType);
						position = CodeGeneration.Utils.EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.AlarmGroupTable, rowIdentifier, (byte)iCol);
						SearchableTextBlock[] blocks = alarms[i].ObservationType.GetSearchableTextBlocks(position);
						if (blocks != null && 0 < blocks.Length)
						{
							blocksList.AddRange(blocks);
						}
					}
				}
			}

			return blocksList.ToArray();
		}

		/// <summary>
		/// Convenience method to replace a string by another in objects implementing the ISearchableObject2 object.
		/// </summary>
		/// <param name="nPosition">An absolute editor position as retrieved by ISearchableObject.GetSearchableStrings()</param>
		/// <param name="nLength">nLength = strlen(EditorStringElement.Data)</param>
		/// <param name="stReplacement">The string to be inserted instead of replacing the matched string.</param>
		public void Replace(long nPosition, int nLength, string stReplacement)
		{
			Replace2( nPosition, nLength, stReplacement );
		}

		#endregion

		#region IUpdateableGuids Members

		/// <summary>
		/// Updates the guids of plugin objects.
		/// </summary>
		public void UpdateGuids()
		{
			// Replaces the language model data with a fresh instance.
			_alarmGroupLanguageModelData = new AlarmGroupLanguageModelData();
		}

		#endregion

		#region IReplaceable members - called by managed code

		/// <summary>
		/// Gets a string with all descriptions and additional informations.
		/// </summary>
		/// <param name="position">position in table.</param>
		protected override string GetContentString(EditorPosition position)
		{
			if (EditorPosition.DeactivationConditionText == position)
			{
				return _stDeactivation;
			}

			return String.Empty;
		}

		/// <summary>
		/// Gets information about a log object. If a log object sublement
		/// has been requested.
		/// </summary>
		/// <param name="subElement">The subelement to get information about.</param>
		protected override string GetContentString(EmbeddedSubelement subElement, int iRowIdentifier, byte byCol, EditorPosition position)
		{
			string stContent = String.Empty;
			if (EmbeddedSubelement.AlarmGroupTable == subElement)
			{
				IAlarm alarm = null;
				AlarmProperty ap = DetermineAlarm(iRowIdentifier, byCol, out alarm);
				switch (ap)
				{
					case AlarmProperty.ID:
						stContent = alarm.ID;
						break;

					case AlarmProperty.DeactivationCondition:
						stContent = alarm.Deactivation;
						break;

					case AlarmProperty.MinPendingTime:
						stContent = alarm.MinPendingTime;
						break;

					case AlarmProperty.LatchVariable1:
						stContent = alarm.LatchVariable1;
						break;

					case AlarmProperty.LatchVariable2:
						stContent = alarm.LatchVariable2;
						break;

					case AlarmProperty.ObservationType:
						if (null != alarm.ObservationType)
						{
							stContent = alarm.ObservationType.GetContentString(position);
						}
						break;
				}
			}
			return stContent;
		}

		/// <summary>
		/// Replaces a string within this log object.
		/// </summary>
		/// <param name="nPosition">An absolute position.</param>
		/// <param name="position">An EditorPosition element. In a managed replace the EditorPosition element is the position
		/// from a previous call of ISearchableObject::GetSearchableTextBlocks() (valid forever) otherwise the position round in an
		/// relative length in the version or library info line.</param>
		/// <param name="nPositionOffset">Only in embedded elements valid.
		/// Position starts at the start position of the SearchableTextBlock element. The offset defines the start position of the text. 
		/// If you replace a text in an embedded element this parameter is valid forever.</param>
		/// <param name="nLength">nLength = strlen(EditorStringElement::Data)</param>
		/// <param name="stReplacement">A string for replacing.<br/>
		/// Attention - To delete a string in an embedded object set this parameter to NULL. 
		/// If you use DELIMITER (\n) in a managed replace, the text contains extra characters '(' and ')' to prevent overreading.</param>
		/// <returns>If you return a valid object, ElreVia transfers it directly to the message view.  If you return NULL the programming
		/// system doesn't write a message view message. On error this parameter is set to NULL</returns>
		protected override IMessage Replace(long nPosition, EditorPosition position, short nPositionOffset, int nLength, string stReplacement)
		{
			if (EditorPosition.DeactivationConditionText == position)
			{
				// Only the group's deactivation condition is replaceable at this level; other
				// positions return null without change.
				AlarmCommon.Replace(ref _stDeactivation, nPositionOffset, nLength, stReplacement);
			}

			return null;
		}

		/// <summary>
		/// Replaces a string within this log object with a subelement.
		/// </summary>
		/// <param name="nPosition">An absolute position.</param>
		/// <param name="subElement">The subelement to replace a string in.</param>
		/// <param name="position">An EditorPosition element. In a managed replace the EditorPosition element is the position
		/// from a previous call of ISearchableObject::GetSearchableStrings() (valid forever) otherwise the position round in an
		/// relative length in the version or library info line.</param>
		/// <param name="nPositionOffset">Only in embedded elements valid.
		/// Position starts at the start position of the SearchableTextBlock element. 
		/// The offset defines the start position of the text. If you replace a text in an embedded element this parameter is valid forever.</param>
		/// <param name="nLength">Length of element to replace (strlen(EditorStringElement.Data)).</param>
		/// <param name="stReplacement">A string for replacing.<br/>
		/// Attention - To delete a string in an embedded object set this parameter to NULL. 
		/// If you use DELIMITER (\n) in a managed replace, the text contains extra characters '(' and ')' to prevent overreading.</param>
		/// <returns>If you return a valid object, ElreVia transfers it directly to the message view.
		/// If you return NULL the programming system doesn't write a message view message. 
		/// On error this parameter is set to NULL</returns>
		protected override IMessage Replace(long nPosition, EmbeddedSubelement subElement, int iRowIdentifier, byte byCol, EditorPosition position, short nPositionOffset, int nLength, string stReplacement)
		{
			if (EmbeddedSubelement.AlarmGroupTable == subElement)
			{
				IAlarm alarm = null;
				AlarmProperty ap = DetermineAlarm(iRowIdentifier, byCol, out alarm);
				if (null != alarm)
				{
					// Alarm-level replacement receives this group's meta object.
					return alarm.Replace(ap, nPosition, position, nPositionOffset, nLength, stReplacement, _metaObject);
				}
			}

			return null;
		}
		#endregion

		/// <summary>
		/// Gets the position value in the string enumeration.
		/// </summary>
		/// <param name="alarm">The alarm.</param>
		/// <returns>The position value in the string enumeration. If there is no such alarm, then it returns zero.</returns>
		public long GetEnumValue(IAlarm alarm)
		{
			if (null == _htEnumValuesByAlarms)
			{
				_htEnumValuesByAlarms = new Dictionary<IAlarm,long>();
				FillEnumValuesHashtable();
			}

			long lValue = 0;
			_htEnumValuesByAlarms.TryGetValue(alarm, out lValue);

			return lValue;
		}

		/// <summary>
		/// Fills the EnumValuesHashtable.
		/// </summary>
		void FillEnumValuesHashtable()
		{
			if (null != _htEnumValuesByAlarms)
			{
				_htEnumValuesByAlarms.Clear();


				IAlarm[] alarms = Alarms;
				if( alarms != null )
				{
					for (int i = 0; i < alarms.Length; i++)
					{
						_htEnumValuesByAlarms.Add(alarms[i], i);
					}
				}
			}
		}

		/// <summary>
		/// Determines the alarm.
		/// </summary>
		/// <param name="iRowIdentifier">iRowIdentifier with is an alarm id.</param>
		/// <param name="byCol">Column index.</param>
		/// <param name="alarm">out parameter is the referenced alarm object.</param>
		/// <returns>AlarmProperty enumeration which represents the column property.</returns>
		AlarmProperty DetermineAlarm(int iRowIdentifier, byte byCol, out IAlarm alarm)
		{
			AlarmProperty property = 0;
			alarm = null;

			foreach (string key in _htAlarms.Keys)
			{
				if (iRowIdentifier == key.GetHashCode())
				{
					alarm = (IAlarm)_htAlarms[key];
					break;
				}
			}

			if (null != alarm)
			{
				property = AlarmColumnLookup.GetProperty(byCol);
			}

			return property;
		}

		/// <summary>
		/// Persists the state of the group's alarm ID generator. It is reset on duplication and
		/// stored from storage version 3.4.4.0.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.ResetDefaultValue)]
		[StorageVersion("3.4.4.0")]  // VersionString: 3.4.4.0, nach SP12
		[DefaultSerialization("UniqueIdGenerator")]
		private string AlarmIdGeneratorString
		{
			get
			{
				return _idGen.StoreToString();
			}

			set
			{
				_idGen.RestoreFromString(value);
			}
		}

		#region Nested type: AlarmIdGenerator

		/// <summary>
		/// Exposes the base generator through explicit interface members; every member forwards to
		/// the base.
		/// </summary>
		private class AlarmIdGenerator : DefaultUniqueIdGenerator, PELTELOR.ElreVia.Core.Objects.IUniqueIdGenerator
		{
			#region IUniqueIdGenerator Members

			void PELTELOR.ElreVia.Core.Objects.IUniqueIdGenerator.Reset()
			{
				base.Reset();
			}

			long PELTELOR.ElreVia.Core.Objects.IUniqueIdGenerator.GetNext(bool use)
			{
				return base.GetNext(use);
			}

			void PELTELOR.ElreVia.Core.Objects.IUniqueIdGenerator.Use(long id)
			{
				base.Use(id);
			}

			bool PELTELOR.ElreVia.Core.Objects.IUniqueIdGenerator.IsUsed(long id)
			{
				return base.IsUsed(id);
			}

			void PELTELOR.ElreVia.Core.Objects.IUniqueIdGenerator.RestoreFromString(string str)
			{
				base.RestoreFromString(str);
			}

			string PELTELOR.ElreVia.Core.Objects.IUniqueIdGenerator.StoreToString()
			{
				return base.StoreToString();
			}

			#endregion
		}

		#endregion
	}
}
