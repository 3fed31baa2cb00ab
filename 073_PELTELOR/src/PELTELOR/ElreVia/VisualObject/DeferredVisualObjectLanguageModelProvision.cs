using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// This object ensures that the language model of each visual object is only created if the profile information
    /// is fully loaded. The reason for this ist that language model objects might require information from the profile, e.g.
    /// the available attributes.
    /// 
    /// If it is acceptable to create a language model before the profile data is present, you can use
    /// LanguageModelMgr.PutLanguageModel
    /// instead.
    /// </summary>
    internal class DeferredVisualObjectLanguageModelProvision
    {
        private bool _bToDefer;

        /// <summary>
        /// Only one instance is allowed, and a second construction throws. _bToDefer becomes true
        /// only if the subscription succeeded; without it nothing is ever deferred.
        /// </summary>
        public DeferredVisualObjectLanguageModelProvision()
        {
            if (s_Singleton != null)
                throw new InvalidOperationException("There must be only one DeferredVisualObjectLanguageModelProvision object");
            try
            {
                // Defensive programming, until 3.5 SP1: there was no ActiveProfileInformationLoaded event, therefore it is
                // optional
                Common.VisualProfileManager.ActiveProfileInformationLoaded += new VisualizationProfileEventHandler(OnActiveProfileInformationLoaded);
                _bToDefer = true;
            }
            catch { }
        }

        private void OnActiveProfileInformationLoaded(object sender, VisualizationProfileEventArgs e)
        {
            // The queue is cleared in finally, so if one object fails, the entries after it are
            // dropped and not retried.
            try
            {
                // Add LMP for all pending objects
                foreach (KeyValuePair<int, Guid> pair in _lstDeferredObjects)
                {
                    // Objects are queued by project handle and guid, and each one is read again
                    // when the event fires.
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(pair.Key, pair.Value);
                    SystemInstances.LanguageModelMgr.PutLanguageModel((ILanguageModelProvider)mo.Object, true);
                }
            }
            finally
            {
                _lstDeferredObjects.Clear();
            }
        }

        List<KeyValuePair<int, Guid>> _lstDeferredObjects = new List<KeyValuePair<int, Guid>>();

        private static DeferredVisualObjectLanguageModelProvision s_Singleton;
        public static DeferredVisualObjectLanguageModelProvision Singleton
        {
            get
            {
                if (s_Singleton == null)
                    s_Singleton = new DeferredVisualObjectLanguageModelProvision();
                return s_Singleton;
            }
        }

        /// <summary>
        /// Determines if the language model is required at all (and therefore returns true), otherwise - i.e. if it is not a lmprovider or
        /// the profile information is already available, it returns false. Otherwise (if the profile information is not available, it adds
        /// the language model to a queue of pending language model calculations and returns true.
        /// </summary>
        /// <param name="lmprovider"></param>
        /// <returns>True iff required, false otherwise</returns>
        public bool DeferObjectIfNecessary(IObject lmprovider)
        {
            // Checks run in this order: nothing to defer without the event, with loaded profile
            // data, or without a language model provider.
            if (lmprovider == null)
                return false;
            if (!_bToDefer)
                return false; // we do not support the event => simply return, this is too early
            if (Common.VisualProfileManager.ProfileInformationLoaded)
                return false; // data is present => we do not need to take care of it
            if (!(lmprovider is PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelProvider))
                return false; // no lmprovider => no  language model needed
            // Duplicates are not filtered, so deferring the same object twice queues it twice.
            _lstDeferredObjects.Add(new KeyValuePair<int,Guid>(lmprovider.MetaObject.ProjectHandle, lmprovider.MetaObject.ObjectGuid)); // wait for the event
            return true;
        }

    }
}
