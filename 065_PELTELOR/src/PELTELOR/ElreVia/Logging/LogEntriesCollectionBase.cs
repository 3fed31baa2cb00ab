/*
 * Defines the log entry types: an abstract base holding timestamp, text and severity, plus
 * concrete entries that add an object's Guid and name, a user's Guid and name, and a position,
 * offset and length. Fields and properties to persist are tagged with StorageVersion,
 * DefaultSerializationAttribute and DefaultDuplicationAttribute, and each type has a parameterless
 * constructor alongside its value constructors. Each derived constructor chains to a base
 * constructor for the shared values, then sets its own fields. Constructors that take a project
 * handle resolve the object name through SystemInstances.ObjectMgr and the user name through
 * Utilities.GetUserNameSafe, while the others take those names as given.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Logging
{
    /// <summary>
    /// helper class for implementing the public Log Entry classes
    /// </summary>
    public abstract class LogEntryBase : GenericObject2, ILogEntry
    {


        /// <summary>
        /// The timestamp and severity fields carry no serialization attributes themselves. They are
        /// persisted through TimeStampForSerialize and SeverityForSerialize, which convert them to
        /// and from long.
        /// </summary>
        private DateTime _TimeStamp;
        [StorageVersion("3.3.0.0")]
        [DefaultSerializationAttribute("TimeStamp"),
         DefaultDuplicationAttribute(DuplicationMethod.Memberwise)]
        protected long TimeStampForSerialize
        {
            get
            {
                return _TimeStamp.Ticks;
            }
            set
            {
                // Only the tick count is kept, so a value restored here has
                // DateTimeKind.Unspecified, whatever Kind the original value had.
                _TimeStamp = new DateTime(value);

            }
        }
        /// <summary>
        /// Text is persisted directly from this field. The value constructor never leaves it null,
        /// but the parameterless constructor does.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerializationAttribute("Text"),
         DefaultDuplicationAttribute(DuplicationMethod.Memberwise)]
        protected string _stText;
        private LogSeverity _severity;
        [StorageVersion("3.3.0.0")]
        [DefaultSerializationAttribute("Severity"),
         DefaultDuplicationAttribute(DuplicationMethod.Memberwise)]
        protected long SeverityForSerialize
        {
            get
            {
                // The enum is cast to uint and widened to long, so the stored number is the enum's
                // underlying value. The setter casts back through uint to mirror this.
                return (uint)_severity;
            }
            set
            {
                _severity = (LogSeverity)(uint)value;

            }
        }




        protected LogEntryBase(DateTime timeStamp, string stText, LogSeverity severity)
        {
            // A null text is stored as empty, so Text never returns null for entries built with
            // values.
            if (stText == null)
            {
                stText = string.Empty;
            }

            _TimeStamp = timeStamp;
            _stText = stText;
            _severity = severity;
        }

        /// <summary>
        /// Leaves every field at its default: TimeStamp is DateTime.MinValue, Text is null and
        /// Severity is the enum's zero value.
        /// </summary>
        protected LogEntryBase()
        {
        }

        #region ILogEntry Members

        public LogSeverity Severity
        {
            get
            {
                return _severity;
            }
        }

        public DateTime TimeStamp
        {
            get
            {
                return _TimeStamp;
            }
        }

        public string Text
        {
            get
            {
                return _stText;
            }
        }

        #endregion
    }


    /// <summary>
    /// Standard implementation of the ILogEntry interface storing a text, timestamp and level.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{FEC2FD46-7A4A-4c82-A3A6-2D434279C39A}")]
    public class GlobalLogEntry : LogEntryBase
    {
        public GlobalLogEntry() : base()
        {
        }

        public GlobalLogEntry(DateTime timeStamp, string stText, LogSeverity severity) : base(timeStamp, stText, severity)
        {
        }
    }

    /// <summary>
    /// Standard implementation of a log entry which stores also an object.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{7060A937-86FD-47c3-839B-8865F03A090D}")]
    public class ObjectLogEntry : LogEntryBase, IObjectInformation
    {
        [StorageVersion("3.3.0.0")]
        [DefaultSerializationAttribute("ObjectGuid"),
         DefaultDuplicationAttribute(DuplicationMethod.Reference)]
        protected Guid _gdObject;

        [StorageVersion("3.3.0.0")]
        [DefaultSerializationAttribute("ObjectName"),
         DefaultDuplicationAttribute(DuplicationMethod.Reference)]
        protected string _stObjectName = string.Empty;

        public ObjectLogEntry()
            : base()
        {
        }

        public ObjectLogEntry(DateTime timeStamp, string stText, LogSeverity severity, int nProjectHandle, Guid gdObject)
            : this(timeStamp, stText, severity, gdObject)
        {
            // The name is looked up only if ObjectMgr reports that the object exists in that
            // project. Otherwise _stObjectName keeps its empty initializer.
            if (SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, gdObject))
            {
                _stObjectName = SystemInstances.ObjectMgr.GetFullName(nProjectHandle, gdObject);
            }
        }

        public ObjectLogEntry(DateTime timeStamp, string stText, LogSeverity severity, Guid gdObject, string stObjName)
            : this(timeStamp, stText, severity, gdObject)
        {
            // The given name is stored as is, so a null stObjName makes ObjectName return null.
            _stObjectName = stObjName;
        }

        /// <summary>
        /// The other two value constructors chain to this one for the shared values and the Guid,
        /// and then set the name.
        /// </summary>
        public ObjectLogEntry(DateTime timeStamp, string stText, LogSeverity severity, Guid gdObject)
            : base(timeStamp, stText, severity)
        {
            _gdObject = gdObject;
        }

        #region IObjectInformation Members

        /// <summary>
        /// Returns Guid.Empty for an entry built with the parameterless constructor.
        /// </summary>
        public Guid ObjectGuid
        {
            get
            {
                return _gdObject;
            }
        }

        public string ObjectName
        {
            get
            {
                return _stObjectName;
            }
        }

        #endregion
    }

    /// <summary>
    /// Standard Implementation of a log entry which stores also an user.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{20ACFE2A-9CBB-43a8-BEA3-ACDF4F3D9692}")]
    public class ObjectUserLogEntry : ObjectLogEntry, IUserInformation
    {
        [StorageVersion("3.3.0.0")]
        [DefaultSerializationAttribute("UserName"),
         DefaultDuplicationAttribute(DuplicationMethod.Reference)]
        private string _stUserName;

        [StorageVersion("3.3.0.0")]
        [DefaultSerializationAttribute("UserId"),
         DefaultDuplicationAttribute(DuplicationMethod.Reference)]
        private Guid _gdUserId;

        public ObjectUserLogEntry()
            : base()
        {
        }

        public ObjectUserLogEntry(DateTime timeStamp, string stText, LogSeverity severity, int nProjectHandle, Guid gdObject, Guid gdUserId)
            : base(timeStamp, stText, severity, nProjectHandle, gdObject)
        {
            _gdUserId = gdUserId;
            // The object name was already resolved by the chained ObjectLogEntry constructor. The
            // user name comes from Utilities.GetUserNameSafe for the same project handle.
            _stUserName = Utilities.GetUserNameSafe(nProjectHandle, gdUserId);
        }


        /// <summary>
        /// Takes both names as given without any lookup, so it needs no project handle.
        /// </summary>
        public ObjectUserLogEntry(DateTime timeStamp, string stText, LogSeverity severity, Guid gdObject, string stObjectName, Guid gdUserId, string stUserName)
            : base(timeStamp, stText, severity, gdObject, stObjectName)
        {
            _gdUserId = gdUserId;
            _stUserName = stUserName;
        }

        #region IUserInformation Members

        /// <summary>
        /// Returns the Guid of the user
        /// </summary>
        public Guid UserId
        {
            get
            {
                return _gdUserId;
            }
        }

        public string UserName
        {
            get
            {
                return _stUserName;
            }
        }

        #endregion
    }

    /// <summary>
    /// Standard Implementation of a log entry which stores also an position within
    /// an object.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{77CDF55E-F94D-429a-B3DC-A6A74ADFFDDA}")]
    public class ObjectPositionLogEntry : ObjectLogEntry, IObjectPositionInformation
    {
        [StorageVersion("3.3.0.0")]
        [DefaultSerializationAttribute("Pos"),
         DefaultDuplicationAttribute(DuplicationMethod.Reference)]
        protected long _lPosition;

        /// <summary>
        /// Position is a long, while offset and length are shorts, which limits them to -32768
        /// through 32767.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerializationAttribute("Offset"),
         DefaultDuplicationAttribute(DuplicationMethod.Reference)]
        protected short _sOffset;

        [StorageVersion("3.3.0.0")]
        [DefaultSerializationAttribute("Len"),
         DefaultDuplicationAttribute(DuplicationMethod.Reference)]
        protected short _sLength;

        public ObjectPositionLogEntry()
            : base()
        {
        }

        public ObjectPositionLogEntry(DateTime timeStamp, string stText, LogSeverity severity, int nProjectHandle, Guid gdObject,
                                      long lPosition,
                                      short sOffset, short sLength)
            : base(timeStamp, stText, severity, nProjectHandle, gdObject)
        {
            _lPosition = lPosition;
            _sOffset = sOffset;
            _sLength = sLength;
        }

        /// <summary>
        /// The parameter order here is stObjName then gdObject, the reverse of the ObjectLogEntry
        /// constructor it chains to. Callers must pass the arguments in this order.
        /// </summary>
        public ObjectPositionLogEntry(DateTime timeStamp, string stText, LogSeverity severity, string stObjName, Guid gdObject,
                                      long lPosition,
                                      short sOffset, short sLength)
            : base(timeStamp, stText, severity, gdObject, stObjName)
        {
            _lPosition = lPosition;
            _sOffset = sOffset;
            _sLength = sLength;
        }

        /// <summary>
        /// With neither a project handle nor a name, ObjectName keeps its empty initializer.
        /// </summary>
        public ObjectPositionLogEntry(DateTime timeStamp, string stText, LogSeverity severity, Guid gdObject,
                                      long lPosition,
                                      short sOffset, short sLength)
            : base(timeStamp, stText, severity, gdObject)
        {
            _lPosition = lPosition;
            _sOffset = sOffset;
            _sLength = sLength;
        }

        #region IObjectPositionInformation Members

        public long Position
        {
            get
            {
                return _lPosition;
            }
        }

        public short PositionOffset
        {
            get
            {
                return _sOffset;
            }
        }

        public short Length
        {
            get
            {
                return _sLength;
            }
        }

        #endregion
    }

    /// <summary>
    /// Standard Implementation of a log entry which stores also an user and an position within an object.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{A79CB060-D82C-4689-83BA-2AB7F415D541}")]
    public class ObjectUserPositionLogEntry : ObjectPositionLogEntry, IUserInformation
    {
        [StorageVersion("3.3.0.0")]
        [DefaultSerializationAttribute("UserId"),
         DefaultDuplicationAttribute(DuplicationMethod.Reference)]
        private Guid _gdUserId;

        [StorageVersion("3.3.0.0")]
        [DefaultSerializationAttribute("UserName"),
         DefaultDuplicationAttribute(DuplicationMethod.Reference)]
        private string _stUserName = string.Empty;

        public ObjectUserPositionLogEntry()
            : base()
        {
        }

        public ObjectUserPositionLogEntry(DateTime timeStamp, string stText, LogSeverity severity, int nProjectHandle, Guid gdObject,
                                          long lPosition,
                                          short sOffset, short sLength, Guid gdUserId)
            : base(timeStamp, stText, severity, nProjectHandle, gdObject, lPosition, sOffset, sLength)
        {
            _gdUserId = gdUserId;
            // Uses the same lookups as ObjectUserLogEntry: the object name through the chained
            // constructors and the user name through Utilities.GetUserNameSafe.
            _stUserName = Utilities.GetUserNameSafe(nProjectHandle, gdUserId);
        }

        /// <summary>
        /// Its own parameters list gdObject before stObjName, but it passes stObjName first to
        /// match the ObjectPositionLogEntry constructor it chains to.
        /// </summary>
        public ObjectUserPositionLogEntry(DateTime timeStamp, string stText, LogSeverity severity, Guid gdObject, string stObjName,
                                          long lPosition,
                                          short sOffset, short sLength,
                                          Guid gdUserId, string stUserName)
            : base(timeStamp, stText, severity, stObjName, gdObject, lPosition, sOffset, sLength)
        {
            _gdUserId = gdUserId;
            _stUserName = stUserName;
        }

        #region IUserInformation Members

        public Guid UserId
        {
            get
            {
                return _gdUserId;
            }
        }

        public string UserName
        {
            get
            {
                return _stUserName;
            }
        }

        #endregion
    }

}
