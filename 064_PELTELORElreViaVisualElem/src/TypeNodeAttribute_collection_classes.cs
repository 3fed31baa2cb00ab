namespace PELTELOR.ElreVia.VisualElem
{
  using System;
	using System.Collections;
  using System.Collections.Generic;
  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.Objects;
  using PELTELOR.ElreVia.Core.Components;
  using PELTELOR.ElreVia.Core.LanguageModel;

  #region TypeNodeAttributes

	/// <summary>Implementation of the <n>ITypeNodeAttributes</n> interface.</summary>
  [PELTELOR.ElreVia.Core.Components.TypeGuid("{D1BC1121-8169-4A91-9E0E-6AE6FF936BD6}")]
  [PELTELOR.ElreVia.Core.Objects.StorageVersion("3.3.0.0")]
	public class TypeNodeAttributes : GenericObject2,  ITypeNodeAttributes, IEnumerable
	{
    #region ITypeNodeAttribute interface implementation
    /// <summary>Adds an attribut to the list.</summary>
    public void AddAttribute(string stAttr, bool bDoConversion)
    {
      // The attribute is stored with an empty value.
      AddAttribute(stAttr, string.Empty, bDoConversion);
    }

    /// <summary>Adds an attribut to the list.</summary>
    public void AddAttribute(string stAttr)
    {
      AddAttribute(stAttr, false);
    }

    /// <summary>Remove an attribut from the list.</summary>
    public void RemoveAttribute(string stAttr)
    {
      m_htAttributes.Remove(stAttr);
    }

    public void BeginAddAttributes()
    {
      // Calls nest; only the End call that brings the counter back to zero runs the updates, once
      // for the whole batch.
      _nAddingAttributes++;
    }
    public void EndAddAttributes()
    {
      EndAddAttributes(false);
    }
    public void EndAddAttributes(bool bDoConversion)
    {
      _nAddingAttributes--;

      if (_nAddingAttributes == 0)
        DoAttributeUpdates(bDoConversion);
    }

    /// <summary>Adds an attribut with a value to the list.</summary>
    public void AddAttribute(string stAttr, string stValue)
    {
      AddAttribute(stAttr, stValue, false);
    }
    /// <summary>Adds an attribut with a value to the list.</summary>
    public void AddAttribute(string stAttr, string stValue, bool bDoConversion)
    {
      // Replaces an existing value. Outside a Begin/End batch the updates run at once.
      m_htAttributes[stAttr] = stValue;

      if (_nAddingAttributes == 0)
        DoAttributeUpdates(bDoConversion);
    }
		            
    /// <summary>
    ///  Does the component has the attribut in its list.
    /// </summary>
    public bool HasAttribute(string stAttr)
    {
      TypeNodeAttributes containingAttrs = RecursivelyFindAttributesContainingAttribute(stAttr);

      if (containingAttrs == null)
      {
        // A name that only has a default value still counts as present.
        if (DefaultValueAttributes.IsDefaultValue(stAttr))
          return true;

        return false;
      }
      
      return true;
    }

    /// <summary>
    /// Return the value of an attribute.
    /// If the attribute isn't in the list an ArgumentException is thrown.
    /// </summary>
    public string GetAttributeValue(string stAttr)
    {
      TypeNodeAttributes containingAttrs = RecursivelyFindAttributesContainingAttribute(stAttr);

      // Defaults apply only when no node in the lookup holds the name; a stored value always wins.
      if (containingAttrs == null && DefaultValueAttributes.IsDefaultValue(stAttr))
        return DefaultValueAttributes.DefaultValue(stAttr);

      if (containingAttrs == null || !containingAttrs.m_htAttributes.ContainsKey(stAttr))
        throw new System.ArgumentException("TypeNodeAttributes do not contain Attribute", stAttr);

      return (string) containingAttrs.m_htAttributes[stAttr];
    }


    /// <summary>
    /// Returns true if the attributes conversion has been run already.
    /// </summary>
    public bool AttributeConversionDone
    {
      get
      {
        return _bAttrConversionDone;
      }
	    set
	    {
		    _bAttrConversionDone = value;
	    }
    }
    #endregion

    /// <summary>Runs the conversion out of the cmponent's list of attributes</summary>
    /// <param name="conv">converter for the attributes and their values.</param>
    private void ConvertAttributes(IAttributeConverter conv)
    {
      Hashtable htNewAttributes = new CaseInsensitiveHashtable();

      string stNewAttr;
      string stNewAttrVal;
      // Results go into a new table, since the one being enumerated cannot be changed. A null
      // converted name drops the entry.
      foreach (DictionaryEntry de in m_htAttributes)
      {
        stNewAttr = conv.GetConvertedAttribute((string) de.Key);
        // The value converter gets the old name, not the converted one.
        stNewAttrVal = conv.GetConvertedValue((string) de.Key, (string) de.Value);
        if (stNewAttr != null)
        {
        // A null converted value is stored as an empty string.
        if (stNewAttrVal == null)
          stNewAttrVal = string.Empty;
          htNewAttributes[stNewAttr] = stNewAttrVal;
      }
      }
      // If two names convert to the same new name, only one of their values survives.
      m_htAttributes = htNewAttributes;
    }

    protected void DoAttributeUpdates(bool bUpdateAlways)
    {
      // Once conversion is marked done, updates run only when forced.
      if (!_bAttrConversionDone || bUpdateAlways)
        DoAttributeUpdatesWork();
    }
    
    protected virtual void DoAttributeUpdatesWork()
    {
      // Implicit attributes are added before conversion so they are converted too.
      AddImplicitAttributes(new ImplicitAttributesAdder());
      ConvertAttributes(new AttributeSetConverter());
    }

    internal void SetParent(TypeNodeAttributes parent)
    {
      m_Parent = parent;
    }

    /// <summary>
    /// checks the current node and all nodes in the inheritance hierarchy, wether the given attribute is contained
    /// </summary>
    /// <param name="stAttr"> attribute identifier</param>
    private TypeNodeAttributes RecursivelyFindAttributesContainingAttribute(string stAttr)
    {
      // Only recursive attributes and names beginning with ChecksumIdChild are looked up in
      // parents; all others count only in this node.
      if (!(RecursiveAttributes.IsRecursive(stAttr) || stAttr.StartsWith("ChecksumIdChild")))
      {
        if (m_htAttributes.ContainsKey(stAttr))
          return this;
        else
          return null;
      }
      
      TypeNodeAttributes attrs = this;
      TypeNodeAttributes child;
      do
      {
        // The nearest node holding the name wins, so a child's value hides its parents' values.
        if (attrs.m_htAttributes.ContainsKey(stAttr))
          return attrs;

        child = attrs.m_Parent;
        attrs = child;
      }
      while (child != null);

      return null;
    }

    /// <summary>
    /// This function checks for every attribut whether it is in the list of
    /// automatic attributes, if so the automatic attributes are added to the
    /// list.
    /// </summary>
    /// <param name="adder">Provider of the implicit attributes</param>
    private void AddImplicitAttributes(IImplicitAttributesAdder adder)
    {
	    Hashtable htAdditionalAttributes = null;
      
      // New entries are gathered separately, because adding to m_htAttributes while enumerating it
      // throws. Implicit attributes are not themselves expanded again.
      foreach(DictionaryEntry de in m_htAttributes)
      {
        Hashtable htImpAttributes = adder.GetImplicitAttributes((string) de.Key, (string) de.Value);
        if (htImpAttributes != null) 
        {
          foreach (DictionaryEntry deImp in htImpAttributes)
          {
            // An existing attribute is never overwritten by an implicit one. Two attributes
            // implying the same missing name make the Add below throw ArgumentException.
            if (!m_htAttributes.ContainsKey((string) deImp.Key))
            {
				      if (htAdditionalAttributes == null)
					      htAdditionalAttributes = new Hashtable();

			        htAdditionalAttributes.Add((string) deImp.Key, (string) deImp.Value);
            }
          }
        }
      }
      
      if (htAdditionalAttributes != null)
      {
        foreach(DictionaryEntry de in htAdditionalAttributes)
        {
          System.Diagnostics.Debug.Assert(!m_htAttributes.ContainsKey((string) de.Key));
          m_htAttributes.Add(de.Key, de.Value);
        }
      }
    }

    public TypeNodeAttributes DeepCopy
    {
      get
      {
        // Clone copies this node's attributes but not its parent link; the loop attaches copies of
        // each ancestor, so the result shares no node with the original chain.
        TypeNodeAttributes tnaClone = (TypeNodeAttributes)Clone();
        TypeNodeAttributes tna = this;
        TypeNodeAttributes tnaCloneLast = tnaClone;
        do
        {
          tna = tna.m_Parent;
          if (tna == null)
            break;
          tnaCloneLast.m_Parent = tna.DeepCopy;
          tnaCloneLast = tnaCloneLast.m_Parent;
        } while (true);
        return tnaClone;
      }
    }

    protected void CloneBase(TypeNodeAttributes tna)
    {
      // Copied before the attributes, so the EndAddAttributes below reruns the updates only when
      // the source was not yet converted.
      tna._bAttrConversionDone = _bAttrConversionDone;
      // clone Attribut Hashtable
      try
      {
		    tna.BeginAddAttributes();

        foreach(DictionaryEntry deAttr in m_htAttributes)
          tna.AddAttribute((string) deAttr.Key, (string) deAttr.Value);
      }
      finally
      {
        // In finally so the batch counter returns to its previous value even if adding fails;
        // reaching zero here runs the updates once for all copied attributes.
        tna.EndAddAttributes();
      }
    }

    public override object Clone()
    {
      // The clone has no parent; DeepCopy rebuilds the chain.
      TypeNodeAttributes clone = new TypeNodeAttributes();
      CloneBase(clone);
      clone.AfterClone();

      return clone;
    }

		#region array emulation
		/// <summary>Gets the attributes enumerator.</summary>
		public IEnumerator GetEnumerator()
		{
			// Yields DictionaryEntry items of this node only, without parent or default values.
			return m_htAttributes.GetEnumerator();
		}
		#endregion

    #region member variable
    [DefaultDuplication(DuplicationMethod.Deep)]
    [DefaultSerialization("TypeNodeAttributesData")]
    [StorageVersion("3.3.0.0")]
    protected Hashtable m_htAttributes = new CaseInsensitiveHashtable();

    [DefaultSerialization("ConvDone")]
		[DefaultDuplication(DuplicationMethod.Deep)]
    [StorageVersion("3.3.0.0")]
    protected bool _bAttrConversionDone = false;

    private int _nAddingAttributes = 0;
    /// <summary>
    /// Set only through SetParent; Clone does not copy it.
    /// </summary>
    protected TypeNodeAttributes m_Parent = null;
    #endregion
  }
  #endregion
  #region TypeNodeAttributes2
  /// <summary>
  /// This class has all necessary features of the previous class, but uses a binary attribute pool
  /// </summary>
  /// <remarks>
  /// The relation to the attributes in the active language model of a project is built up by
  /// a name comparison in a dictionary. Also for every language model version there is the list
  /// of attributes that could by contained in it.
  /// </remarks>
  [StorageVersion("3.3.0.0")]
  [TypeGuid("{C1464DBE-C10D-4717-BE8F-63EFE8638434}")]
  public class TypeNodeAttributes2 : TypeNodeAttributes, ITypeNodeAttributes3, ITypeNodeAttributes2
  {
    /// <summary>
    /// Builds two static tables from the name map: the union of all common flags, and for each
    /// introduction version the flags allowed at it. Field initializers run before this body, so
    /// both dictionaries already exist here.
    /// </summary>
    static TypeNodeAttributes2()
    {
      s_dictCommonAttributes["Visible"] = Entry(CommonAttributes.VisibleAttr, 0, 0);
      s_dictCommonAttributes["OmitAssign"] = Entry(CommonAttributes.OmitAssign, 0, 0);
      s_dictCommonAttributes["FlagBase"] = Entry(CommonAttributes.FlagBase, 0, 0);
      s_dictCommonAttributes["FlagOffset"] = Entry(CommonAttributes.FlagOffset, 0, 0);
      s_dictCommonAttributes["FlagValue"] = Entry(CommonAttributes.FlagValue, 0, 0);
      s_dictCommonAttributes["FlagVariable"] = Entry(CommonAttributes.FlagVariable, 0, 0);
      s_dictCommonAttributes["AddressAssign"] = Entry(CommonAttributes.AddressAssign, 0, 0);
      s_dictCommonAttributes["ExactType"] = Entry(CommonAttributes.ExactType, 0, 0);
      s_dictCommonAttributes["MultipleUsage"] = Entry(CommonAttributes.MultipleUsage, 0, 0);
      s_dictCommonAttributes["AllocateText"] = Entry(CommonAttributes.IndividualTextAllocation, 0, 0);
      s_dictCommonAttributes["TypeAssignSource"] = Entry(CommonAttributes.TypeSource, 0, 0);
      s_dictCommonAttributes["TypeAssignDest"] = Entry(CommonAttributes.TypeDest, 0, 0);
      s_dictCommonAttributes["ComplexElementInitProvider"] = Entry(CommonAttributes.ComplexElementInitProvider, 0, 0);
      s_dictCommonAttributes["Input"] = Entry(CommonAttributes.InputTypeIdAttribute, 0, 0);
      s_dictCommonAttributes["Storable"] = Entry(CommonAttributes.StorableAttribute, 0, 0);
      s_dictCommonAttributes["Animation"] = Entry(CommonAttributes.AnimationAttribute, 0, 0);
      s_dictCommonAttributes["Category"] = Entry(CommonAttributes.CategoryAttribute, 0, 0);
      s_dictCommonAttributes["ExpressionAllowed"] = Entry(CommonAttributes.ExpressionAllowed, 0, 0);
      s_dictCommonAttributes["Editable"] = Entry(CommonAttributes.NodeEditableAttribute, 0, 0);
      s_dictCommonAttributes["EditableChildren"] = Entry(CommonAttributes.ChildEditableAttribute, 0, 0);
      s_dictCommonAttributes["VisibleChildren"] = Entry(CommonAttributes.ChildVisibleAttribute, 0, 0);
      s_dictCommonAttributes["VisuBlobInit"] = Entry(CommonAttributes.VisuElement, 0, 0);
      s_dictCommonAttributes["SizeAssignSource"] = Entry(CommonAttributes.SizeSource, 0, 0);
      s_dictCommonAttributes["SizeAssignDest"] = Entry(CommonAttributes.SizeDest, 0, 0);
      s_dictCommonAttributes["EditorType"] = Entry(CommonAttributes.InputTypeAttribute, 2, 1);
      s_dictCommonAttributes["BitOffsetNode"] = Entry(CommonAttributes.BitOffsetNode, 2, 1);
      s_dictCommonAttributes["AttachedInstanceVariable"] = Entry(CommonAttributes.AttachedInstanceVariable, 2, 1);
      s_dictCommonAttributes["UseInitValue"] = Entry(CommonAttributes.UseConnectionInitValue, 2, 1);
      s_dictCommonAttributes["ConfigurationType"] = Entry(CommonAttributes.ConfigDialogTypeAttribute, 2, 1);
      s_dictCommonAttributes["ConfigurationDefault"] = Entry(CommonAttributes.ConfigDefaultAttribute, 2, 1);
      s_dictCommonAttributes["TextIdNode"] = Entry(CommonAttributes.TextIdNode, 2, 1);
      s_dictCommonAttributes["TooltipIdNode"] = Entry(CommonAttributes.TooltipIdNode, 2, 1);
      s_dictCommonAttributes["TriggerStandardInput"] = Entry(CommonAttributes.TriggerStandardInputAttribute, 2, 1);

      // First pass: collects every flag and creates one key per distinct introduction version,
      // starting empty.
      foreach (KeyValuePair<string, KeyValuePair<CommonAttributes, uint>> kvp in s_dictCommonAttributes)
      {
        s_allCommonAttrs = s_allCommonAttrs | kvp.Value.Key;
        if (!s_IntroductionVersionToAllowedAttributes.ContainsKey(kvp.Value.Value))
          s_IntroductionVersionToAllowedAttributes[kvp.Value.Value] = 0;
      }

      // Runs only after the first pass has created every version key. Each flag is ORed into every
      // key not below its own introduction version, so a key holds all flags introduced up to it.
      // If LanguageModelVersion(2, 1) compares above LanguageModelVersion(0, 0), the 2.1 key gets
      // all 33 flags and the 0.0 key only the first 24.
      foreach (KeyValuePair<string, KeyValuePair<CommonAttributes, uint>> kvp
        in s_dictCommonAttributes)
      {
        HashSet<uint> uintKeys2Add = new HashSet<uint>();
        foreach (uint uiKey in s_IntroductionVersionToAllowedAttributes.Keys)
          if (uiKey >= kvp.Value.Value)
            uintKeys2Add.Add(uiKey);

        foreach (uint uiKey2 in uintKeys2Add)
          s_IntroductionVersionToAllowedAttributes[uiKey2] =
            s_IntroductionVersionToAllowedAttributes[uiKey2] | kvp.Value.Key;
        // end foreach
      }
      // end foreach
    }

    /// <summary>
    /// Pairs a flag with the language model version from which the attribute is allowed.
    /// </summary>
    private static KeyValuePair<CommonAttributes, uint> Entry(CommonAttributes attr, int majorVer, int minorVer)
    {
      return new KeyValuePair<CommonAttributes, uint>
          (attr, Common.LanguageModelVersion(majorVer, minorVer));
    }

    /// <summary>
    ///  Does the component has the attribut in its list.
    /// </summary>
    /// <remarks>
    /// For overview only the attributes of language model version 0 are used. 
    /// Do not use it in the link.
    /// </remarks>
    /// <param name="ca">
    /// A flag of <see cref="CommonAttributes"/> which can be used to query the attributes.
    /// As this parameter could be a combination of flags, the method tests whether at least
    /// one of the flags are set.
    /// </param>
    /// <returns>
    /// <p><c>true</c>, if at least one of the queried attributes is set within this instance
    /// or a default value exists for it.</p>
    /// <p><c>false</c>, otherwise.</p>
    /// </returns>
    public bool HasAttribute(CommonAttributes ca, out bool bNoCommon)
    {
      return HasAttribute(ca, 0u, out bNoCommon);
    }

    public bool HasAttribute(CommonAttributes ca, uint currentLanguageModelVersion, out bool bNoCommon)
    {
      // bNoCommon is true when no flag in ca is a common attribute, or none of them is allowed at
      // the given version. It never changes the return value.
      bNoCommon = (ca & s_allCommonAttrs) == 0;
      if (!bNoCommon)
      {
        CommonAttributes caDisallowed;
        if (s_IntroductionVersionToAllowedAttributes.TryGetValue(
          currentLanguageModelVersion, out caDisallowed))
        {
          bNoCommon = (caDisallowed & ca) == 0;
        }
        else
        {
          bNoCommon =
            CheckForNonCommonByUnknownLanguageModelVersion(ca, currentLanguageModelVersion);
        }
      }

      // Presence is read from the bit flags, not from the attribute table.
      TypeNodeAttributes containingAttrs = RecursivelyFindAttributesContainingAttribute(ca);
      if (containingAttrs == null)
      {
        if (DefaultValueAttributes.IsDefaultValue(ca))
          return true;

        return false;
      }

      return true;
    }

    private bool CheckForNonCommonByUnknownLanguageModelVersion(CommonAttributes ca, uint currentLanguageModelVersion)
    {
      uint max = 0;
      foreach (uint ui in s_IntroductionVersionToAllowedAttributes.Keys)
      {
        if (ui <= currentLanguageModelVersion && ui > max)
          max = ui;
      }
      // An unknown version takes the set of the highest known version not above it and is cached
      // under its own key, so the next query finds it directly. With keys 10 and 20, version 15
      // copies the set of 10.
      s_IntroductionVersionToAllowedAttributes[currentLanguageModelVersion] = s_IntroductionVersionToAllowedAttributes[max];
      return (s_IntroductionVersionToAllowedAttributes[currentLanguageModelVersion] & ca) == 0;
    }
    /// <summary>
    /// checks the current node and all nodes in the inheritance hierarchy, wether the given attribute is contained
    /// </summary>
    /// <param name="ca"> attribute identifier</param>
    private TypeNodeAttributes RecursivelyFindAttributesContainingAttribute(CommonAttributes ca)
    {
      if (!RecursiveAttributes.IsRecursive(ca))
      {
        // Any overlap counts, so a combined ca is found when at least one of its flags is set.
        if (((ulong)ca & _ulAttributes) != 0)
          return this;
        else
          return null;
      }

      TypeNodeAttributes2 attrs = this;
      TypeNodeAttributes2 child;
      do
      {
        if ((attrs._ulAttributes & (ulong)ca) != 0)
          return attrs;

        // Every parent in the chain must be a TypeNodeAttributes2; a plain TypeNodeAttributes
        // parent makes this cast throw InvalidCastException.
        child = (TypeNodeAttributes2) attrs.m_Parent;
        attrs = child;
      }
      while (child != null);

      return null;
    }

    protected override void DoAttributeUpdatesWork()
    {
      // Runs first, so the flags come from the names left after implicit additions and conversion.
      base.DoAttributeUpdatesWork();

      KeyValuePair<CommonAttributes, uint> bitValue;
      foreach (DictionaryEntry de in m_htAttributes)
      {
        // The name lookup ignores case; names without a common flag add no bit.
        if (s_dictCommonAttributes.TryGetValue((string)de.Key, out bitValue))
          _ulAttributes |= (ulong)bitValue.Key;
      }
    }

    public override object Clone()
    {
      TypeNodeAttributes2 clone = new TypeNodeAttributes2();
      CloneBase(clone);
      // Set after CloneBase, which may recompute flags during its updates; copying last makes the
      // clone's bits equal the source's either way.
      clone._ulAttributes = _ulAttributes;
      clone.AfterClone();

      return clone;
    }

    #region member variable
    /// <summary>
    /// Bits of the common flags named by this node's own attributes; parents' bits are not
    /// included.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [DefaultSerialization("AttrFlags")]
    [DefaultDuplication(DuplicationMethod.Shallow)]
    private ulong _ulAttributes = 0;

    /// <summary>
    /// Maps an attribute name to its flag and introduction version; names compare ignoring case.
    /// </summary>
    private static Dictionary<string, KeyValuePair<CommonAttributes, uint>>
      s_dictCommonAttributes =
      new Dictionary<string, KeyValuePair<CommonAttributes, uint>>(StringComparer.OrdinalIgnoreCase);

    private static CommonAttributes s_allCommonAttrs = 0;
    /// <summary>
    /// Grows when an unknown version is queried.
    /// </summary>
    private static Dictionary<uint, CommonAttributes> s_IntroductionVersionToAllowedAttributes =
      new Dictionary<uint, CommonAttributes>();
    #endregion
  }
  #endregion

}
