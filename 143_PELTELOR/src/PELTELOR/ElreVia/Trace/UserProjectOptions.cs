/*
 * Keeps per-trace view settings in the project workstation options under one fixed subkey: channel
 * mode, splitter positions and the hide-instance-paths flag, plus the configuration splitter and
 * size. Each collection setting is read through a property, changed, and assigned back. Every
 * collection setter rebuilds the collection with only the guids whose objects still exist in the
 * primary project. Channel mode is stored as a list of single-channel traces. An older list of
 * multi-channel traces, when non-empty, is converted into it on the next channel query or change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// Utility class for access of project options
    /// </summary>
    static class UserProjectOptions
    {

        #region public

        public static bool IsMultiChannel(Guid gdTrace)
        {
            // A non-empty legacy list means conversion has not happened yet; afterwards the list
            // is stored empty and this check stays false.
            if (MultiChannelTraces.Count != 0)
            {
                ConvertMultiChannelTraces();
            }
            // Multi-channel is the default: only traces in the single-channel list report false,
            // and any guid not in it, even one with no object, reports true.
            return !SingleChannelTraces.Contains(gdTrace);
        }

        // convert only once
        private static void ConvertMultiChannelTraces()
        {
            // Storing an empty list before the loop matters: SetMultiChannel checks the same
            // count, and a non-empty list would send it back here.
            ArrayList oldlist = MultiChannelTraces;
            MultiChannelTraces = new ArrayList();
            foreach (Guid gd in TraceGuids())
            {
                // Project traces missing from the old list become single-channel, e.g. with traces
                // A and B and an old list holding only A, B is added to the single-channel list.
                SetMultiChannel(gd, oldlist.Contains(gd));
            }
        }

        /// <summary>
        /// Enumerator for all guids of traces in the project
        /// </summary>
        private static IEnumerable<Guid> TraceGuids()
        {
            IObjectManager mgrObj = SystemInstances.ObjectMgr;
            int handle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            // Objects are enumerated lazily from the primary project; only those whose stub type
            // implements ITraceObject are yielded.
            Guid[] gds = mgrObj.GetAllObjects(handle);
            foreach (Guid gd in gds)
            {
                IMetaObjectStub mos = mgrObj.GetMetaObjectStub(handle, gd);
                // choose this one only if it is a trace
                if (!typeof(ITraceObject).IsAssignableFrom(mos.ObjectType))
                {
                    continue;
                }
                yield return gd;
            }
        }

        public static void SetMultiChannel(Guid gdTrace, bool bMulti)
        {
            if (MultiChannelTraces.Count != 0)
            {
                ConvertMultiChannelTraces();
            }
            ArrayList disabled = SingleChannelTraces;
            // The Contains checks keep the list free of duplicates, and a request matching the
            // current state leaves the list unchanged.
            if (bMulti && disabled.Contains(gdTrace))
            {
                disabled.Remove(gdTrace);
            }
            else if (!bMulti && !disabled.Contains(gdTrace))
            {
                disabled.Add(gdTrace);
            }
            // Written back even when unchanged, which also drops guids of deleted objects.
            SingleChannelTraces = disabled;
        }

        #region Positions

        public static int GetSplitterPosition(Guid gdTrace)
        {
            Hashtable ht = SplitterPositions;
            if (ht.ContainsKey(gdTrace))
            {
                return (int)ht[gdTrace];
            }
            // -1 means no stored position for this trace.
            return -1;
        }

        public static void SetSplitterPosition(Guid gdTrace, int iX)
        {
            Hashtable ht = SplitterPositions;
            // Replaces any earlier position; the assignment below persists it and drops deleted
            // traces.
            ht[gdTrace] = iX;
            SplitterPositions = ht;
        }

        public static int GetConfigSplitterPosition()
        {
            // Defaults are supplied as factories, so -1 here and 0 below are used only when no
            // value of the requested type is stored.
            return GetValue(CONFIGSPLITTERPOS, () => -1);
        }
        public static void SetConfigSplitterPosition(int iPos)
        {
            OptionKey[CONFIGSPLITTERPOS] = iPos;
        }

        public static Size GetConfigSize()
        {
            // A missing dimension gives 0 for that dimension.
            return new System.Drawing.Size(GetValue(CONFIGSIZE_WIDTH, () => 0), GetValue(CONFIGSIZE_HEIGHT, () => 0));
        }
        public static void SetConfigSize(Size sz)
        {
            OptionKey[CONFIGSIZE_WIDTH] = sz.Width;
            OptionKey[CONFIGSIZE_HEIGHT] = sz.Height;
        }
        public static bool GetHideInstancePaths(Guid gdTrace)
        {
            var ht = HideInstancePaths;
            // Only the key's presence matters; this class only ever stores true as the value.
            return ht.ContainsKey(gdTrace);
        }
        public static void ToggleHideInstancePaths(Guid gdTrace)
        {
            var ht = HideInstancePaths;
            if (ht.ContainsKey(gdTrace))
            {
                ht.Remove(gdTrace);
            }
            else
            {
                ht.Add(gdTrace, true);
            }
            HideInstancePaths = ht;
        }
        public static bool IsHideInstancePathsKey(IOptionKey key, string stValue)
        {
            var pkey = key.ParentKey;
            var pkeypkey = pkey == null ? null : pkey.ParentKey;
            // Accepts only a key one level below a root, that is with a parent but no grandparent.
            if (pkeypkey != null)
            {
                return false;
            }
            var keyme = OptionKey;
            // Matches when the parent's name equals that of this class's option key parent, the
            // key name equals this class's subkey name, and the value is the hide-instance-paths
            // entry.
            return pkey != null && pkey.Name == keyme.ParentKey.Name && key.Name == keyme.Name && stValue == HIDEINSTANCEPATHS;
        }
        #endregion
        #endregion



        #region implementation
        private static readonly string SUB_KEY = "{5E9339A2-520A-43ad-B252-AA43E5EC3C81}"; // Guids can have a different format 
        private static readonly string MULTICHANNEL = "MultiChannel";
        private static readonly string SINGLECHANNEL = "SingleChannel";
        private static readonly string SPLITTERPOS = "SplitterPosition";
        private static readonly string CONFIGSPLITTERPOS = "ConfigSplitterPosition";
        private static readonly string CONFIGSIZE_HEIGHT = "ConfigSize_HEIGHT";
        private static readonly string CONFIGSIZE_WIDTH = "ConfigSize_WIDTH";
        private static readonly string HIDEINSTANCEPATHS = "HideInstancePaths";

        private static T GetValue<T>(string st, Func<T> def)
        {
            return GetOptionValue(OptionKey, st, def);
        }

        private static T GetOptionValue<T>(IOptionKey key, string st, Func<T> def)
        {
            // HasValue is asked with the target type T before the cast; when it answers false the
            // default factory runs.
            if (key.HasValue(st, typeof(T)))
            {
                return (T)key[st];
            }
            return def();
        }

        /// <summary>
        /// List of traces where two channels are activated (default)
        /// </summary>
        private static ArrayList MultiChannelTraces
        {
            get
            {
                // An empty list is created only when nothing is stored.
                return GetValue(MULTICHANNEL, () => new ArrayList());
            }
            set
            {
                ArrayList al = new ArrayList();
                foreach (Guid gd in value)
                {
                    if (ObjectExists(gd))
                    {
                        al.Add(gd);
                    }
                }
                OptionKey[MULTICHANNEL] = al;
            }
        }

        /// <summary>
        /// List of traces where only one channels is activated
        /// </summary>
        private static ArrayList SingleChannelTraces
        {
            get
            {
                return GetValue(SINGLECHANNEL, () => new ArrayList());
            }
            set
            {
                ArrayList al = new ArrayList();
                foreach (Guid gd in value)
                {
                    if (ObjectExists(gd))
                    {
                        al.Add(gd);
                    }
                }
                OptionKey[SINGLECHANNEL] = al;
            }
        }

        private static Hashtable SplitterPositions
        {
            get
            {
                return GetValue(SPLITTERPOS, () => new Hashtable());
            }
            set
            {
                // Keys must be Guids; the cast throws for any other key type.
                Hashtable ht = new Hashtable();
                foreach (DictionaryEntry de in value)
                {
                    if (ObjectExists((Guid)de.Key))
                    {
                        ht.Add(de.Key, de.Value);
                    }
                }
                OptionKey[SPLITTERPOS] = ht;
            }
        }

        private static Hashtable HideInstancePaths
        {
            get
            {
                return GetValue(HIDEINSTANCEPATHS, () => new Hashtable());
            }
            set
            {
                Hashtable ht = new Hashtable();
                foreach (DictionaryEntry de in value)
                {
                    if (ObjectExists((Guid)de.Key))
                    {
                        ht.Add(de.Key, de.Value);
                    }
                }
                OptionKey[HIDEINSTANCEPATHS] = ht;
            }
        }

        private static IOptionKey OptionKey
        {
            get
            {
                var mgr = SystemInstances.OptionStorage;

                IOptionKey kroot = mgr.GetRootKey(OptionRoot.PROJECT_WORKSTATION);
                IOptionKey k = kroot.CreateSubKey(SUB_KEY);
                return k;
            }
        }

        /// <summary>
        /// if no valid project is available return true
        /// we use this to answer whether an object exists, because
        /// while closing the project it may be to late to ask the object manager
        /// in that case we get natives 0xc0000005
        /// </summary>
        /// <param name="gd"></param>
        /// <returns></returns>
        private static bool ObjectExists(Guid gd)
        {
            IObjectManager om = SystemInstances.ObjectMgr;
            IProject pro = SystemInstances.Engine.Projects.PrimaryProject;
            // With no primary project every guid counts as existing, so the setters keep all
            // entries.
            return (pro == null || om.ExistsObject(pro.Handle, gd));
        }

        #endregion

    }
}
