using System;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.CommonUtility.GenericValue
{
	/// <summary>
	/// Factory implementation for the special types
	/// </summary>
	[TypeGuid("{B9E19460-423E-4fc7-A67B-0463B777A9A6}")]
	public class GenericValueFactory : IGenericValueFactory
	{
		/// <summary>
		/// Default ctor
		/// </summary>
		public GenericValueFactory()
		{
		}

		#region IGenericValueFactory Members

		/// <summary>
		/// Provides the GenericValueTemplate for the specific 
		/// special type as declaration
		/// </summary>
		/// <param name="type">Specifies the special type 
		/// and must be implemented as IGenericValueTemplate</param>
		/// <returns>IGenericValueTemplate or <b>null</b> if not supported</returns>
		public IGenericValueTemplate CreateTemplate( Type type )
		{
			// The first matching interface wins, so a type that implements several template
			// interfaces gets an enum template. A null type matches none of them.
			if ( typeof( IEnumValueTemplate ).IsAssignableFrom( type ) )
			{
				return new EnumValueTemplate();
			}
			else if ( typeof( ISubrangeValueTemplate ).IsAssignableFrom( type ) )
			{
				return new SubrangeValueTemplate();
			}
			else if ( typeof( IIECValueTemplate ).IsAssignableFrom( type ) )
			{
				return new IECValueTemplate();
			}
			// Returning null is the only signal that the type is not supported.
			return null;
		}

		/// <summary>
		/// Gets a specialized bool value GenericValue
		/// </summary>
		/// <returns>the bool type</returns>
		public IBoolValue CreateBool()
		{
			return new BoolValue();
		}

		/// <summary>
		/// Gets a specialized string value GenericValue
		/// </summary>
		/// <returns>the string type</returns>
		public IStringValue CreateString()
		{
			return new StringValue();
		}

		/// <summary>
		/// Gets a specialized enum value GenericValue
		/// </summary>
		/// <param name="template">the declaration template</param>
		/// <returns>the enum type</returns>
		public IEnumValue Create( IEnumValueTemplate template )
		{
			if ( template == null )
			{
				throw new ArgumentNullException( "template" );
			}
			// The template is registered globally by its GUID. If the GUID is already known, the
			// earlier template stays, only its LocalizationTable may be replaced, and the new
			// value resolves to that earlier template.
			EnumTemplateManager.Singleton.Add( template );
			return new EnumValue( template.TemplateGuid );
		}


		/// <summary>
		/// Gets a specialized subrange value GenericValue
		/// </summary>
		/// <param name="template">the declaration template</param>
		/// <returns>the subrange type</returns>
		public ISubrangeValue Create( ISubrangeValueTemplate template )
		{
			if ( template == null )
			{
				throw new ArgumentNullException( "template" );
			}
			// The bounds and base type are copied. The value starts at the lower bound, and its
			// text starts empty.
			return new SubrangeValue( template.LowerBound, template.UpperBound, template.BaseType );
		}

		/// <summary>
		/// Gets a specialized IEC type value GenericValue
		/// </summary>
		/// <param name="template">the declaration template</param>
		/// <returns>the IEC type</returns>
		public IIECValue Create( IIECValueTemplate template )
		{
			if ( template == null )
			{
				throw new ArgumentNullException( "template" );
			}
			// Only the base type text is taken from the template.
			return new IECValue( template.BaseType );
		}

		/// <summary>
		/// Gets access to the EnumValueTemplate using its GUID.
		/// If the GUID is not found, this methods will return null
		/// </summary>
		/// <param name="guid">The TemplateGuid.</param>
		/// <returns><b>EnumValueTemplate</b> instance if found or null if no match for the TemplateGuid is available</returns>
		/// <seealso cref="AddEnumValueTemplate"/>
		public IEnumValueTemplate GetEnumValueTemplate( Guid guid )
		{
			return EnumTemplateManager.Singleton.Get( guid );
		}

		/// <summary>
		/// Add or resolve an enum value template, all EnumValue using <b>IEnumValueTemplate.Guid</b> will be  linked with this template.
		/// If a template with the same guid exists, the entry will be not added.
		/// </summary>
		/// <param name="template">The template with a nonempty GUID.</param>
		/// <returns><b>true</b> if added, else the template exists with this GUID already.</returns>
		/// <seealso cref="GetEnumValueTemplate"/>
		/// <remarks>The EnumValueTemplate instances added are globally valid for all EnumValue 
		/// using the same GUID in all open projects.</remarks>
		public bool AddEnumValueTemplate( IEnumValueTemplate template )
		{
			// False means a template with this GUID was already registered. Its localization table
			// may still have been updated.
			return EnumTemplateManager.Singleton.Add( template );
		}

		#endregion
	}

	internal class EnumTemplateManager
	{
		/// <summary>
		/// One static instance holds every template in the process, so it is shared by all open
		/// projects.
		/// </summary>
		private static EnumTemplateManager _singleton;
		private Hashtable _htEnums = new Hashtable();

		private EnumTemplateManager()
		{
		}

		/// <summary>
		/// Gets the EnumValue with the givin guid or null
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		public IEnumValueTemplate Get( Guid guid )
		{
			if ( _htEnums.ContainsKey( guid ) )
			{
				return _htEnums[guid] as IEnumValueTemplate;
			}
			return null;
		}

		/// <summary>
		/// Adds an EnumValueTemplate
		/// </summary>
		/// <param name="template">the template uses the Guid property as key</param>
		/// <returns>true if added, false if the template exists</returns>
		public bool Add( IEnumValueTemplate template )
		{
			Guid guid = template.TemplateGuid;
			// This check runs only in debug builds.
			System.Diagnostics.Debug.Assert( !guid.Equals( Guid.Empty ) );
			if ( !_htEnums.ContainsKey( template.TemplateGuid ) )
			{
				// The first registration for a GUID wins. Later templates with the same GUID are
				// never stored.
				_htEnums[template.TemplateGuid] = template;
				return true;
			}
			else if ( template.LocalizationTable != null )
			{
				( _htEnums[template.TemplateGuid] as IEnumValueTemplate ).LocalizationTable = template.LocalizationTable;
			}
			// False is returned even when the localization table was replaced.
			return false;
		}

		/// <summary>
		/// Singleton
		/// </summary>
		public static EnumTemplateManager Singleton
		{
			get
			{
				if ( _singleton == null )
				{
					// Created on first access.
					_singleton = new EnumTemplateManager();
				}
				return _singleton;
			}
		}
	}
}
