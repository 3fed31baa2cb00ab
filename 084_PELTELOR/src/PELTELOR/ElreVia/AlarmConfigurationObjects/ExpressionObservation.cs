using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    /// <summary>
    /// Abstracts from an expression observation. In this case always a check is made using an 
    /// operator and a value (signal or a direct value).
    /// </summary>
    /// <example>
    /// <code>expression &gt; 10</code>
    /// </example>
    internal abstract class ExpressionObservation : GenericObject2, IExpressionObservation
    {
		/// <summary>
		/// Protected so that subclasses build generated conditions directly from the raw expression
		/// text.
		/// </summary>
		[DefaultSerialization("Expression"), DefaultDuplication(DuplicationMethod.Ignore)]
        [StorageVersion("3.4.3.0")]
        protected string _stExpression;

        #region IExpressionObservation

        /// <summary>
        /// A null array turns off the check in CheckSupportedOperator; an empty array rejects every
        /// operator.
        /// </summary>
        public abstract Operator[] SupportedOperators { get; }
        public string Expression
        {
            get
            {
                return _stExpression;
            }
            set
            {
                _stExpression = value;
            }
        }

        /// <summary>
        /// Checks weather the specified Operator is supported by this <see cref="ExpressionObservation"/> implementation.
        /// </summary>
        /// <param name="op">The operator to check</param>
        /// <exception cref="System.ArgumentException">In case the specified operator is not supported by this <see cref="ExpressionObservation"/> implementation.</exception>
        public void CheckSupportedOperator(Operator op)
        {
            // With a null SupportedOperators array every operator is accepted and nothing is
            // thrown.
            Operator[] ops = SupportedOperators;
            if (null != ops)
            {
                bool bFound = false;
                int i = 0;
                while (!bFound && i < ops.Length)
                {
                    if (op == ops[i])
                    {
                        bFound = true;
                    }
                    else
                    {
                        ++i;
                    }
                }
                if (!bFound)
                {
                    // The message is formatted with the rejected operator and this observation's
                    // Name.
                    throw new ArgumentException(string.Format(Strings.UnsupportedOperator_Error, op, this.Name));
                }
            }
        }
        #endregion

        #region IObservationType

        public abstract string Name { get; }

        public abstract string Details { get; }

		/// <summary>
		/// <see cref="ObservationType"/>
		/// </summary>
		/// <remarks><seealso cref="IObservationType"/></remarks>
		public abstract ObservationType Type { get; }
		
		/// <summary>
		/// <see cref="SearchableTextBlock"/>
		/// </summary>
		/// <remarks><seealso cref="IObservationType"/></remarks>
        public abstract SearchableTextBlock[] GetSearchableTextBlocks(EditorPosition tablePosition);

		/// <summary>
		/// <see cref="AlarmMgmtObservationConfigTextPageEntryContext"/><see cref="AlarmMgmtObservationInactiveConfigTextPageEntryContext"/>
		/// </summary>
		/// <remarks><seealso cref="IObservationType"/></remarks>
        public abstract string GetContentString(EditorPosition position);

		/// <summary>
		/// Replaces the given start position and length with the given replacement.
		/// </summary>
		/// <remarks><seealso cref="IObservationType"/></remarks>
		/// <param name="nPosition">Start position in the editor.</param>
		/// <param name="position">The table <see cref="EditorPosition"/> in the editor.</param>
		/// <param name="nPositionOffset">Start position inside the editor cell.</param>
		/// <param name="nLength">Length of the string.</param>
		/// <param name="stReplacement">The replacement text.</param>
		/// <param name="moAlarmGroup">Alarm group metaobject which contains this observation</param>
		/// <returns>An error message if the string was not replaced because it is part
		/// of a hysteresis expression. Otherwise <code>null</code>.</returns>
		public abstract Core.Messages.IMessage Replace(long nPosition, EditorPosition position, short nPositionOffset, int nLength, string stReplacement, IMetaObject moAlarmGroup);

		/// <summary>
		/// <see cref="AlarmCommon.ObservationTypeLmAugmentation.GetContribution"/>
		/// </summary>
		/// <remarks><seealso cref="IObservationType"/></remarks>
		protected abstract string GetAlarmCondition(string stMessageGuidPragma, EditorPosition tablePosition);

		/// <summary>
		/// <see cref="ObservationTypeLmAugmentation.GetContribution"/>
		/// </summary>
		/// <remarks><seealso cref="IObservationType"/></remarks>
		public abstract string GetLanguageModelContribution(string stMessageGuidPragma, EditorPosition tablePosition);

		/// <summary>
		/// Creates a new instance of this type of observation type
		/// </summary>
		/// <remarks><seealso cref="IObservationType"/></remarks>
		public abstract IObservationType NewInstance { get; }

		#endregion

		/// <summary>
		/// Adds the text of a part of this observation at its position within the table cell.
		/// </summary>
		protected static void AddSearchableTextBlock(System.Collections.Generic.List<SearchableTextBlock> searchableTextBlocks, string stText, EditorPosition position, EditorPosition tablePosition)
		{
			AlarmConfigurationChildObject.AddSearchableTextBlock(searchableTextBlocks, stText, position, tablePosition);
		}

		/// <summary>
		/// Returns true only if the text parses into an IOperatorExpression whose operator is
		/// supported. operatorExpression is null when parsing fails or the top level is not an
		/// operator expression. It stays set when only the operator is unsupported, even though
		/// false is returned.
		/// </summary>
		protected bool CheckOperatorExpression(string stExpression, out IOperatorExpression operatorExpression)
        {
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stExpression, false, false, false, false);
        IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
            IExpression pparsedExpression = parser.ParseExpression();
            // ParseExpression returning null marks the text as invalid.
            bool bIsValidExpression = null != pparsedExpression;
            operatorExpression = null;
            if (bIsValidExpression)
            {
                // Only text whose top level is an operator expression is accepted.
                operatorExpression = pparsedExpression as IOperatorExpression;
                bIsValidExpression = null != operatorExpression;
            }
            if (bIsValidExpression)
            {
                try
                {
                    this.CheckSupportedOperator(operatorExpression.Code);
                }
                catch (ArgumentException) {bIsValidExpression = false;}
            }
            return bIsValidExpression;
        }

	}
}
