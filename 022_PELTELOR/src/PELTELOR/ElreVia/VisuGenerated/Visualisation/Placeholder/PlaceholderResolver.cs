/*
 * Replaces every occurrence of a placeholder identifier in an expression with replacement text. It
 * uses the language model's scanner, so only whole identifier tokens match, compared
 * case-insensitively. Matches are collected in one pass as TokenReplacement records and then
 * spliced in from the end backwards. Identifiers right after a period are member names and are
 * left alone. The replacement is wrapped in parentheses when the token after the placeholder is an
 * operator other than period, dereferencing or array index.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Text;

namespace PELTELOR.ElreVia.VisuGenerated.Visualisation.Placeholder
{
	sealed class PlaceholderResolver
	{
		private PlaceholderResolver() {}

		internal static string ReplacePlaceholder(string stExpression, string stPlaceholder, string stPlaceholderReplacement, bool bAllowReplacementWithinStringLiterals)
		{
			bool b;
			// Both out results go to the same local and are discarded.
			return ReplacePlaceholder(stExpression, stPlaceholder, stPlaceholderReplacement, bAllowReplacementWithinStringLiterals, out b, out b);
		}

		internal static string ReplacePlaceholder(string stExpression, string stPlaceholder, string stPlaceholderReplacement, bool bAllowReplacementWithinStringLiterals, out bool bReplacementPerformed, out bool bFirstTokenReplaced)
		{
			// With the flag set, an expression in single quotes is scanned without its quotes, and
			// the quotes are put back at the end whether or not anything was replaced.
			bool bIsStringLiteral = bAllowReplacementWithinStringLiterals && stExpression.Length >= 2 && stExpression.StartsWith("\'") && stExpression.EndsWith("\'");

			if (bIsStringLiteral)
				stExpression = stExpression.Substring(1, stExpression.Length - 2);

			#region perform replacement within non-string literals

			string stReplacementResult = stExpression;
			bReplacementPerformed = false;

			IScanner scanner = Core.SystemInstances.LanguageModelMgr.CreateScanner(stExpression, false, false, false, false);
			bool bTokenBeingChecked = true;

			List<TokenReplacement> rTokenReplacements = new List<TokenReplacement>();

			Operator currentOperator = Operator.Addition;
			string stTokenText = null;

			IToken nextToken = null;
			bool bFirstToken = true;

			TokenType tokenType = scanner.GetNext(ref nextToken);

			while (TokenType.EOF != tokenType)
			{
				bool bUseBrackets = false;
				bool bGetNextToken = true;

				switch (tokenType)
				{
					case TokenType.Operator:
						currentOperator = scanner.GetOperator(nextToken);

						// check if token currently being checked  muss be replaced
						bTokenBeingChecked = (Operator.Period != currentOperator);

						break;

					case TokenType.Identifier:
						if (bTokenBeingChecked)
						{
							stTokenText = scanner.GetTokenText(nextToken);

							// Only checked identifiers clear bFirstToken, so in "-P" the
							// placeholder still counts as first.
							bool bReplaceFirstToken = bFirstToken;
							bFirstToken = false;

							if (Utilities.EqualsIgnoreCase(stTokenText, stPlaceholder))
							{
								int iTokenPosition = nextToken.PositionOffset;
								int iTokenLength = nextToken.Length;

								// Reading ahead consumes the next token; with bGetNextToken false
								// the loop handles that token itself on the next pass, so an
								// operator after the placeholder still updates bTokenBeingChecked.
								tokenType = scanner.GetNext(ref nextToken);

								// avoid recursive get, so we need to remember that we don't have to scan next time
								bGetNextToken = false;

								bUseBrackets = false;
								if (TokenType.Operator == tokenType)
								{
									currentOperator = scanner.GetOperator(nextToken);
									// Only the following token decides. With placeholder P and
									// replacement a+b, "P*2" gives "(a+b)*2" and "P.x" gives
									// "a+b.x". "2*P" gives "2*a+b", since end of input is not an
									// operator.
									bUseBrackets = (Operator.Period != currentOperator) && (Operator.Dereferencing != currentOperator) && (Operator.ArrayIndex != currentOperator);
								}

								rTokenReplacements.Add(new TokenReplacement(iTokenPosition, iTokenLength, bReplaceFirstToken, bUseBrackets));
							}
						}
						break;

					default:
						bTokenBeingChecked = true;
						break;
				}

				if (bGetNextToken)
					tokenType = scanner.GetNext(ref nextToken);
			}

			bFirstTokenReplaced = false;

			if (0 < rTokenReplacements.Count)
			{
				TokenReplacement[] rReplacementsArr = rTokenReplacements.ToArray();
				StringBuilder stExprBldr = new StringBuilder(stExpression);
				// Working from the last match back keeps earlier offsets valid: in "P+P" with
				// replacement "xy", replacing at offset 2 first leaves offset 0 unchanged.
				for (int iReplCount = rTokenReplacements.Count - 1; 0 <= iReplCount; iReplCount--)
				{
					TokenReplacement rTokenRepl = rReplacementsArr[iReplCount];

					if (rTokenRepl.FirstToken)
						bFirstTokenReplaced = true;

					string stRplmntFinal = stPlaceholderReplacement;
					if (rTokenRepl.UseBrackets)
						stRplmntFinal = String.Concat("(", stPlaceholderReplacement, ")");

					stExprBldr.Remove(rTokenRepl.Position, rTokenRepl.Length);
					stExprBldr.Insert(rTokenRepl.Position, stRplmntFinal);
				}

				stReplacementResult = stExprBldr.ToString();

				bReplacementPerformed = true;
			}

			if (bIsStringLiteral)
				stReplacementResult = string.Format("'{0}'", stReplacementResult);

			#endregion perform replacement within non-string literals

			return stReplacementResult;
		}
	}

	/// <summary>
	/// Holds one match: its offset and length in the scanned text, plus the first-token and bracket
	/// flags.
	/// </summary>
	sealed class TokenReplacement
	{
		private int _iPosition;
		private int _iLength;
		private bool _bFirstToken;
		private bool _bUseBrackets;

		internal TokenReplacement(int iPosition, int iLength, bool bFirstToken, bool bUseBrackets)
		{
			this._iPosition = iPosition;
			this._iLength = iLength;
			this._bFirstToken = bFirstToken;
			this._bUseBrackets = bUseBrackets;
		}

		internal int Position
		{
			get
			{
				return _iPosition;
			}
		}

		internal int Length
		{
			get
			{
				return _iLength;
			}
		}

		internal bool FirstToken
		{
			get
			{
				return _bFirstToken;
			}
		}

		internal bool UseBrackets
		{
			get {
				return _bUseBrackets;
			}
		}
	}
}
