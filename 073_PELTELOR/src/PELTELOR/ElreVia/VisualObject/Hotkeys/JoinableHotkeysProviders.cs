/*
 * Combines several hotkey providers into one by copying their keys into a dictionary of KeyEntry
 * objects keyed by canonical name, together with a combined modifier mask. Callers create a joiner
 * and call Join once per provider; each call snapshots that provider's key codes and localized
 * names, so later changes in the joined provider are not seen. The union variant keeps every key
 * it meets and ORs the modifiers. The intersection variant keeps only keys that every joined
 * provider offers with the same code and ANDs the modifiers. All lookups then run against the
 * snapshot alone.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.Hotkeys
{
    public abstract class BaseJoinableHotkeysProvider : IAvailableHotkeysProvider, IJoinableHotkeysProvider
    {
        /// <summary>
        /// Starts at the zero value of HotkeyModifiers; the union variant ORs into it, and the
        /// intersection variant overwrites it on the first join.
        /// </summary>
        protected HotkeyModifiers _modifiers;
        /// <summary>
        /// Keyed by canonical name with the default case-sensitive comparer.
        /// </summary>
        protected Dictionary<string, KeyEntry> _dictKeys = new Dictionary<string, KeyEntry> ();

        protected BaseJoinableHotkeysProvider ()
        {
        }

        public abstract void Join(IAvailableHotkeysProvider provider);

        #region IAvailableHotkeysProvider Members

        public HotkeyModifiers AvailableModifiers
        {
            get { return _modifiers; }
        }

        public string[] AvailableKeys
        {
            // Returns a fresh copy in dictionary order, not sorted.
            get
            {
                string [] keys = new string[_dictKeys.Count];
                _dictKeys.Keys.CopyTo (keys, 0);
                return keys;
            }
        }

        public int GetKeyCodeByCanonicalKeyName (string stCanonicalKeyName)
        {
            // Unknown names give -1; a null name throws inside FindKeyEntry.
            KeyEntry entry = FindKeyEntry (stCanonicalKeyName);
            if (entry == null) {
                return -1;
            }
            return entry.KeyCode;
        }

        public string GetLocalizedKeyName (string stCanonicalKeyName)
        {
            KeyEntry entry = FindKeyEntry (stCanonicalKeyName);
            if (entry == null) {
                // Unknown names come back unchanged as their own display name.
                return stCanonicalKeyName;
            }
            return entry.LocalizedName;
        }

        private KeyEntry FindKeyEntry (string stCanonicalKeyName)
        {
            if (stCanonicalKeyName == null) {
                throw new ArgumentNullException ("stCanonicalKeyName");
            }
            KeyEntry entry;
            // TryGetValue leaves entry null on a miss, which both callers treat as an unknown key.
            _dictKeys.TryGetValue (stCanonicalKeyName, out entry);
            return entry;
        }

        #endregion

    }

    /// <summary>
    /// Delivers a union of modifiers and keys provided by all joined
    /// sub-providers.
    /// </summary>
    [TypeGuid ("{4D21CE94-AFA2-4089-9EEB-9CE07E70B889}")]
    public class UnifiingHotkeysProvider : BaseJoinableHotkeysProvider
    {
        public override void Join (IAvailableHotkeysProvider provider)
        {
            // In the union, a modifier is available if any joined provider offers it.
            _modifiers |= provider.AvailableModifiers;
            foreach (string key in provider.AvailableKeys) {
                // The first provider to offer a name wins; a later provider with the same name but
                // a different code or localization does not replace it.
                if (!_dictKeys.ContainsKey(key)) {
                    _dictKeys.Add (key,
                                   new KeyEntry (key, provider.GetKeyCodeByCanonicalKeyName (key),
                                                 provider.GetLocalizedKeyName (key)));
                }
            }
        }
    }

    /// <summary>
    /// Delivers an intersection of modifiers and keys provided by all joined
    /// sub-providers.
    /// </summary>
    [TypeGuid("{ECF4D8D9-6A53-486a-86F1-9294CB3C70B8}")]
    public class IntersectedHotkeysProvider : BaseJoinableHotkeysProvider
    {
        /// <summary>
        /// True only until the first Join, not whenever the key set is empty; after joining a
        /// provider with no keys, the set stays empty for all later joins.
        /// </summary>
        private bool _bEmpty;

        public IntersectedHotkeysProvider ()
        {
            _bEmpty = true;
        }

        private void IntersectWith (IAvailableHotkeysProvider provider)
        {
            if (provider == null) {
                throw new ArgumentNullException ("provider");
            }
            System.Diagnostics.Debug.Assert(!_bEmpty);
            // Removals are collected and applied after both loops, since removing from _dictKeys
            // while enumerating it would throw.
            List<string> ignoreList = new List<string>();
            Dictionary<string, int> provKeys = new Dictionary<string, int>();
            foreach (string key in provider.AvailableKeys) {
                provKeys[key] = provider.GetKeyCodeByCanonicalKeyName(key);
                // Keys the provider has but the current set lacks are listed as well; removing
                // them does nothing, so they are never added.
                if (!_dictKeys.ContainsKey(key)) {
                    ignoreList.Add(key);
                }
            }
            foreach (KeyValuePair<string, KeyEntry> k in _dictKeys) {
                int iKeyCode;
                if (!provKeys.TryGetValue (k.Key, out iKeyCode)) {
                    ignoreList.Add(k.Key);
                    continue;
                }
                // A key survives only if both sides use the same code, e.g. the current set {A:65,
                // B:66} joined with {A:65, B:99, C:67} leaves only A.
                if (k.Value.KeyCode != iKeyCode) {
                    ignoreList.Add(k.Key);
                }
            }
            foreach (string key in ignoreList) {
                _dictKeys.Remove (key);
            }
            // In the intersection, a modifier stays available only if every joined provider offers
            // it.
            _modifiers &= provider.AvailableModifiers;
        }

        private void AssignFromProvider (IAvailableHotkeysProvider provider)
        {
            if (provider == null) {
                throw new ArgumentNullException ("provider");
            }
            // The first join copies the provider outright; later joins go through IntersectWith.
            _dictKeys.Clear ();
            _bEmpty = false;
            foreach (string key in provider.AvailableKeys) {
                _dictKeys[key] = new KeyEntry (key, 
                                               provider.GetKeyCodeByCanonicalKeyName (key),
                                               provider.GetLocalizedKeyName (key));
            }
            _modifiers = provider.AvailableModifiers;
        }

        public override void Join (IAvailableHotkeysProvider provider)
        {
            if (provider == null) {
                throw new ArgumentNullException ("provider");
            }
            // With no provider joined yet there is nothing to intersect with, so the set starts as
            // a copy of this provider.
            if (_bEmpty) {
                AssignFromProvider (provider);
                return;
            }
            IntersectWith (provider);
        }
    }

    // Little structure for holding key information. Used by the Unification- and Intersection-Joiners.
    // A relationship is formed by the CanonicalKeyName and the KeyCode.
    public class KeyEntry
    {
        private string _stCanonicalName;
        private int _iKeyCode;
        private string _stLocalization;

        /// <summary>
        /// A null localization falls back to the canonical name, so LocalizedName is never null; a
        /// null canonical name throws.
        /// </summary>
        public KeyEntry (string stCanonicalName, int iKeyCode, string stOptLocalization)
        {
            if (stCanonicalName == null) {
                throw new ArgumentNullException ("stCanonicalName");
            }
            _stCanonicalName = stCanonicalName;
            _iKeyCode = iKeyCode;
            if (stOptLocalization == null) {
                _stLocalization = stCanonicalName;
            } else {
                _stLocalization = stOptLocalization;
            }
        }

        public string CanonicalKeyName
        {
            get { return _stCanonicalName; }
        }

        public int KeyCode
        {
            get { return _iKeyCode; }
        }

        public string LocalizedName
        {
            get { return _stLocalization; }
        }
    }
}
