namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    using System;
    using System.Collections.Generic;

    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.Messages;
    using PELTELOR.ElreVia.Core.Objects;

    /// <summary>
    /// Observation that represents a change of a variable.
    /// </summary>
    [TypeGuid("{597943F6-9F0B-4518-B4AC-B9F1E54E821C}"),
        StorageVersion("3.4.3.0")]
    sealed class ChangeObservation :
        ExpressionObservation,
        IChangeObservation
    {
        #region Constructors

        public ChangeObservation()
            : base()
        {
        }
               
        #endregion

        #region IObservationType Members

        /// <copydoc cref="IObservationType.Name"/>
        public override string Name
        {
            get { return Strings.ChangeObservation_Name; }
        }

        /// <copydoc cref="IObservationType.Details"/>
        public override string Details
        {
            // Like GetAlarmCondition, this throws IncompleteConfigurationException while the
            // expression is empty.
            get { return GetAlarmCondition(null, 0); }
        }

        /// <copydoc cref="IObservationType.Type"/>
        public override ObservationType Type
        {
            get { return ObservationType.ChangeObservation; }
        }

        /// <copydoc cref="IObservationType.NewInstance"/>
        public override IObservationType NewInstance
        {
            get { return new ChangeObservation(); }
        }

        /// <copydoc cref="IObservationType.GetSearchableTextBlocks"/>
        public override SearchableTextBlock[] GetSearchableTextBlocks(EditorPosition tablePosition)
        {
            // The list holds at most one block, since the expression is the only part.
            List<SearchableTextBlock> listBlocks = new List<SearchableTextBlock>();
            if (false == string.IsNullOrEmpty(_stExpression))
            {
                AddSearchableTextBlock
                (
                    listBlocks,
                    _stExpression,
                    EditorPosition.ExpressionPosition,
                    tablePosition
                );
            }

            return listBlocks.ToArray();
        }

        /// <copydoc cref="IObservationType.GetContentString"/>
        public override string GetContentString(EditorPosition position)
        {
            if (EditorPosition.ExpressionPosition == position)
            {
                return _stExpression;
            }
            // Any other position yields an empty string.
            return string.Empty;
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
            // Edits the expression in place through AlarmCommon.Replace. Other positions are
            // ignored, and the result is null in every case.
            if (EditorPosition.ExpressionPosition == position)
            {
                AlarmCommon.Replace(ref _stExpression, nPositionOffset, nLength, stReplacement);
            }
            return null;
        }

        #endregion

        #region AlarmConfigurationChildObject override

        /// <copydoc cref="IAlarmConfigurationChildObject.AlarmCondition"/>
        protected override string GetAlarmCondition
        (
            string stMessageGuidPragma,
            EditorPosition tablePosition
        )
        {
            if (string.IsNullOrEmpty(_stExpression))
            {
                throw new IncompleteConfigurationException(this, EditorPosition.ExpressionPosition);
            }

            return _stExpression;
        }
        #endregion

        #region IExpressionObservation2 Members

        /// <copydoc cref="IExpressionObservation2.SupportedOperators"/>
        public override Operator[] SupportedOperators
        {
            // Null rather than an empty array.
            get { return null; }
        }

        /// <copydoc cref="IChangeObservation.GetLanguageModelContribution"/>
        public override string GetLanguageModelContribution(string stMessageGuidPragma, EditorPosition tablePosition)
        {
            // Unlike GetAlarmCondition, this does not check for an empty expression, so it can
            // return null or an empty string.
            return _stExpression;
        }

        /// <copydoc cref="IExpressionObservation2.DeriveExpression"/>
        public bool DeriveExpression(string stExpression)
        {
            // Any text is accepted without parsing, so the result is always true.
            _stExpression = stExpression;
            return true;
        }

        #endregion
    }
}
