// Part of the stand-in for the platform: how GenericObject2.Clone copies a field.
using System;

namespace PELTELOR.ElreVia.Core.Objects
{
    public enum DuplicationMethod
    {
        /// <summary>The clone gets a deep copy (ICloneable.Clone of the value, arrays and
        /// collections item by item).</summary>
        Deep,
        /// <summary>The same as Deep.</summary>
        Deeply = Deep,
        /// <summary>The same as Deep.</summary>
        Clone,
        /// <summary>The clone gets the same reference (value types are copied as they are).</summary>
        Shallow,
        /// <summary>The same as Shallow.</summary>
        Share,
        /// <summary>The same as Shallow.</summary>
        Reference,
        /// <summary>The same as Shallow.</summary>
        ReferenceCopy,
        /// <summary>The same as Shallow.</summary>
        ReferenceReference,
        /// <summary>The same as Shallow.</summary>
        Copy,
        /// <summary>The same as Shallow.</summary>
        ByValue,
        /// <summary>The same as Shallow.</summary>
        Value,
        /// <summary>The value itself is never duplicated: the clone gets it as it is, as with
        /// Shallow (the object manager's modifiable clones keep their identity this way).</summary>
        NeverDuplicate,
        /// <summary>The clone keeps the value that its constructor gave.</summary>
        None,
        /// <summary>The same as Shallow: the parts mark with it what their modifiable copies keep
        /// (an alarm's ID and expression, the guid and name of a reference).</summary>
        Ignore,
        /// <summary>The same as None.</summary>
        Never,
        /// <summary>The same as Deep: the stand-in's Clone makes the object manager's modifiable copies,
        /// which must keep the value (a copy of their own).</summary>
        Reset = Deep,
        /// <summary>The same as Deep: the modifiable copies of the object manager keep the value.</summary>
        New = Deep,
        /// <summary>The same as Shallow: the clone shares the referenced value.</summary>
        ReferenceShared = Shallow,
        /// <summary>The same as Shallow: the clone takes the value over.</summary>
        Move = Shallow,
        /// <summary>The same as Shallow: the value (e.g. an enum) is copied as it is.</summary>
        AsObject = Shallow,
        /// <summary>The same as Deep: the embedded object is copied with its owner.</summary>
        Embed = Deep,
        /// <summary>The same as None: the clone keeps its own (default) value.</summary>
        ToDefaultValue = None,
        /// <summary>The same as None.</summary>
        DontClone = None,
        /// <summary>The same as Deep: the value is copied (by its own Clone where it has one).</summary>
        Default = Deep,
        /// <summary>The same as NeverDuplicate: the clone gets the value as it is.</summary>
        DoNotDuplicate = NeverDuplicate,
        /// <summary>The same as NeverDuplicate.</summary>
        NoDuplication = NeverDuplicate,
        /// <summary>The same as Deep: the clone gets a copy of its own.</summary>
        NewClone = Deep,
        /// <summary>The same as Deep: the clone gets a copy of the referenced value.</summary>
        Dereference = Deep,
        /// <summary>The same as Deep.</summary>
        Standard = Deep,
        /// <summary>The same as Shallow: the field's value is copied as it is.</summary>
        Memberwise = Shallow,
        /// <summary>The same as Shallow: a plain value (string, number, flag) is copied as it is.</summary>
        Generic = Shallow,
        /// <summary>The same as Shallow: the value is kept as it is.</summary>
        Keep = Shallow,
        /// <summary>The same as Shallow: the value (a number or string) is copied as it is.</summary>
        Required = Shallow,
        /// <summary>The same as Shallow: the value is copied as it is.</summary>
        CopyValue = Shallow,
        /// <summary>The same as Shallow: no method named, as a field without the attribute.</summary>
        Undefined = Shallow,
        /// <summary>The same as Deep: the default method, a copy of its own.</summary>
        AlwaysUseDefault = Deep,
        /// <summary>The same as Shallow: the value (a flag) is copied as it is.</summary>
        System = Shallow,
        /// <summary>The same as Deep.</summary>
        CompleteCopy = Deep,
        /// <summary>The same as None: the clone keeps the value that its constructor gave.</summary>
        NoAction = None,
        /// <summary>The same as Shallow: the value is copied as it is.</summary>
        VALUE = Shallow,
        /// <summary>The same as Deep.</summary>
        CLONE = Deep,
        /// <summary>The same as Shallow: the clone shares the referenced value.</summary>
        ByReference = Shallow,
        /// <summary>The same as Deep: the value (a list of child entries) belongs to this object only.</summary>
        ExclusiveChild = Deep,
        /// <summary>The same as Shallow: the value is attached to the clone as it is.</summary>
        Attach = Shallow,
        /// <summary>The same as Shallow: the clone gets the same reference.</summary>
        CopyReference = Shallow,
        /// <summary>The same as Deep: the value is copied by its own Clone.</summary>
        IDeepCloneable = Deep,
        /// <summary>The same as Deep.</summary>
        DeepCopy = Deep,
        /// <summary>The same as Shallow: the value is copied as it is.</summary>
        SimpleCopy = Shallow,
        /// <summary>The same as Deep: the clone gets a copy of its own.</summary>
        CopyOnDuplicate = Deep,
        /// <summary>The same as Shallow: the clone refers to the original's value.</summary>
        ReferenceToOriginalObject = Shallow,
        /// <summary>The same as Shallow: the value is copied as it is.</summary>
        Simple = Shallow,
        /// <summary>The same as Deep: the value depends on its owner and is copied with it.</summary>
        Dependent = Deep,
        /// <summary>The same as Deep: the object manager's modifiable copies keep the value.</summary>
        Prohibited = Deep,
        /// <summary>The same as Deep: the object manager's modifiable copies keep the value.</summary>
        ResetDefaultValue = Deep,
        /// <summary>The same as Deep: the object manager's modifiable copies keep the value.</summary>
        IgnoreIfCopiedToSameProject = Deep,
        /// <summary>The same as Deep: the object manager's modifiable copies keep the id.</summary>
        GlobalUniqueIdReplacement = Deep,
        /// <summary>The same as Deep: the object manager's modifiable copies keep the value.</summary>
        CreateOnCopy = Deep,
        /// <summary>The same as Deep: the object manager's modifiable copies keep the guid.</summary>
        GenerateNewGuid = Deep,
        /// <summary>The same as Shallow: the clone gets the same reference.</summary>
        SameRef = Shallow,
        /// <summary>The same as Shallow: the clone shares the value (a brush, a font).</summary>
        ShallowCopy = Shallow,
        /// <summary>The same as Shallow: the value (a number or string) is copied as it is.</summary>
        _Copy = Shallow,
        /// <summary>The same as Deep: the value is always duplicated with its owner.</summary>
        Always = Deep,
        /// <summary>The same as Shallow: the clone keeps the original's value.</summary>
        Original = Shallow,
        /// <summary>The same as Shallow: the value is copied directly.</summary>
        Direct = Shallow,
        /// <summary>The same as None: the clone keeps the value that its constructor gave.</summary>
        NotCopied = None,
        /// <summary>The same as Deep: the structure is copied with its owner.</summary>
        Structural = Deep,
        /// <summary>The same as Shallow: the value is copied as it is.</summary>
        copy = Shallow,
        // Further spellings the visualization objects (part 073) use.
        /// <summary>The same as Shallow: the fields are copied as they are (Object.MemberwiseClone).</summary>
        MemberwiseClone = Shallow,
        /// <summary>The same as Deep: the clone gets a copy of its own.</summary>
        Cloned = Deep,
        /// <summary>The same as Deep: the referenced value is cloned.</summary>
        CloneReference = Deep,
        /// <summary>The same as Deep.</summary>
        ReferenceDeep = Deep,
        /// <summary>The same as Deep: the value is relevant for the copy and copied with it.</summary>
        Relevant = Deep,
        /// <summary>The same as Shallow: the clone keeps the references as they are.</summary>
        LeaveReferences = Shallow,
        /// <summary>The same as Shallow: the clone gets the same reference.</summary>
        RefCopy = Shallow,
        /// <summary>The same as None: the class's own code copies the value.</summary>
        Custom = None,
        /// <summary>The same as None.</summary>
        Skip = None
    }

    /// <summary>How GenericObject2.Clone copies the field; a field without it is copied Shallow.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class DefaultDuplicationAttribute : Attribute
    {
        private readonly DuplicationMethod _method;

        /// <summary>The default method (Deep).</summary>
        public DefaultDuplicationAttribute()
            : this(DuplicationMethod.Default)
        {
        }

        public DefaultDuplicationAttribute(DuplicationMethod method)
        {
            _method = method;
        }

        public DuplicationMethod Method
        {
            get { return _method; }
        }
    }
}
