namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    using System.Collections.Generic;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.Messages;
    using PELTELOR.ElreVia.Core.Objects;

    /// <summary>
    /// Observation class for observing whether a variable leaves a certain area.
    /// </summary>
    [TypeGuid("{361C8A6D-AD37-4853-BC6C-FAC83307B13A}"),
        StorageVersion("3.4.3.0")]
    sealed class OutOfAreaObservation
        : AreaObservation,
        IOutOfAreaObservation
    {
        #region IObservationType Members

        /// <copydoc cref="IObservationType.Name"/>
        public override string Name
        {
            get { return Strings.OutOfAreaObservation_Name; }
        }


        /// <copydoc cref="IObservationType.Type"/>
        public override ObservationType Type
        {
            get { return ObservationType.OutOfAreaObservation; }
        }

        /// <copydoc cref="IObservationType.NewInstance"/>
        public override IObservationType NewInstance
        {
            get { return new OutOfAreaObservation(); }
        }

        /// <copydoc cref="IObservationType.GetSearchableTextBlocks"/>
        public override SearchableTextBlock[] GetSearchableTextBlocks(EditorPosition tablePosition)
        {
            // Blocks are added in the order expression, lower bound, upper bound, hysteresis,
            // skipping empty parts, so the array has zero to four entries.
            List<SearchableTextBlock> listBlocks = new List<SearchableTextBlock>();
            if (false == string.IsNullOrEmpty(_stExpression))
            {
                AddSearchableTextBlock
                (
                    listBlocks,
                    _stExpression,
                    EditorPosition.OutOfAreaExpressionPosition,
                    tablePosition
                );
            }
            if (false == string.IsNullOrEmpty(_stLowerBound))
            {
                AddSearchableTextBlock
                (
                    listBlocks,
                    _stLowerBound,
                    EditorPosition.OutOfAreaLowerBoundExpressionPosition,
                    tablePosition
                );
            }
            if (false == string.IsNullOrEmpty(_stUpperBound))
            {
                AddSearchableTextBlock
                (
                    listBlocks,
                    _stUpperBound,
                    EditorPosition.OutOfAreaUpperBoundExpressionPosition,
                    tablePosition
                );
            }
            if (false == string.IsNullOrEmpty(_stHysteresis))
            {
                AddSearchableTextBlock
                (
                    listBlocks,
                    _stHysteresis,
                    EditorPosition.OutOfAreaHysteresisExpressionPosition,
                    tablePosition
                );
            }

            return listBlocks.ToArray();
        }

        /// <copydoc cref="IObservationType.GetContentString"/>
        public override string GetContentString(EditorPosition position)
        {
            // Positions that do not belong to this observation give an empty string; a known
            // position returns its field, which may be null.
            string stContent = string.Empty;

            switch (position)
            {
            case EditorPosition.OutOfAreaExpressionPosition:
                stContent = _stExpression;
                break;

            case EditorPosition.OutOfAreaLowerBoundExpressionPosition:
                stContent = _stLowerBound;
                break;

            case EditorPosition.OutOfAreaUpperBoundExpressionPosition:
                stContent = _stUpperBound;
                break;

            case EditorPosition.OutOfAreaHysteresisExpressionPosition:
                stContent = _stHysteresis;
                break;
            }

            return stContent;
        }

        /// <copydoc cref="IObservationType.Replace"/>
        public override IMessage Replace
        (
            long nPosition,
            EditorPosition position,
            short nPositionOffset,
            int nLength,
            string stReplacement,
            IMetaObject moAlarmGroup
        )
        {
            // Unknown positions are ignored. nPosition and moAlarmGroup are not used, and the
            // result is always null.
            switch (position)
            {
            case EditorPosition.OutOfAreaExpressionPosition:
                AlarmCommon.Replace(ref _stExpression, nPositionOffset, nLength, stReplacement);
                break;

            case EditorPosition.OutOfAreaLowerBoundExpressionPosition:
                AlarmCommon.Replace(ref _stLowerBound, nPositionOffset, nLength, stReplacement);
                break;

            case EditorPosition.OutOfAreaUpperBoundExpressionPosition:
                AlarmCommon.Replace(ref _stUpperBound, nPositionOffset, nLength, stReplacement);
                break;

            case EditorPosition.OutOfAreaHysteresisExpressionPosition:
                AlarmCommon.Replace(ref _stHysteresis, nPositionOffset, nLength, stReplacement);
                break;
            }

            return null;
        }

        #endregion

        #region IObservationConditionGenerator Members

        /// <copydoc cref="IObservationConditionGenerator.GetLanguageModelContribution"/>
        public override string GetLanguageModelContribution(string stMessageGuidPragma, EditorPosition tablePosition)
        {
            // This throws IncompleteConfigurationException when a part is empty, before NOT is
            // added.
            string stAlarmCondition =
                GetAlarmCondition(stMessageGuidPragma, tablePosition);

            return string.Format("NOT ({0})", stAlarmCondition);
        }

        #endregion

        #region IHysteresisSupportingObservation Members

        public override string GetHysteresisConsideringExpression
        (
            string stMessageGuidPragma,
            EditorPosition tablePosition
        )
        {
            // Completeness is checked before the hysteresis, so a missing expression or bound
            // throws even when no hysteresis is set.
            CheckIncompleteConfiguration();

            if (string.IsNullOrEmpty(_stHysteresis))
            {
                // Null, not an empty string, means there is no hysteresis term.
                return null;
            }

            string stBoundaryExpressionPragma =
                GetExpressionPragma(stMessageGuidPragma, tablePosition);
            string stLowerBoundExpressionPragma =
                GetLowerBoundExpressionPragma(stMessageGuidPragma, tablePosition);
            string stUpperBoundExpressionPragma =
                GetUpperBoundExpressionPragma(stMessageGuidPragma, tablePosition);
            string stHysteresisPragma =
                GetHysteresisExpressionPragma(stMessageGuidPragma, tablePosition);

            // The lower bound goes to GetLowerLimitHysteresisExpression with its operator as
            // stored. The upper bound goes to GetUpperLimitHysteresisExpression with the mirrored
            // operator, so LessOrEqual becomes ">=". This is the exact reverse of
            // ForbiddenAreaObservation's choices.
            string stLowerLimit = GetLowerLimitHysteresisExpression
            (
                stBoundaryExpressionPragma,
                GetLowerBoundComparisonOperator(false),
                stHysteresisPragma,
                stLowerBoundExpressionPragma,
                _stLowerBound
            );
            string stUpperLimit = GetUpperLimitHysteresisExpression
            (
                stBoundaryExpressionPragma,
                GetUpperBoundComparisonOperator(true),
                stHysteresisPragma,
                stUpperBoundExpressionPragma,
                _stUpperBound
            );

            // OR matches the negated AND of the plain condition, since NOT (A AND B) equals (NOT
            // A) OR (NOT B).
            return string.Format("({0}) OR ({1})", stLowerLimit, stUpperLimit);
        }

        #endregion

        #region AreaObservation Overrides

        protected override EditorPosition ExpressionPosition
        {
            get { return EditorPosition.OutOfAreaExpressionPosition; }
        }

        protected override EditorPosition LowerBoundExpressionPosition
        {
            get { return EditorPosition.OutOfAreaLowerBoundExpressionPosition; }
        }

        protected override EditorPosition UpperBoundExpressionPosition
        {
            get { return EditorPosition.OutOfAreaUpperBoundExpressionPosition; }
        }

        protected override EditorPosition HysteresisExpressionPosition
        {
            get { return EditorPosition.OutOfAreaHysteresisExpressionPosition; }
        }

        #endregion
    }
}
