/*
 * Thin script-facing data element classes, each passing its parent and wrapped element to
 * ScriptDataElement and exposing one or more script interfaces. ScriptEnumerationValue holds one
 * enumeration value as a raw string, plus the identifier, visible name and description copied from
 * its enumeration entry when one is given. Two such values are equal when both their value strings
 * and their parents are equal.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverDeviceObject
{
	/// <summary>
	/// Implements IScriptCompoundDataElement
	/// </summary>
	public class ScriptCompoundDataElement
		: ScriptDataElement
		, IScriptCompoundDataElement
	{
		/// <summary>
		/// The constructors are internal, so only this assembly creates these wrappers.
		/// </summary>
		internal ScriptCompoundDataElement( ScriptBaseDataElement parentElement, IDataElement element )
			: base( parentElement, element )
		{
		}

		/// <summary>
		/// The non-generic enumeration delegates to the GetEnumerator reachable on this, so both
		/// enumeration paths give the same sequence.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}

	/// <summary>
	/// Implements IScriptValueDataElement
	/// </summary>
	public class ScriptValueDataElement
		: ScriptDataElement
		, IScriptValueDataElement
	{
		internal ScriptValueDataElement( ScriptBaseDataElement parentElement, IDataElement element )
			: base( parentElement, element )
		{
		}			
	}

	/// <summary>
	/// Implements IScriptEnumerationDataElement
	/// </summary>
	public class ScriptEnumDataElement
		: ScriptDataElement
		, IScriptEnumerationDataElement
	{
		internal ScriptEnumDataElement( ScriptBaseDataElement parentElement, IDataElement element )
			: base( parentElement, element )
		{
		}
	}

	/// <summary>
	/// Implements IScriptRangeDataElement
	/// </summary>
	public class ScriptRangeDataElement
		: ScriptDataElement
		, IScriptRangeDataElement
	{
		internal ScriptRangeDataElement( ScriptBaseDataElement parentElement, IDataElement element )
			: base( parentElement, element )
		{
		}
	}

	/// <summary>
	/// Implements IScriptEnumerationDataElement and IScriptRangeDataElement
	/// </summary>
	public class ScriptRangeEnumDataElement
		: ScriptDataElement
		, IScriptRangeDataElement
		, IScriptEnumerationDataElement
	{
		/// <summary>
		/// Used for elements that are both a range and an enumeration, since it satisfies both
		/// script interfaces.
		/// </summary>
		internal ScriptRangeEnumDataElement( ScriptBaseDataElement parentElement, IDataElement element )
			: base( parentElement, element )
		{
		}
	}

	/// <summary>
	/// Implements IScriptEnumerationValue
	/// </summary>
	public class ScriptEnumerationValue
		: IScriptEnumerationValue
	{
		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="index"></param>
		/// <param name="enumValue"></param>
		/// <param name="value"></param>
		public ScriptEnumerationValue( ScriptBaseDataElement parent, int index, IEnumerationValue enumValue, string value )
		{
			// If the parent does not implement IScriptEnumerationDataElement, the parent stays
			// null.
			this.parent = parent as IScriptEnumerationDataElement;
			// The metadata is copied once at construction, so later changes to enumValue are not
			// reflected here.
			this.identifier = enumValue.Identifier;
			this.visible_name = enumValue.VisibleName;
			this.description = enumValue.Description;
			this.index = index;
			this.value = value;
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="value"></param>
		public ScriptEnumerationValue( ScriptBaseDataElement parent, string value )
		{
			this.parent = parent as IScriptEnumerationDataElement;
			this.value = value;
			// An index of -1 marks a value without a matching enumeration entry, and in that case
			// identifier, visible_name and description stay null.
			this.index = -1;
		}

		#region Script IScriptEnumerationValue Implementation

		public IScriptEnumerationDataElement parent { get; private set; }

		public string identifier { get; private set; }

		public string visible_name { get; private set; }

		public string description { get; private set; }

		public int index { get; private set; }
		
		public string value { get; private set; }
		
		#endregion

		#region IEquatable Implementation

		/// <summary>
		/// IEquatable Implementation
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// The hash uses only value, which stays consistent with Equals because equal objects
			// share a value. For example, "3" under two different parents gives the same hash, yet
			// the two objects are not equal.
			return this.value.GetHashCode();
		}

		/// <summary>
		/// IEquatable Implementation
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public bool Equals( IScriptEnumerationValue other )
		{
			// A null other returns false. The value comparison is an ordinal, case-sensitive
			// string comparison, and the parents are compared with their own Equals.
			return other != null && this.value.Equals( other.value ) && this.parent.Equals( other.parent );
		}

		/// <summary>
		/// IEquatable Implementation
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals( object obj )
		{
			// Any object that is not an IScriptEnumerationValue becomes null here and so compares
			// unequal.
			return this.Equals( obj as IScriptEnumerationValue );
		}

		#endregion
	}
}
