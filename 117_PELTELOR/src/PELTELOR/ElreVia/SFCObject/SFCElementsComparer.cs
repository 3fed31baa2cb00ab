/*
 * Compares two SFC element trees by structure for project comparison. Equals dispatches on the
 * element's interface and recurses into children. Steps compare variable name, action count,
 * attributes and then each action association in order. Branches compare segment count, the
 * Parallel flag, attributes and each segment. Macros compare attributes and their one segment, and
 * segments compare each child element in order. Whitespace and comment options apply only to the
 * comment attribute, and GetHashCode returns the same value for everything.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ProjectCompare;

namespace PELTELOR.ElreVia.SFCObject
{

	[TypeGuid("{33BFB6D1-5B33-4642-B31E-25B893A116B5}")]
	public class SFCElementsComparer : IDiffComparer
	{
		private bool TextsEqual(string stLeft, string stRight, bool bIgnoreWhitespace)
		{
			// Null or empty text against non-empty text is unequal at once.
			if ((string.IsNullOrEmpty(stLeft) && !string.IsNullOrEmpty(stRight)) ||
				(!string.IsNullOrEmpty(stLeft) && string.IsNullOrEmpty(stRight)))
				return false;

			if ((stLeft == null) && (stRight == null))
				return true;

			// Null against an empty string passes the first test and is rejected here, so null and
			// empty are not equal to each other.
			if (((stLeft == null) && (stRight != null)) ||
				((stLeft != null) && (stRight == null)))
				return false;

            // Texts whose trimmed forms differ are always unequal, so inner whitespace always
            // matters. When only leading or trailing whitespace differs, bIgnoreWhitespace
            // decides: " a" and "a" are equal only when whitespace is ignored.
            if (stLeft.Trim() != stRight.Trim())
				return false;

            if ((stLeft != stRight) && !bIgnoreWhitespace)
				return false;

			return true;
		}

		private bool AttributesEqual(ISFCElement sfcElementLeft, ISFCElement sfcElementRight, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
		{
			// Equal counts plus finding every left GUID on the right is taken as both sides having
			// the same attribute set.
			if (sfcElementLeft.Attributes.Length != sfcElementRight.Attributes.Length)
				return false;

			foreach (ISFCAttribute left in sfcElementLeft.Attributes)
			{
				ISFCAttribute right = sfcElementRight.GetAttribute(left.AttributeId);
				if (right == null)
				{
					return false;
				}
				else
				{
					// Only the comment attribute uses the text comparison. A differing comment is
					// accepted when bIgnoreComments is set.
					if (left.AttributeId == Common.GUID_ATTRIBUTE_COMMENT)
					{
						if (!TextsEqual(left.Value.Value, right.Value.Value, bIgnoreWhitespace))
						{
							if (!bIgnoreComments)
								return false;
						}
					}
					else
					{
						// All other attributes are compared exactly as strings. bIgnoreWhitespace
						// and bIgnoreProperties have no effect on them.
						if (left.Value.Value != right.Value.Value)
							return false;
					}
				}
			}

			return true;
		}

		public bool Equals(object leftElement, object rightElement,
                           bool bIgnoreWhitespace,
                           bool bIgnoreComments,
                           bool bIgnoreProperties)
		{
			// The casts throw for objects that are not ISFCElement. A null argument passes the
			// cast and reaches the exception below.
			ISFCElement sfcLeft = (ISFCElement)leftElement;
			ISFCElement sfcRight = (ISFCElement)rightElement;

			if ((sfcLeft == null) ||
			    (rightElement == null))
			{
				throw new System.Exception("not SFCElements");
			}

			// Different runtime types are unequal, so each branch below can read the right side
			// through the same interface as the left.
			if (sfcLeft.GetType() != rightElement.GetType())
				return false;

			if (leftElement is ISFCStep)
			{
				ISFCStep stepLeft = leftElement as ISFCStep;
				ISFCStep stepRight = rightElement as ISFCStep;

				// Step variable names are compared with whitespace always significant.
				if (!TextsEqual(stepLeft.VariableName, stepRight.VariableName, false))
					return false;

				if (stepLeft.ActionCount != stepRight.ActionCount)
					return false;

				if (!AttributesEqual(stepLeft.Element, stepRight.Element, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
					return false;

				for (int i = 0; i < stepLeft.ActionCount; i++)
				{
					// Action associations go back through this same method and land in the
					// ISFCActionAssociation branch.
					if (!Equals(stepLeft.GetActionAssociation(i), stepRight.GetActionAssociation(i), bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
						return false;
				}
			}
			else if (leftElement is ISFCTransition)
			{
				ISFCTransition transLeft  = leftElement as ISFCTransition;
				ISFCTransition transRight = rightElement as ISFCTransition;

				if (!AttributesEqual(transLeft.Element, transRight.Element, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
					return false;
			}
			else if (leftElement is ISFCJump)
			{
				ISFCJump jumpLeft = leftElement as ISFCJump;
				ISFCJump jumpRight = rightElement as ISFCJump;

				if (!AttributesEqual(jumpLeft.Element, jumpRight.Element, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
					return false;
			}
			else if (leftElement is ISFCMacro)
			{
				ISFCMacro macroLeft = leftElement as ISFCMacro;
				ISFCMacro macroRight = rightElement as ISFCMacro;

				if (!AttributesEqual(macroLeft.Element, macroRight.Element, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
					return false;

				// A macro's result is its segment comparison, so it returns here instead of
				// reaching the shared return below.
				return Equals(macroLeft.GetSegment(), macroRight.GetSegment(), bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);
			}
			else if (leftElement is ISFCBranch)
			{
				ISFCBranch branchLeft  = leftElement as ISFCBranch;
				ISFCBranch branchRight = rightElement as ISFCBranch;

				if (branchLeft.SegmentCount != branchRight.SegmentCount)
					return false;

				// Branches with the same segment count but different Parallel values are unequal.
				if (branchLeft.Parallel != branchRight.Parallel)
					return false;

				if (!AttributesEqual(branchLeft.Element, branchRight.Element, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
					return false;

				for (int i = 0; i < branchLeft.SegmentCount; i++)
				{
					if (!Equals(branchLeft.GetSegment(i), branchRight.GetSegment(i), bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
						return false;
				}
			}
			else if (leftElement is ISFCActionAssociation)
			{
				ISFCActionAssociation actassLeft  = leftElement as ISFCActionAssociation;
				ISFCActionAssociation actassRight = rightElement as ISFCActionAssociation;

				if (!AttributesEqual(actassLeft.Element, actassRight.Element, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
					return false;
			}
			else if (leftElement is ISFCSegment)
			{
				ISFCSegment segLeft  = leftElement as ISFCSegment;
				ISFCSegment segRight = rightElement as ISFCSegment;

				if (segLeft.ElementCount != segRight.ElementCount)
					return false;

				for (int i = 0; i < segLeft.ElementCount; i++)
				{
					if (!Equals(segLeft.GetElement(i), segRight.GetElement(i), bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
						return false;
				}
			}
			else
			{
				// An element type not handled above throws rather than returning false.
				throw new System.Exception("Unknown SFCElement");
			}

			return true;
		}

		public int GetHashCode(object item,
                               bool bIgnoreWhitespace,
                               bool bIgnoreComments,
                               bool bIgnoreProperties)
		{
			// The constant hash puts every item in the same bucket, so Equals alone separates
			// items.
			return 0;
        }
	}
}
