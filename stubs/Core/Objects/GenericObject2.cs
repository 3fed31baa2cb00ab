// Part of the stand-in for the platform: the base class of the storable objects. It stores the
// fields and properties that carry [DefaultSerialization] under their names (limited by their
// [StorageVersion] to the version that is written), sets them again on load (converting what an
// archive reads to the member's type) and copies them on Clone as their [DefaultDuplication] says.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace PELTELOR.ElreVia.Core.Objects
{
    public delegate object GetterDelegate(object target);

    public delegate void SetterDelegate(object target, object value);

    public abstract class GenericObject2 : IArchivable5, ICloneable, IComparable
    {
        private const BindingFlags MEMBER_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private sealed class StoredMember
        {
            public string Name;
            public MemberInfo Member;
            public Type Type;
            public StorageVersionAttribute Version;
            public bool SaveAsNonGeneric;

            public object Get(object target)
            {
                FieldInfo fi = Member as FieldInfo;
                return fi != null ? fi.GetValue(target) : ((PropertyInfo)Member).GetValue(target, null);
            }

            public void Set(object target, object value)
            {
                FieldInfo fi = Member as FieldInfo;
                if (fi != null)
                    fi.SetValue(target, value);
                else
                    ((PropertyInfo)Member).SetValue(target, value, null);
            }
        }

        private static readonly Dictionary<Type, List<StoredMember>> s_storedMembers = new Dictionary<Type, List<StoredMember>>();
        private static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

        private static IEnumerable<Type> Hierarchy(Type type)
        {
            List<Type> types = new List<Type>();
            for (Type t = type; t != null && t != typeof(GenericObject2) && t != typeof(object); t = t.BaseType)
                types.Insert(0, t);
            return types;
        }

        private static List<StoredMember> GetStoredMembers(Type type)
        {
            lock (s_storedMembers)
            {
                List<StoredMember> members;
                if (s_storedMembers.TryGetValue(type, out members))
                    return members;
                members = new List<StoredMember>();
                foreach (Type t in Hierarchy(type))
                {
                    foreach (MemberInfo mi in t.GetFields(MEMBER_FLAGS).Cast<MemberInfo>().Concat(t.GetProperties(MEMBER_FLAGS)))
                    {
                        DefaultSerializationAttribute ds = (DefaultSerializationAttribute)Attribute.GetCustomAttribute(mi, typeof(DefaultSerializationAttribute));
                        if (ds == null)
                            continue;
                        // A derived class that stores a value under a name of its base class stores its own member.
                        members.RemoveAll(m => m.Name == ds.Name && m.Member.DeclaringType != t);
                        if (members.Any(m => m.Name == ds.Name))
                            continue;
                        StoredMember sm = new StoredMember();
                        sm.Name = ds.Name;
                        sm.Member = mi;
                        sm.Type = mi is FieldInfo ? ((FieldInfo)mi).FieldType : ((PropertyInfo)mi).PropertyType;
                        sm.Version = (StorageVersionAttribute)Attribute.GetCustomAttribute(mi, typeof(StorageVersionAttribute));
                        sm.SaveAsNonGeneric = Attribute.IsDefined(mi, typeof(StorageSaveAsNonGenericCollectionAttribute));
                        members.Add(sm);
                    }
                }
                s_storedMembers[type] = members;
                return members;
            }
        }

        private static List<FieldInfo> GetFields(Type type)
        {
            lock (s_fields)
            {
                List<FieldInfo> fields;
                if (!s_fields.TryGetValue(type, out fields))
                {
                    fields = new List<FieldInfo>();
                    for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                        fields.AddRange(t.GetFields(MEMBER_FLAGS).Where(f => !f.IsLiteral));
                    s_fields[type] = fields;
                }
                return fields;
            }
        }

        private StoredMember FindMember(string stValueName)
        {
            return GetStoredMembers(GetType()).FirstOrDefault(m => m.Name == stValueName);
        }

        #region IArchivable

        public virtual string[] SerializableValueNames
        {
            get { return GetStoredMembers(GetType()).Select(m => m.Name).ToArray(); }
        }

        public virtual object GetSerializableValue(string stValueName)
        {
            StoredMember member = FindMember(stValueName);
            return member == null ? null : member.Get(this);
        }

        /// <summary>Sets a stored value; a name that the type doesn't store is ignored.</summary>
        public virtual void SetSerializableValue(string stValueName, object value)
        {
            SetSerializableValue(stValueName, value, null);
        }

        public virtual void SetSerializableValue(string stValueName, object value, IArchiveReporter reporter)
        {
            StoredMember member = FindMember(stValueName);
            if (member == null)
            {
                IArchiveReporter2 reporter2 = reporter as IArchiveReporter2;
                if (reporter2 != null)
                    reporter2.ReportDataSkipped(GetType(), stValueName);
                return;
            }
            member.Set(this, ConvertValue(value, member.Type));
        }

        public virtual void BeforeSerialize()
        {
        }

        public virtual void AfterDeserialize()
        {
        }

        #endregion

        #region IArchivable2, 4, 5

        /// <summary>The stored values whose storage version takes in the version that is written.</summary>
        public virtual string[] GetSerializableValueNames(IArchiveVersionInfo info, IArchiveReporter reporter)
        {
            Version target = info == null ? null : info.GetTargetVersion(this);
            return GetStoredMembers(GetType())
                .Where(m => m.Version == null || m.Version.IsVersionInVersionRangeList(target))
                .Select(m => m.Name).ToArray();
        }

        public virtual object GetSerializableValue(string stValueName, IArchiveVersionInfo info, IArchiveReporter reporter)
        {
            return GetSerializableValue(stValueName);
        }

        public virtual void BeforeSerialize(IArchiveVersionInfo info)
        {
            BeforeSerialize();
        }

        /// <summary>Generic collections are written as such, or as ArrayList/Hashtable where the
        /// member says [StorageSaveAsNonGenericCollection] or the writer forces the legacy form.</summary>
        public virtual GenericCollectionSerializationMode? GetGenericCollectionSerializationMode(string valueName, IArchiveVersionInfo info, bool forceLegacy, IArchiveReporter reporter)
        {
            StoredMember member = FindMember(valueName);
            if (forceLegacy || (member != null && member.SaveAsNonGeneric))
                return GenericCollectionSerializationMode.NonGenericComplex;
            return GenericCollectionSerializationMode.IArchivable;
        }

        /// <summary>Creates the empty collection at the nesting path below the named value.</summary>
        public virtual object CreateSerializableValue(string valueName, byte[] nesting, IArchiveReporter reporter)
        {
            StoredMember member = FindMember(valueName);
            if (member == null)
                return null;
            Type type = member.Type;
            if (nesting != null)
            {
                foreach (byte index in nesting)
                {
                    type = ItemType(type, index);
                    if (type == null)
                        return null;
                }
            }
            if (type.IsInterface || type.IsAbstract || type.IsArray)
                return null;
            return Activator.CreateInstance(type, true);
        }

        private static Type ItemType(Type collectionType, int index)
        {
            if (collectionType.IsArray)
                return collectionType.GetElementType();
            foreach (Type itf in new[] { collectionType }.Concat(collectionType.GetInterfaces()))
            {
                if (!itf.IsGenericType)
                    continue;
                Type def = itf.GetGenericTypeDefinition();
                if (def == typeof(IDictionary<,>))
                    return itf.GetGenericArguments()[index == 0 ? 0 : 1];
                if (def == typeof(IList<>) || def == typeof(ICollection<>))
                    return itf.GetGenericArguments()[0];
            }
            return null;
        }

        #endregion

        #region Value conversion

        /// <summary>
        /// Makes what an archive read fit the member: enums from numbers or names, numbers of another
        /// width, arrays and lists item by item, dictionaries entry by entry.
        /// </summary>
        protected static object ConvertValue(object value, Type type)
        {
            if (value == null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying.IsEnum)
                return value is string ? Enum.Parse(underlying, (string)value) : Enum.ToObject(underlying, value);
            if (underlying == typeof(Guid) && value is string)
                return new Guid((string)value);
            if (underlying.IsPrimitive || underlying == typeof(decimal) || underlying == typeof(string) || underlying == typeof(DateTime))
                return Convert.ChangeType(value, underlying, System.Globalization.CultureInfo.InvariantCulture);
            if (type.IsArray && value is IEnumerable)
            {
                Type elementType = type.GetElementType();
                List<object> items = ((IEnumerable)value).Cast<object>().ToList();
                Array array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++)
                    array.SetValue(ConvertValue(items[i], elementType), i);
                return array;
            }
            if (value is IDictionary && typeof(IDictionary).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
            {
                IDictionary target = (IDictionary)Activator.CreateInstance(type, true);
                Type keyType = ItemType(type, 0) ?? typeof(object);
                Type valueType = ItemType(type, 1) ?? typeof(object);
                foreach (DictionaryEntry entry in (IDictionary)value)
                    target[ConvertValue(entry.Key, keyType)] = ConvertValue(entry.Value, valueType);
                return target;
            }
            if (value is IEnumerable && typeof(IList).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
            {
                IList target = (IList)Activator.CreateInstance(type, true);
                Type itemType = ItemType(type, 0) ?? typeof(object);
                foreach (object item in (IEnumerable)value)
                    target.Add(ConvertValue(item, itemType));
                return target;
            }
            return value;
        }

        #endregion

        #region IComparable

        /// <summary>
        /// 0 for an object of the same type whose stored values equal this one's; otherwise the order of
        /// the type names, or of the first stored value that differs.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            if (obj == null)
                return 1;
            int nResult = string.CompareOrdinal(GetType().FullName, obj.GetType().FullName);
            if (nResult != 0)
                return nResult;
            foreach (StoredMember member in GetStoredMembers(GetType()))
            {
                object mine = member.Get(this);
                object other = member.Get(obj);
                if (Equals(mine, other))
                    continue;
                if (mine is IComparable && other != null && mine.GetType() == other.GetType())
                    nResult = ((IComparable)mine).CompareTo(other);
                else
                    nResult = string.CompareOrdinal(Convert.ToString(mine), Convert.ToString(other));
                if (nResult != 0)
                    return nResult;
            }
            return 0;
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// A new instance of the same type (made by its parameterless constructor where it has one)
        /// that gets each field, and each property with [DefaultDuplication] (through its setter), as its
        /// [DefaultDuplication] says; then AfterClone is called on it.
        /// </summary>
        public virtual object Clone()
        {
            Type type = GetType();
            object clone;
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            clone = ctor != null ? ctor.Invoke(null) : FormatterServices.GetUninitializedObject(type);
            foreach (FieldInfo field in GetFields(type))
            {
                DefaultDuplicationAttribute dd = (DefaultDuplicationAttribute)Attribute.GetCustomAttribute(field, typeof(DefaultDuplicationAttribute));
                DuplicationMethod method = dd == null ? DuplicationMethod.Shallow : dd.Method;
                switch (method)
                {
                    case DuplicationMethod.None:
                    case DuplicationMethod.Never:
                        break;
                    case DuplicationMethod.Deep:
                    case DuplicationMethod.Clone:
                        field.SetValue(clone, DeepCopy(field.GetValue(this)));
                        break;
                    default:
                        field.SetValue(clone, field.GetValue(this));
                        break;
                }
            }
            // A property that carries [DefaultDuplication] is duplicated through its setter too, so that the
            // clone's setter sees the value (e.g. takes the embedded object as the clone's own).
            foreach (Type t in Hierarchy(type))
            {
                foreach (PropertyInfo property in t.GetProperties(MEMBER_FLAGS))
                {
                    DefaultDuplicationAttribute dd = (DefaultDuplicationAttribute)Attribute.GetCustomAttribute(property, typeof(DefaultDuplicationAttribute));
                    if (dd == null || !property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0)
                        continue;
                    object value;
                    switch (dd.Method)
                    {
                        case DuplicationMethod.None:
                        case DuplicationMethod.Never:
                            continue;
                        case DuplicationMethod.Deep:
                        case DuplicationMethod.Clone:
                            value = DeepCopy(property.GetValue(this, null));
                            break;
                        default:
                            value = property.GetValue(this, null);
                            break;
                    }
                    if (value != null)
                        property.SetValue(clone, value, null);
                }
            }
            ((GenericObject2)clone).AfterClone();
            return clone;
        }

        public virtual void AfterClone()
        {
        }

        /// <summary>Deep copy of a value: clones of cloneables, new arrays, lists and dictionaries with
        /// copied items; strings, value types and other objects are taken as they are.</summary>
        protected static object DeepCopy(object value)
        {
            if (value == null || value is string || value is Type || value.GetType().IsValueType)
                return value;
            Array array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                if (array.Rank == 1)
                {
                    for (int i = array.GetLowerBound(0); i <= array.GetUpperBound(0); i++)
                        copy.SetValue(DeepCopy(array.GetValue(i)), i);
                }
                return copy;
            }
            if (value is ICloneable)
                return ((ICloneable)value).Clone();
            Type type = value.GetType();
            if (value is IDictionary && type.GetConstructor(Type.EmptyTypes) != null)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in (IDictionary)value)
                    copy[DeepCopy(entry.Key)] = DeepCopy(entry.Value);
                return copy;
            }
            if (value is IList && type.GetConstructor(Type.EmptyTypes) != null)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                    copy.Add(DeepCopy(item));
                return copy;
            }
            return value;
        }

        #endregion
    }
}
