/*
 * Keeps a set of owner objects through weak references, so being in the list does not keep an
 * owner alive. Add skips an owner already present by reference identity, and both Add and Remove
 * drop entries whose targets have been collected.
 */
using PELTELOR.ElreVia.Utilities;
using System;

namespace PELTELOR.ElreVia.OnlineManager
{
    public class DeviceOwnerList
    {
        LList<WeakReference> _alOwners = new LList<WeakReference>();

        public void Add(Object owner)
        {
            // Walks backwards so RemoveAt does not shift the indices still to be visited.
            for (int i = _alOwners.Count - 1; i >= 0; i--)
            {
                Object target = _alOwners[i].Target;
                if (target == null)
                {
                    _alOwners.RemoveAt(i); // no longer valid
                    continue;
                }
                if (Object.ReferenceEquals(target, owner))
                {
                    return; // already in the list
                }
            }
            _alOwners.Add(new WeakReference(owner));
        }

        public void Remove(Object owner)
        {
            for (int i = _alOwners.Count - 1; i >= 0; i--)
            {
                Object target = _alOwners[i].Target;
                if (target == null || Object.ReferenceEquals(target, owner))
                {
                    _alOwners.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Counts stored references, including collected ones that no later Add or Remove has
        /// pruned yet.
        /// </summary>
        public int Count
        {
            get { return _alOwners.Count; }
        }

        public void Clear()
        {
            _alOwners.Clear();
        }
    }
}
