/*
 * Validates a canonical key name with the same HotkeyUtils check that Hotkey uses, and depending
 * on the flag either just reports the result or throws.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualEditor.Hotkeys
{
    /// <summary>
    /// default implementation of the visu hotkeys name checker
    /// </summary>
    [TypeGuid("{74BA1014-AC96-4c3a-A2D6-96EE1B1B32CF}")]
    public class HotkeysNameChecker : IHotkeysNameChecker
    {
        /// <summary>
        /// see <see cref="IHotkeysNameChecker.Check"/>
        /// </summary>
        public bool Check(string stCanonicalName, bool bThrowException)
        {
            bool bOk = HotkeyUtils.IsValidHotkeyCanonicalName(stCanonicalName);
            if (!bOk)
            {
                // When bThrowException is false an invalid name only returns false. When it is
                // true an invalid name throws ArgumentException carrying the name, so a returned
                // true always means the name is valid.
                if (bThrowException)
                {
                    throw new ArgumentException(string.Format(
                        PELTELOR.ElreVia.VisualObject.Strings.Hotkey_InvalidName_Pattern, stCanonicalName));
                }
            }
            return bOk;
        }
    }
}
