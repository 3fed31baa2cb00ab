/*
 * Holds one key binding: a modifier combination, a flag for reacting on key down, and a canonical
 * key name. The name must pass HotkeyUtils.IsValidHotkeyCanonicalName both in the full constructor
 * and in the CanonicalKeyName setter. The parameterless constructor leaves every field at its
 * default, so the name stays null until it is set. Modifiers are kept as an enum and written to
 * the archive as an int through a private property.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualEditor.Hotkeys
{
    /// <summary>
    /// Standard implementation of a hotkey consisting of modifiers and a canonical key name
    /// </summary>
    [StorageVersion("3.3.1.0"), TypeGuid("{AF56537C-7297-47e7-9C1C-DE502E9FB71C}")]
    public class Hotkey : GenericObject2, IHotkey
    {
        #region Serialized members
        /// <summary>
        /// This field has no serialization attribute of its own; it is persisted only through
        /// ModifiersToSerialize below.
        /// </summary>
        private HotkeyModifiers _modifiers;
        /// <summary>
        /// Converts the enum to an int under the name "Modifiers" and casts back on load; the cast
        /// accepts any int without checking it against the defined flags.
        /// </summary>
        [DefaultSerialization("Modifiers"), StorageVersion("3.3.1.0"), DefaultDuplication(DuplicationMethod.Relevant)]
        private int ModifiersToSerialize { get { return (int)_modifiers; } set { _modifiers = (HotkeyModifiers)value; } }
        [DefaultSerialization("KeyDown"), StorageVersion("3.3.1.0"), DefaultDuplication(DuplicationMethod.Relevant)]
        private bool _bReactToKeyDown;
        [DefaultSerialization("KeyName"), StorageVersion("3.3.1.0"), DefaultDuplication(DuplicationMethod.Relevant)]
        private string _stCanonicalKeyName;
        #endregion

        /// <summary>
        /// default ctor
        /// </summary>
        public Hotkey()
        {
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="modifiers">see <see cref="IHotkey.Modifiers"/></param>
        /// <param name="bReactToDown">see <see cref="IHotkey.ReactToKeyDown"/></param>
        /// <param name="stCanonicalKeyName">see <see cref="IHotkey.CanonicalKeyName"/></param>
        /// <exception cref="ArgumentNullException">if name is null</exception>
        /// <exception cref="ArgumentException">if name is invalid</exception>
        public Hotkey(HotkeyModifiers modifiers, bool bReactToDown, string stCanonicalKeyName)
        {
            // Null is rejected before the validator runs, so callers get ArgumentNullException
            // rather than the validator's own handling of null.
            if (stCanonicalKeyName == null)
            {
                throw new ArgumentNullException("stCanonicalKeyName");
            }
            // An invalid name throws ArgumentException whose message is formatted with the
            // rejected name.
            if (!HotkeyUtils.IsValidHotkeyCanonicalName(stCanonicalKeyName))
            {
                throw new ArgumentException(string.Format(
                    PELTELOR.ElreVia.VisualObject.Strings.Hotkey_InvalidName_Pattern, stCanonicalKeyName));
            }
            _modifiers = modifiers;
            _bReactToKeyDown = bReactToDown;
            _stCanonicalKeyName = stCanonicalKeyName;
        }

        /// <summary>
        /// see <see cref="IHotkey.Modifiers"/>
        /// </summary>
        public HotkeyModifiers Modifiers
        {
            get { return _modifiers; }
            set { _modifiers = value; }
        }

        /// <summary>
        /// see <see cref="IHotkey.ReactToKeyDown"/>
        /// </summary>
        public bool ReactToKeyDown
        {
            get { return _bReactToKeyDown; }
            set 
            {
                _bReactToKeyDown = value; 
            }
        }

        /// <summary>
        /// see <see cref="IHotkey.CanonicalKeyName"/>
        /// </summary>
        public string CanonicalKeyName
        {
            get { return _stCanonicalKeyName; }
            set
            {
                // Uses the same check as the constructor but with no separate null test; a
                // rejected value throws and leaves the previous name in place.
                if (!HotkeyUtils.IsValidHotkeyCanonicalName(value))
                {
                    throw new ArgumentException(string.Format(
                        PELTELOR.ElreVia.VisualObject.Strings.Hotkey_InvalidName_Pattern, value));
                }
                _stCanonicalKeyName = value;
            }
        }
    }
}
