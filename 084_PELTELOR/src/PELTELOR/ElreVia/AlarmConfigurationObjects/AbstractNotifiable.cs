/*
 * Base class for alarm notifiables that gives each instance its own language model data object,
 * created in the constructor. UpdateGuids throws that object away and puts a fresh one in its
 * place.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    abstract class AbstractNotifiable : GenericObject2, IUpdateableGuids
    {
        /// <summary>
        /// Marked for duplication by reference, so a duplicate shares this data object with its
        /// source until UpdateGuids is called on it.
        /// </summary>
        [DefaultSerialization("LanguageModelData"),DefaultDuplication(DuplicationMethod.Reference), StorageVersion("3.4.3.0")]
        protected CodeGeneration.NotificationActions.AbstractNotifableLanguageModelData _abstractNotifableLanguageModelData;

        protected AbstractNotifiable()
        {
            _abstractNotifableLanguageModelData = new CodeGeneration.NotificationActions.AbstractNotifableLanguageModelData();
        }

        internal CodeGeneration.NotificationActions.AbstractNotifableLanguageModelData LanguageModelData
        {
            get { return _abstractNotifableLanguageModelData; }
        }

        #region IGuidContainer Members

        /// <summary>
        /// The new object replaces the old one instead of changing it, so any other object that
        /// still holds the old reference keeps the old data.
        /// </summary>
        public void UpdateGuids()
        {
            _abstractNotifableLanguageModelData = new CodeGeneration.NotificationActions.AbstractNotifableLanguageModelData();
        }

        #endregion
    }
}
