namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    using System.Collections.Generic;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.Messages;
    using PELTELOR.ElreVia.Core.Objects;

    /// <summary>
    /// Observation that manages forbidden areas.
    /// </summary>
    [TypeGuid("{C8EDF587-43AE-4621-874A-8951D23CD687}"),
        StorageVersion("3.4.3.0")]
    sealed class ForbiddenAreaObservation
        : AreaObservation,
        IForbiddenAreaObservation
    {
        #region IObservationType Members

        /// <copydoc cref="IObservationType.Name"/>
        public override string Name
        {
            get { return Strings.ForbiddenAreaObservation_Name; }
        }


        /// <copydoc cref="IObservationType.Type"/>
        public override ObservationType Type
        {
            get { return ObservationType.ForbiddenAreaObservation; }
        }

        /// <copydoc cref="IObservationType.NewInstance"/>
        public override IObservationType NewInstance
        {
            get { return new ForbiddenAreaObservation(); }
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
                    EditorPosition.ForbiddenAreaExpressionPosition,
                    tablePosition
                );
            }
            if (false == string.IsNullOrEmpty(_stLowerBound))
            {
                AddSearchableTextBlock
                (
                    listBlocks,
                    _stLowerBound,
                    EditorPosition.ForbiddenAreaLowerBoundExpressionPosition,
                    tablePosition
                );
            }
            if (false == string.IsNullOrEmpty(_stUpperBound))
            {
                AddSearchableTextBlock
                (
                    listBlocks,
                    _stUpperBound,
                    EditorPosition.ForbiddenAreaUpperBoundExpressionPosition,
                    tablePosition
                );
            }
            if (false == string.IsNullOrEmpty(_stHysteresis))
            {
                AddSearchableTextBlock
                (
                    listBlocks,
                    _stHysteresis,
                    EditorPosition.ForbiddenAreaHysteresisExpressionPosition,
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
            case EditorPosition.ForbiddenAreaExpressionPosition:
                stContent = _stExpression;
                break;

            case EditorPosition.ForbiddenAreaLowerBoundExpressionPosition:
                stContent = _stLowerBound;
                break;

            case EditorPosition.ForbiddenAreaUpperBoundExpressionPosition:
                stContent = _stUpperBound;
                break;

            case EditorPosition.ForbiddenAreaHysteresisExpressionPosition:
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
            case EditorPosition.ForbiddenAreaExpressionPosition:
                AlarmCommon.Replace(ref _stExpression, nPositionOffset, nLength, stReplacement);
                break;

            case EditorPosition.ForbiddenAreaLowerBoundExpressionPosition:
                AlarmCommon.Replace(ref _stLowerBound, nPositionOffset, nLength, stReplacement);
                break;

            case EditorPosition.ForbiddenAreaUpperBoundExpressionPosition:
                AlarmCommon.Replace(ref _stUpperBound, nPositionOffset, nLength, stReplacement);
                break;

            case EditorPosition.ForbiddenAreaHysteresisExpressionPosition:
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
            return GetAlarmCondition(stMessageGuidPragma, tablePosition);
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

            // The lower bound goes to GetUpperLimitHysteresisExpression with the mirrored lower
            // operator, so Less becomes ">" and LessOrEqual becomes ">=". The upper bound below
            // goes to GetLowerLimitHysteresisExpression with its operator as stored.
            // OutOfAreaObservation reverses both choices.
            string stLowerLimit = GetUpperLimitHysteresisExpression
            (
                stBoundaryExpressionPragma,
                GetLowerBoundComparisonOperator(true),
                stHysteresisPragma,
                stLowerBoundExpressionPragma,
                _stLowerBound
            );
            string stUpperLimit = GetLowerLimitHysteresisExpression
            (
                stBoundaryExpressionPragma,
                GetUpperBoundComparisonOperator(false),
                stHysteresisPragma,
                stUpperBoundExpressionPragma,
                _stUpperBound
            );

            // Both terms are wrapped in parentheses and joined with AND, matching the
            // between-the-bounds shape of the plain condition.
            return string.Format("({0}) AND ({1})", stLowerLimit, stUpperLimit);
        }

        #endregion

        #region AreaObservation Overrides

        protected override EditorPosition ExpressionPosition
        {
            get { return EditorPosition.ForbiddenAreaExpressionPosition; }
        }

        protected override EditorPosition LowerBoundExpressionPosition
        {
            get { return EditorPosition.ForbiddenAreaLowerBoundExpressionPosition; }
        }

        protected override EditorPosition UpperBoundExpressionPosition
        {
            get { return EditorPosition.ForbiddenAreaUpperBoundExpressionPosition; }
        }

        protected override EditorPosition HysteresisExpressionPosition
        {
            get { return EditorPosition.ForbiddenAreaHysteresisExpressionPosition; }
        }

        #endregion
    }
}
