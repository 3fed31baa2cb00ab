using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.PlcLogicObject;
using System;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.InterfaceObject
{
	internal abstract class Common
	{
		/// <summary>
		/// Every child type is accepted.
		/// </summary>
		public static bool AcceptsChildObject(Type childObjectType)
		{
			// Method, Property
			return true;
		}

		/// <summary>
		/// decides if the ContainerObject can be a parent of the InterfaceObject
		/// </summary>
		/// <param name="parentObject">ContainerObject</param>
		/// <returns>true, if parent.objecttype = typeof(ApplicationObject)</returns>
		public static bool AcceptsParentObject(IObject parentObject, bool bObjectIsAlreadyExisting)
		{
			// New objects are refused when extended programming features are off. Objects that
			// already exist are not refused for that reason.
			if (!bObjectIsAlreadyExisting && !SupportsExtendedProgrammingFeatures)
			{
				// only possible if extended programming features are accepted
				return false;
			}

			// A null parent or an application is accepted. PLC logic and every other parent are
			// refused.
			if (parentObject != null)
			{
				// Application
				if (ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName))
				{
					return true;
				}
				// PlcLogic
				if (ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IPlcLogicObject).FullName))
				{
					return false;
				}
			}
			else
			{
				// null is accepted
				return true;
			}

			return false;
		}


		/// <summary>
		/// Returns 0 for a null, application or PLC logic parent, and -1 otherwise. Unlike
		/// AcceptsParentObject, a PLC logic parent yields 0 here.
		/// </summary>
		public static int CheckRelationships(
			IObject parentObject
			, IObject[] childObjects)
		{
			if (parentObject == null
				|| ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName)
				|| ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IPlcLogicObject).FullName))
			{
				return 0;
			}

			return -1;
		}

		#region Internal methodes
		/// <summary>
		/// Gets the option 'SupportExtendedProgrammingFeatures'
		/// </summary>
		private static bool SupportsExtendedProgrammingFeatures
		{
			get
			{
				IFeatureSettingsManager manager = FeatureSettingsMgr;
				// A missing manager counts as supported. A missing setting also defaults to true.
				return (manager == null) || manager.GetFeatureSettingValue("language-model", "support-extended-programming-features", true);
			}
		}

		/// <summary>
		/// Gets the feature setting manager.
		/// </summary>
		/// <returns>An <see cref="IFeatureSettingsManager"/> instance or 
		/// <see langword="null"/> if a feature setting manager don't exist.</returns>
		private static IFeatureSettingsManager FeatureSettingsMgr
		{
			get
			{
				// Checked first, so a host without the manager yields null instead of a lookup
				// failure.
				if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IFeatureSettingsManager).FullName))
				{
					return (IFeatureSettingsManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFeatureSettingsManager).FullName);
				}
				return null;
			}
		}
		#endregion
	}
}
