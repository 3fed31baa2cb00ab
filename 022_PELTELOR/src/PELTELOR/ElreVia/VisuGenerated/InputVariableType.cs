using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisuGenerated
{
	/// <summary>
	/// Describes what an input accepts: an exact compiled type, or, when Type is null, a set of
	/// allowed type-class flags.
	/// </summary>
	internal class InputVariableType : IInputVariableType
	{
		private ICompiledType _type;
		private TypeClass _allowedTypeClass;
		
		/// <summary>
		/// Shared instance that accepts every type class and has no compiled type.
		/// </summary>
		public static readonly IInputVariableType AnyType = new InputVariableType(TypeClass.Any);
		
		/// <summary>
		/// Constructor that accepts a compiled type. The type class is deduced from the type object.
		/// </summary>
		internal InputVariableType(ICompiledType type)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}
			_type = type;
			// The type class is read from the type once, at construction.
			_allowedTypeClass = _type.Class;
		}
		
		/// <summary>
		/// Constructor uses the type class to determine whether or not a type is assignment compatible.
		/// </summary>
		internal InputVariableType(TypeClass tc)
		{
			_type = null;
			_allowedTypeClass = tc;
		}
		
		/// <summary>
		/// Gets the compiled type object. If the property returns <c>null</c>,
		/// the the compatibility check needs to be done based on the allowed type class.
		/// </summary>
		public ICompiledType Type
		{
			get
			{
				return _type;
			}
		}
		
		/// <summary>
		/// Gets the flags of allowed compiled types. That is, a type is assignment compatible
		/// if the compiled-type-class of the type has at least one flag set that is also set
		/// in the flags retrieved from this property.
		/// </summary>
		public TypeClass AllowedTypeClass
		{
			get
			{
				return _allowedTypeClass;
			}
		}
	}
}
