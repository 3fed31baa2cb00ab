// Part of the stand-in for the platform: a multicast delegate that holds its handlers weakly (a
// handler whose target object was collected is dropped) and invokes them with an array of arguments.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace PELTELOR.ElreVia.Utilities
{
    public sealed class WeakMulticastDelegate
    {
        private sealed class Entry
        {
            // Null for a static method; the static method is then held by its MethodInfo alone.
            public WeakReference Target;
            public MethodInfo Method;

            public bool Matches(Delegate d)
            {
                if (Method != d.Method)
                    return false;
                if (d.Target == null)
                    return Target == null;
                return Target != null && ReferenceEquals(Target.Target, d.Target);
            }
        }

        private readonly List<Entry> _entries = new List<Entry>();

        private WeakMulticastDelegate()
        {
        }

        /// <summary>Adds each handler of <paramref name="value"/> that is not held yet; returns the
        /// delegate to keep (a new one when <paramref name="d"/> is null).</summary>
        public static WeakMulticastDelegate CombineUnique(WeakMulticastDelegate d, Delegate value)
        {
            if (value == null)
                return d;
            if (d == null)
                d = new WeakMulticastDelegate();
            lock (d._entries)
            {
                d.Purge();
                foreach (Delegate single in value.GetInvocationList())
                {
                    if (d._entries.Exists(entry => entry.Matches(single)))
                        continue;
                    Entry e = new Entry();
                    e.Method = single.Method;
                    e.Target = single.Target != null ? new WeakReference(single.Target) : null;
                    d._entries.Add(e);
                }
            }
            return d;
        }

        /// <summary>Removes each handler of <paramref name="value"/>; returns null when no handler is
        /// left.</summary>
        public static WeakMulticastDelegate Remove(WeakMulticastDelegate d, Delegate value)
        {
            if (d == null)
                return null;
            lock (d._entries)
            {
                if (value != null)
                {
                    foreach (Delegate single in value.GetInvocationList())
                        d._entries.RemoveAll(entry => entry.Matches(single));
                }
                d.Purge();
                return d._entries.Count == 0 ? null : d;
            }
        }

        /// <summary>Calls each live handler in the order they were added, with <paramref name="args"/>
        /// as its arguments; returns the last handler's result.</summary>
        public object Invoke(params object[] args)
        {
            List<KeyValuePair<object, MethodInfo>> calls = new List<KeyValuePair<object, MethodInfo>>();
            lock (_entries)
            {
                foreach (Entry e in _entries)
                {
                    object target = e.Target != null ? e.Target.Target : null;
                    if (e.Target == null || target != null)
                        calls.Add(new KeyValuePair<object, MethodInfo>(target, e.Method));
                }
                Purge();
            }

            object result = null;
            foreach (KeyValuePair<object, MethodInfo> call in calls)
            {
                try
                {
                    result = call.Value.Invoke(call.Key, args);
                }
                catch (TargetInvocationException ex)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException ?? ex).Throw();
                    throw;
                }
            }
            return result;
        }

        /// <summary>Like Invoke, but a handler that throws doesn't keep the others from being called
        /// (its exception is dropped); returns the last result of a handler that returned.</summary>
        public object InvokeSafe(params object[] args)
        {
            List<KeyValuePair<object, MethodInfo>> calls = new List<KeyValuePair<object, MethodInfo>>();
            lock (_entries)
            {
                foreach (Entry e in _entries)
                {
                    object target = e.Target != null ? e.Target.Target : null;
                    if (e.Target == null || target != null)
                        calls.Add(new KeyValuePair<object, MethodInfo>(target, e.Method));
                }
                Purge();
            }

            object result = null;
            foreach (KeyValuePair<object, MethodInfo> call in calls)
            {
                try
                {
                    result = call.Value.Invoke(call.Key, args);
                }
                catch (TargetInvocationException)
                {
                }
            }
            return result;
        }

        private void Purge()
        {
            _entries.RemoveAll(entry => entry.Target != null && !entry.Target.IsAlive);
        }
    }
}
