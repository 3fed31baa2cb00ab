using System;
using System.Text;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
  [TypeGuid("{49B5B622-1E6E-4135-86F1-CBDAED25643C}")]
  [StorageVersion("3.4.3.0")]
  internal sealed class DigitalObservation : ExpressionObservation, IDigitalObservation
  {
    #region Fields: specific state

    /// <summary>
    /// Defaults to EQ. The Comparison setter runs CheckSupportedOperator before storing, while
    /// DeriveExpression assigns the parsed operator directly.
    /// </summary>
    [DefaultDuplication(DuplicationMethod.Simple)]
    [DefaultSerialization("Comparison")]
    [StorageVersion("3.4.3.0")]
    Operator _comparison = Operator.EQ;

    /// <summary>
    /// Null until set; GetAlarmCondition refuses to build a condition while it is null or empty.
    /// </summary>
    [DefaultDuplication(DuplicationMethod.Simple)]
    [DefaultSerialization("ExpressionToCompare")]
    [StorageVersion("3.4.3.0")]
    string _stExpressionToCompare;

    #endregion

    #region Properties

    // IObservationType
    public override string Name
    {
      get { return Strings.DigitalObservation_Name; }
    }

    // IObservationType
    public override string Details
    {
      get { return GetAlarmCondition(null, (EditorPosition)0L); }
    }

    // IObservationType
    public override ObservationType Type
    {
      get { return ObservationType.Digital; }
    }

    // IObservationType
    public override IObservationType NewInstance
    {
      get { return new DigitalObservation(); }
    }

    #endregion

    #region AlarmConfigurationChildObject overrides

    // AlarmConfigurationChildObject
    public override SearchableTextBlock[] GetSearchableTextBlocks(EditorPosition tablePosition)
    {
      // Empty fields produce no block, so the result can be an empty array. The order is the
      // expression first, then the compared expression.
      List<SearchableTextBlock> rdBlocks = new List<SearchableTextBlock>();

      if (!String.IsNullOrEmpty(_stExpression))
      {
        AddSearchableTextBlock(rdBlocks, _stExpression, EditorPosition.DigitalObservation_Expression, tablePosition);
      }
      if (!String.IsNullOrEmpty(_stExpressionToCompare))
      {
        AddSearchableTextBlock(rdBlocks, _stExpressionToCompare, EditorPosition.DigitalObservation_ExpressionToCompare, tablePosition);
      }

      return rdBlocks.ToArray();
    }

    // AlarmConfigurationChildObject
    public override string GetContentString(EditorPosition position)
    {
      // Unknown positions yield String.Empty; a known position can still return null if its field
      // was never set.
      string stContentString = String.Empty;

      switch (position)
      {
        case EditorPosition.DigitalObservation_Expression:
          stContentString = _stExpression;
          break;
        case EditorPosition.DigitalObservation_ExpressionToCompare:
          stContentString = _stExpressionToCompare;
          break;
        default:
          break;
      }

      return stContentString;
    }

    // AlarmConfigurationChildObject
    public override IMessage Replace(long nPosition, EditorPosition position, short nPositionOffset, int nLength, string stReplacement, IMetaObject moAlarmGroup)
    {
      // Edits the selected field in place through AlarmCommon.Replace. Unknown positions change
      // nothing, and the result is always null.
      switch (position)
      {
        case EditorPosition.DigitalObservation_Expression:
          AlarmCommon.Replace(ref _stExpression, nPositionOffset, nLength, stReplacement);
          break;
        case EditorPosition.DigitalObservation_ExpressionToCompare:
          AlarmCommon.Replace(ref _stExpressionToCompare, nPositionOffset, nLength, stReplacement);
          break;
        default:
          break;
      }
      return null;
    }

    #endregion

    #region ObservationBase overrides

    // ObservationBase
    protected override string GetAlarmCondition(string stMessageGuidPragma, EditorPosition tablePosition)
    {
      CheckIncompleteConfiguration();

      string stErrorPositionExpression = String.Empty;
      string stErrorPositionExpressionToCompare = String.Empty;

      if (!String.IsNullOrEmpty(stMessageGuidPragma))
      {
        long iPragma;

        // The field's own editor position is OR'ed with the table position, so one value
        // identifies both the table and the field.
        iPragma = (long)EditorPosition.DigitalObservation_Expression | (long)tablePosition;
        stErrorPositionExpression = stMessageGuidPragma + CodeGeneration.Utils.GetErrorPositionPragma((EditorPosition)iPragma);

        iPragma = (long)EditorPosition.DigitalObservation_ExpressionToCompare | (long)tablePosition;
        stErrorPositionExpressionToCompare = stMessageGuidPragma + CodeGeneration.Utils.GetErrorPositionPragma((EditorPosition)iPragma);
      }

      StringBuilder roCondition = new StringBuilder();
      roCondition.Append(stErrorPositionExpression).Append(_stExpression);
      // With Undefined only the expression is emitted. For example, expression "a" and compared
      // "b" give "a = b" with EQ and "a <> b" with NE.
      if (_comparison != Operator.Undefined)
      {
        roCondition.Append(" ");
        switch (_comparison)
        {
          case Operator.EQ:
            roCondition.Append("=");
            break;
          case Operator.NE:
            roCondition.Append("<>");
            break;
          default:
            break;
        }
        roCondition.Append(" ").Append(stErrorPositionExpressionToCompare).Append(_stExpressionToCompare);
      }

      return roCondition.ToString();
    }

    // ObservationBase
    public override Operator[] SupportedOperators
    {
      // A new array is built on every read.
      get { return new Operator[] {Operator.EQ, Operator.NE}; }
    }

    public Operator Comparison
    {
      get { return _comparison; }
      set
      {
        CheckSupportedOperator(value);
        _comparison = value;
      }
    }

    public string ExpressionToCompare
    {
      get { return _stExpressionToCompare; }
      set { _stExpressionToCompare = value; }
    }

    #endregion

    #region ILanguageModelContribution Members

    // ILanguageModelContribution
    public override string GetLanguageModelContribution(string stMessageGuidPragma, EditorPosition tablePosition)
    {
      return GetAlarmCondition(stMessageGuidPragma, tablePosition);
    }

    #endregion

    #region IDigitalObservation

    // IDigitalObservation
    public bool DeriveExpression(string stExpression)
    {
      IOperatorExpression oExpression;

      // When parsing fails the fields stay unchanged. On success operand 0 becomes the observed
      // expression and operand 1 the compared one.
      bool bExpressionDerived = CheckOperatorExpression(stExpression, out oExpression);
      if (bExpressionDerived)
      {
        _comparison = oExpression.Code;
        _stExpression = ((IExprement)oExpression.Operands[0]).ToString();
        _stExpressionToCompare = ((IExprement)oExpression.Operands[1]).ToString();
      }

      return bExpressionDerived;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// The expression is checked first, so when both are empty the exception points at the
    /// expression position.
    /// </summary>
    private void CheckIncompleteConfiguration()
    {
      if (String.IsNullOrEmpty(_stExpression))
        throw new IncompleteConfigurationException(this, EditorPosition.DigitalObservation_Expression);
      if (String.IsNullOrEmpty(_stExpressionToCompare))
        throw new IncompleteConfigurationException(this, EditorPosition.DigitalObservation_ExpressionToCompare);
    }

    #endregion
  }
}
