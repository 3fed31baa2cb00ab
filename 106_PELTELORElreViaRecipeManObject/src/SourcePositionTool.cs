/*
 * Packs a location inside a recipe definition into one long and turns it back into readable text.
 * Bits 44 to 47 hold the kind (variable, recipe or invalid), bits 12 to 39 an object id, bits 8 to
 * 11 a selector and bits 0 to 7 a value index or field code. The static Create methods and
 * InvalidPosition build such a value. GetPositionInfo decodes it by searching the definition's
 * recipes or variables for the id. GetContent and GetPositionText build on that result, and
 * PositionPragma writes the number out as "{p n}".
 */
using System;
using System.Text;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.RecipeManObject
{
	internal class SourcePositionTool
	{
		/// <summary>
		/// Zero means no position: GetContent then returns an empty string and GetPositionText
		/// returns null.
		/// </summary>
		long _lPos;

		private abstract class BitHelper
		{
			public const long Variable				= 0x100000000000;
			public const long Recipe				= 0x200000000000;
			public const long Invalid				= 0xf00000000000;
			public const long TypeMask				= 0xf00000000000;	// type of Object

			public const long IdMask				= 0xfffffff000;	
			public const long RecipeReservedMask	= 0xf00;			// bit x..y reserved for future use
			public const long RecipeDataMask		= 0x0ff;			
			public const long RecipeValueIndex 	= 0x0;				// Position Info for Value number n --> see also VariablePositionInfo
			public const long RecipeName	 		= 0x100;			// Position Info for Recipe Name
			
			public const long VariableReservedMask	= 0xf00;
			public const long VariableDataMask		= 0x0ff;
			public const long VariableStandardData	= 0x0;				// Position Info for a selected field (Variable "Index", ...)

			public const long VariableName			= 0x1;
			public const long VariableType			= 0x2;
		}

		public SourcePositionTool(long lPos)
		{
			_lPos = lPos;
		}

		private bool IsVariable
		{
			get { return (_lPos & BitHelper.TypeMask) == BitHelper.Variable; }
		}

		private bool IsRecipe
		{
			get { return (_lPos & BitHelper.TypeMask) == BitHelper.Recipe; }
		}

		private int Id
		{
			// Example: 0x200000005003 masks to 0x5000, and shifting right by 12 gives id 5.
			get { return (int)((_lPos & BitHelper.IdMask) >> 12); }
		}

		public SourcePosition GetPositionInfo(IRecipeDefinitionObject rdo)
		{
			SourcePosition sourcePos = new SourcePosition();
			// A variable position with nonzero selector bits also fails the recipe test below, so
			// an empty SourcePosition comes back.
			if ( IsVariable && (_lPos&BitHelper.VariableReservedMask) == 0)
			{
				IRecipeVariable rv	= FindVariableById(rdo.Variables, Id);
				sourcePos.Variable	= rv;
				// The low byte is clamped to the range 1 to 5 before the cast, so a field code of
				// 0 reads as 1 and a code of 9 reads as 5.
				sourcePos.VariableDetails	= (VariablePositionInfo) Math.Min( Math.Max(1, (int)(_lPos & BitHelper.VariableDataMask)), 5);
			}
			else if (IsRecipe)
			{
				IRecipe r = FindRecipeById(rdo.Recipes, Id);
				sourcePos.Recipe = r;
				// Selector 0 means the low byte is a value index and 0x100 means the recipe name;
				// any other selector sets neither.
				if ((_lPos & BitHelper.RecipeReservedMask) == 0)
				{
					sourcePos.RecipeValueNumber = (int)(_lPos & BitHelper.RecipeDataMask);
				}
				else if ((_lPos & BitHelper.RecipeReservedMask) == BitHelper.RecipeName)
				{
					sourcePos.RecipeName = true;
				}
			}
			return sourcePos;
		}

		private IRecipe FindRecipeById(IRecipeList recipes, int iId)
		{
			IRecipe ret = null;
			// The first recipe with a matching id wins, and the result is null when none matches.
			// The foreach casts each item to Recipe, so an item of another type throws
			// InvalidCastException.
			foreach (Recipe r in recipes)
			{
				if (r.Id == iId)
				{
					ret = r;
					break;
				}
			}
			return ret;
		}

		private IRecipeVariable FindVariableById(IRecipeVariableList variables, int iId)
		{
			IRecipeVariable ret = null;
			foreach (RecipeVariable rv in variables)
			{
				if (rv.Id == iId)
				{
					ret = rv;
					break;
				}
			}
			return ret;
		}

		public string GetContent(IRecipeDefinitionObject rdo)
		{
			if (rdo == null) throw new ArgumentNullException("rdo");
			if (_lPos == 0) return String.Empty;
			SourcePosition sourcePos = GetPositionInfo(rdo);
			if (sourcePos.Recipe != null)
			{
				if (sourcePos.RecipeName)
					return sourcePos.Recipe.Name;
				// An index outside RecipeValues falls through to the empty string instead of
				// throwing.
				if (sourcePos.RecipeValueNumber >= 0 && sourcePos.RecipeValueNumber < sourcePos.Recipe.RecipeValues.Length)
					return sourcePos.Recipe.RecipeValues[sourcePos.RecipeValueNumber].Value;
			}
			else if (sourcePos.Variable != null)
			{
				IRecipeVariable rv = sourcePos.Variable;
				switch (sourcePos.VariableDetails) 
				{
					case VariablePositionInfo.UpperLimit:
						// A variable without Boundaries yields an empty string for either limit.
						if ( rv.Boundaries != null)
							return rv.Boundaries.UpperBound;
						break;
					case VariablePositionInfo.LowerLimit:
						if (rv.Boundaries != null)
							return rv.Boundaries.LowerBound;
						break;
					case VariablePositionInfo.Name:
						return rv.Name;
					case VariablePositionInfo.VariableName:
						return rv.VariableName;
					case VariablePositionInfo.VariableType:
						return rv.TypeAsString;
				}
			}
			return String.Empty;
		}

		public string GetPositionText(IRecipeDefinitionObject rdo)
		{
			if (rdo == null) throw new ArgumentNullException("rdo");
			if (_lPos == 0) return null;
			
			// Invalid equals TypeMask, so any value with all four kind bits set is reported as
			// unknown without searching.
			if ((_lPos & BitHelper.TypeMask) == BitHelper.Invalid)
				return Strings.UnknownPosition;
			SourcePosition sourcePos = GetPositionInfo(rdo);
			
			if (sourcePos.Recipe != null)
			{
				if (sourcePos.RecipeName)
					return SystemInstances.Engine.ResourceManager.GetString( typeof(Strings), "RecipeName" );
				// If the recipe is not in rdo.Recipes, IndexOf decides the number shown.
				int n = rdo.Recipes.IndexOf(sourcePos.Recipe);
				int i = sourcePos.RecipeValueNumber;
				return String.Format("{0} {1}, {2} {3}", Strings.RecipeNr, n, Strings.RecipeValueNr, i);
			}
			else if (sourcePos.Variable != null)
			{
				int n = rdo.Variables.IndexOf(sourcePos.Variable);
				return String.Format("{0} {1}", Strings.VariableNr, n);
			}
			return Strings.UnknownPosition;
		}

		public long Position
		{
			get { return _lPos; }
		}

		public string PositionPragma
		{
			// The doubled braces are literal braces, so a position of 0x200000005003 gives "{p
			// 35184372109315}" and zero gives "{p 0}".
			get { return String.Format("{{p {0}}}", _lPos); }
		}

		public static string EmptyPositionPragma
		{
			get
			{
				SourcePositionTool emptyTool = new SourcePositionTool(0);
				return emptyTool.PositionPragma;
			}
		}

		public VariablePositionInfo VariableInfo
		{
			set
			{
				// Only the low byte is replaced, and the kind, id and selector are kept; a value
				// of 0x105 stores 5.
				_lPos &= ~BitHelper.VariableDataMask;
				_lPos |= BitHelper.VariableDataMask & (long)value;
			}
		}

		public static SourcePositionTool CreateForRecipe(IRecipe ir, int iValueNr)
		{
			Recipe r = ir as Recipe;
			if (r == null)
			{
				return InvalidPosition;
			}

			long lPos = BitHelper.Recipe;
			lPos |= (BitHelper.IdMask & (r.Id << 12));
			// RecipeValueIndex is zero, so only the masked index is added; a value number of 300
			// (0x12C) is stored as 44 (0x2C).
			lPos |= (BitHelper.RecipeValueIndex | (BitHelper.RecipeDataMask & (long)iValueNr));
			return new SourcePositionTool(lPos);
		}

		public static SourcePositionTool CreateForRecipeName(IRecipe ir)
		{
			Recipe r = ir as Recipe;
			if (r == null)
			{
				return InvalidPosition;
			}

			long lPos = BitHelper.Recipe;
			lPos |= (BitHelper.IdMask & (r.Id << 12));
			// Sets selector 0x100 and leaves the low byte at zero.
			lPos |= BitHelper.RecipeName;
			return new SourcePositionTool(lPos);
		}

		public static SourcePositionTool CreateForVariable(IRecipeVariable iv, VariablePositionInfo info)
		{
			RecipeVariable rv = iv as RecipeVariable;
			if (rv == null)
			{
				return InvalidPosition;
			}

			long lPos = BitHelper.Variable;
			lPos |= BitHelper.IdMask & (rv.Id << 12);
			lPos |= (BitHelper.VariableDataMask & (long) info);
			return new SourcePositionTool(lPos);
		}

		public static SourcePositionTool InvalidPosition
		{
			get
			{
				return new SourcePositionTool(BitHelper.Invalid);
			}
		}
	}
}
