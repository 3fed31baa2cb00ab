using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;

using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.AutoDeclare
{
    /// <summary>
    /// Provides common used constants, fields, methods and properties.
    /// </summary>
    internal abstract class Common
    {
        #region Fields

        /// <summary>
        /// Category GUID for library "User defined types".
        /// </summary>
        public static readonly Guid GUID_CATEGORY_USERDEFTYPES = new Guid("{4AB2883E-BB1C-481b-99D3-6358597AE9CF}");
        /// <summary>
        /// Category GUID for library "Standard data types".
        /// </summary>
        public static readonly Guid GUID_CATEGORY_STANDARDDATATYPES = new Guid("{6922267C-ED90-4ab7-B273-8DA493EA6541}");

        /// <summary>
        /// GUID for the input assistant service.
        /// </summary>
        public static readonly Guid GUID_INPUTASSISTANTSERVICE = new Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");

        #endregion

        #region Methods

        /// <summary>
        /// Picks a type in the input assistant, among the standard and the user-defined types of the
        /// application; null where nothing was picked.
        /// </summary>
        public static string InvokeInputAssistantForType(System.Windows.Forms.IWin32Window owner, Guid applicationGuid)
        {
            PELTELOR.ElreVia.InputAssistant.IInputAssistantService ias = (PELTELOR.ElreVia.InputAssistant.IInputAssistantService)ComponentManager.Singleton.CreateInstance(GUID_INPUTASSISTANTSERVICE);
            PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] categories = new PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[]
            {
                (PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory)ComponentManager.Singleton.CreateInstance(GUID_CATEGORY_STANDARDDATATYPES),
                (PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory)ComponentManager.Singleton.CreateInstance(GUID_CATEGORY_USERDEFTYPES)
            };
            int nProjectHandle = applicationGuid != Guid.Empty ? SystemInstances.Engine.Projects.PrimaryProject.Handle : -1;
            return ias.Invoke(categories, null, null, null, null, null, nProjectHandle, applicationGuid, owner);
        }

        /// <summary>
        /// Gets the GUID of the ancestor PLC logic META object.
        /// </summary>
        /// <param name="metaObject">The METAobject which needs to know.</param>
        /// <returns>Returns a GUID.</returns>
        public static Guid GetAncestorPlcLogicGuid(IMetaObjectStub metaObject)
		{
			// The walk starts at the parent, so the object itself is never tested. It returns the
			// nearest matching ancestor, or Guid.Empty once the root is passed.
			while (metaObject.ParentObjectGuid != Guid.Empty)
			{
				metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(
					metaObject.ProjectHandle, metaObject.ParentObjectGuid);

				if (typeof(IPlcLogicObject).IsAssignableFrom(metaObject.ObjectType))
					return metaObject.ObjectGuid;
			}
			return Guid.Empty;
        }
        /// <summary>
        /// Gets the GUID of the ancestor application META object.
        /// </summary>
        /// <param name="metaObject">The METAobject which needs to know.</param>
        /// <returns>Returns a GUID.</returns>
        public static Guid GetAncestorApplicationGuid(IMetaObjectStub metaObject)
		{
			// Same walk as above, but it stops at the nearest application ancestor.
			while (metaObject.ParentObjectGuid != Guid.Empty)
			{
				metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(
					metaObject.ProjectHandle, metaObject.ParentObjectGuid);

				if (typeof(IApplicationObject).IsAssignableFrom(metaObject.ObjectType))
					return metaObject.ObjectGuid;
			}
			return Guid.Empty;
        }
        /// <summary>
        /// Gets the name of the ancestor POU META object.
        /// </summary>
        /// <param name="metaObject">The METAobject which needs to know.</param>
        /// <returns>Returns a name.</returns>
        public static string GetAncestorPOUName(IMetaObjectStub metaObject)
        {
            // It returns the nearest POU ancestor's name, or an empty string when there is none.
            while (metaObject.ParentObjectGuid != Guid.Empty)
            {
                metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(
                    metaObject.ProjectHandle, metaObject.ParentObjectGuid);

                if (typeof(IPOUObject).IsAssignableFrom(metaObject.ObjectType))
                    return metaObject.Name;
            }
            return string.Empty;
        }

		/// <summary>
		/// Gets the OnlineUI service.
		/// </summary>
		/// <value>The OnlineUI service.</value>
		public static IOnlineUIServices OnlineUIServices
		{
			// The service is looked up on every access, not cached. The cast throws if the
			// registered instance is not an IOnlineUIServices.
			get { return (IOnlineUIServices)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IOnlineUIServices).FullName); }
		}

		/// <summary>
		/// Determines whether the specified lexical type is an enumeration.
		/// </summary>
		/// <param name="pcc">The precompile context.</param>
		/// <param name="type">The lexical type.</param>
		/// <returns>
		/// 	<c>true</c> if the type is an enumeration; otherwise <c>false</c>. 
		/// If <paramref name="pcc"/> or <paramref name="type"/> is <c>null</c>
		/// the return value will also be <c>false</c>.
		/// </returns>
		public static bool IsEnumeration(IPreCompileContext pcc, IType type)
		{
			if (pcc == null || type == null) return false;

			// Built-in enumeration types are answered without a signature lookup.
			if (type.Class == TypeClass.Enum) return true;

			if (type.Class == TypeClass.UserDef)
			{
				// A user-defined type is resolved by its name. Only a single match counts, so an
				// unknown or ambiguous name yields false.
				ISignature[] signatures = pcc.FindSignature(type.ToString());
				if (signatures != null && signatures.Length == 1 && signatures[0] != null)
					return signatures[0].GetFlag(SignatureFlag.Enumeration);
			}
			return false;
		}

		/// <summary>
		/// Gets the enumeraton items, if the specified lexical type is an enumeration.
		/// </summary>
		/// <param name="pcc">The precompile context.</param>
		/// <param name="guidSignature">The GUID of the signature in <paramref name="pcc"/>, or <c><see cref="Guid.Empty"/></c>.</param>
		/// <param name="type">The lexical type.</param>
		/// <returns>An array of <see cref="IIdentifierInfo"/> instances, or <c>null</c>,
		/// if nothing found.</returns>
		public static IIdentifierInfo[] GetEnumerationItems(IPreCompileContext pcc, Guid guidSignature, IType type)
		{
			if (pcc == null || type == null) return null;

			// Non-enumerations return null before any subelement search.
			if (!Common.IsEnumeration(pcc, type)) return null;

			bool bError = true;
			// The out parameter overwrites the initial true. When the error flag is set, the
			// partial result is discarded. guidSignature may be Guid.Empty.
			IIdentifierInfo[] result = pcc.FindSubelements(guidSignature, type.ToString(), FindSubelementsFlags.FindEnumerationItem, out bError);
			return bError ? null : result;
		}

		#endregion
	}
}
