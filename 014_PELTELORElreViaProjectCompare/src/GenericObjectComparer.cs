/*
 * Decides equality by walking two values structurally. Embedded objects go to a plug-in comparer
 * found by their type; archivable objects are compared value by value under their serializable
 * names; dictionaries are compared by key and other sequences element by element; anything else
 * falls back to Equals. ValuesEqual recurses through this order, and the embedded object comparer
 * class calls it directly. The ignore flags only reach the embedded object comparers.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ProjectCompare
{
	/// <summary>
	/// Compares objects and object properties for which no plug-in comparer exists: their stored values one by
	/// one, embedded objects through the embedded object comparer that accepts their type.
	/// </summary>
	internal class GenericObjectComparer : IObjectComparer, IObjectPropertyComparer
	{
		/// <summary>
		/// Returns true for every type, so this comparer takes any object it is given.
		/// </summary>
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			return true;
		}

		public bool CheckEquality(IObject leftObject, IObject rightObject, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
		{
			return ValuesEqual(leftObject, rightObject, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);
		}

		public bool AcceptsObjectProperty(Guid propertyGuid)
		{
			return true;
		}

		public bool CheckEquality(IObjectProperty leftProperty, IObjectProperty rightProperty, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
		{
			return ValuesEqual(leftProperty, rightProperty, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);
		}

		internal static bool ValuesEqual(object left, object right, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
		{
			// Two nulls are equal and one null is not; values of different runtime types are
			// unequal even when their contents match.
			if (left == null || right == null)
				return left == null && right == null;
			if (left.GetType() != right.GetType())
				return false;

			if (left is IEmbeddedObject)
			{
				// When no plug-in accepts the type, the embedded object falls through to the
				// checks below.
				IEmbeddedObjectComparer comparer = GetEmbeddedObjectComparer(left.GetType());
				if (comparer != null)
					return comparer.CheckEquality((IEmbeddedObject)left, (IEmbeddedObject)right, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties);
			}

			if (left is IArchivable)
			{
				// A null name list counts as empty. Names must match position by position, so the
				// same values under reordered names compare unequal.
				string[] leftNames = ((IArchivable)left).SerializableValueNames ?? new string[0];
				string[] rightNames = ((IArchivable)right).SerializableValueNames ?? new string[0];
				if (leftNames.Length != rightNames.Length)
					return false;
				for (int i = 0; i < leftNames.Length; i++)
				{
					if (leftNames[i] != rightNames[i])
						return false;
					if (!ValuesEqual(((IArchivable)left).GetSerializableValue(leftNames[i]), ((IArchivable)right).GetSerializableValue(rightNames[i]), bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
						return false;
				}
				return true;
			}

			// Dictionaries by key: equal ones loaded or built apart enumerate in different orders.
			if (left is IDictionary)
			{
				if (((IDictionary)left).Count != ((IDictionary)right).Count)
					return false;
				foreach (DictionaryEntry entry in (IDictionary)left)
				{
					if (!((IDictionary)right).Contains(entry.Key) || !ValuesEqual(entry.Value, ((IDictionary)right)[entry.Key], bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
						return false;
				}
				return true;
			}

			// Strings skip this branch and reach Equals. Other sequences must agree in length and
			// order: the loop returns true only when both enumerators end at the same step.
			if (left is IEnumerable && !(left is string))
			{
				IEnumerator leftEnum = ((IEnumerable)left).GetEnumerator();
				IEnumerator rightEnum = ((IEnumerable)right).GetEnumerator();
				while (true)
				{
					bool bLeft = leftEnum.MoveNext();
					bool bRight = rightEnum.MoveNext();
					if (bLeft != bRight)
						return false;
					if (!bLeft)
						return true;
					if (!ValuesEqual(leftEnum.Current, rightEnum.Current, bIgnoreWhitespace, bIgnoreComments, bIgnoreProperties))
						return false;
				}
			}

			return left.Equals(right);
		}

		private static IEmbeddedObjectComparer GetEmbeddedObjectComparer(Type embeddedObjectType)
		{
			// Creates each registered comparer in turn and returns the first that accepts the
			// type; a comparer whose creation or test throws is skipped. Nothing is cached, so the
			// search runs again for every embedded value.
			foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IEmbeddedObjectComparer).FullName, null))
			{
				try
				{
					IEmbeddedObjectComparer comparer = (IEmbeddedObjectComparer)ComponentManager.Singleton.CreateInstance(guid);
					if (comparer.AcceptsObjectType(embeddedObjectType))
						return comparer;
				}
				catch
				{
				}
			}
			return null;
		}
	}
}
