#region Using directives

using System;
using PELTELOR.ElreVia.Core.Components;

#endregion

namespace PELTELOR.ElreVia.IECCodeConverter
{
	/// <summary>
	/// Defines the registration of an identifier based on the signature.
	/// </summary>
	[ReleasedClass, AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate, Inherited = false)]
	public class RegisterIdentifiersAttribute : Attribute
	{
		private RegisterIdentifiersOrdinal _ordinal;
		
		/// <summary>
		/// The following methods are okay: there is no additional check.
		///  - IdentifierType.PublicMethod
		///  - IdentifierType.ExplicitPublicMethod
		/// </summary>
		public RegisterIdentifiersAttribute(RegisterIdentifiersOrdinal ordinal)
		{
			_ordinal = ordinal;
		}
		/// <summary>
		/// The following member are okay: there is no additional check.
		///  - IdentifierType.StaticVariable
		///  - IdentifierType.ExplicitStaticVariable
		///  - IdentifierType.PublicStaticVariable
		///  - IdentifierType.ExplicitPublicStaticVariable
		///  - IdentifierType.GvlMethod
		///  - IdentifierType.ExplicitGvlMethod
		/// </summary>
		public RegisterIdentifiersAttribute(bool bIgnoreType)
		{
			// Debug.Assert acts only in debug builds. A release build also accepts true, and in
			// every case the ordinal is set to NotUsed.
			System.Diagnostics.Debug.Assert(!bIgnoreType, "Only parameter false is allowed for RegisterIdentifiersAttribute");
			_ordinal = RegisterIdentifiersOrdinal.NotUsed;
		}

		
		/// <summary>
		/// Gets the ordinal.
		/// </summary>
		/// <value>The ordinal.</value>
		public RegisterIdentifiersOrdinal Ordinal
		{
			get
			{
				return _ordinal;
			}
		}

		/// <summary>
		/// Gets the short name of this attribute that is relevant for visu_plc_generate.
		/// </summary>
		/// <value>The short name.</value>
		public static string ShortName
		{
			get
			{
				// This text is the class name without its Attribute suffix. Keep the two in step
				// when renaming.
				return "RegisterIdentifiers";
			}
		}
	}
}
