// Part of the stand-in for the platform: the engine's OEM customization. It asks the loaded
// IOEMCustomizationProvider classes (found by GetTypesFast, created by TypeGuid) in turn; the first
// that has a value gives it. Without a provider the product is named after the program.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Engine
{
    public class OEMCustomization : IOEMCustomization
    {
        private List<IOEMCustomizationProvider> _providers;

        private IEnumerable<IOEMCustomizationProvider> Providers
        {
            get
            {
                if (_providers == null)
                {
                    List<IOEMCustomizationProvider> providers = new List<IOEMCustomizationProvider>();
                    ComponentManager manager = ComponentManager.Singleton;
                    if (manager != null)
                    {
                        foreach (Guid guid in manager.PlugInCache.GetTypesFast(typeof(IOEMCustomizationProvider).FullName, null))
                        {
                            try
                            {
                                providers.Add((IOEMCustomizationProvider)manager.CreateInstance(guid));
                            }
                            catch (Exception e)
                            {
                                Console.Error.WriteLine("OEM customization provider {0:B} not created: {1}", guid, e.Message);
                            }
                        }
                    }
                    _providers = providers;
                }
                return _providers;
            }
        }

        public bool HasValue(string stSection, string stKey)
        {
            foreach (IOEMCustomizationProvider provider in Providers)
                if (provider.HasValue(stSection, stKey))
                    return true;
            return false;
        }

        /// <summary>The value of the first provider that has the key, else null.</summary>
        public object GetValue(string stSection, string stKey)
        {
            foreach (IOEMCustomizationProvider provider in Providers)
                if (provider.HasValue(stSection, stKey))
                    return provider.GetValue(stSection, stKey);
            return null;
        }

        public string GetStringValue(string stSection, string stKey)
        {
            object value = GetValue(stSection, stKey);
            return value == null ? null : value.ToString();
        }

        /// <summary>A bool, or a string such as "true"; a missing value is false.</summary>
        public bool GetBoolValue(string stSection, string stKey)
        {
            object value = GetValue(stSection, stKey);
            return value != null && Convert.ToBoolean(value);
        }

        /// <summary>A number, or a string such as "1"; a missing value is 0.</summary>
        public int GetIntValue(string stSection, string stKey)
        {
            object value = GetValue(stSection, stKey);
            return value == null ? 0 : Convert.ToInt32(value);
        }

        public string ProductName
        {
            get { return GetStringValue(null, "ProductName") ?? Application.ProductName; }
        }

        public string ProductPathComponent
        {
            get { return GetStringValue(null, "ProductPathComponent") ?? Application.ProductName; }
        }
    }
}
