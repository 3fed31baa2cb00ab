/*
 * Holds no configurable content, so every member returns a constant or a new instance. Its alarm
 * condition, supported operators and searchable blocks are null, its details and content strings
 * are empty, and Replace changes nothing. Only its name, type and the factory for new instances
 * carry information.
 */
namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.Messages;
    using PELTELOR.ElreVia.Core.Objects;

    /// <summary>
    /// No field is declared here, so there is no stored state to serialize, search or edit.
    /// </summary>
    [TypeGuid("{747C23BA-4267-4407-BBE0-2E3D0C150C3C}"),
        StorageVersion("3.4.3.0")]
    sealed class EventObservation :
        GenericObject2,
        IEventObservation
    {
        #region IObservationType Members

        /// <copydoc cref="IObservationType.Name"/>
        public string Name
        {
            get { return Strings.EventObservation_Name; }
        }

        /// <copydoc cref="IObservationType.Details"/>
        public string Details
        {
            get { return string.Empty; }
        }

        /// <copydoc cref="IObservationType.Type"/>
        public ObservationType Type
        {
            get { return ObservationType.EventObservation; }
        }

        /// <copydoc cref="IObservationType.NewInstance"/>
        public IObservationType NewInstance
        {
            get { return new EventObservation(); }
        }

        /// <copydoc cref="IObservationType.GetSearchableTextBlocks"/>
        public SearchableTextBlock[] GetSearchableTextBlocks(EditorPosition tablePosition)
        {
            // Null, not an empty array: callers receive no block list at all.
            return null;
        }

        /// <copydoc cref="IObservationType.GetContentString"/>
        public string GetContentString(EditorPosition position)
        {
            return string.Empty;
        }

        /// <copydoc cref="IObservationType.Replace"/>
        public IMessage Replace
        (
            long nPosition,
            EditorPosition position,
            short nPositionOffset,
            int nLength,
            string stReplacement,
            IMetaObject moAlarmGroup
        )
        {
            // Nothing is edited; every parameter is ignored.
            return null;
        }

        #endregion

        #region IEventObservation Members

        /// <copydoc cref="IEventObservation.AlarmCondition"/>
        public string AlarmCondition
        {
            // No condition text is produced; the value is null, not an empty string.
            get { return null; }
        }

        #endregion

        #region IExpressionObservation2 Members

        /// <copydoc cref="IExpressionObservation2.SupportedOperators"/>
        public Operator[] SupportedOperators
        {
            get { return null; }
        }

        #endregion
    }
}
