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
  [TypeGuid("{C80CF0D0-E3F9-4971-85B2-8D06284AAC37}")]
  [StorageVersion("3.4.3.0")]
  internal sealed class UpperLimitObservation : HysteresisSupportingObservation, IUpperLimitObservation
  {
    #region Fields: specific state

    /// <summary>
    /// Defaults to GT; ComparisonOperator maps only GT and GE to a symbol. The Comparison setter
    /// runs CheckSupportedOperator before storing.
    /// </summary>
    [DefaultDuplication(DuplicationMethod.Simple)]
    [DefaultSerialization("Comparison")]
    [StorageVersion("3.4.3.0")]
    Operator _comparison = Operator.GT;

    /// <summary>
    /// The limit; it is null until set, and both condition builders throw while it is null or
    /// empty.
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
      get { return Strings.UpperLimitObservation_Name; }
    }

    // IObservationType
    public override string Details
    {
      get { return GetAlarmCondition(null, (EditorPosition)0L); }
    }

    // IObservationType
    public override ObservationType Type
    {
      get { return ObservationType.UpperLimit; }
    }

    // IObservationType
    public override IObservationType NewInstance
    {
      get { return new UpperLimitObservation(); }
    }

    #endregion

    #region AlarmConfigurationChildObject overrides

    // AlarmConfigurationChildObject
    public override SearchableTextBlock[] GetSearchableTextBlocks(EditorPosition tablePosition)
    {
      // A block is added only for each non-empty field, in the order expression, limit,
      // hysteresis, so the array may be empty.
      List<SearchableTextBlock> rdBlocks = new List<SearchableTextBlock>();

      if (!String.IsNullOrEmpty(_stExpression))
      {
        AddSearchableTextBlock(rdBlocks, _stExpression, EditorPosition.UpperLimitObservation_Expression, tablePosition);
      }
      if (!String.IsNullOrEmpty(_stExpressionToCompare))
      {
        AddSearchableTextBlock(rdBlocks, _stExpressionToCompare, EditorPosition.UpperLimitObservation_ExpressionToCompare, tablePosition);
      }
      if (!String.IsNullOrEmpty(_stHysteresis))
      {
        AddSearchableTextBlock(rdBlocks, _stHysteresis, EditorPosition.UpperLimitObservation_Hysteresis, tablePosition);
      }

      return rdBlocks.ToArray();
    }

    // AlarmConfigurationChildObject
    public override string GetContentString(EditorPosition position)
    {
      // Positions that do not belong to this observation return String.Empty; a known position
      // returns its field, which may be null.
      string stContentString = String.Empty;

      switch (position)
      {
        case EditorPosition.UpperLimitObservation_Expression:
          stContentString = _stExpression;
          break;
        case EditorPosition.UpperLimitObservation_ExpressionToCompare:
          stContentString = _stExpressionToCompare;
          break;
        case EditorPosition.UpperLimitObservation_Hysteresis:
          stContentString = _stHysteresis;
          break;
        default:
          break;
      }

      return stContentString;
    }

    // AlarmConfigurationChildObject
    public override IMessage Replace(long nPosition, EditorPosition position, short nPositionOffset, int nLength, string stReplacement, IMetaObject moAlarmGroup)
    {
      // Other positions are ignored, and the method always returns null.
      switch (position)
      {
        case EditorPosition.UpperLimitObservation_Expression:
          AlarmCommon.Replace(ref _stExpression, nPositionOffset, nLength, stReplacement);
          break;
        case EditorPosition.UpperLimitObservation_ExpressionToCompare:
          // Unlike the other two fields, the limit is edited with String.Remove and then Insert at
          // the same offset. For example, "100" with offset 0, length 3 and replacement "200"
          // becomes "" and then "200". A null field, or an offset and length past its end, throws
          // here.
          _stExpressionToCompare = _stExpressionToCompare.Remove(nPositionOffset, nLength);
          _stExpressionToCompare = _stExpressionToCompare.Insert(nPositionOffset, stReplacement);
          break;
        case EditorPosition.UpperLimitObservation_Hysteresis:
          AlarmCommon.Replace(ref _stHysteresis, nPositionOffset, nLength, stReplacement);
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
      // Runs before any text is built, so an incomplete observation never yields a partial
      // condition.
      CheckIncompleteConfiguration();

      string stErrorPositionExpression = GetExpressionPragma(stMessageGuidPragma, tablePosition);
      string stErrorPositionExpressionToCompare = GetExpressionToComparePragma(stMessageGuidPragma, tablePosition);

      StringBuilder roCondition = new StringBuilder();
      roCondition.Append(stErrorPositionExpression).Append(_stExpression);
      if (_comparison != Operator.Undefined)
      {
        roCondition.Append(" ");
        roCondition.Append(ComparisonOperator);
        roCondition.Append(" ").Append(stErrorPositionExpressionToCompare).Append(_stExpressionToCompare);
      }

      return roCondition.ToString();
    }

    // ObservationBase
    public override Operator[] SupportedOperators
    {
      // A new array is built on every read.
      get { return new Operator[] {Operator.GT, Operator.GE}; }
    }

    public Operator Comparison
    {
      get { return _comparison; }
      set
      {
        // The base class validates the operator before the new value is stored.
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

    #region IUpperLimitObservation

    // IUpperLimitObservation
    public bool DeriveExpression(string stExpression)
    {
      IOperatorExpression oExpression;

      // On a failed parse nothing changes. Otherwise operand 0 becomes the expression and operand
      // 1 the limit, and the operator is stored without the setter's check.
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

    #region HysteresisSupportingObservation overrides

    // HysteresisSupportingObservation
    public override string GetHysteresisConsideringExpression(string stMessageGuidPragma, EditorPosition tablePosition)
    {
      CheckIncompleteConfiguration();

      // A missing hysteresis is reported as null rather than empty text, after the completeness
      // check has already run.
      if (String.IsNullOrEmpty(_stHysteresis))
        return null;

      string stErrorPositionExpression = GetExpressionPragma(stMessageGuidPragma, tablePosition);
      string stErrorPositionExpressionToCompare = GetExpressionToComparePragma(stMessageGuidPragma, tablePosition);
      string stErrorPositionExpressionHysteresis = GetHysteresisExpressionPragma(stMessageGuidPragma, tablePosition);

      return GetUpperLimitHysteresisExpression(
        stErrorPositionExpression,
        ComparisonOperator,
        stErrorPositionExpressionHysteresis,
        stErrorPositionExpressionToCompare,
        _stExpressionToCompare);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Symbol for the stored operator: GT gives "&gt;", GE gives "&gt;=", and anything else gives
    /// an empty string.
    /// </summary>
    private string ComparisonOperator
    {
      get
      {
        string stValue = String.Empty;

        switch (_comparison)
        {
          case Operator.GT:
            stValue = ">";
            break;
          case Operator.GE:
            stValue = ">=";
            break;
          default:
            break;
        }

        return stValue;
      }
    }

    private string GetExpressionPragma(string stMessageGuidPragma, EditorPosition tablePosition)
    {
      if (String.IsNullOrEmpty(stMessageGuidPragma))
      {
        return String.Empty;
      }
      else
      {
        // The field's position bits are OR'ed with the table position, so one value names both the
        // field and its table.
        long lPragma = (long)EditorPosition.UpperLimitObservation_Expression | (long)tablePosition;
        return stMessageGuidPragma + CodeGeneration.Utils.GetErrorPositionPragma((EditorPosition)lPragma);
      }
    }

    private string GetExpressionToComparePragma(string stMessageGuidPragma, EditorPosition tablePosition)
    {
      if (String.IsNullOrEmpty(stMessageGuidPragma))
      {
        return String.Empty;
      }
      else
      {
        long lPragma = (long)EditorPosition.UpperLimitObservation_ExpressionToCompare | (long)tablePosition;
        return stMessageGuidPragma + CodeGeneration.Utils.GetErrorPositionPragma((EditorPosition)lPragma);
      }
    }

    private string GetHysteresisExpressionPragma(string stMessageGuidPragma, EditorPosition tablePosition)
    {
      if (String.IsNullOrEmpty(stMessageGuidPragma))
      {
        return String.Empty;
      }
      else
      {
        long lPragma = (long)EditorPosition.UpperLimitObservation_Hysteresis | (long)tablePosition;
        return stMessageGuidPragma + CodeGeneration.Utils.GetErrorPositionPragma((EditorPosition)lPragma);
      }
    }

    /// <summary>
    /// The hysteresis is optional and not checked. The expression is tested before the limit, so it
    /// is the one reported when both are empty.
    /// </summary>
    private void CheckIncompleteConfiguration()
    {
      if (String.IsNullOrEmpty(_stExpression))
        throw new IncompleteConfigurationException(this, EditorPosition.UpperLimitObservation_Expression);
      if (String.IsNullOrEmpty(_stExpressionToCompare))
        throw new IncompleteConfigurationException(this, EditorPosition.UpperLimitObservation_ExpressionToCompare);
    }

    #endregion
  }
}
