using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	/// <summary>
	///  Represents a single alarm in an alarm group. An alarm must not exist without being inserted into an alarm group (IAlarmGroup).
	/// An alarm has always to contain exactly one observation type (IObservationType), which classifies the observation of this alarm. 
	/// Additionally an alarm must be assigned to one alarm class (IAlarmClass) which is a container of several settings like priority or
	/// colours of an alarm. To notice the observation of an alarm the alarm can have a latch bit which must be evaluated for a text display
	/// to determine whether the alarm is active or not. Lastly an alarm contains some possible assertations like a set-up form of an alarm. 
	/// </summary>
	[StorageVersion("3.4.3.0")]
    [TypeGuid("{24DB3D30-991E-4330-9002-3D2815BBA445}")]
    internal sealed class Alarm : GenericObject2, IAlarm2
	{
        #region Fields
        /// <summary>
        /// Equals and GetHashCode use only the string ID, not this numeric ID.
        /// </summary>
        [DefaultSerialization("InternalID"), DefaultDuplication(DuplicationMethod.Ignore)]
        [StorageVersion("3.4.3.0")]
        private uint _uiID;
        [DefaultSerialization("ID"), DefaultDuplication(DuplicationMethod.Ignore)]
        [StorageVersion("3.4.3.0")]
        private string _stID;
        [DefaultSerialization("ObservationType"), DefaultDuplication(DuplicationMethod.Copy)]
        [StorageVersion("3.4.3.0")]
        private IObservationType _observationType;
        [DefaultSerialization("AlarmClass"), DefaultDuplication(DuplicationMethod.Copy)]
        [StorageVersion("3.4.3.0")]
        private NameGuidReference _alarmClassReference;
        [DefaultSerialization("Deactivation"), DefaultDuplication(DuplicationMethod.Ignore)]
        [StorageVersion("3.4.3.0")]
        private string _stDeactivation;
        [DefaultSerialization("MinPendingTime"), DefaultDuplication(DuplicationMethod.Ignore)]
        [StorageVersion("3.4.3.0")]
        private string _stMinPendingTime;
        [DefaultSerialization("LatchVariable1"), DefaultDuplication(DuplicationMethod.Ignore)]
        [StorageVersion("3.4.3.0")]
        private string _stLatchVariable1;
        [DefaultSerialization("LatchVariable2"), DefaultDuplication(DuplicationMethod.Ignore)]
        [StorageVersion("3.4.3.0")]
        private string _stLatchVariable2;
        [DefaultSerialization("HigherPrioAlarm"), DefaultDuplication(DuplicationMethod.Ignore)]
		[StorageVersion("3.4.3.0")]
        private string _stHigherPrioAlarm;
		/// <summary>
		/// Cache resolved lazily from _alarmClassReference. It carries no serialization attribute,
		/// so after loading only the reference is present and GetAlarmClass resolves it.
		/// </summary>
		private IAlarmClassObject _alarmClass;
        #endregion

        #region Ctors
        public Alarm()
            : base()
        {
            // Every alarm listens to all object modifications so it can drop its cached class when
            // the referenced class changes.
            SystemInstances.ObjectMgr.ObjectModified += new ObjectModifiedEventHandler(OnObjectMgr_ObjectModified);
            // Stays 0 until InternalID is assigned.
            _uiID = 0;   
        }
        #endregion

		/// <summary>
		/// Alarms are equal when their string IDs are equal, whatever else differs; two alarms with
		/// a null ID are equal, and both hash to 0.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is Alarm)
			{
				Alarm other = (Alarm)obj;
				return string.Equals(_stID, other._stID);
			}
			return false;
		}

		public override int GetHashCode()
		{
			if (_stID == null)
			{
				return 0;
			}
			else
			{
				return _stID.GetHashCode();
			}
		}

		#region Private Methods
		/// <summary>
		/// When the referenced class is modified, clears the cache so the next GetAlarmClass reads
		/// the class again. It then resubmits the language model of the IAlarmConfigurationObject
		/// that owns the modified class.
		/// </summary>
		private void OnObjectMgr_ObjectModified(object sender, ObjectModifiedEventArgs e)
        {
            if (null != _alarmClassReference)
            {
                Guid g = e.ObjectGuid;
                Guid gAlarmClass = g;
                // Modifications of any other object are ignored.
                if (gAlarmClass.Equals(_alarmClassReference.Guid))
                {
                    _alarmClass = null;
                    IMetaObjectStub alarmGroup = AlarmCommon.ObjectManagerUtilities.FindOwningObject(
                        e.ProjectHandle, gAlarmClass, typeof(IAlarmConfigurationObject));
                    if (null != alarmGroup)
                    {
                        IMetaObject moAlarmGroup = SystemInstances.ObjectMgr.GetObjectToRead(alarmGroup.ProjectHandle, alarmGroup.ObjectGuid);
                        object agInstance = moAlarmGroup.Object;
                        // Only an owner that provides a language model is resubmitted.
                        if (agInstance is ILanguageModelProvider)
                        {
                            ILanguageModelProvider lmProvider = (ILanguageModelProvider)agInstance;
                            // trigger re-reading
                            SystemInstances.LanguageModelMgr.PutLanguageModel(lmProvider, false);
                        }
                    }
                }
            }
        }
        #endregion

		#region IAlarm2
        public uint InternalID
        {
            get { return _uiID; }
            set { _uiID = value; }
        }

        public string ID
        {
            get
            {
                return _stID;
            }
            set
            {
                _stID = value;
            }
        }

        public IObservationType ObservationType
        {
            get
            {
                return _observationType;
            }
            set
            {
                _observationType = value;
            }
        }

        /// <summary>
        /// Returns the alarm class object referenced by this alarm instance.
        /// </summary>
        /// <param name="iProjectHandle">Needed for resolving the <see cref="IAlarmClassObject"/> reference</param>
        /// <returns>An alarm class object or <code>null</code> in case no alarm class object reference is existent.</returns>
        /// <exception cref="AlarmClassNotFoundException">In case no more alarm class can be found.</exception>
        public IAlarmClassObject GetAlarmClass(int iProjectHandle)
        {
            // try to search for the missing reference
            if (null == _alarmClass && null != _alarmClassReference ||
                null != _alarmClass && null == ((IObject)_alarmClass).MetaObject)
            {
                // Reached when nothing is cached but a reference exists, or when the cached class
                // no longer has a MetaObject.
                try
                {
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, _alarmClassReference.Guid);
                    _alarmClass = (IAlarmClassObject)mo.Object;
                }
                catch (InvalidObjectGuidException)
                {
                    // The referenced GUID is gone. Fall back to the first alarm class of the
                    // project that is not a template, since templates also appear in this list.
                    // Only the cache is replaced; the reference keeps the missing GUID and name.
                    string stMissingAlarmClassName = _alarmClassReference.Name;
                    List<IObject> allAlarmClasses = AlarmCommon.ObjectManagerUtilities.GetAllObjects(iProjectHandle, typeof(IAlarmClassObject));
                    bool bClassFound = false;
                    int i = 0;
                    if (null != allAlarmClasses)
                    {
                        // When the loop ends with bClassFound true, i is the index of the first
                        // real class.
                        while (i < allAlarmClasses.Count && !bClassFound)
                        {
                            IObject o = allAlarmClasses[i];
                            if (o is IAlarmClassTemplateObject)
                            { //template alarm class
                                ++i;
                            }
                            else
                            {//real alarm class
                                bClassFound = true;
                            }
                        }
                    }
                    if (bClassFound)
                    { // replace alarm class by fist found
                        _alarmClass = (IAlarmClassObject)allAlarmClasses[i];
                    }
                    else
                    {
                        // The exception carries the name stored in the reference, not the name of
                        // any class found.
                        throw new AlarmClassNotFoundException(stMissingAlarmClassName);
                    }
                }
            }
            // Null when neither a cached class nor a reference exists.
            return _alarmClass;
        }

        /// <summary>
        /// Sets the alarm class object referenced by this alarm instance.
        /// </summary>
        /// <param name="value">The alarm class object to reference. Could be <code>null</code></param>
        public void SetAlarmClass(IAlarmClassObject value)
        {
            // Passing null clears only the cache and keeps the old reference, so a later
            // GetAlarmClass resolves the previous class again.
            _alarmClass = value;
            if (null != value)
            {
                // The name is a snapshot taken now; a later rename of the class is not reflected
                // here until ReleaseAlarmClassReference reads the current name.
                _alarmClassReference = new NameGuidReference(((IObject)_alarmClass).MetaObject.ObjectGuid, ((IObject)_alarmClass).MetaObject.Name);
            }
        }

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

        public string MinPendingTime
        {
            get
            {
                return _stMinPendingTime;
            }
            set
            {
                _stMinPendingTime = value;
            }
        }

        public string LatchVariable1
        {
            get
            {
                return _stLatchVariable1;
            }
            set
            {
                _stLatchVariable1 = value;
            }
        }

        public string LatchVariable2
        {
            get
            {
                return _stLatchVariable2;
            }
            set
            {
                _stLatchVariable2 = value;
            }
        }

        public string HigherPrioAlarm
        {
            get
            {
                return _stHigherPrioAlarm;
            }
            set
            {
                _stHigherPrioAlarm = value;
            }
        }

		/// <summary>
		/// Replaces the given start position and length with the given replacement.<br/>
		/// Checks whether the replacement should be applied
		/// to an observation type or to the alarm itself.
		/// </summary>
		/// <param name="prop">The alarm property an editor is activated on.</param>
		/// <param name="nPosition">Start position in the editor.</param>
		/// <param name="position">The table <see cref="EditorPosition"/> in the editor.</param>
		/// <param name="nPositionOffset">Start position inside the editor cell.</param>
		/// <param name="nLength">Length of the string.</param>
		/// <param name="stReplacement">The replacement text.</param>
		/// <param name="moAlarmGroup">Alarm group metaobject which contains this ialarm</param>
		/// <returns>An error message if replacing the ID was tried or the position is invalid. Otherwise <code>null</code>.</returns>
		public IMessage Replace(AlarmProperty prop, long nPosition, EditorPosition position, short nPositionOffset, int nLength, string stReplacement, IMetaObject moAlarmGroup)
		{
			IMessage message = null;
			// The ID is never edited here and an error message is returned instead. Edited
			// properties are changed in place through ref. Properties without a case, such as
			// HigherPrioAlarm, return null and change nothing, as does ObservationDetails without
			// an observation type.
			switch (prop)
			{
				case AlarmProperty.ID:
					message = new AlarmManagementMessage(Strings.NoReplaceAlarmID_Error, moAlarmGroup.ProjectHandle, moAlarmGroup.ObjectGuid, nPosition, Severity.Error);
					break;
				case AlarmProperty.Deactivation:
					AlarmCommon.Replace(ref _stDeactivation, nPositionOffset, nLength, stReplacement);
					break;
				case AlarmProperty.MinimumPendingTime:
					AlarmCommon.Replace(ref _stMinPendingTime, nPositionOffset, nLength, stReplacement);
					break;
				case AlarmProperty.LatchVariable1:
					AlarmCommon.Replace(ref _stLatchVariable1, nPositionOffset, nLength, stReplacement);
					break;
				case AlarmProperty.LatchVariable2:
					AlarmCommon.Replace(ref _stLatchVariable2, nPositionOffset, nLength, stReplacement);
					break;
				case AlarmProperty.ObservationDetails: // observation type
					if (null != _observationType)
					{
						message = _observationType.Replace(nPosition, position, nPositionOffset, nLength, stReplacement, moAlarmGroup);
					}
					break;
			}
			return message;
		}
		#endregion

		/// <summary>
		/// Gives internal callers the raw reference without resolving or falling back.
		/// </summary>
		internal NameGuidReference AlarmClassReference
		{
			get { return _alarmClassReference; }
		}
		
		/// <summary>
		/// Releases the reference to the used alarm class object.<br/>
		/// Used for an easy import of an alarm group from one project into another.
		/// </summary>
		/// <param name="nProjectHandle">The handle of the project which stores this alarm.</param>
		internal void ReleaseAlarmClassReference(int nProjectHandle)
		{
			// With no reference there is nothing to release and the method changes nothing.
			if (_alarmClassReference != null)
			{
				// set the alarm class name of the reference before (following) import
				string stAlarmClassName = _alarmClassReference.Name;
				// Prefer the class's current name, since the stored name may predate a rename. If
				// the lookup throws, the stored name is kept.
				try
				{
					// try to read the actual alarm class name
					IMetaObjectStub moClass = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, _alarmClassReference.Guid);
					stAlarmClassName = moClass.Name;
				}
				catch (Exception)
				{
					// do nothing, cause the name of the reference has been stored before
				}
				// Only the name survives in the reference. The cache is cleared so the class is
				// resolved again from this reference rather than from the old object.
				NameGuidReference alarmClassReferenceWithoutGuid = new NameGuidReference(Guid.Empty, stAlarmClassName);
				_alarmClassReference = alarmClassReferenceWithoutGuid;
				// remove (lazy) initialized alarm class
				_alarmClass = null;
			}
		}
	}

	/// <summary>
	/// GUID and name pair with no setters. The parameterless constructor leaves Guid empty and Name
	/// null.
	/// </summary>
	[StorageVersion("3.4.3.0")]
    [TypeGuid("{23323108-D8B8-4620-8B35-6925A5D5DE21}")]
    internal sealed class NameGuidReference : GenericObject2
    {
        [DefaultSerialization("Guid"), DefaultDuplication(DuplicationMethod.Ignore)]
        [StorageVersion("3.4.3.0")]
        private Guid _gdObject;
        [DefaultSerialization("Name"), DefaultDuplication(DuplicationMethod.Ignore)]
        [StorageVersion("3.4.3.0")]
        private string _stName;

        public NameGuidReference()
        {
        }

        internal NameGuidReference(Guid gdObject, string stName)
        {
            _gdObject = gdObject;
            _stName = stName;
        }

        internal Guid Guid
        {
            get { return _gdObject; }
        }

        internal string Name
        {
            get { return _stName; }
        }
	}
	
    
}
