/*
 * Builds a DeviceBasedHotkeysProvider for one device from the settings under
 * visualization\keyboardusage\. ParseTargetSettings starts with the standard key set unless
 * basekeys names something other than "default". It then adds the additionalkeys entries and
 * afterwards removes the notavailablekeys entries, so removal runs after addition. Finally it
 * reads the allowed modifiers from a comma-separated list. Sections are located by splitting a
 * backslash path and walking sub-sections.
 */
using System;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.VisualObject.Hotkeys;
using PELTELOR.ElreVia.VisualEditor.Hotkeys;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.VisualObject;
using System.Diagnostics;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.Hotkeys
{
    /// <summary>
    /// Callback class, which translates a corresponding entry in the targets settings into a <see cref="DeviceBasedHotkeysProvider"/>
    /// </summary>
    public class TargetsettingsHotkeysParser
    {
        /// <summary>
        /// The section paths end in a backslash so that setting names and sub-section names can be
        /// appended directly; GetTargetSectionByPath drops the resulting empty segment.
        /// </summary>
        private const string KeyboardUsageSection = @"visualization\keyboardusage\";
        private const string AdditionalKeysSection = @"additionalkeys\";
        private const string NotAvailableKeysSection = @"notavailablekeys\";
        
        private const string BaseKeysSetting = @"basekeys";
        private const string AvailableModifiersSetting = @"availablemodifiers";

        private ITargetSettings _targetSettings;
        private IDeviceIdentification _devIdent;

        /// <summary>
        /// Create an instance with the target settings and the device identification for which to create hotkey definitions
        /// </summary>
        /// <param name="ts">Target settings</param>
        /// <param name="devIdent">device identification e.g. including the visualization profile</param>
        public TargetsettingsHotkeysParser(ITargetSettings ts, IDeviceIdentification devIdent
            )
        {
            if (ts == null)
                throw new ArgumentNullException("ts");
            if (devIdent == null)
                throw new ArgumentNullException("devIdent");

            _targetSettings = ts;
            _devIdent = devIdent;
        }    
        
        /// <summary>
        /// Creates a <see cref="DeviceBasedHotkeysProvider"/> from the target settings value passed to the constructor
        /// </summary>
        /// <returns>a hotkey provider
        /// </returns>
        public DeviceBasedHotkeysProvider ParseTargetSettings()
        {
            DeviceBasedHotkeysProvider retProvider = new DeviceBasedHotkeysProvider(_devIdent);
            string stBaseKeys = _targetSettings.GetStringValue(KeyboardUsageSection + BaseKeysSetting, null);
            // A missing value or the exact, case-sensitive "default" adds the standard keys; any
            // other value starts the provider with no base keys.
            if (stBaseKeys == null
                || string.Equals(stBaseKeys, "default"))
            {
                retProvider.AddKeys(AllStandardKeysHotkeyProvider.Guid);
            }

            // The order matters: additions come before removals, so a key listed in both sections
            // goes through RemoveKey last.
            AddAdditionalKeys(retProvider);
            RemoveNotAvailableKeys(retProvider);

            string modifiers = _targetSettings.GetStringValue(KeyboardUsageSection + AvailableModifiersSetting, null);
            // When the setting is missing or empty, the provider's AvailableModifiers is left
            // untouched.
            if (!string.IsNullOrEmpty(modifiers))
            {
                // Entries are compared without trimming and unknown entries are ignored, so
                // "shift,alt" gives Shift | Alt while "SHIFT, ALT" gives only Shift.
                string[] keyModifiers = modifiers.Split(new char[] { ',' });

                HotkeyModifiers retValue = HotkeyModifiers.None;
                foreach (string keyModifier in keyModifiers)
                {
                    if (string.Equals(keyModifier, "SHIFT", StringComparison.OrdinalIgnoreCase))
                    {
                        retValue |= HotkeyModifiers.Shift;
                    }
                    else if(string.Equals(keyModifier, "CTRL", StringComparison.OrdinalIgnoreCase))
                    {
                        retValue |= HotkeyModifiers.Ctrl;
                    }
                    else if (string.Equals(keyModifier, "ALT", StringComparison.OrdinalIgnoreCase))
                    {
                        retValue |= HotkeyModifiers.Alt;
                    }
                }
                // If the setting is present but no entry is recognised, the modifiers are set to
                // None.
                retProvider.AvailableModifiers = retValue;
            }
            
            return retProvider;
        }

        private ITargetSection GetTargetSectionByPath(string stPath)
        {
            Debug.Assert(stPath != null);

            string[] sections = stPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

            Debug.Assert(sections.Length > 1);


            // The first segment is looked up among the top-level sections and the rest among the
            // sub-sections; null is returned as soon as any level is missing.
            ITargetSection currentSection = _targetSettings.Sections[sections[ 0 ]];
            if (currentSection != null)
            {
                for (int i = 1; i < sections.Length; i++)
                {
                    currentSection = currentSection.SubSections[sections[i]];
                    if (currentSection == null)
                    {
                        return null;
                    }
                }
            }
            return currentSection;
        }

        private void RemoveNotAvailableKeys(DeviceBasedHotkeysProvider retProvider)
        {
            Debug.Assert(retProvider != null);

            ITargetSection notAvailableKeysSection = GetTargetSectionByPath(KeyboardUsageSection + NotAvailableKeysSection);
            if (notAvailableKeysSection != null)
            {
                foreach (ITargetSetting keyDef in notAvailableKeysSection.Settings)
                {
                    // Only the setting's name is used; names that are empty or fail the
                    // canonical-name check are skipped.
                    if (!string.IsNullOrEmpty(keyDef.Name)
                        && HotkeyUtils.IsValidHotkeyCanonicalName(keyDef.Name))
                    {
                        retProvider.RemoveKey(keyDef.Name);
                    }
                }
            }
        }

        private void AddAdditionalKeys(DeviceBasedHotkeysProvider retProvider)
        {
            Debug.Assert(retProvider != null);

            ITargetSection additionalKeySection = GetTargetSectionByPath(KeyboardUsageSection + AdditionalKeysSection);
            if (additionalKeySection != null)
            {
                foreach (ITargetSetting keyDef in additionalKeySection.Settings)
                {
                    // Only Int settings with a non-empty name are considered.
                    if (keyDef.Type == SettingType.Int
                        && !string.IsNullOrEmpty(keyDef.Name))
                    {
                        // The default value must actually be a boxed int; it is passed to AddKey
                        // together with the name, and invalid names are skipped without error.
                        if (keyDef.DefaultValue is int)
                        {
                            string stKeyName = keyDef.Name;
                            if (HotkeyUtils.IsValidHotkeyCanonicalName(stKeyName))
                            {
                                retProvider.AddKey((int)keyDef.DefaultValue, stKeyName);
                            }
                        }
                    }                   
                }
            }
        } 
    }
}
