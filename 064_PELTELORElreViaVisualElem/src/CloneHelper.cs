using System;
using System.Collections;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.XmlArchive;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Every helper returns null for null input.
	/// </summary>
	internal abstract class CloneHelper
	{
		/// <summary>
		/// This helper method is to clone a string (check null)
		/// </summary>
		/// <param name="st">string</param>
		/// <returns>cloned string, if input is null then retruns null</returns>
		public static string CloneString(string st)
		{
			if (st == null)
			{
				return null;
			}
			// String.Clone returns the same instance; strings are immutable, so no copy is made.
			return (string)st.Clone();
		}

		/// <summary>
		/// This helper method is to clone a TypeNode (check null)
		/// </summary>
		/// <param name="tn">TypeNode</param>
		/// <returns>cloned TypeNode, if input is null then retruns null</returns>
		public static TypeNode CloneTypeNode(TypeNode tn)
		{
			if (tn == null)
			{
				return null;
			}
			return (TypeNode)tn.Clone();
		}

		/// <summary>
		/// This helper method is to clone a ITypeNodeType (check null)
		/// </summary>
		/// <param name="tnt">ITypeNodeType</param>
		/// <returns>cloned ITypeNodeType, if input is null then retruns null</returns>
		public static ITypeNodeType CloneTypeNodeType(ITypeNodeType tnt)
		{
			if (tnt == null)
			{
				return null;
			}
			if (!(tnt is ICloneable))
			{
				// Types that are not ICloneable are returned as is, so the caller shares the
				// instance.
				return tnt;
			}
			return (ITypeNodeType)((ICloneable)tnt).Clone();
		}

		/// <summary>
		/// This helper method is to clone a TypeNodeAttributes (check null)
		/// </summary>
		/// <param name="tna">TypeNodeAttributes</param>
		/// <returns>cloned TypeNodeAttributes, if input is null then retruns null</returns>
		public static TypeNodeAttributes CloneTypeNodeAttributes(TypeNodeAttributes tna)
		{
			if (tna == null)
			{
				return null;
			}
			return (TypeNodeAttributes)tna.Clone();
		}

		/// <summary>
		/// This helper method is to clone a basic value of a TypeNode implementation  (check null and all derived
		/// TypeNode values)
		/// </summary>
		/// <param name="obj">Object to clone</param>
		/// <returns>clone</returns>
		public static object CloneBasicTypeNodeValue(object obj)
		{
			if (obj == null)
				return null;
			// Non-cloneable values, such as boxed numbers, are returned unchanged.
			if (!(obj is ICloneable))
				return obj;
			// GenericObject is checked before the collection branches, so it is cloned by its own
			// Clone and not element by element.
			if (obj is GenericObject2)
				return ((GenericObject2)obj).Clone();
			// A shallow copy; the branches below replace its contents with recursively cloned
			// elements.
			object result = ((ICloneable)obj).Clone();
			if (obj is IList)
			{
				IList innerList = (IList)obj;
				IList clonedList = (IList)result;
				for (int n = 0; n < innerList.Count; n++)
				{
					// Elements are replaced in place, so nested lists are copied at every depth.
					clonedList[n] = CloneBasicTypeNodeValue(innerList[n]);
				}
				return clonedList;
			}
			else if (obj.GetType().IsArray)
			{
				var objType = obj.GetType();
				var rank = objType.GetArrayRank();
				// Only one-dimensional, zero-based arrays are supported; anything else throws.
				if (rank > 1)
				{
					throw new MultiDimensionalArraysNotSupportedException();
				}
				Array innerArray = (Array)obj;
				Array clonedArray = (Array)result;
				int loBnd = innerArray.GetLowerBound(0);
				if (loBnd != 0)
				{
					throw new NonZeroLowerBoundNotSupportedException();
				}
				int len = innerArray.GetLength(0);
				for (int n = 0; n < len; n++)
				{
					object value = innerArray.GetValue(n);
					object clonedValue = CloneBasicTypeNodeValue(value);
					clonedArray.SetValue(clonedValue, n);
				}
				return clonedArray;
			}
			else if (obj is IDictionary)
			{
				IDictionary innerDictionary = (IDictionary)obj;
				IDictionary clonedDict = (IDictionary)result;
				clonedDict.Clear();
				foreach (DictionaryEntry de in innerDictionary)
				{
					object key = de.Key;
					object value = de.Value;
					// Keys and values are both cloned recursively before being stored in the copy.
					object clonedKey = CloneBasicTypeNodeValue(key);
					object clonedValue = CloneBasicTypeNodeValue(value);
					clonedDict[clonedKey] = clonedValue;
				}
				return result;
			}
			else
			{
				return result;
			}
		}

		/// <summary>
		/// This helper method is to clone a IBasicTypeNode (check null)
		/// </summary>
		/// <param name="btn">IBasicTypeNode</param>
		/// <returns>cloned IBasicTypeNode, if input is null then retruns null</returns>
		public static IBasicTypeNode CloneBasicTypeNode(IBasicTypeNode btn)
		{
			if (btn == null)
			{
				return null;
			}
			if (btn is ICloneable)
			{
				return (IBasicTypeNode)((ICloneable)btn).Clone();
			}
			return btn;
		}
	}
}
