/*
  * @brief This file contains the objects that scripts see: a base object together with the
  *        extensions that the object extenders give for it.
  */

using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using IronPython.Runtime;
using IronPython.Runtime.Operations;

namespace PELTELOR.ElreVia.ScriptEngine
{
    /// <summary>
    /// A base object and its extensions, seen by scripts as one object: a member is looked up on
    /// the base object first, then on each extension in the order the extenders give them.
    /// Two extended objects are equal when their base objects are.
    /// </summary>
    internal sealed class ExtendedObject<T> : DynamicObject, IExtendedObject<T>
        where T : IBaseObject<T>
    {
        /// <summary>
        /// Private, so every instance comes from Create, which refuses a null base object; Equals,
        /// GetHashCode and ToString below rely on that.
        /// </summary>
        private ExtendedObject(T baseObject)
        {
            _baseObject = baseObject;
        }

        internal static IExtendedObject<T> Create(T baseObject)
        {
            if (baseObject == null)
                throw new ArgumentNullException("baseObject");
            return new ExtendedObject<T>(baseObject);
        }

        public T BaseObject
        {
            get { return _baseObject; }
        }

        /// <summary>
        /// Asked from the extenders of T (or of a type of the base object) on first use.
        /// </summary>
        public IEnumerable<object> Extensions
        {
            get
            {
                // Built once per instance and cached, so extenders added to
                // ScriptEngine.ObjectExtenders after the first read are not seen by this object.
                if (_extensions == null)
                {
                    List<object> extensions = new List<object>();
                    foreach (IObjectExtender extender in ScriptEngine.ObjectExtenders)
                    {
                        // An extender takes part when one of its types is T or a base or interface
                        // of T, or fits the base object's runtime type; e.g. an extender for
                        // IBaseObject<T> matches every T, while one for a derived class matches
                        // only objects of that class.
                        if (!extender.ExtendableTypes.Any(t => t.IsAssignableFrom(typeof(T)) || t.IsInstanceOfType(_baseObject)))
                            continue;
                        // The extender gets this wrapper, not the bare base object; a null result
                        // and null entries are dropped.
                        IEnumerable<object> found = extender.GetExtensions(this);
                        if (found != null)
                            extensions.AddRange(found.Where(o => o != null));
                    }
                    _extensions = extensions;
                }
                return _extensions;
            }
        }

        private IEnumerable<object> Targets
        {
            get
            {
                // The base object comes first, so its members hide same-named members of the
                // extensions; extensions follow in extender order, then in the order each extender
                // returned them.
                yield return _baseObject;
                foreach (object extension in Extensions)
                    yield return extension;
            }
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            // Public instance properties, fields and ordinary methods of all targets, with
            // accessors and operators left out by IsSpecialName, and each name only once.
            return Targets
                .SelectMany(o => o.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
                .Where(m => m.MemberType == MemberTypes.Property || m.MemberType == MemberTypes.Field || (m.MemberType == MemberTypes.Method && !((MethodInfo)m).IsSpecialName))
                .Select(m => m.Name)
                .Distinct();
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Whether the name match ignores case is up to the binder, that is, the calling
            // language.
            StringComparison comparison = binder.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (object target in Targets)
            {
                Type type = target.GetType();
                // Indexers and write-only properties are passed over, so the lookup goes on to
                // fields, methods and then the next target.
                PropertyInfo property = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(p => String.Equals(p.Name, binder.Name, comparison) && p.CanRead && p.GetIndexParameters().Length == 0);
                if (property != null)
                {
                    // A getter's exception reaches the script unwrapped through Invoke.
                    result = Invoke(() => property.GetValue(target, null));
                    return true;
                }
                FieldInfo field = type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(f => String.Equals(f.Name, binder.Name, comparison));
                if (field != null)
                {
                    result = field.GetValue(target);
                    return true;
                }
                // All overloads of the name are bundled in one callable, so the overload is picked
                // only when the script calls it.
                MethodInfo[] methods = Methods(type, binder.Name, comparison);
                if (methods.Length > 0)
                {
                    result = new BoundMethods(target, methods);
                    return true;
                }
            }
            // No target has the member; returning false lets the dynamic binder fall back to its
            // own lookup or raise its error.
            result = null;
            return false;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            StringComparison comparison = binder.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (object target in Targets)
            {
                // Only writable, non-indexed properties count here, so a read-only property on the
                // base object does not stop a writable one of the same name on an extension from
                // being set.
                PropertyInfo property = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(p => String.Equals(p.Name, binder.Name, comparison) && p.CanWrite && p.GetIndexParameters().Length == 0);
                if (property != null)
                {
                    Invoke(() => { property.SetValue(target, value, null); return null; });
                    return true;
                }
                // Readonly fields are skipped, like read-only properties.
                FieldInfo field = target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(f => String.Equals(f.Name, binder.Name, comparison) && !f.IsInitOnly);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return true;
                }
            }
            return false;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            StringComparison comparison = binder.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (object target in Targets)
            {
                // The first target with any method of that name takes the call; later targets are
                // not tried, even when none of its overloads fits.
                MethodInfo[] methods = Methods(target.GetType(), binder.Name, comparison);
                if (methods.Length > 0)
                    return new BoundMethods(target, methods).TryInvoke(null, args, out result);
            }
            result = null;
            return false;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            // Comparison goes by base objects, so a wrapper equals another wrapper of an equal
            // base object and also the bare base object itself; e.g. Create(a).Equals(a) is true.
            IExtendedObject<T> other = obj as IExtendedObject<T>;
            if (other != null)
                return Equals(_baseObject, other.BaseObject);
            return obj is T && Equals(_baseObject, obj);
        }

        public override int GetHashCode()
        {
            // Hashes the base object to match Equals, so a wrapper and its base object land under
            // the same dictionary key.
            return _baseObject.GetHashCode();
        }

        public override string ToString()
        {
            return _baseObject.ToString();
        }

        private static MethodInfo[] Methods(Type type, string stName, StringComparison comparison)
        {
            // Open generic methods are left out because they cannot be invoked without type
            // arguments.
            return type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => !m.IsSpecialName && !m.IsGenericMethodDefinition && String.Equals(m.Name, stName, comparison))
                .ToArray();
        }

        /// <summary>
        /// The exception thrown by the member itself reaches the script, not the reflection wrapper.
        /// </summary>
        private static object Invoke(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e)
            {
                // Capture keeps the inner exception's own stack trace; the throw after it only
                // satisfies the compiler, since Throw never returns.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// The methods of one name of an object; a call picks the overload that fits the
        /// arguments.
        /// </summary>
        private sealed class BoundMethods : DynamicObject
        {
            internal BoundMethods(object target, MethodInfo[] methods)
            {
                _target = target;
                _methods = methods;
            }

            public override bool TryInvoke(InvokeBinder binder, object[] args, out object result)
            {
                // args is null for some calls without arguments; callArgs goes by ref because the
                // binder may reorder it and fill in optional parameters.
                object[] callArgs = args ?? new object[0];
                object state;
                MethodBase method;
                try
                {
                    // The default binder picks the most specific overload for the runtime types of
                    // the arguments and throws MissingMethodException when none fits.
                    method = Type.DefaultBinder.BindToMethod(
                        BindingFlags.Public | BindingFlags.Instance | BindingFlags.OptionalParamBinding,
                        _methods, ref callArgs, null, null, null, out state);
                }
                catch (MissingMethodException)
                {
                    // A Python list or function fits no parameter as it is: IronPython binds the call
                    // (converting them to the IEnumerable<T>, array or delegate) as for the object's own methods.
                    CodeContext context = DefaultContext.Default;
                    // The fallback looks the method up again on the target by the first method's
                    // name; all methods in _methods share that name, up to case.
                    result = PythonOps.CallWithContext(context, PythonOps.GetBoundAttr(context, _target, _methods[0].Name), callArgs);
                    return true;
                }
                result = Invoke(() => method.Invoke(_target, callArgs));
                // When the binder returned state, this puts callArgs back into the caller's
                // argument order after the call.
                if (state != null)
                    Type.DefaultBinder.ReorderArgumentArray(ref callArgs, state);
                return true;
            }

            public override string ToString()
            {
                // e.g. "<method Add of List`1>" for the Add method of a List<int>.
                return String.Format("<method {0} of {1}>", _methods[0].Name, _target.GetType().Name);
            }

            private readonly object _target;
            private readonly MethodInfo[] _methods;
        }

        private readonly T _baseObject;
        /// <summary>
        /// Null until Extensions is first read.
        /// </summary>
        private List<object> _extensions;
    }
}
