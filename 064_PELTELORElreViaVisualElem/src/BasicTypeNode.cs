using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// This is the object that handles the value of a VisualElemType
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{F7E1E748-EA0F-4fcb-B563-94837EE17E8D}")]
	public class BasicTypeNode : TypeNode, IBasicTypeNode3
	{
		#region Fields
		[StorageVersion("3.3.0.0")]
		[DefaultDuplicationAttribute(DuplicationMethod.Reference)]
		[DefaultSerialization("BasicTypeNodeValue")]
		private object m_Value ;
		[StorageVersion("3.3.0.0")]
		[DefaultDuplicationAttribute(DuplicationMethod.Reference)]
		[DefaultSerialization("BasicTypeNodeAcceptsExpression")]
		private bool m_bAcceptsExpression ;

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("BasicTypeNodeEnumValues")]
		[DefaultDuplicationAttribute(DuplicationMethod.Reference)]
		[Obsolete("Access only for (de)serialization")]
		private string[] m_stsEnumValues = new string[0];

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("BasicTypeNodeFastAccess")]
		[DefaultDuplicationAttribute(DuplicationMethod.Reference)]
		private string m_stFastAccessString ;

		[Obsolete("Access only for (de)serialization")]
		[DefaultSerialization("EnumValueDisplayTextIds")]
		[StorageVersion("3.4.3.0")]
		[DefaultDuplicationAttribute(DuplicationMethod.Reference)]
		private string[] m_stsEnumValueDisplayTextIds;

		[Obsolete("Access only for (de)serialization")]
		[DefaultSerialization("EnumValueLibraryId")]
		[StorageVersion("3.4.3.0")]
		[DefaultDuplicationAttribute(DuplicationMethod.Reference)]
		private string m_stEnumValueLibraryId;

		private BasicTypeNodeFlags _flags;

		[DefaultDuplicationAttribute(DuplicationMethod.Reference)]
		[DefaultSerialization("Flags")]
		[StorageVersion("3.3.0.0")]
		private long SerializeFlags
		{
			// The flags are stored as a long but pass through int on both get and set, so only
			// values that fit in 32 bits survive a save and load.
			get { return (int)_flags; }
			set { _flags = (BasicTypeNodeFlags)((int)value); }
		}

		private EnumValueInformation _enumInfo;
		
		#endregion Fields

		#region Constructors
		/// <summary>
		/// Creates a new empty BasicTypeNode Object
		/// </summary>
		public BasicTypeNode()
		{}

		/// <summary>
		/// Creates a new BasicTypeNode Object
		/// </summary>
		/// <param name="parent">The parent Node of this object (should be a VisualElemType)</param>
		/// <param name="stName">The name of this type node</param>
		/// <param name="type">The Type of this Node</param>
		/// <param name="bAccExpression">Indicates whether this node accepts an expression instead of a static value</param>
		/// <param name="ids">A Hashtable containing name/id pairs for localization</param>
		public BasicTypeNode(TypeNode parent, string stName, ITypeNodeType type, bool bAccExpression, System.Collections.Hashtable ids, LocalizationInfo localizationInfo)
			: base(parent, type, stName, ids, localizationInfo)
		{
			m_bAcceptsExpression = bAccExpression ;
			// Enumeration values are looked up only for nodes that take a fixed value, or when
			// HasAttributeRecursive finds both "ProvideInsertButton" and "DynamicArray" for the
			// parent.
			if(!m_bAcceptsExpression || (HasAttributeRecursive(parent, "ProvideInsertButton") && HasAttributeRecursive(parent, "DynamicArray")))
				CheckForEnumValue();
		}
		#endregion Constructors
		
		#region Methods

		private void SetValue(object value, bool bAssignToMemberIfPossible)
		{
			m_Value = value;
			if(bAssignToMemberIfPossible)
				AssignToElemMemberAndInvalidate();
		}

		/// <summary>
		/// The value goes to the owner's visual element member only when an owner exists and has a
		/// member for this id, but the node is invalidated either way.
		/// </summary>
		private void AssignToElemMemberAndInvalidate()
		{
			if(this._owner != null)
			{
				IVisualElemMember ivm = _owner.GetVisualElemMember(this._lId, null, false, null);
				if(ivm != null)
					ivm.Value = m_Value;
			}
			Invalidate();
		}
		
		/// <summary>
		/// Applies the same type checks as Value but never touches the element member and never
		/// invalidates.
		/// </summary>
		internal void SetValueWithoutMemberAssign(object value)
		{
			AssignValue(value, false);
		}

		/// <summary>
		/// The checks run in order and the first that matches wins. A value of the same runtime
		/// type as the current one is always taken, and nodes that accept expressions take
		/// anything, including null. An enumeration string that matches no ValueName is dropped
		/// silently, with no exception and no change to the value. Only the final branch throws.
		/// </summary>
		private void AssignValue(object value, bool bAssignToMemberIfPossible)
		{
			if(m_Value != null && value != null && m_Value.GetType() == value.GetType())
				SetValue(value, bAssignToMemberIfPossible);
			else if(m_bAcceptsExpression)
				SetValue(value, bAssignToMemberIfPossible);
			else if(IECTypeConverter.IsDirectAssignToValueAllowed(this.Type.Class))
				SetValue(value, bAssignToMemberIfPossible);
			else if(_enumInfo != null && value.GetType() == typeof(string))
			{
				string stString = (string)value;
				foreach(IEnumValue v in _enumInfo.EnumValues)
				{
					if(v.ValueName == stString)
					{
						SetValue(stString, bAssignToMemberIfPossible);
						break;
					}
				}
			}
			else if(IECTypeConverter.IsIntType(this.Type.Class))
			{
                // Named style colors are stored as objects and are not converted to integers.
                if(!value.GetType().IsPrimitive && value is INamedStyleColor)
                {
                    SetValue(value, bAssignToMemberIfPossible);
                    return;
                }
				TypeSafeInteger tsi = new TypeSafeInteger(this);
				tsi.Assign(value);
				// The member is assigned after Assign, so it receives whatever m_Value holds once
				// the conversion has run.
				if(bAssignToMemberIfPossible)
					AssignToElemMemberAndInvalidate();
			}
			else
				throw new ArgumentException("An unknown Type can't be set for a BasicTypeNode.Value");
		}

		#endregion Methods

		#region Property
		/// <summary>
		/// Gets/Sets the value of this BasicTypeNode Object
		/// </summary>
		public object Value
		{
			get { return m_Value; }
			set { AssignValue(value, true); }
		}

		/// <summary>
		/// Gets whether this BasicTypeNode object accepts an expression instead of a static value;
		/// </summary>
		public bool AcceptsExpression
		{
            get { return m_bAcceptsExpression; }
		}

		/// <summary>
		/// Returns a new array on each call, and an empty one when the node has no enumeration
		/// information.
		/// </summary>
		public string[] EnumValues
		{
			get 
			{
				if (_enumInfo == null)
					return new string[0];
				
				string[] stsOut = new string[_enumInfo.EnumValues.Length];
				for (int i = 0; i < _enumInfo.EnumValues.Length; i++)
				{
					stsOut[i] = _enumInfo.EnumValues[i].ValueName;
				}
				return stsOut;
			}
		}

		/// <summary>
		/// If set, this property corresponds to IECObject.ActValue
		/// </summary>
		public string FastAccessString
		{
			get { return m_stFastAccessString; }
			set	{ m_stFastAccessString = value; }
		}
		#endregion Property

		#region ITypeNode Members

		public override ITypeNode FlatCopy
		{
			get 
			{
				// The flat copy has no parent and no value. Its enumeration information is rebuilt
				// by the constructor from the signature rather than copied.
				BasicTypeNode btn = new BasicTypeNode(null,m_stName, m_TypeNodeType,m_bAcceptsExpression,null, this.LocalizationInfo);
				btn._sId = _sId;
				btn.m_Attributes = m_Attributes.DeepCopy;
				return btn;
			}
		}

		/// <summary>
		/// Calls the visit method of the visitor with this
		/// </summary>
		/// <param name="vis">The visitor object that has to accept</param>
		public override void Accept(ITypeNodeVisitor vis)
		{
			vis.visit(this);
		}

		/// <summary>
		/// Generates the Value corresponding to the IEC Type
		/// </summary>
		public void CreateValueContent()
		{
			m_Value = IECTypeConverter.GetObjectFromIECType(this.Type.Class);
		}
		#endregion

		#region merging and cloning support
		/// <summary>
		/// as adds the old value to the new type node by copying m_Value or calling MergeValue
		/// given typenode is known to be of the same class as this
		/// </summary>
		/// <param name="tnOld">the typenode to be merged into this</param>
		protected override void MergeNode(TypeNode tnOld)
		{
			Debug.Assert(tnOld is BasicTypeNode);
			// The old value is taken by reference, not cloned.
			m_Value = ((BasicTypeNode)tnOld).m_Value;
		}

		/// <summary>
		/// Called after cloning was finished. Allows an object to perform any initializing actions after cloning.
		/// Overridden to correct "ADR" values.
		/// </summary>
		public override void AfterClone()
		{
			base.AfterClone();
			// The length and 'p' tests are a quick filter, since all three names are at least 8
			// characters long. For example, " ADR(x) " becomes " (x) ", then "x) ", then "x".
			// Replace removes every "ADR" in the text, not only the leading one.
			if(m_Value != null && m_stName.Length >= 8 && m_stName[0] == 'p')
			{
				if(m_stName == "pVariable" || m_stName == "pVarText" || m_stName == "pVarTooltip")
				{
					if(m_Value is string && ((string)m_Value).Trim().StartsWith("ADR"))
					{
						string stOld = (string)m_Value;
						stOld = stOld.Replace("ADR", "");
						if(stOld.Trim().StartsWith("("))
							stOld = stOld.Trim().Remove(0,1);
						if(stOld.Trim().EndsWith(")"))
							stOld = stOld.Trim().Remove(stOld.Trim().Length-1,1);
						m_Value = stOld;
					}
				}
			}
		}
		#endregion

		#region Serialization
		
		/// <summary>
		/// Does Something after deserialization
		/// </summary>
		public override void AfterDeserialize()
		{
			base.AfterDeserialize();
			// Applies the same ADR unwrapping as AfterClone to values that were loaded from
			// storage.
			if(m_Value != null && m_stName.Length >= 8 && m_stName[0] == 'p')
			{
				if(m_stName == "pVariable" || m_stName == "pVarText" || m_stName == "pVarTooltip")
				{
					if(m_Value is string && ((string)m_Value).Trim().StartsWith("ADR"))
					{
						string stOld = (string)m_Value;
						stOld = stOld.Replace("ADR", "");
						if(stOld.Trim().StartsWith("("))
							stOld = stOld.Trim().Remove(0,1);
						if(stOld.Trim().EndsWith(")"))
							stOld = stOld.Trim().Remove(stOld.Trim().Length-1,1);
						m_Value = stOld;
					}
				}
			}
			// Rebuilds the enumeration information from the parallel arrays. Display text ids may
			// be missing or shorter than the value list, for example in data stored before these
			// fields existed, and then those entries get a null id.
			if(m_stsEnumValues != null && m_stsEnumValues.Length > 0)
			{
				System.Collections.Generic.List<EnumValue> enumVals = new System.Collections.Generic.List<EnumValue>();
				for (int i = 0; i < m_stsEnumValues.Length; i++)
				{
					string stDisplayTextId = m_stsEnumValueDisplayTextIds != null && m_stsEnumValueDisplayTextIds.Length > i ? m_stsEnumValueDisplayTextIds[i] : null;
					enumVals.Add(new EnumValue(m_stsEnumValues[i], stDisplayTextId));
				}

				_enumInfo = new EnumValueInformation(enumVals, m_stEnumValueLibraryId);
			}
		}

		/// <summary>
		/// Does something before serialize.
		/// </summary>
		public override void BeforeSerialize()
		{
			base.BeforeSerialize();
			// Flattens the enumeration information into parallel arrays for storage. Without it,
			// an empty value list is written, so AfterDeserialize leaves _enumInfo null.
			if (_enumInfo != null)
			{
				System.Collections.Generic.List<string> enumValues = new System.Collections.Generic.List<string>(this._enumInfo.EnumValues.Length);
				System.Collections.Generic.List<string> enumValueDisplayTextIds = new System.Collections.Generic.List<string>(this._enumInfo.EnumValues.Length);
				foreach (IEnumValue ev in this._enumInfo.EnumValues)
				{
					enumValues.Add(ev.ValueName);
					enumValueDisplayTextIds.Add(ev.DisplayTextId);
				}
				this.m_stsEnumValues = enumValues.ToArray();
				this.m_stsEnumValueDisplayTextIds = enumValueDisplayTextIds.ToArray();
				this.m_stEnumValueLibraryId = this._enumInfo.LibraryId;
			}
			else
			{
				m_stsEnumValues = new string[0];
				m_stsEnumValueDisplayTextIds = null;
				m_stEnumValueLibraryId = null;
			}

		}
		#endregion Serialization

		#region ICloneable Member

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>
		/// A new object that is a copy of this instance.
		/// </returns>
		public override object Clone()
		{
			// The parameterless constructor skips the signature lookup, so the enumeration
			// information is cloned explicitly below. AfterClone runs on the copy, so ADR
			// unwrapping also applies to clones.
			BasicTypeNode btn = new BasicTypeNode();
			CloneIntoTypeNode(btn);
			if(m_Value != null)
				btn.m_Value = CloneHelper.CloneBasicTypeNodeValue(m_Value);
			else
				btn.m_Value = null;
			btn.m_bAcceptsExpression = m_bAcceptsExpression;
			btn.m_stFastAccessString = CloneHelper.CloneString(m_stFastAccessString);
			if (_enumInfo != null)
			{
				btn._enumInfo = (EnumValueInformation)_enumInfo.Clone();
			}
			btn.AfterClone();
			return btn;
		}
		#endregion ICloneable Member

		/// <summary>
		/// Only enumeration signatures produce information. A value with no "Visible" attribute
		/// counts as visible, and any text other than exactly "True" hides it.
		/// </summary>
		private void CheckForEnumValue()
		{
			Core.LanguageModel.ISignature sig = LanguageModelUtilities.FindSignatureGlobally(this.Type.Name);
			if (sig != null && sig.GetFlag(SignatureFlag.Enum))
			{
				System.Collections.Generic.List<EnumValue> enumInfos = new System.Collections.Generic.List<EnumValue>(sig.All.Length);
				foreach (IVariable enumVal in sig.All)
				{
					if (!enumVal.HasAttribute("Visible") || enumVal.GetAttributeValue("Visible") == "True")
					{
						string stDisplayTextId = null;
						if (enumVal.HasAttribute("DisplayTextId"))
							stDisplayTextId = enumVal.GetAttributeValue("DisplayTextId");
						enumInfos.Add(new EnumValue(enumVal.Name, stDisplayTextId));
					}
				}
				this._enumInfo = new EnumValueInformation(enumInfos, sig.LibraryPath);
			}
		}

		/// <summary>
		/// Visual editor configuration parameter access property.
		/// Should be accessed with reflection only.
		/// Contains various flags changeing the behaviour of the basic type node.
		/// </summary>
		public BasicTypeNodeFlags Flags
		{
			get { return _flags; }
			internal set { _flags = value; }
		}

		/// <summary>
		/// Returns wheter the given <see cref="Flags"/> are set for this object.
		/// </summary>
		public bool HasFlag(BasicTypeNodeFlags flag)
		{
			// True when any bit of flag is set, so a combined flag does not require all of its
			// bits.
			return (_flags & flag) != BasicTypeNodeFlags.None;
		}

		/// <summary>
		/// Gets the specific enum information for this node. 
		/// If this information is not available, <code>null</code> is returned.
		/// </summary>
		public IEnumValueInformation EnumInfo
		{
			get { return _enumInfo; }
		}
	}

}
