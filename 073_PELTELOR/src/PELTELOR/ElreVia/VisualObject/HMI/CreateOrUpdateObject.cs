/*
 * Tracks, for one object, two flags (still to be created, to be updated) and its Guid; only the
 * create flag can be cleared again, while the update flag, once set, stays set.
 */
using System;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    class CreateOrUpdateObject
    {
        public bool HaveToCreate
        {
            get { return _bToCreate; }
        }
        public bool HaveToUpdate
        {
            get { return _bToUpdate; }
        }

        public Guid ObjectGuid
        {
            get { return _gdObject; }
            set { _gdObject = value; }
        }

        public void ToCreate()
        {
            _bToCreate = true;
            // Each call draws a new Guid, overwriting any Guid set earlier through ObjectGuid, so
            // calling ToCreate twice leaves only the second Guid.
            _gdObject = System.Guid.NewGuid();
        }

        public void ToCreateAndUpdate()
        {
            ToCreate();
            ToUpdate();
        }

        public void ResetToCreate()
        {
            _bToCreate = false;
        }

        public void ToUpdate()
        {
            _bToUpdate = true;
        }

        bool _bToCreate;
        bool _bToUpdate;

        Guid _gdObject;
    }
}
