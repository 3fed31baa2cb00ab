/*
 * Maps address-info interfaces to the provider classes that serialize them. A singleton, created
 * on first use, holds this table. GetAddressInfoXmlSnippetProvider finds a registered interface
 * that the object implements, creates the mapped provider by reflection and initializes it with
 * the address info. An object matching no registered interface yields null.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Core.LanguageModel;
namespace PELTELOR.ElreVia.VisualObject.WebVisualization.AddressInfo
{
	internal sealed class AddressInfoXmlSnippetProviderFactory
	{
		private static AddressInfoXmlSnippetProviderFactory _instance;
		private Hashtable _mappings;

		private AddressInfoXmlSnippetProviderFactory()
		{
			this._mappings = new Hashtable();
			this._mappings.Add(typeof(IAbsoluteAddressInfo), typeof(AbsoluteAddressInfoXmlSnippetProvider));
			this._mappings.Add(typeof(IArrayAccessAddressInfo), typeof(ArrayAccessAddressInfoXmlSnippetProvider));
			this._mappings.Add(typeof(IDeRefAccessInfo), typeof(DeRefAccessInfoXmlSnippetProvider));
			this._mappings.Add(typeof(ICompoAddressInfo), typeof(CompoAddressInfoXmlSnippetProvider));
			this._mappings.Add(typeof(IBitAddressInfo), typeof(BitAddressInfoXmlSnippetProvider));
			this._mappings.Add(typeof(IOperatorAddressInfo), typeof(OperatorAddressInfoXmlSnippetProvider));
			this._mappings.Add(typeof(ISignedConstantAddressInfo), typeof(SignedConstantAddressInfoXmlSnippetProvider));
		}

		/// <summary>
		/// Walks the keys in Hashtable order, which is unspecified, and returns the first interface
		/// the runtime type implements. Returns null when none matches. A null argument throws at
		/// GetType.
		/// </summary>
		private Type GetByInterfaceType(object classType)
		{
			Type type = null;
			ICollection keys = this._mappings.Keys;
			foreach (Type type2 in keys)
			{
				if (null != type2 && type2.IsAssignableFrom(classType.GetType()))
				{
					type = type2;
					break;
				}
			}
			return type;
		}

		internal static AddressInfoXmlSnippetProviderFactory Instance
		{
			get
			{
                // Built on first access; every later call gets the same instance and table.
                if (_instance == null)
                {
					_instance = new AddressInfoXmlSnippetProviderFactory();
				}
				return _instance;
			}
		}

		internal IAddressInfoXmlSnippetProvider GetAddressInfoXmlSnippetProvider(IAddressInfo addressInfo)
		{
			IAddressInfoXmlSnippetProvider addressInfoXmlSnippetProvider = null;
			Type byInterfaceType = this.GetByInterfaceType(addressInfo);
			Type type = null;
			// A null result goes back to the caller. The array and compound providers call
			// CollectXmlSnippet on it directly, so their base and index address infos must
			// implement a registered interface.
			if (null != byInterfaceType && this._mappings.ContainsKey(byInterfaceType))
			{
				type = (this._mappings[byInterfaceType] as Type);
				// Activator.CreateInstance needs a parameterless constructor on each mapped
				// provider class.
				addressInfoXmlSnippetProvider = (Activator.CreateInstance(type) as IAddressInfoXmlSnippetProvider);
				addressInfoXmlSnippetProvider.Initialize(addressInfo);
			}
			return addressInfoXmlSnippetProvider;
		}
	}
}
