using System;
using System.Collections;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.Hotkeys
{
    /// <summary>
    /// An archivable DeviceBasedHotkeysProvider for a device and version to provide hotkeys and keyboardUsageValues.
    /// </summary>
    [TypeGuid ("{C91FC5AA-1E38-43b2-9A05-C52CC5D7F5B6}")]
    [StorageVersion ("3.3.1.0")]
    public class DeviceBasedHotkeysProvider : GenericObject2, IAvailableHotkeysProvider
    {
        //stringtable
        [DefaultSerialization ("DevType"), DefaultDuplication (DuplicationMethod.LeaveReferences)]
        [StorageVersion ("3.3.1.0")]
        private int _iDeviceType;
        /// <summary>
        /// The DefaultSerialization strings are the names the values are stored under; renaming one
        /// changes how stored data is matched.
        /// </summary>
        [DefaultSerialization ("DevId"), DefaultDuplication (DuplicationMethod.LeaveReferences)]
        [StorageVersion ("3.3.1.0")]
        private string _stDeviceId;
        [DefaultSerialization ("DevVersion"), DefaultDuplication (DuplicationMethod.LeaveReferences)]
        [StorageVersion ("3.3.1.0")]
        private string _stDeviceVersion;

        //key
        [DefaultSerialization ("BaseProvider"), DefaultDuplication (DuplicationMethod.LeaveReferences)]
        [StorageVersion ("3.3.1.0")]
        private Guid _gdBaseProvider;
        /// <summary>
        /// The enum is stored as an int through this private property.
        /// </summary>
        [DefaultSerialization ("Modifiers"), DefaultDuplication (DuplicationMethod.LeaveReferences)]
        [StorageVersion ("3.3.1.0")]
        private int AvailableModifiersToSerialize
        {
            get { return (int)_availableModifiers; }
            set { _availableModifiers = (HotkeyModifiers)value; }
        }
        [DefaultSerialization ("Keys"), DefaultDuplication (DuplicationMethod.LeaveReferences)]
        [StorageVersion ("3.3.1.0")]
        private ArrayList _lstKeys = new ArrayList ();
        /// <summary>
        /// Defaults to all three modifiers until set or loaded.
        /// </summary>
        private HotkeyModifiers _availableModifiers = HotkeyModifiers.Shift | HotkeyModifiers.Ctrl | HotkeyModifiers.Alt;

        /// <summary>
        /// Leaves type 0 and null id and version, so IsValidForDeviceIdentification matches only an
        /// identity with those values.
        /// </summary>
        public DeviceBasedHotkeysProvider ()
        {
        }

        public DeviceBasedHotkeysProvider (IDeviceIdentification providingDevice)
        {
            if (providingDevice == null) {
                throw new ArgumentNullException ("providingDevice");
            }
            _iDeviceType = providingDevice.Type;
            _stDeviceId = providingDevice.Id;
            _stDeviceVersion = providingDevice.Version;
        }

        /// <summary>
        /// Tests whether this instance is valid for the given device identification.
        /// </summary>
        /// <param name="devIdent">The device identification to test.</param>
        /// <returns><c>true</c> if this instance is a valid hotkey provider for the given device identification,
        /// else <c>false</c>.</returns>
        public bool IsValidForDeviceIdentification (IDeviceIdentification devIdent)
        {
            // devIdent must not be null; without the assert a null throws NullReferenceException
            // in the comparison below.
            Debug.Assert (!(devIdent == null), "devIdent != null");

            // Type, id and version must all match exactly; the same device with another version is
            // not valid.
            return devIdent.Id == _stDeviceId &&
                   devIdent.Type == _iDeviceType &&
                   devIdent.Version == _stDeviceVersion;
        }

        /// <summary>
        /// Adds a key to the provider.
        /// </summary>
        /// <param name="iKeyCode">The key code for the key being added.</param>
        /// <param name="stCanonicalName">The canonical name for the key being added.</param>
        public void AddKey (int iKeyCode, string stCanonicalName)
        {
            // Keys added here are not from the base provider, so their display names come from the
            // device string table.
            AddKey (iKeyCode, stCanonicalName, false);
        }

        /// <summary>
        /// Removes the key with the specified canonical name.
        /// </summary>
        /// <param name="stCanonicalName">The key for which the entry is removed.</param>
        public void RemoveKey (string stCanonicalName)
        {
            // Null or empty names are ignored.
            if (string.IsNullOrEmpty (stCanonicalName)) {
                return;
            }
			for (int i = 0; i < _lstKeys.Count; i++) {
            	DeviceBasedHotkeyItem item = (DeviceBasedHotkeyItem)_lstKeys[i];
				if (item.CanonicalKeyName == stCanonicalName) {
				    _lstKeys.RemoveAt (i);
				    // Steps back so the entry shifted into slot i is also checked; every duplicate
				    // is removed, e.g. [A, A, B] without A gives [B].
				    i--; // also handle adjacent entries -> if more than one entry exists.
				}
			}
        }

        ///<summary>
        ///Adds all the keys from the given HotkeyProvider to this HotkeyProvider
        ///</summary>
        ///<param name="gdHotkeyProvider">The other HotkeyProvider of which keys are to be added to this HotkeyProvider</param>
        public void AddKeys (Guid gdHotkeyProvider)
        {
            // Any failure is swallowed. Keys added before it stay, but _gdBaseProvider changes
            // only after all keys were added, and it names only the last such provider.
            try {
                IAvailableHotkeysProvider hkp = (IAvailableHotkeysProvider)ComponentManager.Singleton.CreateInstance (gdHotkeyProvider);
                foreach (string key in hkp.AvailableKeys) {
                    AddKey (hkp.GetKeyCodeByCanonicalKeyName (key), key, true);
                }
                _gdBaseProvider = gdHotkeyProvider;
            } catch {
            }
        }

        private void AddKey (int iKeyCode, string stCanonicalName, bool bFromBase)
        {
            // Duplicates are not rejected; lookups return the first item with the name.
            _lstKeys.Add (new DeviceBasedHotkeyItem (bFromBase, iKeyCode, stCanonicalName));
        }

        private DeviceBasedHotkeyItem FindItemByCanonicalName (string stCanonicalName)
        {
            foreach (DeviceBasedHotkeyItem item in _lstKeys) {
                if (item.CanonicalKeyName == stCanonicalName) {
                    return item;
                }
            }
            return null;
        }



        #region IAvailableHotkeyProvider-implementation
        /// <summary>
        /// Gets or sets the <c>HotkeyModifiers</c> which can be used in combination
        /// with the keys of the provider.
        /// </summary>
        /// <value>The available modifiers.</value>
        public HotkeyModifiers AvailableModifiers
        {
            get { return _availableModifiers; }
            set { _availableModifiers = value; }
        }

        /// <summary>
        /// Gets the list of Keys, for which hotkeys can be defined.
        /// </summary>
        /// <value>The available keys.</value>
        public string[] AvailableKeys
        {
            get
            {
                // A new array each call, in insertion order, duplicates included and not sorted.
                string[] names = new string[_lstKeys.Count];
                for (int i = 0; i < _lstKeys.Count; i++) {
                    names[i] = ((DeviceBasedHotkeyItem)_lstKeys[i]).CanonicalKeyName;
                }
                return names;
            }
        }

        public int GetKeyCodeByCanonicalKeyName (string stCanonicalKeyName)
        {
            if (stCanonicalKeyName == null) {
                throw new ArgumentNullException ("stCanonicalKeyName");
            }
            DeviceBasedHotkeyItem item = FindItemByCanonicalName (stCanonicalKeyName);
            if (item == null) {
                // -1 marks an unknown key name.
                return -1;
            }
            return item.KeyCode;
        }

        public string GetLocalizedKeyName (string stCanonicalKeyName)
        {
            if (stCanonicalKeyName == null) {
                throw new ArgumentNullException ("stCanonicalKeyName");
            }

            DeviceBasedHotkeyItem item = FindItemByCanonicalName (stCanonicalKeyName);
            if (item == null) {
                return stCanonicalKeyName; // Fallback
            }

            try {
                IAvailableHotkeysProvider hkp;
                // Base keys are localized by a new instance of the stored base provider on every
                // call.
                if (item.FromBaseProvider) {
                    // Ask base
                    hkp = (IAvailableHotkeysProvider)ComponentManager.Singleton.CreateInstance (_gdBaseProvider);
                    return hkp.GetLocalizedKeyName (stCanonicalKeyName);
                }

                // Ask string-table
                IDeviceIdentification devId = Common.DeviceRepository.CreateDeviceIdentification (_iDeviceType, _stDeviceId, _stDeviceVersion);
                IDeviceDescription2 devDesc = Common.DeviceRepository.GetDevice (devId) as IDeviceDescription2;
                // A device that is not found or not an IDeviceDescription2 falls through to the
                // canonical name.
                if (devDesc != null) {
                    IStringTable2 strTbl = devDesc.StringTable;
                    string tryTranslation = null;
                    if (strTbl.ResolveString ("keyboardusage", item.CanonicalKeyName, item.CanonicalKeyName, ref tryTranslation)) {
                        return tryTranslation;
                    }
                    return item.CanonicalKeyName; // use native english
                }
            } catch {
            }
            return item.CanonicalKeyName; // Fallback
        }
        #endregion
    }

    ///<summary>
    ///Defined an archivable Hotkey 
    ///</summary>
    [TypeGuid ("{11A86981-4B02-4f98-B432-96E385CB41B7}")]
    [StorageVersion ("3.3.1.0")]
    public class DeviceBasedHotkeyItem : GenericObject2
    {
        [DefaultSerialization ("FromBase"), DefaultDuplication (DuplicationMethod.LeaveReferences)]
        [StorageVersion ("3.3.1.0")]
        private bool _bFromBaseProvider;
        [DefaultSerialization ("KeyCode"), DefaultDuplication (DuplicationMethod.LeaveReferences)]
        [StorageVersion ("3.3.1.0")]
        private int _iKeyCode;
        [DefaultSerialization ("CanonicalName"), DefaultDuplication (DuplicationMethod.LeaveReferences)]
        [StorageVersion ("3.3.1.0")]
        private string _stCanonicalName;

        public DeviceBasedHotkeyItem ()
        {
        }

        /// <summary>
        /// The canonical name must not be null; the parameterless constructor leaves it null until
        /// loaded.
        /// </summary>
        public DeviceBasedHotkeyItem (bool bFromBaseProvider, int iKeyCode, string stCanonicalName)
        {
            if (stCanonicalName == null) {
                throw new ArgumentNullException ("stCanonicalName");
            }
            _bFromBaseProvider = bFromBaseProvider;
            _iKeyCode = iKeyCode;
            _stCanonicalName = stCanonicalName;
        }

        public bool FromBaseProvider
        {
            get { return _bFromBaseProvider; }
        }

        public string CanonicalKeyName
        {
            get { return _stCanonicalName; }
        }

        public int KeyCode
        {
            get { return _iKeyCode; }
        }
    }
}
