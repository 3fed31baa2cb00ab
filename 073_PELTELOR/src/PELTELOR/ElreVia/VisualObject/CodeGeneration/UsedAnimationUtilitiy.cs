using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	/// <summary>
	/// Contains methods needed for handling animation initialization in generating states.
	/// </summary>
	internal static class UsedAnimationUtilitiy
	{

		/// <summary>
		/// Decides, whether the specified <see cref="ITypeNode"/> will trigger the initialization of animation states.
		/// Assumes, that the specified node is animateable.
		/// Decision is based on weather there are expressions in the 'Value' property of the node (or its subnodes)
		/// that will be evaluated in initialization of animation.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="throwIfUnexpectedType">if set to <c>true</c> method will throw an <see cref="ArgumentException"/> if 
		/// the type of the <paramref name="node"/> is unexpected.</param>
		/// <returns>
		/// <c>true</c> if the node will trigger initialization of animtables; <c>false</c> if not.
		/// </returns>
		public static bool NodeTriggersAnimation(IBasicTypeNode node, bool throwIfUnexpectedType)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			// A node that does not accept expressions never triggers, whatever its value.
			if(!node.AcceptsExpression)
				return false;
			if (node.Value == null)
			{
				return false;
			}
			if (node.Value is String)
			{
				// An empty string counts as no expression.
				return ((string)node.Value).Length > 0;
            }

			if (node.Value is IExpression)
				return true;
			
			if (node.Value is IVariableWithConversion)
				return true;
			
			// Any other value type throws or yields false, depending on throwIfUnexpectedType.
			if (throwIfUnexpectedType)
				throw new ArgumentException("Unexpected type of Value in BasicTypeNode: " + node.Value.GetType(), "node");
			
			return false;
		}
	}
}
